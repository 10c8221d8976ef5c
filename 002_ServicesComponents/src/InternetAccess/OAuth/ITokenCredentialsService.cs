namespace Services.Components.InternetAccess.OAuth
{
    /// <summary>
    ///     The cloud sign-in token (members the log-in folders call; the cloud issue adds the rest).
    /// </summary>
    public interface ITokenCredentialsService
    {
        /// <summary>Gets whether a readable token is stored.</summary>
        bool HasCredentials { get; }
    }
}
