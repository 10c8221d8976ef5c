/*
 * Ends the session through one shared instance, so SwitchingToSite and HasLoggedOutAtLeastOnce are
 * seen by every user of the service.
 */
namespace Services.Components.LogInLogOut.Private
{
    using System;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;

    using Services.Components.Cameras;
    using Services.Components.Password;
    using Services.Components.Sites;
    using Services.Components.UserAccess;

    /// <summary>
    ///     Tells the listeners, then empties the camera list and forgets the session password and
    ///     the user level.
    /// </summary>
    [SingleInstance]
    internal class LogOutService : ILogOutService
    {
        #region Dependencies

        private readonly ICameraService cameraService;
        private readonly IPasswordService passwordService;
        private readonly ICurrentUserService currentUserService;

        #endregion

        public LogOutService(ICameraService cameraService, IPasswordService passwordService, ICurrentUserService currentUserService)
        {
            Parameter.RequiresNotNull(cameraService, "cameraService");
            Parameter.RequiresNotNull(passwordService, "passwordService");
            Parameter.RequiresNotNull(currentUserService, "currentUserService");
            this.cameraService = cameraService;
            this.passwordService = passwordService;
            this.currentUserService = currentUserService;
        }

        public event EventHandler LoggingOut;

        public bool HasLoggedOutAtLeastOnce { get; private set; }

        public Site SwitchingToSite { get; set; }

        public void LogOut(Site switchingToSite = null)
        {
            Log.Info("LogOut - switching to site: {0}", switchingToSite);
            // Set before the event is raised, so handlers can read which site is being switched
            // to. It stays set after logout until it is set again.
            this.SwitchingToSite = switchingToSite;
            // Listeners run before anything is reset, so they still see the camera list logged in,
            // the persisted password and the current user level. An exception from a handler stops
            // the reset steps that follow.
            this.LoggingOut?.Invoke(this, EventArgs.Empty);

            this.cameraService.IsLoggedIn = false;
            this.passwordService.ResetPersistedPassword();
            this.currentUserService.SetCurrentUser(UserAccessLevel.None);
            // Only ever set to true, and never set back to false.
            this.HasLoggedOutAtLeastOnce = true;
        }
    }
}
