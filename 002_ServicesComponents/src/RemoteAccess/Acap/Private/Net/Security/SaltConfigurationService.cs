/*
 * Makes a fresh 16-byte salt from a cryptographic random generator on every call and sends it as a
 * Salt request over the open stream. It then reads the single reply, and a non-success reply
 * becomes RemoteAccessSetupException. The salt is neither kept nor returned, so the caller cannot
 * read it back afterwards.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net.Security
{
    using System;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;

    using Services.Components.RemoteAccess.Private;

    /// <summary>
    ///     Sends the add-on 16 random bytes, in base 64, as its salt.
    /// </summary>
    internal class SaltConfigurationService : ISaltConfigurationService
    {
        #region Dependencies

        private readonly IMessageWriter writer;
        private readonly IMessageReader reader;

        #endregion

        public SaltConfigurationService(IMessageWriter writer, IMessageReader reader)
        {
            this.writer = writer;
            this.reader = reader;
        }

        public async Task ConfigureAsync(IStreamWrapper stream, CancellationToken ct)
        {
            Parameter.RequiresNotNull(stream, nameof(stream));

            // 16 random bytes encode to 24 base-64 characters, the last two being "=" padding.
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            await this.writer.WriteAsync(new SetupRequest(AcapRequestType.Salt, Convert.ToBase64String(salt)), stream, ct);
            // Reading the reply right away pairs it with this request, so the next request's read
            // does not take this answer instead of its own.
            if ((await this.reader.ReadAsync(stream, ct)).ResponseCode != ResponseCode.Success)
            {
                throw new RemoteAccessSetupException("An error occured while sending the salt to ACAP");
            }
        }
    }
}
