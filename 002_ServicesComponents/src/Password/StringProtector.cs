/*
 * Encrypts and decrypts strings with Windows DPAPI (ProtectedData), scoped either to the current
 * user or to the local machine, and passes the ciphertext around as Base64 text. The four public
 * methods only choose a DataProtectionScope and forward to one of two private helpers. Text is
 * converted to and from bytes as UTF-16 (Encoding.Unicode), so a value must be unprotected with
 * the same scope it was protected with. Cryptographic failures are logged and returned as null
 * rather than thrown.
 */
using Telvonex.Core.Logging;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Services.Components.Password
{
    public class StringProtector : IStringProtector
    {
        public string ProtectWithCurrentUser(string unprotectedText)
        {
            // encrypt and encode string
            return ProtectString(unprotectedText, DataProtectionScope.CurrentUser);
        }

        public string ProtectWithLocalComputer(string unprotectedText)
        {
            // encrypt and encode string
            return ProtectString(unprotectedText, DataProtectionScope.LocalMachine);
        }   

        public string UnprotectWithCurrentUser(string protectedText)
        {
            // decode and decrypt string
            return UnprotectString(protectedText, DataProtectionScope.CurrentUser);
        }

        public string UnprotectWithLocalComputer(string protectedText)
        {
            // decode and decrypt string
            return UnprotectString(protectedText, DataProtectionScope.LocalMachine);
        }

        private static string UnprotectString(string protectedText, DataProtectionScope scope)
        {
            // Null and empty input both return null, never an empty string.
            if (string.IsNullOrEmpty(protectedText))
            {
                return null;
            }

            try
            {
                // The steps are Base64 decode, DPAPI decrypt with no extra entropy, then UTF-16
                // decode. A FormatException from invalid Base64 is not caught here and reaches the
                // caller.
                return Encoding.Unicode.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, scope));
            }
            catch (CryptographicException e)
            {
                Log.Error("Could not unprotect string {0}", e);
                return null;
            }
        }

        private static string ProtectString(string unprotectedText, DataProtectionScope scope)
        {
            // Only null returns early. An empty string still goes through Protect, unlike in
            // UnprotectString.
            if (unprotectedText == null)
            {
                return null;
            }

            try
            {
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(unprotectedText), null, scope));
            }
            catch (CryptographicException e)
            {
                Log.Error("Could not protect string {0}", e);
                return null;
            }
        }
    }
}
