// Stand-in for the cloud SDK's device users (Telvonex.Web.Unil, Telvonex.Web.DeviceSignalChannel): a
// camera whose remote-access add-on signed a one-time password gets a token pair of its own in the
// signed-in user's account of the simulated cloud.
namespace Telvonex.Web.DeviceSignalChannel
{
    /// <summary>
    ///     A camera's serial number as the cloud names it.
    /// </summary>
    public class DeviceSerialNumber
    {
        public DeviceSerialNumber(string serialNumber)
        {
            this.Value = serialNumber;
        }

        public string Value { get; private set; }

        public override string ToString()
        {
            return this.Value;
        }
    }
}

namespace Telvonex.Web.Unil
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.DeviceSignalChannel;
    using Telvonex.Web.OAuth;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     What a camera's add-on signed: the one-time password and salt, and its signature.
    /// </summary>
    public class CreateUserParameters
    {
        public CreateUserParameters(DeviceSerialNumber serialNumber, string hash, string password, string salt)
        {
            this.SerialNumber = serialNumber;
            this.Hash = hash;
            this.Password = password;
            this.Salt = salt;
        }

        public DeviceSerialNumber SerialNumber { get; private set; }

        public string Hash { get; private set; }

        public string Password { get; private set; }

        public string Salt { get; private set; }
    }

    /// <summary>
    ///     Creates the cloud user of a camera.
    /// </summary>
    public interface IDeviceUserClient
    {
        /// <summary>Checks the signature and gives the camera's token pair in the user's account.</summary>
        Task<TokenCredentials> CreateUserAsync(CreateUserParameters parameters, X509Certificate2 clientCertificate, TokenCredentials credentials, CancellationToken ct);
    }

    /// <summary>
    ///     The device users of the simulated cloud.
    /// </summary>
    public class DeviceUserClient : IDeviceUserClient
    {
        private readonly ITelvonexWebServiceHostsService hosts;

        public DeviceUserClient(ITelvonexWebServiceHostsService hosts)
        {
            this.hosts = hosts;
        }

        public Task<TokenCredentials> CreateUserAsync(CreateUserParameters parameters, X509Certificate2 clientCertificate, TokenCredentials credentials, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var account = SimulatedCloud.Connect(this.hosts, credentials);
                    if (clientCertificate == null || parameters.Hash != Sign(parameters.SerialNumber.Value, parameters.Password, parameters.Salt))
                    {
                        throw new TelvonexWebProtocolException("The device signature does not match");
                    }

                    lock (account)
                    {
                        var device = new TokenCredentials(Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"), credentials.Client);
                        account.DeviceUsers[parameters.SerialNumber.Value] = device;
                        return device;
                    }
                },
                ct);
        }

        /// <summary>The signature a camera's add-on gives a one-time password: SHA-256 of serial, password and salt, as hex.</summary>
        internal static string Sign(string serialNumber, string password, string salt)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(serialNumber + "\n" + password + "\n" + salt))).Replace("-", string.Empty);
            }
        }
    }
}
