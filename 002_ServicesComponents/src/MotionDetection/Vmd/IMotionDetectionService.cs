namespace Services.Components.MotionDetection.Vmd
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix;
    using Cameras;

    /// <summary>
    /// Interface for the service handling VMD setup, see also <see cref="VideoMotionService"/>.
    /// </summary>
    public interface IMotionDetectionService
    {
        /// <summary>
        /// Retrieves the default motion window of a camera. Use <see cref="GetOrAddDefaultMotionDetectionWindowAsync"/> to have it added if it doesn't exist.
        /// </summary>
        /// <param name="device">The camera.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>The motion window built from the retrieved data.</returns>
        /// <exception cref="VapixCallFailedException">The device is returning a bad name.</exception>
        Task<MotionDetectionWindow> GetDefaultMotionDetectionWindowAsync(VapixVideoSource device, CancellationToken ct);

        /// <summary>
        /// Retrieves or creates the default motion window of a camera.
        /// </summary>
        /// <param name="device">The camera.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>The motion window built from the retrieved or created data.</returns>
        /// <exception cref="VapixCallFailedException">The device is returning a bad name.</exception>
        Task<MotionDetectionWindow> GetOrAddDefaultMotionDetectionWindowAsync(VapixVideoSource device, CancellationToken ct);

        /// <summary>
        /// Sets the motion window.
        /// </summary>
        /// <param name="device">The device</param>
        /// <param name="motionDetectionWindow">The motion window</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>Task result</returns>
        Task SetMotionDetectionWindowAsync(VapixVideoSource device, MotionDetectionWindow motionDetectionWindow, CancellationToken ct);

        /// <summary>
        /// Removes the motion window.
        /// </summary>
        /// <param name="device">The device</param>
        /// <param name="motionDetectionWindow">The motion window</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>Task result</returns>
        Task RemoveMotionDetectionWindowAsync(VapixVideoSource device, MotionDetectionWindow motionDetectionWindow, CancellationToken ct);

        /// <summary>
        /// Gets the Motion detection settings.
        /// </summary>
        /// <param name="camera">The camera</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>The settings</returns>
        Task<MotionDetectionSettings> GetMotionDetectionSettingsAsync(Camera camera, CancellationToken ct);

        /// <summary>
        /// Sets the Motion detection settings.
        /// </summary>
        /// <param name="camera">The camera</param>
        /// <param name="settings">The settings</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>Task result</returns>
        Task SetMotionDetectionSettingsAsync(Camera camera, MotionDetectionSettings settings, CancellationToken ct);
    }
}
