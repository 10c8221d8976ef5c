/*
 * Builds the credentials used to call the web service: an application certificate paired with
 * token credentials, plus a lookup of a device certificate by serial number. Both methods call
 * their certificate service with CancellationToken.None, so neither lookup can be cancelled from
 * here. Each logs a warning when a CertificateException is caught and throws a
 * RemoteAccessCertificateException instead. The three injected services are stored once and only
 * read afterwards.
 */
namespace Services.Components.RemoteAccess.Private
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.RemoteAccess;
    using Telvonex.RemoteAccess.Connection;
    using Telvonex.RemoteAccess.PeerToPeer;
    using Telvonex.Web.OAuth;
    using Components.InternetAccess.OAuth;
    using Core.Components.Device;
    using RemoteAccess.Certificates;

    internal class WebServiceCredentialsService : IWebServiceCredentialsService
    {
        private readonly ITokenCredentialsService tokenCredentialsService;
        private readonly IApplicationCertificateService applicationCertificateService;
        private readonly IDeviceCertificateService deviceCertificateService;

        public WebServiceCredentialsService(ITokenCredentialsService tokenCredentialsService, IApplicationCertificateService applicationCertificateService, IDeviceCertificateService deviceCertificateService)
        {
            this.tokenCredentialsService = tokenCredentialsService;
            this.applicationCertificateService = applicationCertificateService;
            this.deviceCertificateService = deviceCertificateService;
        }

        public async Task<WebServiceCredentials> GetWebServiceCredentialsAsync()
        {
            // Verify that we have an application certificate
            X509Certificate2 applicationCertificate;
            // The certificate is fetched before the tokens are checked, so a certificate failure
            // is reported ahead of missing credentials.
            try
            {
                applicationCertificate = await this.applicationCertificateService.GetApplicationCertificateAsync(CancellationToken.None);
            }
            catch (CertificateException e)
            {
                Log.Warn("Could not get application certificate. {0}", e);
                // The original exception is kept as the inner exception.
                throw new RemoteAccessCertificateException("Could not get application certificate", e);
            }

            // HasCredentials is tested before GetCredentials is called. A missing token is
            // reported with the same exception type as a certificate failure, with no inner
            // exception.
            if (!this.tokenCredentialsService.HasCredentials)
            {
                throw new RemoteAccessCertificateException("Credentials could not be found", null);
            }

            var tokenCredentials = this.tokenCredentialsService.GetCredentials();

            return new WebServiceCredentials(applicationCertificate, tokenCredentials);
        }

        public async Task<DeviceCertificate> GetDeviceCertificateAsync(string serialNumber)
        {
            // Guards the serial number before any certificate lookup is made.
            Parameter.RequiresNotNullOrWhiteSpace(serialNumber, nameof(serialNumber));

            // Verify that we have a device certificate
            DeviceCertificate deviceCertificate;
            try
            {
                // The raw string is wrapped in a DeviceSerialNumber for the service call.
                deviceCertificate = await this.deviceCertificateService.GetDeviceCertificateAsync(new DeviceSerialNumber(serialNumber), CancellationToken.None);
            }
            catch (CertificateException)
            {
                // Only the serial number is logged. The caught exception is neither logged nor
                // passed on as the inner exception.
                Log.Warn("Could not get device certificate from internet storage for: {0}", serialNumber);
                throw new RemoteAccessCertificateException("Could not get device certificate from internet storage", null);
            }

            return deviceCertificate;
        }
    }
}
