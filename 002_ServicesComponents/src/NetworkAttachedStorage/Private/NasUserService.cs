/*
 * Derives each camera's NAS account from its serial number: the user name is "acc" plus the
 * lowercased serial and the recording folder is the uppercased serial. These generated names are
 * matched case-insensitively against the NAS's user list and against the credentials each camera
 * already holds. That matching finds the cameras already set up and the cameras set up by hand,
 * and it decides how the volume's space is split as quota.
 */
namespace Services.Components.NetworkAttachedStorage.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;

    using Core.Components.NetworkAttachedStorage;

    using Telvonex.Core.Contracts;

    /// <summary>
    /// Each camera gets its own NAS user, named after its serial number, and records into a
    /// folder of that serial number on the share; the free space of the volume is shared evenly
    /// as quota between the cameras of the NAS.
    /// </summary>
    internal class NasUserService : INasUserService
    {
        private const string UserNamePrefix = "acc";
        /// <summary>
        /// The set has 57 characters and leaves out l, I, O, 0 and 1.
        /// </summary>
        private const string PasswordCharacters = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int PasswordLength = 16;

        public IEnumerable<NasUser> ExtractCameraUsers(IEnumerable<NasUser> allUsers, IEnumerable<CameraNasInfo> cameraNasInfoToConfigure)
        {
            Parameter.RequiresNotNull(allUsers, "allUsers");
            Parameter.RequiresNotNull(cameraNasInfoToConfigure, "cameraNasInfoToConfigure");

            // Duplicate serials only repeat a name, which does not change the filter below.
            var userNames = cameraNasInfoToConfigure.Select(info => this.CreateUserName(info.CameraSerialNumber)).ToList();
            // Matching ignores case, so a NAS user listed as "ACCAB12" still matches the generated
            // "accab12".
            return allUsers.Where(user => userNames.Contains(user.UserName, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        public string CreateUserName(string cameraSerialNumber)
        {
            Parameter.RequiresNotNullOrWhiteSpace(cameraSerialNumber, "cameraSerialNumber");
            // For example, serial "AB12" gives "accab12".
            return UserNamePrefix + cameraSerialNumber.ToLowerInvariant();
        }

        public string CreatePassword()
        {
            var bytes = new byte[PasswordLength];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            // Each random byte picks a character by remainder. For example, byte 200 gives 200 %
            // 57 = 29, which is the fifth uppercase letter, 'E'.
            return new string(bytes.Select(b => PasswordCharacters[b % PasswordCharacters.Length]).ToArray());
        }

        public bool UserExistsOnCamera(CameraNasInfo cameraNasInfo, string userName, string shareName, NasDeviceToken nasDeviceToken)
        {
            Parameter.RequiresNotNull(cameraNasInfo, "cameraNasInfo");
            Parameter.RequiresNotNull(nasDeviceToken, "nasDeviceToken");

            // A camera with no stored credentials never counts, whatever the user name passed in.
            return cameraNasInfo.NasCredentials != null
                   && string.Equals(cameraNasInfo.NasCredentials.UserName, userName, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(cameraNasInfo.ShareName, shareName, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(cameraNasInfo.Host, nasDeviceToken.Host, StringComparison.OrdinalIgnoreCase);
        }

        public bool CheckIfContainsManuallyConfiguredCameras(IEnumerable<CameraNasInfo> cameraNasInfoList, string host)
        {
            Parameter.RequiresNotNull(cameraNasInfoList, "cameraNasInfoList");

            // The && chain means CreateUserName runs only for cameras with credentials on this
            // host. A camera counts when its stored user name differs from the generated one.
            return cameraNasInfoList.Any(
                info => info.NasCredentials != null
                        && string.Equals(info.Host, host, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(info.NasCredentials.UserName, this.CreateUserName(info.CameraSerialNumber), StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<string> GetCameraSerialsWithExistingNasUsers(IEnumerable<CameraNasInfo> cameraNasInfoList, NasDeviceToken nasDeviceToken, string shareName)
        {
            Parameter.RequiresNotNull(cameraNasInfoList, "cameraNasInfoList");

            // Keeps the cameras that already hold their generated user for this share and host, so
            // they can be skipped or updated.
            return cameraNasInfoList
                .Where(info => this.UserExistsOnCamera(info, this.CreateUserName(info.CameraSerialNumber), shareName, nasDeviceToken))
                .Select(info => info.CameraSerialNumber)
                .ToList();
        }

        /// <summary>
        /// The volume's free space plus what the cameras' own users already use, shared between
        /// the cameras.
        /// </summary>
        public int CalculateDefaultQuotaForUsers(IEnumerable<string> cameraIdsForThisNas, IEnumerable<NasUser> allAccNasUsers, VolumeInfo volumeInfo)
        {
            Parameter.RequiresNotNull(cameraIdsForThisNas, "cameraIdsForThisNas");
            Parameter.RequiresNotNull(allAccNasUsers, "allAccNasUsers");
            Parameter.RequiresNotNull(volumeInfo, "volumeInfo");

            var userNames = cameraIdsForThisNas.Select(this.CreateUserName).ToList();
            // Counts only the space used by these cameras' own users; space used by other users
            // stays out of the split.
            var usedByTheseCameras = allAccNasUsers.Where(user => userNames.Contains(user.UserName, StringComparer.OrdinalIgnoreCase)).Sum(user => user.QuotaUsedSizeMB);
            // For example, 1000 MB free plus 200 MB used over 3 cameras gives 1200 / 3 = 400 MB,
            // with the remainder truncated. With no cameras, the Max keeps the divisor at 1.
            return (volumeInfo.FreeSizeMB + usedByTheseCameras) / Math.Max(1, userNames.Count);
        }

        public string GetCameraRecordingDirectory(string cameraSerialNumber)
        {
            Parameter.RequiresNotNullOrWhiteSpace(cameraSerialNumber, "cameraSerialNumber");
            // For example, serial "ab12" gives folder "AB12".
            return cameraSerialNumber.ToUpperInvariant();
        }
    }
}
