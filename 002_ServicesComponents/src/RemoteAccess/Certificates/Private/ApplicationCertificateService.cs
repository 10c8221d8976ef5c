/*
 * Reads the stored certificate data on every call and returns its application certificate when
 * there is one. Otherwise it generates a certificate and saves it together with the data already
 * stored. It then returns the certificate from the save's result.
 */
namespace Services.Components.RemoteAccess.Certificates.Private
{
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;
    using Telvonex.Web.Cryptography;

    /// <summary>
    ///     Reads the application certificate from the cloud storage; the first time, makes one and
    ///     stores it (another client's, stored meanwhile, wins).
    /// </summary>
    internal class ApplicationCertificateService : IApplicationCertificateService
    {
        #region Dependencies

        private readonly IRemoteStorageService remoteStorageService;
        private readonly ICertificateGenerator certificateGenerator;

        #endregion

        public ApplicationCertificateService(IRemoteStorageService remoteStorageService, ICertificateGenerator certificateGenerator)
        {
            this.remoteStorageService = remoteStorageService;
            this.certificateGenerator = certificateGenerator;
        }

        public async Task<X509Certificate2> GetApplicationCertificateAsync(CancellationToken ct)
        {
            // Nothing is cached here, so every call costs one storage read.
            var stored = await this.remoteStorageService.GetStoredCertificatesAsync(ct);
            if (stored.ApplicationCertificate != null)
            {
                return stored.ApplicationCertificate;
            }

            Log.Info("No application certificate stored, making one.");
            // The stored device certificates and version are carried over. This keeps the save
            // from dropping the cameras' fingerprints and lets the storage detect a concurrent
            // write.
            var created = new CertificateData(this.certificateGenerator.GenerateCertificate(), stored.DeviceCertificates, stored.Version);
            // The certificate taken from the save's result may differ from the one just generated.
            // Returning it keeps every client on the single certificate the storage holds.
            return (await this.remoteStorageService.SaveCertificatesAsync(created, ct)).ApplicationCertificate;
        }
    }
}
