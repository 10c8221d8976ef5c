namespace Services.Components.LogInLogOut.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using DeviceConnection;

    /// <summary>
    /// Interface for the service discovering cameras on local network.
    /// </summary>
    internal interface ILogInDiscoveryService
    {
        /// <summary>
        /// Starts the discovery for cameras on the local network.
        /// </summary>
        /// <param name="logInAttempts">Handling for results in discovered cameras.</param>
        /// <param name="ct">Token for handling cancellation of call.</param>
        /// <returns>Task for further processing after task end.</returns>
        Task StartDiscoveryAsync(Action<DeviceConnectionInfo> logInAttempts, CancellationToken ct);
    }
}
