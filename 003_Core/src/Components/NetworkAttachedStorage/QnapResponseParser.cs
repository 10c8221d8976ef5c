namespace Core.Components.NetworkAttachedStorage
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    using Newtonsoft.Json;

    /// <summary>
    /// QnapResponseParser
    /// </summary>
    internal static class QnapResponseParser
    {
        #region Constant Fields

        /// <summary>
        /// Element names looked up in responses. EnableQuotaValue and QuotaEnabledValue name the
        /// same element.
        /// </summary>
        internal static readonly string AuthPassed = "authPassed";

        internal static readonly string AuthSid = "authSid";

        internal static readonly string Cursize = "cursize";

        internal static readonly string EnableQuotaValue = "EnableQuotaValue";

        internal static readonly string EnableRecycleBinStatus = "enable";

        internal static readonly string ErrorValue = "errorValue";

        internal static readonly string FreeSize = "freeSize";

        internal static readonly string Globalinfo = "globalinfo";

        internal static readonly string PasswordChange = "passwordChange";

        internal static readonly string Result = "Result";

        internal static readonly string Row = "row";

        internal static readonly string ShareName = "shareName";

        internal static readonly string ShareUsedMemory = "sizeRaw";

        internal static readonly string SelectedVol = "selectedVol";

        internal static readonly string Success = "success";

        internal static readonly string True = "true";

        internal static readonly string User = "user";

        internal static readonly string UserName = "username";

        internal static readonly string Volume = "volume";

        internal static readonly string VolumeNo = "volno";

        internal static readonly string VolumeInfo = "Volume_Info";

        internal static readonly string VolumeValue = "volumeValue";

        internal static readonly string QuotaSize = "QuotaSize";

        internal static readonly string QuotaUsedSize = "QuotaUsedSize";

        internal static readonly string QuotaEnabledValue = "EnableQuotaValue";
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The parse get sid response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// SID string.
        /// </returns>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        /// <exception cref="NasProtocolException">
        /// Security Id has no value.
        /// </exception>
        public static string ParseGetSidResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            // The authPassed check runs first, so a refused login surfaces as
            // NasAuthenticationException rather than as a missing authSid.
            CheckAuthentication(response);

            var sid = GetKeyValueAsString(GetDocumentRoot(response), AuthSid);
            // A present but blank authSid is a protocol error, not a failed login.
            if (string.IsNullOrWhiteSpace(sid))
            {
                throw new NasProtocolException("Security Id has no value.");
            }

            return sid;
        }

        /// <summary>
        /// The parse list users response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The Core.Components.NetworkAttachedStorage.NasUser.
        /// </returns>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static IEnumerable<NasUser> ParseListUsersResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);

            IList<NasUser> result = new List<NasUser>();

            // Descendants finds user elements at any depth, in document order. A listing with no
            // users gives an empty list.
            var userNodes = GetDocumentRoot(response).Descendants(User);

            foreach (var userNode in userNodes)
            {
                // UserName is required and must be non-blank, or NasUser rejects it. A missing
                // QuotaSize key throws, while QuotaUsedSize may be absent. Either quota gives -1
                // when it is not an integer. Listed users carry no password.
                var userInfo = new NasUser(
                    GetKeyValueAsString(userNode, UserName),
                    null,
                    GetKeyValueAsInt(userNode, QuotaSize, -1),
                    GetKeyValueAsInt(userNode, QuotaUsedSize, -1, false));
                result.Add(userInfo);
            }

            return result;
        }

        /// <summary>
        /// The parse add users response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static void ParseAddUsersResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);
        }

        /// <summary>
        /// The parse get share info response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The <see cref="ShareInfo"/>.
        /// </returns>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static ShareInfo ParseGetShareInfoResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);

            var shareNode = GetDocumentRoot(response);
            return new ShareInfo(GetKeyValueAsString(shareNode, ShareName), GetKeyValueAsString(shareNode, SelectedVol));
        }

        /// <summary>
        /// The parse list volumes response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The IEnumerable Core.Components.NetworkAttachedStorage.VolumeInfo.
        /// </returns>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static IEnumerable<VolumeInfo> ParseListVolumesResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);

            IList<VolumeInfo> result = new List<VolumeInfo>();

            var root = GetDocumentRoot(response);

            var volumeNodes = root.Descendants(Volume);

            foreach (var volumeNode in volumeNodes)
            {
                // A missing freeSize key throws, and a non-integer value becomes -1.
                var freeSize = GetKeyValueAsInt(volumeNode, FreeSize, -1);

                // Negative free sizes are folded to -1. This response has no total size, so
                // TotalSizeMB is always -1 here.
                var volumeInfo = new VolumeInfo(
                    GetKeyValueAsString(volumeNode, VolumeValue),
                    freeSize >= 0 ? freeSize : -1,
                    -1);

                result.Add(volumeInfo);
            }

            return result;
        }

        /// <summary>
        /// The parse additional volume information response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The IEnumerable Core.Components.NetworkAttachedStorage.VolumeInfo.
        /// </returns>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static IEnumerable<VolumeInfo> ParseAdditionalVolumeInformationResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            // This endpoint reports success through a Result element equal to "success" instead of
            // through authPassed.
            CheckVolumeApiAuthentication(response);

            IList<VolumeInfo> result = new List<VolumeInfo>();

            var root = GetDocumentRoot(response);

            // Only the first Volume_Info element is read. If it is absent, that is a protocol
            // error rather than an empty list.
            var globalNode = root.Descendants(VolumeInfo).FirstOrDefault();

            if (globalNode == null)
            {
                throw new NasProtocolException("volume info node not found");
            }

            var volumeNodes = globalNode.Descendants(Row);

            foreach (var volumeNode in volumeNodes)
            {
                // Rows carry a volume number and a current size but no free size, so FreeSizeMB is
                // always -1 here. A missing volno or cursize throws, and a non-integer cursize
                // gives -1.
                var volumeInfo = new VolumeInfo(
                    GetKeyValueAsString(volumeNode, VolumeNo),
                    -1,
                    GetKeyValueAsInt(volumeNode, Cursize, -1));

                result.Add(volumeInfo);
            }

            return result;
        }

        /// <summary>
        /// The parse is quota enabled response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static bool ParseIsQuotaEnabledResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);

            var globalRoot = GetDocumentRoot(response);

            // Anything but a positive integer reads as disabled, including non-numeric text. A
            // missing key throws.
            return GetKeyValueAsInt(globalRoot, QuotaEnabledValue, -1) > 0;
        }

        /// <summary>
        /// The parse enable quota response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// Bool value indicating result.
        /// </returns>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static bool ParseEnableQuotaResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);

            var globalRoot = GetDocumentRoot(response);

            // Reads the same element as the quota-enabled check and returns true only for a
            // positive value.
            return GetKeyValueAsInt(globalRoot, EnableQuotaValue, -1) > 0;
        }

        /// <summary>
        /// The parse delete users response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static void ParseDeleteUsersResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);
        }

        /// <summary>
        /// The parse disable recycle bin response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// True if disabled.
        /// </returns>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static bool ParseDisableRecycleBinResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);

            var globalRoot = GetDocumentRoot(response);

            // The enable element is optional here. A missing or non-numeric value gives -1 and so
            // false; only exactly 0 counts as disabled.
            return GetKeyValueAsInt(globalRoot, EnableRecycleBinStatus, -1, false) == 0;
        }

        /// <summary>
        /// The parse disable Media Library response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static void ParseDisableMediaLibraryResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);
        }

        /// <summary>
        /// The parse change password response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        public static bool ParseChangePasswordResponse(string response)
        {
            Parameter.RequiresNotNull(response, nameof(response));

            CheckAuthentication(response);

            var globalRoot = GetDocumentRoot(response);

            // Zero in passwordChange means success. Any other value returns false, and so does
            // non-numeric text. A missing key throws.
            return GetKeyValueAsInt(globalRoot, PasswordChange, -1) == 0;
        }

        /// <summary>
        /// The parse get auth passed response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        /// <exception cref="NasProtocolException">
        /// Response was invalid
        /// </exception>
        public static bool ParseGetAuthPassedResponse(string response)
        {
            // No authentication check is made here. A missing authPassed key throws
            // NasProtocolException, and a non-positive or non-numeric value returns false.
            var root = GetDocumentRoot(response);

            return GetKeyValueAsInt(root, AuthPassed, -1) > 0;
        }

        /// <summary>
        /// The parse delete directory response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        /// <exception cref="NasProtocolException">
        /// Response was invalid
        /// </exception>
        public static bool ParseDeleteDirectoryResponse(string response)
        {
            // This endpoint answers in JSON. The JSON is wrapped under a "root" element,
            // serialised and re-parsed so the same XML lookups apply. No authentication check is
            // made on this response.
            response = ConvertFromJsonDoc(response).ToString();

            var globalRoot = GetDocumentRoot(response);

            // Ordinal, case-sensitive comparison with lowercase "true", which is the text Json.NET
            // writes for a JSON true.
            return GetKeyValueAsString(globalRoot, Success) == True;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Converts a XML representation from a JSON string
        /// </summary>
        /// <param name="jsonDoc">
        /// The json document.
        /// </param>
        /// <returns>
        /// The <see cref="XDocument"/>.
        /// </returns>
        private static XDocument ConvertFromJsonDoc(string jsonDoc)
        {
            try
            {
                // The "root" name supplies the single document element XML requires when the JSON
                // object has several top-level properties.
                var jsonResponse = JsonConvert.DeserializeXNode(jsonDoc, "root");
                // A null result becomes a protocol error. That exception passes straight out,
                // because the handlers below catch only Json.NET parse failures.
                if (jsonResponse == null)
                {
                    throw new NasProtocolException(string.Format(CultureInfo.InvariantCulture, "Empty response: {0}", jsonDoc));
                }

                return jsonResponse;
            }
            catch (JsonReaderException)
            {
                // Both Json.NET failures become NasProtocolException carrying the raw response
                // text. The original exception is not attached.
                throw new NasProtocolException(string.Format(CultureInfo.InvariantCulture, "Could not parse response." +
                    "Response {0}", jsonDoc));
            }
            catch (JsonSerializationException)
            {
                throw new NasProtocolException(string.Format(CultureInfo.InvariantCulture, "Could not parse response." +
                    "Response {0}", jsonDoc));
            }
        }

        /// <summary>
        /// The parse get auth succeeded.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        /// <exception cref="NasProtocolException">
        /// Response was invalid
        /// </exception>
        private static bool ParseGetAuthSucceeded(string response)
        {
            var root = GetDocumentRoot(response);

            // Exact, case-sensitive match. A missing Result key throws NasProtocolException.
            return GetKeyValueAsString(root, Result) == "success";
        }

        /// <summary>
        /// The parse key.
        /// </summary>
        /// <param name="xmlNode">
        /// The xml node.
        /// </param>
        /// <param name="keyName">
        /// The key pair.
        /// </param>
        /// <param name="errorIfKeyNotExist"> Error If Key Not Exist.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        /// <exception cref="NasProtocolException">
        /// Response was invalid
        /// </exception>
        private static string GetKeyValueAsString(XElement xmlNode, string keyName, bool errorIfKeyNotExist = true)
        {
            // Searches the whole subtree and takes the first match in document order, so an
            // earlier nested element with the same name wins.
            var node = xmlNode.Descendants(keyName).FirstOrDefault();
            if (node == null)
            {
                if (errorIfKeyNotExist)
                {
                    throw new NasProtocolException(string.Format(CultureInfo.InvariantCulture, "Key not found in nas response: {0}", keyName));
                }

                // Never null: a tolerated missing key yields an empty string.
                return string.Empty;
            }

            // If the element holds CDATA, only the first CDATA section is returned. Otherwise
            // Value concatenates all descendant text.
            var cdata = node.DescendantNodes().OfType<XCData>().FirstOrDefault();
            if (cdata != null)
            {
                return cdata.Value;
            }

            return node.Value;
        }

        /// <summary>
        /// The parse key as int.
        /// </summary>
        /// <param name="xmlNode">
        /// The xml node.
        /// </param>
        /// <param name="keyName">
        /// The key pair.
        /// </param>
        /// <param name="defaultValue">
        /// The default value.
        /// </param>
        /// <param name="errorIfKeyNotExist">
        /// The error if key not exist.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        /// <exception cref="NasProtocolException">
        /// Response was invalid
        /// </exception>
        private static int GetKeyValueAsInt(XElement xmlNode, string keyName, int defaultValue, bool errorIfKeyNotExist = true)
        {
            var value = GetKeyValueAsString(xmlNode, keyName, errorIfKeyNotExist);
            int parsed;
            // defaultValue covers unparsable text. It covers a missing key only when
            // errorIfKeyNotExist is false; otherwise the lookup throws first. Example: "12" gives
            // 12, while "" or "1.5" gives the default.
            return value != null && int.TryParse(value, out parsed) ? parsed : defaultValue;
        }

        /// <summary>
        /// The check authentication.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        private static void CheckAuthentication(string response)
        {
            // The full response text is logged before the exception is thrown.
            if (!ParseGetAuthPassedResponse(response))
            {
                Log.Warn("Authentication failed, response was: {0}", response);
                throw new NasAuthenticationException("Authentication failed.");
            }
        }

        /// <summary>
        /// The check volume api authentication.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <exception cref="NasAuthenticationException">
        /// Authentication failed.
        /// </exception>
        private static void CheckVolumeApiAuthentication(string response)
        {
            if (!ParseGetAuthSucceeded(response))
            {
                Log.Warn("Authentication failed, response was: {0}", response);
                throw new NasAuthenticationException("Authentication failed.");
            }
        }

        /// <summary>
        /// The get document root.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <returns>
        /// The <see cref="XElement"/>.
        /// </returns>
        /// <exception cref="NasProtocolException">
        /// Response was invalid
        /// </exception>
        private static XElement GetDocumentRoot(string response)
        {
            try
            {
                // Methods that check authentication call this a second time, so each of their
                // responses is parsed twice. Malformed or empty text raises XmlException, which is
                // mapped below.
                var root = XDocument.Parse(response).Root;
                if (root == null)
                {
                    throw new NasProtocolException("Response was invalid");
                }

                return root;
            }
            catch (XmlException exception)
            {
                // Only the message is kept; the XmlException is not passed on as the inner
                // exception.
                throw new NasProtocolException(exception.Message);
            }
        }
        #endregion
    }
}
