/*
 * Configures the remote access ACAP on a camera over a TLS channel on TCP port 2902.
 * SetupRemoteAccessAsync first gets the application certificate. ConfigureSetupRemoteAccessAsync
 * then resolves the camera's IP address, connects, opens the secure stream and runs the salt,
 * address and token steps in order. Each setup takes a fresh TCP client from the provider and
 * disposes it in finally. The listed exception types, including cancellation and setup errors
 * raised by the address lookup, are logged and returned as RemoteAccessInstallationResult.Failed
 * instead of being rethrown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Core.Components.Device;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Common.Net;
using JetBrains.Annotations;
using Services.Components.Cameras;
using Services.Components.RemoteAccess.Acap.Private.Net;
using Services.Components.RemoteAccess.Acap.Private.Net.Security;
using Services.Components.RemoteAccess.Certificates;
using Services.Components.RemoteAccess.Private;

namespace Services.Components.RemoteAccess.Acap.Private
{
    internal class AcapConfigurationService : IAcapConfigurationService
    {
        private const int AcapConfigurationPort = 2902;

        private readonly ITokenConfigurationService tokenConfigurationService;
        private readonly IAddressConfigurationService addressConfigurationService;
        /// <summary>
        /// The provider is called once per SetupRemoteAccessAsync call, so each setup works on its
        /// own client, and that call disposes it.
        /// </summary>
        private readonly Func<ITcpClientWrapper> tcpClientWrapperProvider;
        private readonly ISslConnectionService sslConnectionService;
        private readonly IApplicationCertificateService applicationCertificateService;
        private readonly ISaltConfigurationService saltConfigurationService;
        private readonly IDnsAddressResolver dnsAddressResolver;

        public AcapConfigurationService(ITokenConfigurationService tokenConfigurationService,
            IAddressConfigurationService addressConfigurationService,
            Func<ITcpClientWrapper> tcpClientWrapperProvider,
            ISslConnectionService sslConnectionService,
            IApplicationCertificateService applicationCertificateService,
            ISaltConfigurationService saltConfigurationService,
            IDnsAddressResolver dnsAddressResolver)
        {
            this.tokenConfigurationService = tokenConfigurationService;
            this.addressConfigurationService = addressConfigurationService;
            this.tcpClientWrapperProvider = tcpClientWrapperProvider;
            this.sslConnectionService = sslConnectionService;
            this.applicationCertificateService = applicationCertificateService;
            this.saltConfigurationService = saltConfigurationService;
            this.dnsAddressResolver = dnsAddressResolver;
        }

        public async Task<RemoteAccessInstallationResult> SetupRemoteAccessAsync(Camera camera,
            CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));

            // The client is created before the try so the finally block can dispose it on every
            // path, including when fetching the certificate fails.
            var client = tcpClientWrapperProvider();

            // Only the exception types caught below become Failed. Any other exception propagates
            // to the caller after the finally block has disposed the client.
            try
            {
                // The certificate is fetched before any connection is made, so a
                // CertificateException here ends the setup without contacting the camera.
                var applicationCertificate = await applicationCertificateService.GetApplicationCertificateAsync(ct);
                await ConfigureSetupRemoteAccessAsync(camera, client, applicationCertificate, ct);
                return RemoteAccessInstallationResult.Successfully;
            }
            catch (SocketException socketException)
            {
                Log.Warn($"Failed to access socket: {camera}. {socketException}");
                return RemoteAccessInstallationResult.Failed;
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                Log.Warn($"Object was disposed: {camera}. {objectDisposedException}");
                return RemoteAccessInstallationResult.Failed;
            }
            catch (OperationCanceledException operationCanceledException)
            {
                // Cancellation through ct is reported as Failed rather than propagated, so callers
                // cannot tell it apart from other failures by exception type.
                Log.Warn($"Operation was cancelled: {camera}. {operationCanceledException}");
                return RemoteAccessInstallationResult.Failed;
            }
            catch (IOException ioException)
            {
                Log.Warn($"An existing connection was forcibly closed by the remote host: {camera}. {ioException}");
                return RemoteAccessInstallationResult.Failed;
            }
            catch (RemoteAccessSetupException remoteAccessSetupException)
            {
                // This exception is also raised by GetCameraIpAddressAsync when the host name
                // cannot be resolved to a usable address.
                Log.Warn($"Could not configure Remote Access ACAP: {camera}. {remoteAccessSetupException}");
                return RemoteAccessInstallationResult.Failed;
            }
            catch (CertificateException certificateException)
            {
                Log.Warn(
                    $"Could not configure due to certificate error: {certificateException}");
                return RemoteAccessInstallationResult.Failed;
            }
            finally
            {
                client?.Dispose();
            }
        }

        private async Task ConfigureSetupRemoteAccessAsync(Camera camera, ITcpClientWrapper client,
            [NotNull] System.Security.Cryptography.X509Certificates.X509Certificate2 applicationCertificate,
            CancellationToken ct)
        {
            // The address is resolved first so the connect below is given an IPAddress. A lookup
            // failure surfaces as RemoteAccessSetupException.
            var ip = await GetCameraIpAddressAsync(camera);
            await client.ConnectAsync(ip, AcapConfigurationPort, ct);
            // The serial number is used twice: to open the TLS channel and again in the token
            // step.
            var id = new DeviceSerialNumber(camera.SerialNumber);

            // The TLS channel is opened with the camera's serial number and the application
            // certificate; the steps below send data only over this stream. Salt, then address,
            // then token are sent in this order on it; disposing the stream closes the channel
            // once the last step is done or one of them throws.
            using (var secureStream = await sslConnectionService.TurnOnSslConnectionAsync(client.GetStream(), id,
                applicationCertificate))
            {
                await saltConfigurationService.ConfigureAsync(secureStream, ct);
                await addressConfigurationService.ConfigureAsync(secureStream, ct);
                await tokenConfigurationService.ConfigureAsync(
                    id,
                    secureStream, applicationCertificate, ct);
            }
        }

        [ItemNotNull]
        private async Task<IPAddress> GetCameraIpAddressAsync([NotNull] Camera camera)
        {
            if (IPAddress.TryParse(camera.Address, out var address))
            {
                return address;
            }

            string ipaddress;
            try
            {
                // For a host name such as "camera1.local", the resolver returns a string, which is
                // parsed below.
                ipaddress = await dnsAddressResolver.ResolveIPAddressAsync(camera.Address);
            }
            catch (DnsAddressResolveException exception)
            {
                // Both resolver failure types are wrapped, so SetupRemoteAccessAsync reports them
                // through its RemoteAccessSetupException catch.
                throw new RemoteAccessSetupException($"Failed to resolve host name for {camera.Address} {{0}}", exception);
            }
            catch (InvalidOperationException exception)
            {
                throw new RemoteAccessSetupException($"Failed to resolve host name for {camera.Address} {{0}}", exception);
            }

            // The resolved string must itself parse as an IP address. Otherwise setup fails with
            // RemoteAccessSetupException.
            if (IPAddress.TryParse(ipaddress, out address))
            {
                return address;
            }

            throw new RemoteAccessSetupException($"Failed to get camera ip address: {camera.Address}");
        }
    }
}
