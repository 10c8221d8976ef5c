namespace Services.Components.UserAccess
{
    /// <summary>
    ///     The state of one account on a camera, as the account service reads it.
    /// </summary>
    public class AccountInfo : UserAccount
    {
        /// <summary>An account that exists (with default password and no PTZ) or not.</summary>
        public AccountInfo(bool userExists)
            : base(userExists ? AccountExist.Yes : AccountExist.No, false, false)
        {
        }

        /// <summary>An existing account.</summary>
        public AccountInfo(bool hasPassword, bool hasPtz)
            : base(AccountExist.Yes, hasPassword, hasPtz)
        {
        }
    }

    /// <summary>
    ///     The operator and viewer accounts of a camera, or a failure to read them.
    /// </summary>
    public class AccountStatesResult : UserAccounts
    {
        public AccountStatesResult(AccountInfo operatorAccount, AccountInfo viewerAccount)
            : base(operatorAccount, viewerAccount)
        {
        }

        public AccountStatesResult(bool isFailure)
            : base(null, null)
        {
            this.IsFailure = isFailure;
        }

        public bool IsFailure { get; private set; }
    }
}
