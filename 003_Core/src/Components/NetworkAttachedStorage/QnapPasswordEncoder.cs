/*
 * Turns a password into Base64 text for the QNAP request URIs, taking three characters at a time,
 * splitting their 24 bits into four 6-bit alphabet indices and padding a short last group with
 * "=".
 */
namespace Core.Components.NetworkAttachedStorage
{
    /// <summary>
    /// Class QnapPasswordEncoder
    /// </summary>
    internal static class QnapPasswordEncoder
    {
        #region Constant Fields

        /// <summary>
        /// Standard Base64 alphabet; each symbol's position is the 6-bit value it stands for.
        /// </summary>
        private const string EzEncodeChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Encode String.
        /// </summary>
        /// <param name="password">
        /// Input string.
        /// </param>
        /// <returns>
        /// Encode password string.
        /// </returns>
        public static string EncodePassword(string password)
        {
            var len = password.Length;
            var i = 0;
            var outString = string.Empty;

            while (i < len)
            {
                // Each character contributes only its low 8 bits.
                var val1 = (byte)(password[i++] & 0xff);
                // One character left gives two symbols plus "==", e.g. "A" (65) gives indices 16
                // and 16, so "QQ==".
                if (i == len)
                {
                    outString = outString + EzEncodeChars[val1 >> 2];
                    outString = outString + EzEncodeChars[(val1 & 0x3) << 4];
                    outString += "==";
                    break;
                }

                var val2 = (byte)password[i++];
                // Two characters left give three symbols plus one "=".
                if (i == len)
                {
                    outString = outString + EzEncodeChars[val1 >> 2];
                    outString = outString + EzEncodeChars[((val1 & 0x3) << 4) | ((val2 & 0xF0) >> 4)];
                    outString = outString + EzEncodeChars[(val2 & 0xF) << 2];
                    outString += "=";
                    break;
                }

                // A full group of three gives four symbols without padding; empty input returns an
                // empty string.
                var val3 = (byte)password[i++];
                outString = outString + EzEncodeChars[val1 >> 2];
                outString = outString + EzEncodeChars[((val1 & 0x3) << 4) | ((val2 & 0xF0) >> 4)];
                outString = outString + EzEncodeChars[((val2 & 0xF) << 2) | ((val3 & 0xC0) >> 6)];
                outString = outString + EzEncodeChars[val3 & 0x3F];
            }

            return outString;
        }
        #endregion
    }
}
