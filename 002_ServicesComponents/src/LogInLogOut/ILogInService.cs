namespace Services.Components.LogInLogOut
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Service logging in.
    /// </summary>
    public interface ILogInService
    {
        /// <summary>
        /// Tries to log in to all reachable devices with the specified password.
        /// </summary>
        /// <param name="password">The password to log in to the cameras with.</param>
        /// <param name="savePassword">Should the password be saved when login is successful.</param>
        /// <param name="ct">Token for handling cancellation.</param>
        /// <returns>Task with logon result.</returns>
        Task<LogInResult> LogInAsync(string password, bool savePassword, CancellationToken ct);
    }
}
