namespace Services.Components.NetworkAttachedStorage
{
    using System.Collections.Generic;

    using Telvonex.Core.Contracts;

    using CoreNas = Core.Components.NetworkAttachedStorage;

    /// <summary>
    /// Class for users used by the cameras.
    /// </summary>
    public class CameraNasUser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraNasUser"/> class.
        /// </summary>
        /// <param name="cameraSerialNumber">
        /// The camera serial number.
        /// </param>
        /// <param name="userName">
        /// Name of the user.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="quotaSizeMB">
        /// The quota size in MB.
        /// </param>
        /// <param name="quotaUsedMB">
        /// The quota used in MB.
        /// </param>
        /// <param name="isExistingUser">
        /// The is Existing User.
        /// </param>
        /// <param name="shareNamesWithReadWriteAccess">
        /// The share Names With Read Write Access.
        /// </param>
        public CameraNasUser(
            string cameraSerialNumber,
            string userName,
            string password,
            int quotaSizeMB,
            int quotaUsedMB,
            bool isExistingUser,
            IEnumerable<string> shareNamesWithReadWriteAccess)
        {
            // Serial number and user name are required; the password and the share list are
            // accepted as given, including null.
            Parameter.RequiresNotNullOrWhiteSpace(cameraSerialNumber);
            Parameter.RequiresNotNullOrWhiteSpace(userName);
            this.CameraSerialNumber = cameraSerialNumber;
            this.UserName = userName;
            this.Password = password;
            this.QuotaSizeMB = quotaSizeMB;
            this.QuotaUsedMB = quotaUsedMB;
            this.IsExistingUser = isExistingUser;
            this.ShareNamesWithReadWriteAccess = shareNamesWithReadWriteAccess;
            // Every new user starts as Unknown; the status is the only settable property and is
            // meant to be updated as configuration proceeds.
            this.UserConfigurationStatus = UserConfigurationStatus.Unknown;
        }

        /// <summary>
        /// Gets the serial number of the camera.
        /// </summary>
        public string CameraSerialNumber { get; private set; }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets the quota size in MB.
        /// </summary>
        public int QuotaSizeMB { get; private set; }

        /// <summary>
        /// Gets the quota used in MB.
        /// </summary>
        public int QuotaUsedMB { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is existing user.
        /// </summary>
        public bool IsExistingUser { get; private set; }

        /// <summary>
        /// Gets the shareNames with different access rights.
        /// </summary>
        public IEnumerable<string> ShareNamesWithReadWriteAccess { get; private set; }

        /// <summary>
        /// Gets or sets the user configuration status.
        /// </summary>
        public UserConfigurationStatus UserConfigurationStatus { get; set; }

        /// <summary>
        /// Converts to a new network attached storage user. Used when configuring a Nas with users.
        /// </summary>
        /// <returns>
        /// Returns a new created network attached storage user.
        /// </returns>
        public CoreNas.NewNasUser ToNewNasUser()
        {
            return new CoreNas.NewNasUser(
                this.UserName,
                this.Password,
                this.QuotaSizeMB,
                this.ShareNamesWithReadWriteAccess);
        }
    }
}
