namespace Services.Components.Password
{
    using Telvonex.Core.DependencyInjection;

    /// <summary>
    ///     The password of the logged-in site, kept for the session or saved protected; one shared
    ///     instance, so the session copy is the same for every caller.
    /// </summary>
    [SingleInstance]
    public interface IPasswordService
    {
        /// <summary>Gets the password, or null when a saved one cannot be read.</summary>
        string Password { get; }

        /// <summary>Gets whether the password is saved.</summary>
        bool SavePassword { get; }

        /// <summary>Keeps the password, saving it protected when asked.</summary>
        void SetPassword(string password, bool savePassword);

        /// <summary>Forgets the session copy of the password.</summary>
        void ResetPersistedPassword();
    }

    /// <summary>
    ///     Protects text with DPAPI for the current user or the local computer.
    /// </summary>
    public interface IStringProtector
    {
        /// <summary>Gives the protected text as Base64, or null.</summary>
        string ProtectWithCurrentUser(string unprotectedText);

        /// <summary>Gives the protected text as Base64, or null.</summary>
        string ProtectWithLocalComputer(string unprotectedText);

        /// <summary>Gives the text back, or null.</summary>
        string UnprotectWithCurrentUser(string protectedText);

        /// <summary>Gives the text back, or null.</summary>
        string UnprotectWithLocalComputer(string protectedText);
    }
}
