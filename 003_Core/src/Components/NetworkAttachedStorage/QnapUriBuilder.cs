namespace Core.Components.NetworkAttachedStorage
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// QnapUriBuilder
    /// </summary>
    internal static class QnapUriBuilder
    {
        #region Constant Fields

        /// <summary>
        /// Every base URL ends with '?', which AddStringParam relies on to omit '&amp;' before the
        /// first parameter. The placeholders take host and port.
        /// </summary>
        private const string PrivRequestBaseUrl = "http://{0}:{1}/cgi-bin/priv/privRequest.cgi?";

        private const string GetSidBaseUrl = "http://{0}:{1}/cgi-bin/authLogin.cgi?";

        private const string AddUserBaseUrl = "http://{0}:{1}/cgi-bin/wizReq.cgi?";

        private const string PrivWizardBaseUrl = "http://{0}:{1}/cgi-bin/priv/privWizard.cgi?";

        private const string SysRequestBaseUrl = "http://{0}:{1}/cgi-bin/sys/sysRequest.cgi?";

        private const string AppRequestBaseUrl = "http://{0}:{1}/cgi-bin/application/appRequest.cgi?";

        private const string AdditionalVolumeInfoBaseUrl = "http://{0}:{1}/cgi-bin/disk/device_info.cgi?";

        private const string FileManagerBaseUrl = "http://{0}:{1}/cgi-bin/filemanager/utilRequest.cgi?";

        private const string Sid = "sid";

        private const string SubFunc = "subfunc";

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The build get sid uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="adminUserName">
        /// The admin user name.
        /// </param>
        /// <param name="adminPassword">
        /// The admin password.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildGetSidUri(string address, int port, string adminUserName, string adminPassword)
        {
            // The password is encoded by QnapPasswordEncoder and then percent-escaped. Its '+',
            // '/' and '=' therefore reach the server as %2B, %2F and %3D, so '+' is not read as a
            // space.
            var uri = string.Format(CultureInfo.InvariantCulture, GetSidBaseUrl, address, port);
            uri = AddStringParam(uri, "user", adminUserName);
            uri = AddStringParam(uri, "pwd", QnapPasswordEncoder.EncodePassword(adminPassword));

            return new Uri(uri);
        }

        /// <summary>
        /// The build list users uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildListUsersUri(string address, int port, string sid)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, PrivRequestBaseUrl, address, port);
            uri = AddStringParam(uri, SubFunc, "user");
            uri = AddStringParam(uri, Sid, sid);
            uri = AddIntParam(uri, "getdata", 1);
            uri = AddIntParam(uri, "lower", 0);
            uri = AddIntParam(uri, "upper", 1000);
            uri = AddIntParam(uri, "sort", 0);
            uri = AddIntParam(uri, "refresh", 0);
            uri = AddStringParam(uri, "filter", string.Empty);
            uri = AddIntParam(uri, "type", 0);

            return new Uri(uri);
        }

        /// <summary>
        /// The build add user uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <param name="user">
        /// The user.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildAddUserUri(string address, int port, string sid, NewNasUser user)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, AddUserBaseUrl, address, port);
            // Materialised once so that rw_share_len and the indexed rw_share parameters come from
            // the same snapshot.
            var shareNamesWithReadWriteAccess = user.ShareNamesWithReadWriteAccess.ToList();

            uri = AddStringParam(uri, "wiz_func", "user_create");
            uri = AddStringParam(uri, "action", "add_user");
            uri = AddStringParam(uri, Sid, sid);
            uri = AddStringParam(uri, "a_username", user.UserName);
            // Encoded and then escaped, as in BuildGetSidUri.
            uri = AddStringParam(uri, "a_passwd", QnapPasswordEncoder.EncodePassword(user.Password));
            uri = AddStringParam(uri, "a_description", NewNasUser.Description);
            uri = AddIntParam(uri, "create_priv", 0);
            uri = AddIntParam(uri, "custom_quotasize", user.QuotaSizeMB);
            uri = AddIntParam(uri, "oplocks", 0);
            uri = AddIntParam(uri, "quota_en", 1);
            uri = AddStringParam(uri, "quota_type", "custom");
            // rw_share_len must equal the number of rw_shareN parameters, which are numbered from
            // 0. Example: shares A and B give rw_share_len=2&rw_share0=A&rw_share1=B.
            uri = AddIntParam(uri, "rw_share_len", shareNamesWithReadWriteAccess.Count);
            for (var i = 0; i < shareNamesWithReadWriteAccess.Count; i++)
            {
                uri = AddStringParam(uri, "rw_share" + i.ToString(CultureInfo.InvariantCulture), shareNamesWithReadWriteAccess[i]);
            }

            return new Uri(uri);
        }

        /// <summary>
        /// The build get share info uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <param name="shareName">
        /// The share name.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildGetShareInfoUri(string address, int port, string sid, string shareName)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, PrivWizardBaseUrl, address, port);
            uri = AddStringParam(uri, "wiz_func", "share_property");
            uri = AddStringParam(uri, Sid, sid);
            uri = AddStringParam(uri, "sharename", shareName);

            return new Uri(uri);
        }

        /// <summary>
        /// The build quota and volume information uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildQuotaAndVolumeInformationUri(string address, int port, string sid)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, PrivRequestBaseUrl, address, port);
            uri = AddStringParam(uri, SubFunc, "usr_quota");
            uri = AddStringParam(uri, Sid, sid);
            uri = AddIntParam(uri, "init", 1);

            return new Uri(uri);
        }

        /// <summary>
        /// The build additional volume information uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildAdditionalVolumeInformationUri(string address, int port, string sid)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, AdditionalVolumeInfoBaseUrl, address, port);
            uri = AddStringParam(uri, "todo", "get_all");
            uri = AddStringParam(uri, Sid, sid);

            return new Uri(uri);
        }

        /// <summary>
        /// The build enable quota uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <param name="defaultSizeMB">
        /// The default size MB.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildEnableQuotaUri(string address, int port, string sid, int defaultSizeMB)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, PrivRequestBaseUrl, address, port);
            uri = AddStringParam(uri, SubFunc, "usr_quota");
            uri = AddStringParam(uri, Sid, sid);
            uri = AddIntParam(uri, "apply", 1);
            uri = AddIntParam(uri, "quota_enable", 1);
            uri = AddIntParam(uri, "quota_size", defaultSizeMB);

            return new Uri(uri);
        }

        /// <summary>
        /// The build delete users uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <param name="userNames">
        /// The user names.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildDeleteUsersUri(string address, int port, string sid, IList<string> userNames)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, PrivRequestBaseUrl, address, port);
            uri = AddStringParam(uri, SubFunc, "user");
            uri = AddStringParam(uri, Sid, sid);
            uri = AddIntParam(uri, "apply", 1);
            // del_cnt must match the number of repeated user_list parameters, since each name is
            // sent as its own user_list entry. An empty list sends del_cnt=0 and no user_list.
            uri = AddIntParam(uri, "del_cnt", userNames.Count);
            uri = AddStringParam(uri, "delete_userhome", "false");
            foreach (var userName in userNames)
            {
                uri = AddStringParam(uri, "user_list", userName);
            }

            return new Uri(uri);
        }

        /// <summary>
        /// The build change password uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildChangePasswordUri(string address, int port, string sid, string userName, string password)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, PrivWizardBaseUrl, address, port);
            uri = AddStringParam(uri, "wiz_func", "user_password_edit");
            uri = AddStringParam(uri, Sid, sid);
            uri = AddStringParam(uri, "action", "user_password_edit");
            uri = AddStringParam(uri, "username", userName);
            // Encoded like the login password. old_password is sent empty, together with
            // need_check=no.
            uri = AddStringParam(uri, "password", QnapPasswordEncoder.EncodePassword(password));
            uri = AddStringParam(uri, "old_password", string.Empty);
            uri = AddStringParam(uri, "need_check", "no");

            return new Uri(uri);
        }

        /// <summary>
        /// The build disable recycle bin uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildDisableRecycleBinUri(string address, int port, string sid)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, SysRequestBaseUrl, address, port);
            uri = AddStringParam(uri, SubFunc, "net_recyclebin");
            uri = AddStringParam(uri, "apply", "set_recycle");
            uri = AddStringParam(uri, "recycle_enable", "0");
            uri = AddStringParam(uri, Sid, sid);

            return new Uri(uri);
        }

        /// <summary>
        /// The build disable media library uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildDisableMediaLibraryUri(string address, int port, string sid)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, AppRequestBaseUrl, address, port);
            uri = AddStringParam(uri, SubFunc, "medialib");
            uri = AddStringParam(uri, "apply", "1");
            uri = AddStringParam(uri, "chk_ml", "0");
            uri = AddStringParam(uri, Sid, sid);

            return new Uri(uri);
        }

        /// <summary>
        /// The build delete directory uri.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="port">
        /// The port.
        /// </param>
        /// <param name="sid">
        /// The sid.
        /// </param>
        /// <param name="shareName">
        /// The share name.
        /// </param>
        /// <param name="directoryPath">
        /// The Nas path of the entire directory.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri BuildDeleteDirectoryUri(string address, int port, string sid, string shareName, string directoryPath)
        {
            // Builds an absolute NAS path, inserting '/' only if directoryPath does not already
            // start with one. Example: share "Public" and "data/old" give "/Public/data/old",
            // which splits into path "/Public/data" and file_name "old".
            var path = "/" + shareName;

            if (!directoryPath.StartsWith("/", StringComparison.Ordinal))
            {
                path += "/";
            }

            path += directoryPath;

            // A trailing '/' in directoryPath gives an empty file_name and sends the whole path as
            // path.
            var filename = Path.GetFileName(path);
            // On Windows GetDirectoryName returns backslash separators, so they are turned back
            // into '/'. A null result becomes an empty path.
            var directory = Path.GetDirectoryName(path) ?? string.Empty;
            directory = directory.Replace("\\", "/");

            var uri = string.Format(CultureInfo.InvariantCulture, FileManagerBaseUrl, address, port);
            uri = AddStringParam(uri, "func", "delete");
            // Exactly one entry is deleted per request.
            uri = AddStringParam(uri, "file_total", "1");
            uri = AddStringParam(uri, "path", directory);
            uri = AddStringParam(uri, "file_name", filename);
            uri = AddStringParam(uri, Sid, sid);

            return new Uri(uri);
        }
        #endregion

        #region Methods

        /// <summary>
        /// The add string param.
        /// </summary>
        /// <param name="uri">
        /// The uri.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string AddStringParam(string uri, string name, string value)
        {
            // uri must be non-empty. The '&' separator is added unless the string still ends with
            // '?', so every parameter after the first gets one.
            if (uri[uri.Length - 1] != '?')
            {
                uri += "&";
            }

            uri += name + "=";
            // Values are escaped with EscapeDataString, while names are appended as given. A null
            // value sends "name=" with nothing after it.
            uri += (value != null) ? Uri.EscapeDataString(value) : string.Empty;
            return uri;
        }

        /// <summary>
        /// The add integer param.
        /// </summary>
        /// <param name="uri">
        /// The uri.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string AddIntParam(string uri, string name, int value)
        {
            // Invariant culture makes a negative number use '-' whatever the current culture is.
            return AddStringParam(uri, name, value.ToString(CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
