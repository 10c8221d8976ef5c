namespace Services.Components.LogInLogOut.Private
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using DeviceConnection;

    /// <summary>
    /// Interface for the service trying login to cameras.
    /// </summary>
    internal interface ILogInAttemptService
    {
        /// <summary>
        /// Tries to log into the cameras for all reachable cameras with password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <param name="deviceConnections">Camera connections to try to login to.</param>
        /// <param name="cts">Token for handling cancellation.</param>
        /// <returns>Task with login result.</returns>
        Task<LogInAttemptResult> TryLogInAsync(string password, IEnumerable<AsyncDeviceConnection> deviceConnections, CancellationTokenSource cts);
    }
}
