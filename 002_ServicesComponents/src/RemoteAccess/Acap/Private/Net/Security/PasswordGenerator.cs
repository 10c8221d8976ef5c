namespace Services.Components.RemoteAccess.Acap.Private.Net.Security
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    ///     A one-time password and its salt, random bytes in base 64.
    /// </summary>
    internal class PasswordGenerator : IPasswordGenerator
    {
        public RemotePassword GeneratePassword()
        {
            return new RemotePassword(RandomText(24), RandomText(16));
        }

        private static string RandomText(int length)
        {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return Convert.ToBase64String(bytes);
        }
    }

    /// <summary>
    ///     A one-time password with its salt; sent to the add-on as "password&amp;salt".
    /// </summary>
    internal class RemotePassword
    {
        public RemotePassword(string password, string salt)
        {
            this.Password = password;
            this.Salt = salt;
        }

        public string Password { get; private set; }

        public string Salt { get; private set; }

        public override string ToString()
        {
            return this.Password + "&" + this.Salt;
        }
    }

    /// <summary>
    ///     The add-on's signature of a one-time password, as the text of its answer.
    /// </summary>
    internal class Signature
    {
        public Signature(IEnumerable<byte> rawMessage)
        {
            this.Hash = Encoding.ASCII.GetString(rawMessage.ToArray());
        }

        public string Hash { get; private set; }
    }
}
