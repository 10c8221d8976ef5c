using Telvonex.Core.Contracts;
using Core.Components.Settings;

namespace Services.Components.Password
{
    /// <summary>
    /// Holds the password either in settings, protected for the current Windows user, or only in
    /// memory for this session.
    /// </summary>
    public class PasswordService : IPasswordService
    {
        private readonly IPasswordSetting storedPassword;
        private readonly IStringProtector stringProtector;

        public PasswordService(IPasswordSetting storedPassword, IStringProtector stringProtector)
        {
            Parameter.RequiresNotNull(storedPassword, "storedPassword");
            Parameter.RequiresNotNull(stringProtector, "stringProtector");

            this.storedPassword = storedPassword;
            this.stringProtector = stringProtector;
            PersistedPassword = string.Empty;
        }

        public string Password
        {
            // Reading this with SavePassword set decrypts the stored value on every call; an empty
            // or undecryptable value yields null.
            get
            {
                //returns password from settings when option to store password is selected
                return storedPassword.Value.SavePassword ? stringProtector.UnprotectWithCurrentUser(storedPassword.Value.Password) : PersistedPassword;
            }
        }

        public bool SavePassword
        {
            get { return storedPassword.Value.SavePassword; }

        }

        /// <summary>
        /// Password that is only persisted during runtime and if SavePassword option is false
        /// </summary>
        private string PersistedPassword { get; set; }

        /// <summary>
        /// Stores password to ReadWriteSetting
        /// </summary>
        /// <param name="password">Password to store</param>
        /// <param name="savePassword">store password to settings</param>
        public void SetPassword(string password, bool savePassword)
        {
            // Skips the write when nothing changed, so an unchanged password is not re-encrypted
            // and the setting is not rewritten.
            if (password != Password || savePassword != SavePassword)
            {
                //stores password even if option is set to false, so getter can get password only for current session in that case
                PersistedPassword = password;

                // The protected text is produced only when saving; otherwise an empty string
                // replaces any previously stored ciphertext.
                var newPassword = new PasswordSerializable
                {
                    SavePassword = savePassword,
                    Password = savePassword ? stringProtector.ProtectWithCurrentUser(password) : string.Empty
                };
                // Assigning a new object, not mutating the old one, is what hands the change to
                // the setting.
                storedPassword.Value = newPassword;
            }
        }

        /// <summary>
        /// Clears only the in-memory copy; a password saved to settings is still returned by
        /// Password.
        /// </summary>
        public void ResetPersistedPassword()
        {
            PersistedPassword = string.Empty;
        }
    }
}
