/*
 * Keeps the latest known connection per camera serial number in an in-memory dictionary, filled by
 * UpdateConnectionInfo and read by GetConnectionInfo.
 */
using Telvonex.Core.DependencyInjection;
using Services.Components.Cameras;
using System.Collections.Generic;
using Telvonex.Core.Logging;

namespace Services.Components.DeviceConnection.Private
{
    [SingleInstance]
    class ConnectionInfoService : IConnectionInfoService
    {
        private readonly IDictionary<string, ConnectionInfo> connectionInfos;

        public ConnectionInfoService()
        {
            connectionInfos = new Dictionary<string, ConnectionInfo>();
        }

        public void UpdateConnectionInfo(IEnumerable<DeviceConnectionInfo> deviceConnections)
        {
            foreach (var deviceConnectionInfo in deviceConnections)
            {
                // Indexer assignment overwrites, so a repeated serial number keeps the last entry
                // seen; entries are never removed.
                connectionInfos[deviceConnectionInfo.SerialNumber] = deviceConnectionInfo;
            }
        }

        public ConnectionInfo GetConnectionInfo(string serialNumber)
        {
            ConnectionInfo connectionInfo;
            if (!connectionInfos.TryGetValue(serialNumber, out connectionInfo))
            {
                Log.Warn("Connection for camera with serial number {0} not found.", serialNumber);
            }

            // On a miss, only a warning is logged and the out variable's default is returned, so
            // callers must handle that case.
            return connectionInfo;
        }
    }
}
