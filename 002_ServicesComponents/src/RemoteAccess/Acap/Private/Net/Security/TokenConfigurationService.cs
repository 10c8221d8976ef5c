/*
 * Configures the ACAP on a camera with token credentials through one ordered exchange on a single
 * stream. A generated password is sent to the device, and the device's reply becomes a signature.
 * That signature and the password go with the client certificate to the credentials resolver. The
 * token and secret it returns are then written back to the device. Each step needs the previous
 * step's output, so the calls run strictly in sequence. A non-success reply at either device step
 * throws RemoteAccessSetupException.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net.Security
{
    using System.Globalization;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;

    using Telvonex.Core.Contracts;
    using Telvonex.Web.OAuth;
    using Telvonex.Web.Unil;

    using Services.Components.RemoteAccess.Acap.Private.Net.Security.OAuth;
    using System.Threading.Tasks;

    using Core.Components.Device;

    using Services.Components.RemoteAccess.Private;

    internal class TokenConfigurationService : ITokenConfigurationService
    {
        private readonly IMessageWriter writer;

        private readonly IMessageReader reader;

        private readonly IPasswordGenerator passwordGenerator;

        private readonly IOAuthCredentialsResolver credentialsResolver;

        public TokenConfigurationService(
            IMessageWriter writer,
            IMessageReader reader,
            IPasswordGenerator passwordGenerator,
            IOAuthCredentialsResolver credentialsResolver)
        {
            this.writer = writer;
            this.reader = reader;
            this.passwordGenerator = passwordGenerator;
            this.credentialsResolver = credentialsResolver;
        }

        #region Implementation of ITokenConfigurationService

        /// <summary>
        /// Only the certificate and stream are checked for null here; cameraSerial is used
        /// unchecked when it is converted to a string for the resolver.
        /// </summary>
        public async Task ConfigureAsync(
            DeviceSerialNumber cameraSerial, IStreamWrapper stream, X509Certificate2 clientCertificate, CancellationToken ct)
        {
            Parameter.RequiresNotNull(clientCertificate);
            Parameter.RequiresNotNull(stream);

            // A new password is generated on every call, so each configuration run gets its own
            // signature and credentials.
            var password = this.passwordGenerator.GeneratePassword();

            var sig = await this.SendPasswordAsync(stream, ct, password);

            var deviceCredentials = await this.GetDeviceCredentialsAsync(password, sig, cameraSerial, clientCertificate, ct);

            var response = await this.SendDeviceCredentialsAsync(stream, ct, deviceCredentials);

            // Signals failure with no inner exception, so the device's reply is not carried in the
            // exception.
            if (response.ResponseCode != ResponseCode.Success)
            {
                throw new RemoteAccessSetupException("An error occured while writing token credentials to ACAP", null);
            }
        }

        private async Task<SetupResponse> SendDeviceCredentialsAsync(
            IStreamWrapper stream, CancellationToken ct, OAuthCredentials credentials)
        {
            // Joins token and secret with an ampersand, e.g. token "abc" and secret "xyz" give
            // "abc&xyz"; invariant culture keeps the result independent of the thread's culture.
            var deviceCredentials = string.Format(
                CultureInfo.InvariantCulture,
                "{0}&{1}",
                credentials.Token,
                credentials.Secret);

            await this.writer.WriteAsync(CreateCredentialsRequest(deviceCredentials), stream, ct);

            // The reply is returned unchecked; ConfigureAsync inspects its code.
            return await this.reader.ReadAsync(stream, ct);
        }

        private static SetupRequest CreateCredentialsRequest(string deviceCredentials)
        {
            return new SetupRequest(AcapRequestType.SetDeviceCredentials, deviceCredentials);
        }

        private async Task<Signature> SendPasswordAsync(
            IStreamWrapper stream, CancellationToken ct, RemotePassword password)
        {
            // The request message is the password's ToString output, so that method decides
            // exactly what the device receives.
            var req = CreateSignatureRequest(password);

            await this.writer.WriteAsync(req, stream, ct);

            SetupResponse response = await this.reader.ReadAsync(stream, ct);

            if (response.ResponseCode != ResponseCode.Success)
            {
                throw new RemoteAccessSetupException("An error occured while sending password to ACAP", null);
            }

            // The raw reply bytes are wrapped as the signature only after the success check
            // passes.
            return new Signature(response.RawMessage);
        }

        private async Task<OAuthCredentials> GetDeviceCredentialsAsync(
            RemotePassword password, 
            Signature signature, 
            DeviceSerialNumber cameraSerial, 
            X509Certificate2 clientCertificate,
            CancellationToken ct)
        {
            // The camera serial crosses into the web library's own serial type through its string
            // form; the signature hash, password and salt travel together to the resolver.
            var param = new CreateUserParameters(
                new Telvonex.Web.DeviceSignalChannel.DeviceSerialNumber(cameraSerial.ToString()), 
                signature.Hash,
                password.Password,
                password.Salt);

            return await this.credentialsResolver.GetOAuthCredentialsAsync(param, clientCertificate, ct);
        }

        private static SetupRequest CreateSignatureRequest(RemotePassword password)
        {
            return new SetupRequest(AcapRequestType.Signature, password.ToString());
        }

        #endregion
    }
}
