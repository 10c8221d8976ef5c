/*
 * Holds the string constants for a JSON-RPC 2.0 NAS API: the endpoint URL format, the method
 * names, and the property names used in the request envelope and its parameters. JsonUtilities
 * writes the envelope keys from here when it builds a request body.
 */
namespace Core.Components.NetworkAttachedStorage
{
    class BuffaloApiConstants
    {
        public const string NasApiUrl = "http://{0}:{1}/nasapi";

        /// <summary>
        /// Values written as the "method" property of the request.
        /// </summary>
        public const string ListUsersCommand = "acc.ListUsers";
        public const string ListVolumesCommand = "acc.ListVolumes";
        public const string GetShareInfoCommand = "acc.GetShareInfo";
        public const string AddUserCommand = "acc.AddUser";
        public const string ModifyUserCommand = "acc.ModifyUser";
        public const string DeleteUsersCommand = "acc.DeleteUsers";
        public const string DeleteFoldersCommand = "acc.DeleteFolders";
        public const string DisableRecycleBinCommand = "acc.SetRecycleBinInfo";

        /// <summary>
        /// Keys written inside the "params" object for user and share operations.
        /// </summary>
        public const string BuffaloUsername = "username";
        public const string BuffaloPassword = "password";
        public const string BuffaloTargetUsername = "target_username";
        public const string BuffaloDescription = "description";
        public const string BuffaloShareNameWithReadAccess = "share_names_with_read_access";
        public const string BuffaloShareNameWithWriteAccess = "share_names_with_write_access";
        public const string BuffaloQuotaSize = "quota_size";
        public const string BuffaloShareName = "share_name";
        public const string BuffaloRecycleBin = "recycle_bin";


        public const string BuffaloJsonRpc = "jsonrpc";
        /// <summary>
        /// Written as the string "2.0", not a number.
        /// </summary>
        public const string BuffaloJsonVersion = "2.0";
        public const string BuffaloJsonId = "id";
        /// <summary>
        /// Every request carries the same id, "1".
        /// </summary>
        public const string BuffaloJsonIdValue = "1";

        public const string BuffaloMethod = "method";
        public const string BuffaloParams = "params";
        /// <summary>
        /// The admin credentials go inside "params", right after the params object is opened, and
        /// not at the top level.
        /// </summary>
        public const string BuffaloAdminUsername = "admin_username";
        public const string BuffaloAdminPassword = "admin_password";

        /// <summary>
        /// Keys whose values are lists, such as the user names to delete.
        /// </summary>
        public const string BuffaloUsernames = "user_names";
        public const string BuffaloUserList = "user_list";
        public const string BuffaloFolders = "folders";

    }
}
