// Stand-in for the remote access SDK's host-name signing (Telvonex.RemoteAccess.Signing): a hash of
// the serial number that names the camera's relay host.
namespace Telvonex.RemoteAccess.Signing
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    ///     Computes the hash part of a camera's relay host name.
    /// </summary>
    public interface IHashCalculator
    {
        /// <summary>Gives the hash of the text as lower-case hex.</summary>
        string ComputeHash(string text);
    }

    /// <summary>
    ///     The first eight bytes of the text's SHA-256, as lower-case hex.
    /// </summary>
    public class HashCalculator : IHashCalculator
    {
        public string ComputeHash(string text)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
