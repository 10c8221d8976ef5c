// Stand-in for the cloud SDK's certificate generation (Telvonex.Web.Cryptography): it makes the
// application's self-signed certificate under the distinguished name the application gives it.
namespace Telvonex.Web.Cryptography
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    ///     Gives the distinguished name of the application's certificate; the application implements it.
    /// </summary>
    public interface IDistinguishedNameProvider
    {
        /// <summary>Gives the distinguished name, e.g. "CN=Name".</summary>
        string GetDistinguishedName();
    }

    /// <summary>
    ///     Makes the application's certificate.
    /// </summary>
    public interface ICertificateGenerator
    {
        /// <summary>Makes a new self-signed certificate with an exportable private key.</summary>
        X509Certificate2 GenerateCertificate();
    }

    /// <summary>
    ///     A self-signed RSA certificate, valid for ten years, under the provider's name.
    /// </summary>
    public class CertificateGenerator : ICertificateGenerator
    {
        private readonly IDistinguishedNameProvider distinguishedNameProvider;

        public CertificateGenerator(IDistinguishedNameProvider distinguishedNameProvider)
        {
            this.distinguishedNameProvider = distinguishedNameProvider;
        }

        public X509Certificate2 GenerateCertificate()
        {
            return Create(this.distinguishedNameProvider.GetDistinguishedName());
        }

        /// <summary>
        ///     Mono.Security writes a key value whose first byte is zero with that byte kept (not the
        ///     minimal DER), which Mono's TLS (BoringSSL) refuses: the certificate then comes without
        ///     its private key (about one key in seventy) and fails the TLS handshake, so such a key
        ///     is made again.
        /// </summary>
        internal static X509Certificate2 Create(string distinguishedName)
        {
            X509Certificate2 certificate;
            do
            {
                certificate = CreateOnce(distinguishedName);
            }
            while (!certificate.HasPrivateKey);

            return certificate;
        }

        private static X509Certificate2 CreateOnce(string distinguishedName)
        {
            using (var key = new RSACryptoServiceProvider(2048))
            {
                var serialNumber = Guid.NewGuid().ToByteArray();
                serialNumber[0] &= 0x7f;
                var builder = new Mono.Security.X509.X509CertificateBuilder(3)
                {
                    SerialNumber = serialNumber,
                    IssuerName = distinguishedName,
                    SubjectName = distinguishedName,
                    NotBefore = DateTime.UtcNow.AddDays(-1),
                    NotAfter = DateTime.UtcNow.AddYears(10),
                    SubjectPublicKey = key,
                    Hash = "SHA256"
                };
                var pfx = new Mono.Security.X509.PKCS12 { Password = "pfx" };
                pfx.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(key)));
                pfx.AddPkcs8ShroudedKeyBag(key);
                return new X509Certificate2(pfx.GetBytes(), "pfx", X509KeyStorageFlags.Exportable);
            }
        }
    }
}
