/*
 * Pairs a camera serial number with a task that yields its connection details, plus a flag for
 * local connections. The task may already be complete or may still be resolving.
 */
using System.Threading.Tasks;

namespace Services.Components.DeviceConnection
{
    public class AsyncDeviceConnection
    {
        private readonly string serialNumber;
        private readonly Task<DeviceConnectionInfo> deviceConnectionInfoTask;

        public AsyncDeviceConnection(string serialNumber, Task<DeviceConnectionInfo> deviceConnectionInfoTask)
        {
            this.serialNumber = serialNumber;
            this.deviceConnectionInfoTask = deviceConnectionInfoTask;
            // The two-argument constructor always marks the connection as non-local; the
            // three-argument one chains here and then overrides the flag.
            IsLocalConnection = false;
        }

        public AsyncDeviceConnection(string serialNumber, Task<DeviceConnectionInfo> deviceConnectionInfoTask, bool isLocalConnection) : this(serialNumber, deviceConnectionInfoTask)
        {
            IsLocalConnection = isLocalConnection;
        }

        public string SerialNumber { get { return serialNumber; } }
        public Task<DeviceConnectionInfo> DeviceConnectionInfoTask { get { return deviceConnectionInfoTask; } }
        public bool IsLocalConnection { get; private set; }
    }
}
