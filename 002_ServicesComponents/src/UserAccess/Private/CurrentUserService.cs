/*
 * Holds the current user's access level in one mutable field that SetCurrentUser writes, and maps
 * that level to a user name from the matching injected setting. The name is looked up from the
 * setting on every read, so a changed setting value shows up without setting the user again.
 */
using Telvonex.Core.DependencyInjection;
using Services.Components.Cameras;

namespace Services.Components.UserAccess.Private
{
    [SingleInstance]
    internal class CurrentUserService : ICurrentUserService
    {
        private readonly IAdminUserNameSetting adminUserName;
        private readonly IOperatorUserNameSetting operatorUserName;
        private readonly IViewerUserNameSetting viewerUserName;

        public CurrentUserService(IAdminUserNameSetting adminUserName, IOperatorUserNameSetting operatorUserName, IViewerUserNameSetting viewerUserName)
        {
            this.adminUserName = adminUserName;
            this.operatorUserName = operatorUserName;
            this.viewerUserName = viewerUserName;
        }

        public UserAccessLevel CurrentUserAccessLevel => currentUserAccessLevel;

        /// <summary>
        /// Holds the enum's default value until SetCurrentUser is first called.
        /// </summary>
        private UserAccessLevel currentUserAccessLevel;

        public string CurrentUserName
        {
            get
            {
                switch(currentUserAccessLevel)
                {
                    case UserAccessLevel.Administrator:
                        return this.adminUserName.Value;
                    case UserAccessLevel.Operator:
                        return this.operatorUserName.Value;
                    case UserAccessLevel.Viewer:
                        return this.viewerUserName.Value;
                    // Any other level, including a value outside these three cases, yields null,
                    // so callers must handle a missing name.
                    default:
                        return null;
                }
            }
        }

        public void SetCurrentUser(UserAccessLevel userAccessLevel)
        {
            currentUserAccessLevel = userAccessLevel;
        }
    }
}
