/*
 * Keeps each camera's fingerprint in the same stored certificate data as the application
 * certificate, keyed by serial number. Adding reads the whole data, changes one entry and saves it
 * all back, so the application certificate and the other cameras are saved again alongside it.
 * Lookups read the storage fresh on each call, with no cache.
 */
namespace Services.Components.RemoteAccess.Certificates.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;
    using Telvonex.RemoteAccess.Connection;

    using Core.Components.Device;

    using Services.Extensions;

    /// <summary>
    ///     Keeps the cameras' certificate fingerprints with the application certificate in the cloud storage.
    /// </summary>
    internal class DeviceCertificateService : IDeviceCertificateService
    {
        #region Dependencies

        private readonly IRemoteStorageService remoteStorageService;

        #endregion

        public DeviceCertificateService(IRemoteStorageService remoteStorageService)
        {
            this.remoteStorageService = remoteStorageService;
        }

        public async Task AddDeviceCertificateFingerprintAsync(DeviceSerialNumber serialNumber, string fingerprint, CancellationToken ct)
        {
            var stored = await this.remoteStorageService.GetStoredCertificatesAsync(ct);
            stored.DeviceCertificates.AddOrUpdate(serialNumber, new DeviceCertificate(fingerprint));
            // The save's result is not used; handling a version conflict is left to the storage
            // service.
            await this.remoteStorageService.SaveCertificatesAsync(stored, ct);
            Log.Info("Stored the certificate fingerprint of {0}", serialNumber);
        }

        public async Task<DeviceCertificate> GetDeviceCertificateAsync(DeviceSerialNumber serialNumber, CancellationToken ct)
        {
            var stored = await this.remoteStorageService.GetStoredCertificatesAsync(ct);
            DeviceCertificate certificate;
            // A serial with no stored entry throws rather than returning null, so callers must
            // handle CertificateException for a camera that was never set up.
            if (!stored.DeviceCertificates.TryGetValue(serialNumber, out certificate))
            {
                throw new CertificateException("No certificate stored for " + serialNumber);
            }

            return certificate;
        }
    }
}
