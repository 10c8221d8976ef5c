namespace Services.Components.NetworkAttachedStorage
{
    using System.Collections.Generic;
    using Core.Components.NetworkAttachedStorage;

    /// <summary>
    /// Service handling NAS users.
    /// </summary>
    public interface INasUserService
    {
        /// <summary>
        /// Extracts the camera users out of all users.
        /// </summary>
        /// <param name="allUsers">All users.</param>
        /// <param name="cameraNasInfoToConfigure">The camera NAS information to configure.</param>
        /// <returns>Camera users from all users.</returns>
        IEnumerable<NasUser> ExtractCameraUsers(IEnumerable<NasUser> allUsers, IEnumerable<CameraNasInfo> cameraNasInfoToConfigure);

        /// <summary>
        /// Creates the user name.
        /// </summary>
        /// <param name="cameraSerialNumber">The camera serial number.</param>
        /// <returns>User name to user.</returns>
        string CreateUserName(string cameraSerialNumber);

        /// <summary>
        /// Creates the password.
        /// </summary>
        /// <returns>Password for user.</returns>
        string CreatePassword();

        /// <summary>
        /// Compares new and old NAS configurations to determine if user exist on camera.
        /// </summary>
        /// <param name="cameraNasInfo">The camera NAS information.</param>
        /// <param name="userName">
        /// The account user name.
        /// </param>
        /// <param name="shareName">ACC NAS share name.</param>
        /// <param name="nasDeviceToken">The NAS device token.</param>
        /// <returns>True if user exists on camera; otherwise false.</returns>
        bool UserExistsOnCamera(CameraNasInfo cameraNasInfo, string userName, string shareName, NasDeviceToken nasDeviceToken);
    
        /// <summary>
        /// Determines whether the collection of cameras to configure contain manually configured cameras in NAS.
        /// </summary>
        /// <param name="cameraNasInfoList">Collection of cameras to configure.</param>
        /// <param name="host">The secondary storage address.</param>
        /// <returns>True if collection contains any manually added camera.</returns>
        bool CheckIfContainsManuallyConfiguredCameras(IEnumerable<CameraNasInfo> cameraNasInfoList, string host);

        /// <summary>
        /// Compares new and old NAS configurations to determine if user exist on camera.
        /// </summary>
        /// <param name="cameraNasInfoList">The camera NAS information.</param>
        /// <param name="nasDeviceToken">The NAS device token.</param>
        /// <param name="shareName">The share name.</param>
        /// <returns>Collection of camera serial numbers with existing NAS users</returns>
        IEnumerable<string> GetCameraSerialsWithExistingNasUsers(IEnumerable<CameraNasInfo> cameraNasInfoList, NasDeviceToken nasDeviceToken, string shareName);

        /// <summary>
        /// Calculates the default quota for users.
        /// </summary>
        /// <param name="cameraIdsForThisNas">The camera ids for new NAS.</param>
        /// <param name="allAccNasUsers">All existing NAS users in ACC.</param>
        /// <param name="volumeInfo">The volume information.</param>
        /// <returns>Quota for each user.</returns>
        int CalculateDefaultQuotaForUsers(IEnumerable<string> cameraIdsForThisNas, IEnumerable<NasUser> allAccNasUsers, VolumeInfo volumeInfo);

        /// <summary>
        /// Gets the camera recording directory.
        /// </summary>
        /// <param name="cameraSerialNumber">The camera serial number.</param>
        /// <returns>Camera Directory name.</returns>
        string GetCameraRecordingDirectory(string cameraSerialNumber);
    }
}
