using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Web;
using Telvonex.Web.DynamicDns;
using Telvonex.Web.OAuth;
namespace Services.Components.InternetAccess.Private
{
    /// <summary>
    /// Registers cameras with the cloud dynamic DNS service and resolves their addresses, returning
    /// null rather than throwing on a protocol error.
    /// </summary>
    internal class DynamicDnsService : IDynamicDnsService
    {
        private readonly IDynamicDnsClient dynamicDnsClient;
        public DynamicDnsService(IDynamicDnsClient dynamicDnsClient)
        {
            this.dynamicDnsClient = dynamicDnsClient;
        }
        /// <summary>
        ///     Registers a camera at the cloud service using the given credentials.
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera</param>
        /// <param name="credentials">The credentials for the cloud service</param>
        /// <param name="cancellationToken">The cancellationToken for cancelling current task</param>
        public Task RegisterCameraAsync(string serialNumber, TokenCredentials credentials, CancellationToken cancellationToken)
        {
            Parameter.RequiresNotNull(serialNumber, nameof(serialNumber));
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Log.Info("Register camera at MyTelvonex with current user. Camera: {0}", serialNumber);
            // Every registration gets a fresh random GUID host name, so registering the same
            // camera twice sends a different host name each time.
            var device = new DnsDevice(serialNumber, GenerateHostName());
            // The client takes a batch; a single camera is sent as a one-element array.
            return dynamicDnsClient.RegisterAsync(new[] { device }, credentials, cancellationToken);
        }
        /// <summary>
        ///     Resolves the camera information from the cloud services.
        /// </summary>
        /// <param name="serialNumber">Serial number of the camera</param>
        /// <param name="credentials">Credentials for the cloud service</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>A task of type <see cref="DnsResolveResult"/> with camera information</returns>
        public async Task<DnsResolveResult> ResolveCameraAsync(string serialNumber, TokenCredentials credentials, CancellationToken cancellationToken = default(CancellationToken))
        {
            Parameter.RequiresNotNull(serialNumber, nameof(serialNumber));
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            try
            {
                IEnumerable<Telvonex.Web.DynamicDns.DnsResolveResult> results = await dynamicDnsClient.ResolveAsync(new[] { serialNumber }, credentials, cancellationToken);
                // Only the first result is used; an empty result set yields null, the same as a
                // protocol failure.
                Telvonex.Web.DynamicDns.DnsResolveResult result = results.FirstOrDefault();
                return result == null
                    ? null
                    : new DnsResolveResult(result.SerialNumber, result.HostName, result.LocalIp, result.LocalPort, result.ExternalIp, result.ExternalPort);
            }
            catch (TelvonexWebProtocolException error)
            {
                Log.Warn("The request or answer is invalid: {0}", error);
            }
            return null;
        }
        private static string GenerateHostName()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
