/*
 * Builds the JSON request bodies for a Buffalo NAS HTTP API and the URI they are posted to. Each
 * public builder checks its arguments through Parameter, then hands an admin credential, a method
 * name such as "acc.ListUsers" and optional parameter items to
 * JsonUtilities.BuildJsonMethodPostData. The result is a string, so callers keep it in memory and
 * may pass it through HidePasswordsFromPostData before writing it anywhere. That masking works on
 * the text itself, blanking the value of every "admin_password" and "password" pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Core.Components.NetworkAttachedStorage
{
    class BuffaloPostDataBuilder : IBuffaloPostDataBuilder
    {
        public Uri BuildApiUri(string address, int port)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address);
            string baseUrl = string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/nasapi", address, port);
            return new Uri(baseUrl);
        }

        public string BuildVerifyNasPostData()
        {
            // Placeholder credentials and method are used, so this body carries no real account.
            string postData = JsonUtilities.BuildJsonMethodPostData(new NasCredential("dummy", "dummy"), "acc.dummy");
            Log.Info("Buffalo postdata: {0}", postData);
            return JsonUtilities.BuildJsonMethodPostData(new NasCredential("dummy", "dummy"), "acc.dummy");
        }

        public string BuildListUsersPostData(NasCredential adminCredential)
        {
            // Only the credential's members are checked here, not the credential object itself.
            Parameter.RequiresNotNull(adminCredential.UserName);
            Parameter.RequiresNotNull(adminCredential.Password);
            return JsonUtilities.BuildJsonMethodPostData(adminCredential, "acc.ListUsers");
        }

        public string BuildListVolumesPostData(NasCredential adminCredential)
        {
            Parameter.RequiresNotNull(adminCredential.UserName);
            Parameter.RequiresNotNull(adminCredential.Password);
            return JsonUtilities.BuildJsonMethodPostData(adminCredential, "acc.ListVolumes");
        }

        public string BuildGetShareInfoPostData(NasCredential adminCredential, string shareName)
        {
            Parameter.RequiresNotNull(adminCredential.UserName);
            Parameter.RequiresNotNull(adminCredential.Password);
            Parameter.RequiresNotNullOrWhiteSpace(shareName);
            return JsonUtilities.BuildJsonMethodPostData(adminCredential, "acc.GetShareInfo", new List<JsonParamItem>
            {
                new JsonParamItem("share_name", shareName),
            });
        }

        public string BuildAddUsersPostData(NasCredential adminCredential, IEnumerable<NewNasUser> users)
        {
            Parameter.RequiresNotNull(adminCredential.UserName);
            Parameter.RequiresNotNull(adminCredential.Password);
            Parameter.RequiresNotNull(users);
            // ToList runs the conversion once, so users is enumerated a single time before the
            // body is built.
            IEnumerable<JsonParamItem> userParams = users.Select(u => new JsonParamItem(JsonUtilities.CreateUserAddParams(u))).ToList();
            return JsonUtilities.BuildJsonMethodPostData(adminCredential, "acc.AddUser", new List<JsonParamItem>
            {
                new JsonParamItem("user_list", userParams)
            });
            
        }

        public string BuildModifyUsersPostData(NasCredential adminCredential, IEnumerable<NewNasUser> users)
        {
            Parameter.RequiresNotNull(adminCredential.UserName);
            Parameter.RequiresNotNull(adminCredential.Password);
            Parameter.RequiresNotNull(users);
            IEnumerable<JsonParamItem> userParams = users.Select(u => new JsonParamItem(JsonUtilities.CreateUserModifyParams(u))).ToList();
            return JsonUtilities.BuildJsonMethodPostData(adminCredential, "acc.ModifyUser", new List<JsonParamItem>
            {
                new JsonParamItem("user_list", userParams)
            });

        }

        public string BuildChangePasswordPostData(NasCredential adminCredential, string userName, string password)
        {
            Parameter.RequiresNotNull(adminCredential.UserName);
            Parameter.RequiresNotNull(adminCredential.Password);
            Parameter.RequiresNotNullOrWhiteSpace(userName);
            // Null is rejected, but an empty string passes and is treated at the check below.
            Parameter.RequiresNotNull(password);

            List<JsonParamItem> login_settings = new List<JsonParamItem>()
            {
                new JsonParamItem("target_username", userName)
            };

            // An empty password leaves out the password item, so the request names only
            // target_username.
            if (!String.IsNullOrEmpty(password))
            {
                login_settings.Add(new JsonParamItem("password", password));
            }

            return JsonUtilities.BuildJsonMethodPostData(adminCredential, "acc.ModifyUser", login_settings);
        }

        public string BuildDisableRecycleBinPostData(NasCredential adminCredential, string shareName)
        {
            Parameter.RequiresNotNull(adminCredential.UserName);
            Parameter.RequiresNotNull(adminCredential.Password);
            Parameter.RequiresNotNullOrWhiteSpace(shareName);

            // The share named here gets the numeric value 0 for recycle_bin.
            return JsonUtilities.BuildJsonMethodPostData(adminCredential, "acc.SetRecycleBinInfo", new List<JsonParamItem>()
            {
                new JsonParamItem("share_name", shareName),
                new JsonParamItem("recycle_bin", 0),
            });
        }

        public string BuildDeleteUsersPostData(NasCredential adminCredential, IEnumerable<string> usersToDelete)
        {
            /// POST DATA: acc.DeleteUsers
            Parameter.RequiresNotNull(adminCredential.UserName);
            Parameter.RequiresNotNull(adminCredential.Password);
            Parameter.RequiresNotNull(usersToDelete);
            
            // The names are passed as one "user_names" item, not one item per user.
            return JsonUtilities.BuildJsonMethodPostData(adminCredential, "acc.DeleteUsers", new List<JsonParamItem>
            {
                new JsonParamItem("user_names", usersToDelete),
            });
        }

        public string BuildDeleteDirectoryPostData(NasCredential adminCredential, string shareName, string directoryPath)
        {
            Parameter.RequiresNotNull(adminCredential.UserName);
            Parameter.RequiresNotNull(adminCredential.Password);
            Parameter.RequiresNotNull(shareName);
            Parameter.RequiresNotNull(directoryPath);
            // Joins share and path, turns backslashes into slashes, then collapses doubled
            // slashes. For example, "docs" and "\a\b" become "docs/\a\b", then "docs//a/b", then
            // "docs/a/b".
            string realPath = shareName + "/" + directoryPath;
            realPath = realPath.Replace(@"\", @"/");
            realPath = realPath.Replace("//", @"/");
            return JsonUtilities.BuildJsonMethodPostData(adminCredential, "acc.DeleteFolders", new List<JsonParamItem>
            {
                new JsonParamItem("folders", new List<string>
                {
                    realPath
                })
            });
        }

        public string HidePasswordsFromPostData(string postData)
        {
            // The search pattern includes the opening quote of the key, so the "password" pass
            // does not match inside "admin_password", where an underscore comes before the word.
            postData = ResetParamValue(postData, "admin_password");
            postData = ResetParamValue(postData, "password");
            return postData;
        }

        private static string ResetParamValue(string postData, string paramName)
        {
            // The pattern is the quoted key, a colon and the opening quote of a string value.
            // Matching ignores case, and values that are not quoted strings are left alone.
            int paramPosition = postData.IndexOf(@"""" + paramName + @""":""", StringComparison.OrdinalIgnoreCase);
            while (paramPosition >= 0)
            {
                // Find position of closing double quote
                paramPosition = paramPosition + paramName.Length + 4;
                // The offset of paramName.Length + 4 skips the key's two quotes, the colon and the
                // value's opening quote. For "password":"abc" found at p, it gives p + 12, the
                // index of 'a'. A backslash-escaped quote inside a value would be taken as the
                // closing quote.
                int closingQuotePosition = postData.IndexOf(@"""", paramPosition, StringComparison.OrdinalIgnoreCase);
                // When no closing quote is found, the text is left unchanged and the search below
                // still moves forward from the new position.
                if (closingQuotePosition > 0)
                {
                    // Keeps the text up to the value's start and from the closing quote on, so
                    // "abc" is removed and "password":"" remains.
                    postData = postData.Substring(0, paramPosition) + postData.Substring(closingQuotePosition);
                }

                // Every occurrence is emptied: a request for several users holds several passwords.
                paramPosition = postData.IndexOf(@"""" + paramName + @""":""", paramPosition, StringComparison.OrdinalIgnoreCase);
            }
            // Returns the input unchanged when the key never appears.
            return postData;
        }
    }
}
