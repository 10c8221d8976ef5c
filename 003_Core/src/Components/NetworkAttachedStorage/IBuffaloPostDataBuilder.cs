namespace Core.Components.NetworkAttachedStorage
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Builds the address and the JSON-RPC bodies of the Buffalo NAS API.
    /// </summary>
    public interface IBuffaloPostDataBuilder
    {
        /// <summary>The address of the API on the host.</summary>
        Uri BuildApiUri(string address, int port);

        /// <summary>A request any Buffalo answers, with placeholder credentials.</summary>
        string BuildVerifyNasPostData();

        /// <summary>Lists the user accounts.</summary>
        string BuildListUsersPostData(NasCredential adminCredential);

        /// <summary>Lists the volumes.</summary>
        string BuildListVolumesPostData(NasCredential adminCredential);

        /// <summary>Asks for the volume of a share.</summary>
        string BuildGetShareInfoPostData(NasCredential adminCredential, string shareName);

        /// <summary>Adds the user accounts.</summary>
        string BuildAddUsersPostData(NasCredential adminCredential, IEnumerable<NewNasUser> users);

        /// <summary>Modifies the user accounts.</summary>
        string BuildModifyUsersPostData(NasCredential adminCredential, IEnumerable<NewNasUser> users);

        /// <summary>Sets the password of a user account.</summary>
        string BuildChangePasswordPostData(NasCredential adminCredential, string userName, string password);

        /// <summary>Turns the recycle bin of a share off.</summary>
        string BuildDisableRecycleBinPostData(NasCredential adminCredential, string shareName);

        /// <summary>Deletes the user accounts.</summary>
        string BuildDeleteUsersPostData(NasCredential adminCredential, IEnumerable<string> usersToDelete);

        /// <summary>Deletes a folder of a share.</summary>
        string BuildDeleteDirectoryPostData(NasCredential adminCredential, string shareName, string directoryPath);

        /// <summary>The body with every password emptied, for the log.</summary>
        string HidePasswordsFromPostData(string postData);
    }
}
