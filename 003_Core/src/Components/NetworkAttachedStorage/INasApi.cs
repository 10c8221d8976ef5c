namespace Core.Components.NetworkAttachedStorage
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     The HTTP API of one kind of NAS: detection, log-in, user accounts and storage.
    /// </summary>
    public interface INasApi
    {
        /// <summary>Tells whether the host answers this API; a time-out throws a <see cref="WebException" />.</summary>
        Task<bool> VerifyAsync(string host, CancellationToken ct);

        /// <summary>Logs in and gives the token the other calls use.</summary>
        Task<NasDeviceToken> GetNasDeviceTokenAsync(string host, NetworkCredential credentials, CancellationToken ct);

        /// <summary>Gives the volume a share lies on.</summary>
        Task<ShareInfo> GetShareInfoAsync(NasDeviceToken nasDeviceToken, string shareName, CancellationToken ct);

        /// <summary>Lists the user accounts with their quota.</summary>
        Task<IEnumerable<NasUser>> ListUsersAsync(NasDeviceToken nasDeviceToken, CancellationToken ct);

        /// <summary>Adds the user accounts.</summary>
        Task AddUsersAsync(NasDeviceToken nasDeviceToken, IEnumerable<NewNasUser> users, CancellationToken ct);

        /// <summary>Modifies the user accounts.</summary>
        Task ModifyUsersAsync(NasDeviceToken nasDeviceToken, IEnumerable<NewNasUser> users, CancellationToken ct);

        /// <summary>Deletes the user accounts.</summary>
        Task DeleteUsersAsync(NasDeviceToken nasDeviceToken, IEnumerable<string> userNames, CancellationToken ct);

        /// <summary>Deletes a folder of a share with its content.</summary>
        Task<bool> DeleteDirectoryAsync(NasDeviceToken nasDeviceToken, string shareName, string directoryPath, CancellationToken ct);

        /// <summary>Sets the password of a user account.</summary>
        Task<bool> ChangePasswordAsync(NasDeviceToken nasDeviceToken, string userName, string password, CancellationToken ct);

        /// <summary>Lists the volumes with free and total size in MB.</summary>
        Task<IEnumerable<VolumeInfo>> ListVolumesAsync(NasDeviceToken nasDeviceToken, CancellationToken ct);

        /// <summary>Tells whether user quotas are on.</summary>
        Task<bool> IsQuotaEnabledAsync(NasDeviceToken nasDeviceToken, CancellationToken ct);

        /// <summary>Turns user quotas on with a default size in MB.</summary>
        Task<bool> EnableQuotaAsync(NasDeviceToken nasDeviceToken, int defaultSizeMB, CancellationToken ct);

        /// <summary>Turns the recycle bin of a share off.</summary>
        Task<bool> DisableRecycleBinAsync(NasDeviceToken nasDeviceToken, string shareName, CancellationToken ct);

        /// <summary>Turns off the NAS services that would work on the recordings.</summary>
        Task<bool> DisableServicesAsync(NasDeviceToken nasDeviceToken, CancellationToken ct);
    }
}
