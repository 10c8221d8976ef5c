namespace Services.Components.InternetAccess.Monitoring.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Polls one camera's external address and port.
    /// </summary>
    internal interface ICameraParametersMonitor
    {
        /// <summary>Gets the last poll's state and parameters.</summary>
        CameraParametersMonitorData CurrentValue { get; }

        /// <summary>Polls at the delay until canceled.</summary>
        Task StartMonitorAsync(TimeSpan monitorDelay, CancellationToken token);
    }

    /// <summary>
    ///     Reads a camera's external address and port from its parameters.
    /// </summary>
    internal interface ICameraParametersParser
    {
        /// <summary>Gives whether both the address and the port are readable.</summary>
        bool TryParse(System.Collections.Specialized.NameValueCollection cameraParameters, out System.Net.IPAddress externalAddress, out int? externalPort);
    }

    /// <summary>
    ///     Times each camera's verification from its first check.
    /// </summary>
    internal interface ITimeoutService
    {
        /// <summary>Gives whether the camera's time is up; the first check starts it.</summary>
        bool IsTimeout(string serialNumber);

        /// <summary>Forgets the camera's time.</summary>
        void RemoveTimeout(string serialNumber);
    }

    /// <summary>
    ///     A watched camera's poller and what stops it.
    /// </summary>
    internal class MonitorParameters
    {
        public MonitorParameters(ICameraParametersMonitor cameraParametersMonitor, CancellationTokenSource cancellationTokenSource)
        {
            this.CameraParametersMonitor = cameraParametersMonitor;
            this.CancellationTokenSource = cancellationTokenSource;
        }

        public ICameraParametersMonitor CameraParametersMonitor { get; private set; }

        public CancellationTokenSource CancellationTokenSource { get; private set; }
    }
}
