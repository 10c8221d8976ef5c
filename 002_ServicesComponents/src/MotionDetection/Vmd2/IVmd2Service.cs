namespace Services.Components.MotionDetection.Vmd2
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix;

    /// <summary>
    /// Service handling VMD2 configuration on a device.
    /// </summary>
    public interface IVmd2Service
    {
        /// <summary>
        /// Installs and starts Vmd2.
        /// </summary>
        /// <param name="device">The device to install and start Vmd2 on.</param>
        /// <param name="cancellationToken">Token for handling cancellation.</param>
        /// <returns>The result of installing and starting Vmd2.</returns>
        Task<Vmd2Status> InstallAndStartAsync(VapixDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Stops Vmd2.
        /// </summary>
        /// <param name="device">The device to stop Vmd2 on.</param>
        /// <param name="cancellationToken">Token for handling cancellation.</param>
        /// <returns>The result of stopping Vmd2.</returns>
        Task<Vmd2Status> StopAsync(VapixDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the configuration for Vmd2.
        /// </summary>
        /// <param name="device">The device to get Vmd2 configuration from.</param>
        /// <param name="cancellationToken">Token for handling cancellation.</param>
        /// <returns>The configuration</returns>
        Task<Vmd2Configuration> GetConfigurationAsync(VapixDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Updates configuration for Vmd2.
        /// </summary>
        /// <param name="device">The device to update Vmd2 configuration on.</param>
        /// <param name="configuration">The configuration to update</param>
        /// <param name="cancellationToken">Token for handling cancellation.</param>
        /// <returns>Task for awaiting completion of actions performed.</returns>
        Task UpdateConfigurationAsync(VapixDevice device, Vmd2Configuration configuration, CancellationToken cancellationToken);
    }
}
