namespace Core.Components.NetworkAttachedStorage
{
    using System.Collections.Generic;

    /// <summary>
    ///     Reads the JSON-RPC answers of the Buffalo NAS API; an error answer throws a
    ///     <see cref="NasException" />.
    /// </summary>
    public interface IBuffaloResponseParser
    {
        /// <summary>Tells whether the answer comes from a Buffalo.</summary>
        bool ParseVerifyNasResponse(string response);

        /// <summary>Reads the user accounts.</summary>
        IEnumerable<NasUser> ParseListUsersResponse(string response);

        /// <summary>Checks the answer to adding or modifying users.</summary>
        void ParseAddUsersResponse(string response);

        /// <summary>Reads the volume of the share.</summary>
        ShareInfo ParseGetShareInfoResponse(string response, string shareName);

        /// <summary>Reads the volumes.</summary>
        IEnumerable<VolumeInfo> ParseListVolumesResponse(string response);

        /// <summary>Checks the answer to deleting users.</summary>
        void ParseDeleteUsersResponse(string response);

        /// <summary>Checks the answer to deleting a folder.</summary>
        void ParseDeleteDirectoryResponse(string response);

        /// <summary>Checks the answer to setting a password.</summary>
        void ParseChangePasswordResponse(string response);

        /// <summary>Checks the answer to turning the recycle bin off.</summary>
        void ParseDisableRecycleBinResponse(string response);
    }
}
