/*
 * Asks the add-on on a camera to back up its setup. It opens a TCP connection to a fixed port,
 * wraps it in TLS through the SSL connection service using the camera's serial number and the
 * application certificate, sends one Backup request and reads one response. Network and DNS
 * failures map to NoContact, and refusals and setup errors map to Failed. Any other exception,
 * cancellation included, reaches the caller.
 */
namespace Services.Components.RemoteAccess.Acap.Private
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Core.Components.Device;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix.Common.Net;

    using Services.Components.Cameras;
    using Services.Components.RemoteAccess.Acap.Private.Net;
    using Services.Components.RemoteAccess.Acap.Private.Net.Security;
    using Services.Components.RemoteAccess.Certificates;
    using Services.Components.RemoteAccess.Private;

    /// <summary>
    ///     Asks the add-on, over the TLS channel of its setup, to back up its setup so that an upgrade
    ///     keeps it. Certificate and sign-in failures are passed on.
    /// </summary>
    internal class AcapBackupService : IAcapBackupService
    {
        /// <summary>
        /// The fixed port the add-on listens on for setup requests. A backup is refused there only
        /// by the response code, not by a different port.
        /// </summary>
        private const int AcapConfigurationPort = 2902;

        #region Dependencies

        /// <summary>
        /// A factory rather than a client, so each request gets a fresh TCP client that the using
        /// block disposes.
        /// </summary>
        private readonly Func<ITcpClientWrapper> tcpClientWrapperProvider;
        private readonly ISslConnectionService sslConnectionService;
        private readonly IApplicationCertificateService applicationCertificateService;
        private readonly IDnsAddressResolver dnsAddressResolver;
        private readonly IMessageWriter writer;
        private readonly IMessageReader reader;

        #endregion

        public AcapBackupService(
            Func<ITcpClientWrapper> tcpClientWrapperProvider,
            ISslConnectionService sslConnectionService,
            IApplicationCertificateService applicationCertificateService,
            IDnsAddressResolver dnsAddressResolver,
            IMessageWriter writer,
            IMessageReader reader)
        {
            this.tcpClientWrapperProvider = tcpClientWrapperProvider;
            this.sslConnectionService = sslConnectionService;
            this.applicationCertificateService = applicationCertificateService;
            this.dnsAddressResolver = dnsAddressResolver;
            this.writer = writer;
            this.reader = reader;
        }

        public async Task<AcapBackupRequestResult> RequestBackupAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));

            // The client is disposed when the method leaves by any path, including both mapped
            // catches and exceptions that propagate.
            using (var client = this.tcpClientWrapperProvider())
            {
                try
                {
                    // The certificate is fetched before any network work, so a failure here
                    // happens without contacting the camera.
                    var certificate = await this.applicationCertificateService.GetApplicationCertificateAsync(ct);
                    IPAddress address;
                    // The address may be a literal IP or a host name. Only a name goes through
                    // DNS, and the resolver's string result must then parse as an IP address.
                    if (!IPAddress.TryParse(camera.Address, out address))
                    {
                        address = IPAddress.Parse(await this.dnsAddressResolver.ResolveIPAddressAsync(camera.Address));
                    }

                    await client.ConnectAsync(address, AcapConfigurationPort, ct);
                    // The TLS stream is disposed before success is logged, so the channel is
                    // closed by the time Success is returned.
                    using (var stream = await this.sslConnectionService.TurnOnSslConnectionAsync(client.GetStream(), new DeviceSerialNumber(camera.SerialNumber), certificate))
                    {
                        // A backup request carries no payload, only its request type.
                        await this.writer.WriteAsync(new SetupRequest(AcapRequestType.Backup, string.Empty), stream, ct);
                        var response = await this.reader.ReadAsync(stream, ct);
                        // Any response code other than Success becomes AcapBackupException, which
                        // the second catch below turns into Failed.
                        if (response.ResponseCode != ResponseCode.Success)
                        {
                            throw new AcapBackupException("The Remote Access ACAP refused the backup: " + response);
                        }
                    }

                    Log.Info("Remote Access ACAP backed up its setup on {0}", camera);
                    return AcapBackupRequestResult.Success;
                }
                catch (Exception e) when (e is SocketException || e is IOException || e is DnsAddressResolveException)
                {
                    Log.Warn("Could not reach the Remote Access ACAP on {0}. {1}", camera, e);
                    return AcapBackupRequestResult.NoContact;
                }
                catch (Exception e) when (e is AcapBackupException || e is RemoteAccessSetupException)
                {
                    Log.Warn("Remote Access ACAP backup failed on {0}. {1}", camera, e);
                    return AcapBackupRequestResult.Failed;
                }
            }
        }
    }
}
