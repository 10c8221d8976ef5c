namespace Core.Components.NetworkAttachedStorage
{
    using Telvonex.Core.Contracts;

    /// <summary>
    /// Nas user account information class.
    /// </summary>
    public class NasUser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NasUser" /> class.
        /// </summary>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="quotaSizeMB">
        /// The quota size MB.
        /// </param>
        /// <param name="quotaUsedSizeMB">
        /// The quota used size MB.
        /// </param>
        public NasUser(string userName, string password, int quotaSizeMB, int quotaUsedSizeMB)
        {
            // Only the user name is validated. Password may be null, as it is for users read from
            // a listing. The quota fields are stored unchecked, and the response parser passes -1
            // when a quota value is absent or not an integer.
            Parameter.RequiresNotNullOrWhiteSpace(userName, nameof(userName));

            this.UserName = userName;
            this.Password = password;
            this.QuotaSizeMB = quotaSizeMB;
            this.QuotaUsedSizeMB = quotaUsedSizeMB;
        }

        /// <summary>
        /// Gets User Name.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets Password.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets Quota Size MB.
        /// </summary>
        public int QuotaSizeMB { get; private set; }

        /// <summary>
        /// Gets Quota Used Size MB.
        /// </summary>
        public int QuotaUsedSizeMB { get; private set; }
    }
}
