/*
 * An immutable record of an account's existence state and two flags, all set once in the
 * constructor and exposed only through read-only properties.
 */
namespace Services.Components.UserAccess
{
    public class UserAccount
    {
        private readonly AccountExist accountExist;
        private readonly bool hasPassword;
        private readonly bool canUsePtz;

        public UserAccount(AccountExist accountExist, bool hasPassword, bool canUsePtz)
        {
            this.accountExist = accountExist;
            this.hasPassword = hasPassword;
            this.canUsePtz = canUsePtz;
        }

        public bool CanUsePtz => canUsePtz;
        public bool HasPassword => hasPassword;
        public AccountExist AccountExist => accountExist;
    }
}
