namespace Services.Components.RemoteAccess.Acap.Private.Net.Security
{
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;

    using Core.Components.Device;

    /// <summary>
    ///     Opens the TLS channel to the add-on with the application certificate.
    /// </summary>
    internal interface ISslConnectionService
    {
        /// <summary>Authenticates both ends and stores the camera's certificate fingerprint.</summary>
        Task<IStreamWrapper> TurnOnSslConnectionAsync(IStreamWrapper stream, DeviceSerialNumber deviceSerialNumber, X509Certificate2 applicationCertificate);
    }

    /// <summary>
    ///     Gives the add-on its device token.
    /// </summary>
    internal interface ITokenConfigurationService
    {
        Task ConfigureAsync(DeviceSerialNumber cameraSerial, IStreamWrapper stream, X509Certificate2 clientCertificate, CancellationToken ct);
    }

    /// <summary>
    ///     Gives the add-on a fresh salt.
    /// </summary>
    internal interface ISaltConfigurationService
    {
        Task ConfigureAsync(IStreamWrapper stream, CancellationToken ct);
    }

    /// <summary>
    ///     Makes one-time passwords.
    /// </summary>
    internal interface IPasswordGenerator
    {
        RemotePassword GeneratePassword();
    }
}
