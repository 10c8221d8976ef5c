namespace Services.Components.InternetAccess.User
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for the user service.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Gets the the user account info.
        /// </summary>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>Task with the user account info</returns>
        Task<UserAccountInfo> GetUserAccountInfoAsync(CancellationToken ct);
    }
}
