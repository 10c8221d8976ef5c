namespace Services.Components.RemoteAccess.Certificates
{
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.RemoteAccess.Connection;

    using Core.Components.Device;

    /// <summary>
    ///     Keeps the application certificate and the cameras' certificate fingerprints in the cloud
    ///     storage of the signed-in user.
    /// </summary>
    public interface IRemoteStorageService
    {
        /// <summary>Gives the stored certificates; none when nothing is stored.</summary>
        Task<CertificateData> GetStoredCertificatesAsync(CancellationToken ct);

        /// <summary>Saves the certificates, merging in the stored cameras on a version conflict; gives them with their new version.</summary>
        Task<CertificateData> SaveCertificatesAsync(CertificateData certificateData, CancellationToken ct);
    }

    /// <summary>
    ///     Gives the application certificate the add-on's setup and the remote connection authenticate with.
    /// </summary>
    public interface IApplicationCertificateService
    {
        /// <summary>Gives the stored certificate, making and storing one when there is none.</summary>
        Task<X509Certificate2> GetApplicationCertificateAsync(CancellationToken ct);
    }

    /// <summary>
    ///     Keeps the certificate fingerprint each camera showed at its setup.
    /// </summary>
    public interface IDeviceCertificateService
    {
        /// <summary>Stores the camera's fingerprint.</summary>
        Task AddDeviceCertificateFingerprintAsync(DeviceSerialNumber serialNumber, string fingerprint, CancellationToken ct);

        /// <summary>Gives the camera's certificate; throws <see cref="CertificateException" /> when none is stored.</summary>
        Task<DeviceCertificate> GetDeviceCertificateAsync(DeviceSerialNumber serialNumber, CancellationToken ct);
    }
}
