/*
 * Carries one camera's log-in outcome together with the connection it was made on and the access
 * level it granted.
 */
namespace Services.Components.LogInLogOut
{
    using Services.Components.DeviceConnection;
    using Services.Components.UserAccess;

    /// <summary>
    ///     The result of a log-in to one camera on one connection.
    /// </summary>
    public class DeviceLogInResult
    {
        /// <summary>
        /// The level defaults to None, which is what the failed results, InvalidCredentials and
        /// NoContact, carry.
        /// </summary>
        public DeviceLogInResult(DeviceConnectionInfo deviceConnectionInfo, LogInResultForDevice logInResult, UserAccessLevel userAccessLevel = UserAccessLevel.None)
        {
            this.DeviceConnectionInfo = deviceConnectionInfo;
            this.LogInResult = logInResult;
            this.UserAccessLevel = userAccessLevel;
        }

        public DeviceConnectionInfo DeviceConnectionInfo { get; private set; }

        public LogInResultForDevice LogInResult { get; private set; }

        public UserAccessLevel UserAccessLevel { get; private set; }
    }
}
