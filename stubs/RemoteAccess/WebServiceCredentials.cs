// Stand-in for the remote access SDK's connection credentials (Telvonex.RemoteAccess.Connection,
// Telvonex.RemoteAccess.PeerToPeer): the application's certificate and the user's token the remote
// connection authenticates with, and the camera certificate fingerprint it checks; the application
// hands them on through the interface it implements.
namespace Telvonex.RemoteAccess.Connection
{
    using System.Security.Cryptography.X509Certificates;

    using Telvonex.Web.OAuth;

    /// <summary>
    ///     A camera's certificate, known by its fingerprint.
    /// </summary>
    public class DeviceCertificate
    {
        public DeviceCertificate(string fingerprint)
        {
            this.Fingerprint = fingerprint;
        }

        public string Fingerprint { get; private set; }
    }

    /// <summary>
    ///     What the remote connection authenticates with towards the cloud.
    /// </summary>
    public class WebServiceCredentials
    {
        public WebServiceCredentials(X509Certificate2 applicationCertificate, TokenCredentials tokenCredentials)
        {
            this.ApplicationCertificate = applicationCertificate;
            this.TokenCredentials = tokenCredentials;
        }

        public X509Certificate2 ApplicationCertificate { get; private set; }

        public TokenCredentials TokenCredentials { get; private set; }
    }
}

namespace Telvonex.RemoteAccess.PeerToPeer
{
    using System.Threading.Tasks;

    using Telvonex.RemoteAccess.Connection;

    /// <summary>
    ///     Gives the remote connection its credentials; the application implements it.
    /// </summary>
    public interface IWebServiceCredentialsService
    {
        /// <summary>Gives the application certificate and the user's token.</summary>
        Task<WebServiceCredentials> GetWebServiceCredentialsAsync();

        /// <summary>Gives the certificate the camera showed at its setup.</summary>
        Task<DeviceCertificate> GetDeviceCertificateAsync(string serialNumber);
    }
}
