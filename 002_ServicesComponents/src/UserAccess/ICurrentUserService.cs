namespace Services.Components.UserAccess
{
    using Telvonex.Core.DependencyInjection;

    /// <summary>
    ///     The level and camera account name of the logged-in user.
    /// </summary>
    [SingleInstance]
    public interface ICurrentUserService
    {
        /// <summary>Gets the level the last log-in gave.</summary>
        UserAccessLevel CurrentUserAccessLevel { get; }

        /// <summary>Gets the camera account name of that level, or null.</summary>
        string CurrentUserName { get; }

        /// <summary>Sets the level.</summary>
        void SetCurrentUser(UserAccessLevel userAccessLevel);
    }
}
