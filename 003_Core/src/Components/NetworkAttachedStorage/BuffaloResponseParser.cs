/*
 * Turns JSON replies from a NAS into results or exceptions. Every public Parse method first passes
 * the reply through GetResult. GetResult converts the JSON to XML under a root element and returns
 * the first result element, or throws an exception chosen from the error code. The list and share
 * methods then read named values from that element through GetKeyValueAsString and
 * GetKeyValueAsInt, which search all descendants. The methods that return nothing only confirm
 * that no error was raised.
 */
namespace Core.Components.NetworkAttachedStorage
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    using Newtonsoft.Json;

    internal class BuffaloResponseParser : IBuffaloResponseParser
    {
        /// <summary>
        /// GetResult maps the two login codes to NasAuthenticationException, the method-not-found
        /// code to MethodNotFoundException, and any other code to NasProtocolException.
        /// </summary>
        private const int ErrorInvalidLogin     = -110;
        private const int ErrorFailedToLogin    = -128;
        private const int ErrorMethodNotFound   = -32601;

        /// <summary>
        /// These names are JSON property names, because converting the reply to XML turns each
        /// property into an element of the same name.
        /// </summary>
        private const string Error = "error";

        private const string ErrorCode = "code";

        private const string ErrorMessage = "message";

        private const string ErrorMessageData = "data";

        private const string Result = "result";

        private const string UserList = "user_list";

        private const string UserName = "username";

        private const string VolumeList = "volume_list";

        private const string VolumeId = "volume_id";

        private const string VolumeFreeSize = "free_size";

        private const string VolumeTotalSize = "total_size";

        private const string QuotaSize = "quota_size";

        private const string QuotaUsedSizes = "quota_used_size";

        private const string QuotaUsedSize = "usage";

        /// <summary>
        /// Returns true when the reply holds a result, or an error with a login or method-not-found
        /// code, so a device that rejects the credentials or the method still counts as a match;
        /// any other error or an unparsable reply gives false, and other exceptions propagate.
        /// </summary>
        public bool ParseVerifyNasResponse(string response)
        {
            Parameter.RequiresNotNull(response, "response");

            try
            {
                GetResult(response);
            }
            catch (NasAuthenticationException)
            {
                return true;
            }
            catch (MethodNotFoundException)
            {
                return true;
            }
            catch (NasProtocolException)
            {
                return false;
            }

            return true;
        }

        public IEnumerable<NasUser> ParseListUsersResponse(string response)
        {
            Parameter.RequiresNotNull(response, "response");

            var result = GetResult(response);

            // Json.NET turns a JSON array into repeated elements named after the property, so each
            // user_list element found is one user.
            var usersElements = result.Descendants(UserList);

            IList<NasUser> users = new List<NasUser>();
            foreach (var e in usersElements)
            {
                // A missing username throws NasProtocolException, and no part of the list is
                // returned.
                var username = GetKeyValueAsString(e, UserName, true);
                // Quota sizes arrive in megabytes and are given on in megabytes, as QNAP gives
                // them; a missing or non-numeric quota yields -1, meaning unknown.
                var reservedSizeMb = GetKeyValueAsInt(e, QuotaSize, -1, false);
                var usedSize = GetUserQoutaUsedSizeMb(e);


                // Reserved sizes of 0 or more pass through unchanged after the long is narrowed to
                // int.
                users.Add(new NasUser(username, null, reservedSizeMb < 0 ? -1 : (int)reservedSizeMb, usedSize));
            }

            return users;
        }

        public void ParseAddUsersResponse(string response)
        {
            Parameter.RequiresNotNull(response, "response");

            // As in the other void Parse methods, success means only that GetResult found a result
            // element; its content is not read.
            GetResult(response);
        }

        public ShareInfo ParseGetShareInfoResponse(string response, string shareName)
        {
            Parameter.RequiresNotNull(response, "response");

            var result = GetResult(response);
            // The share name comes from the caller, not from the reply; a missing volume id throws
            // NasProtocolException.
            return new ShareInfo(shareName, GetKeyValueAsString(result, VolumeId, true));
        }

        public IEnumerable<VolumeInfo> ParseListVolumesResponse(string response)
        {
            Parameter.RequiresNotNull(response, "response");

            var result = GetResult(response);

            var volumesElements = result.Descendants(VolumeList);

            IList<VolumeInfo> volumes = new List<VolumeInfo>();
            foreach (var e in volumesElements)
            {
                var volumeId = GetKeyValueAsString(e, VolumeId, true);
                // Unlike the user quota, these keys are required: a missing free_size or
                // total_size throws, while a non-numeric value falls back to -1.
                var freeSize = GetKeyValueAsInt(e, VolumeFreeSize, -1);
                var totalSize = GetKeyValueAsInt(e, VolumeTotalSize, -1);

                // Sizes are in megabytes; negative means the size was missing or unparsable.
                var freeSizeMb = freeSize >= 0 ? (int)freeSize : -1;
                var totalSizeMb = totalSize >= 0 ? (int)totalSize : -1;

                volumes.Add(new VolumeInfo(volumeId, freeSizeMb, totalSizeMb));
            }

            return volumes;
        }

        public void ParseDeleteUsersResponse(string response)
        {
            Parameter.RequiresNotNull(response, "response");

            GetResult(response);
        }

        public void ParseDeleteDirectoryResponse(string response)
        {
            Parameter.RequiresNotNull(response, "response");

            GetResult(response);
        }

        public void ParseChangePasswordResponse(string response)
        {
            Parameter.RequiresNotNull(response, "response");

            GetResult(response);
        }

        public void ParseDisableRecycleBinResponse(string response)
        {
            Parameter.RequiresNotNull(response, "response");

            GetResult(response);
        }

        /// <summary>
        /// Sums the usage entries in megabytes and returns megabytes, or -1 when there are none.
        /// </summary>
        private static int GetUserQoutaUsedSizeMb(XElement result)
        {
            int userSize = -1;
            // Descendants searches the whole user element, so every quota_used_size entry beneath
            // it counts, not only direct children.
            var quotaUsedSizes = result.Descendants(QuotaUsedSizes);
            if(!quotaUsedSizes.Any())
            {
                return -1;
            }

            long totalUsage = 0;
            foreach (var quotaUsedSize in quotaUsedSizes)
            {
                var quotaSize = GetKeyValueAsInt(quotaUsedSize, QuotaUsedSize, -1, false);
                // A negative value, meaning an unparsable entry, is replaced by the next entry
                // rather than added. For example usages -1, 2048 and 1024 give 3072 MB.
                if (totalUsage > 0)
                {
                    totalUsage += quotaSize;
                }
                else
                {
                    totalUsage = quotaSize;
                }

                // userSize follows the running total after each entry, and a total that is still
                // negative is reported as -1.
                userSize = totalUsage < 0 ? -1 : (int)totalUsage;
            }
            
            return userSize;
        }

        private static XElement GetResult(string response)
        {
            Log.Info("Parsing response: {0}", response);
            XElement root;
            XDocument x;
            try
            {
                // DeserializeXNode wraps the JSON object in an element named root; a null result
                // is reported as an empty response.
                x =  JsonConvert.DeserializeXNode(response, "root");
                if (x == null)
                {
                    throw new NasProtocolException(string.Format(CultureInfo.InvariantCulture, "Empty response: {0}", response));
                    
                }
                // The reply is converted a second time here, and its Root is the element searched
                // below.
                root = JsonConvert.DeserializeXNode(response, "root").Root;

            }
            catch (JsonReaderException)
            {
                // Malformed JSON and JSON that cannot be mapped to XML both become
                // NasProtocolException carrying the raw reply.
                throw new NasProtocolException(
                    string.Format(CultureInfo.InvariantCulture, "Could not parse response.Response {0}", response));
            }
            catch (JsonSerializationException)
            {
                throw new NasProtocolException(
                    string.Format(CultureInfo.InvariantCulture, "Could not parse response.Response {0}", response));
            }

            if (root == null)
            {
                throw new NasProtocolException("Root unexpectedely not found!");
            }

            // A result anywhere in the tree wins over an error, so a reply carrying both is
            // treated as success.
            var result = root.Descendants(Result).FirstOrDefault();

            if (result != null)
            {
                return result;
            }

            var error = root.Descendants(Error).FirstOrDefault();
            if (error == null)
            {
                throw new NasProtocolException("Neither result nor error message found!");
            }

            // The message key is required, or the missing-key exception replaces the device error;
            // data is optional, and Trim drops the separator's trailing space, so message Bad with
            // no data gives "Bad.".
            var message = (GetKeyValueAsString(error, ErrorMessage) + ". " + GetKeyValueAsString(error, ErrorMessageData, false)).Trim();
            // A missing code throws, and a non-numeric code becomes 0, which falls to the default
            // branch.
            var code = (int)GetKeyValueAsInt(error, ErrorCode, 0);
            switch (code)
            {
                case ErrorInvalidLogin:
                case ErrorFailedToLogin:
                    throw new NasAuthenticationException(message);
                case ErrorMethodNotFound:
                    throw new MethodNotFoundException();
                default:
                    throw new NasProtocolException(message);
            }
        }

        /// <summary>
        /// Takes the first element of that name at any depth below xmlNode, in document order, so a
        /// same-named key in a nested object can be picked up if it comes first.
        /// </summary>
        private static string GetKeyValueAsString(XElement xmlNode, string keyName, bool errorIfKeyNotExist = true)
        {
            var element = xmlNode.Descendants(keyName).FirstOrDefault();
            if (element == null)
            {
                if (errorIfKeyNotExist)
                {
                    throw new NasProtocolException(string.Format(CultureInfo.InvariantCulture, "Key not found in nas response: {0}", keyName));
                }

                // Optional keys yield an empty string, which GetKeyValueAsInt turns into its
                // default.
                return string.Empty;
            }

            // CDATA text is returned alone when present; otherwise Value joins the text of all
            // descendants.
            var cDataValue = element.DescendantNodes().OfType<XCData>().FirstOrDefault();
            if (cDataValue != null)
            {
                return cDataValue.Value;
            }

            return element.Value;
        }

        /// <summary>
        /// Parses as long so values beyond the int range still parse; callers narrow the result to
        /// int.
        /// </summary>
        private static long GetKeyValueAsInt(XElement xmlNode, string keyName, int defaultValue, bool errorIfKeyNotExist = true)
        {
            var strValue = GetKeyValueAsString(xmlNode, keyName, errorIfKeyNotExist);

            long intValue;
            if (strValue != null && long.TryParse(strValue, out intValue))
            {
                return intValue;
            }

            // Empty or non-numeric text gives the default; for example "12.5" gives the default,
            // because long.TryParse rejects a decimal point.
            return defaultValue;
        }

        /// <summary>
        /// Being private, this type can be caught by name only inside this parser; elsewhere it
        /// surfaces as a NasProtocolException.
        /// </summary>
        private class MethodNotFoundException : NasProtocolException
        {
            public MethodNotFoundException(string message = null, Exception innerException = null)
                : base(message, innerException)
            {
            }
        }
    }
}
