/*
 * Upgrades an already-open device stream to TLS as a client, presenting the application
 * certificate and checking the device's certificate. The validation callback captures the device
 * certificate's hash during the handshake. After a successful handshake, that fingerprint is
 * stored for the device serial number, and the encrypted stream is returned in a new wrapper.
 * Handshake and storage failures surface as RemoteAccessSetupException.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Core.Components.Device;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Services.Components.RemoteAccess.Certificates;
using Services.Components.RemoteAccess.Private;

namespace Services.Components.RemoteAccess.Acap.Private.Net.Security
{
    internal class SslConnectionService : ISslConnectionService
    {
        /// <summary>
        /// Target host name sent in the handshake; because name mismatches are rejected, the device
        /// certificate must match this name.
        /// </summary>
        private const string CertificateName = "Remote Access";

        private readonly IDeviceCertificateService deviceCertificateService;
        /// <summary>
        /// Builds the returned wrapper around the authenticated SslStream.
        /// </summary>
        private readonly Func<Stream, IStreamWrapper> streamWrapperFactory;

        public SslConnectionService(
            IDeviceCertificateService deviceCertificateService,
            Func<Stream, IStreamWrapper> streamWrapperFactory)
        {
            this.deviceCertificateService = deviceCertificateService;
            this.streamWrapperFactory = streamWrapperFactory;
        }

        public async Task<IStreamWrapper> TurnOnSslConnectionAsync(IStreamWrapper stream, DeviceSerialNumber deviceSerialNumber, X509Certificate2 applicationCertificate)
        {
            Parameter.RequiresNotNull(stream);
            Parameter.RequiresNotNull(applicationCertificate);

            // Assigned by the validation callback while the handshake runs, so it is read only
            // after authentication has completed.
            string fingerPrint = null;
            // Passing false means disposing the SslStream also disposes the inner stream; the
            // selection callback below always offers the application certificate, whatever issuers
            // the server accepts.
            var sslStream = new SslStream(stream.GetInnerStream(), false, (sender, certificate, chain, errors) =>
                {
                    fingerPrint = certificate.GetCertHashString();
                    var isValid = ValidateServerCertificate(errors);
                    Log.Debug("Camera fingerprint: {0}, Is certificate valid: {1}", fingerPrint, isValid);
                    return isValid;
                },
                (sender, targethost, localcertificates, remotecertificate, acceptableissuers) => applicationCertificate);

            var clientCertificates = new X509Certificate2Collection();
            clientCertificates.Add(applicationCertificate);
            Log.Debug("Application certificate: {0}", applicationCertificate);

            // A failed handshake throws before the fingerprint is saved, so only authenticated
            // devices get a stored fingerprint.
            await AuthenticateAsClientAsync(sslStream, clientCertificates);

            // Await storage of device certificate fingerprint. Verify can also issue request to storage, and a certificate might be
            // requested twice if stream close fast, e.g. VersionCheck and HandShakeConnection.
            await SaveDeviceCertificateAsync(fingerPrint, deviceSerialNumber);

            return streamWrapperFactory(sslStream);
        }

        /// <summary>
        /// Only CertificateException is translated into RemoteAccessSetupException; any other
        /// exception from storage propagates unchanged, and CancellationToken.None means the call
        /// cannot be cancelled.
        /// </summary>
        private async Task SaveDeviceCertificateAsync(string fingerPrint, DeviceSerialNumber deviceSerialNumber)
        {
            try
            {
                await deviceCertificateService.AddDeviceCertificateFingerprintAsync(deviceSerialNumber, fingerPrint, CancellationToken.None);
            }
            catch (CertificateException exception)
            {
                Log.Warn("Could not add device certificate to remote storage for: {0}", deviceSerialNumber);
                throw new RemoteAccessSetupException("Could not add device certificate to remote storage.", exception);
            }
        }

        private static async Task AuthenticateAsClientAsync(SslStream sslStream, X509Certificate2Collection certificateCollection)
        {
            Parameter.RequiresNotNull(certificateCollection);

            try
            {
                // The final false disables revocation checking, and only TLS 1.0, 1.1 and 1.2 are
                // offered.
                await sslStream.AuthenticateAsClientAsync(CertificateName, certificateCollection, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
            }
            catch (ArgumentException exception)
            {
                Log.Warn("Failed to authenticate SSL connection: {0}", exception);
                throw new RemoteAccessSetupException("Authentication failed", exception);
            }
            catch (AuthenticationException exception)
            {
                Log.Warn("Failed to authenticate SSL connection: {0}", exception);
                throw new RemoteAccessSetupException("Authentication failed", exception);
            }
            catch (InvalidOperationException exception)
            {
                Log.Warn("Failed to authenticate SSL connection: {0}", exception);
                throw new RemoteAccessSetupException("Authentication failed", exception);
            }
        }

        /// <summary>
        /// Only a name mismatch or a missing certificate rejects the device; for example,
        /// RemoteCertificateChainErrors alone returns true, as does None, while
        /// RemoteCertificateNameMismatch combined with chain errors returns false.
        /// </summary>
        private static bool ValidateServerCertificate(SslPolicyErrors sslPolicyErrors)
        {
            return !sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch) &&
                   !sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable);
        }
    }
}
