/*
 * Holds the overall outcome of logging in to the cameras: one result, one level and the
 * connections that worked.
 */
namespace Services.Components.LogInLogOut.Private
{
    using System.Collections.Generic;
    using System.Linq;

    using Services.Components.DeviceConnection;
    using Services.Components.UserAccess;

    /// <summary>
    ///     The merged result of a log-in to all cameras: the level and the connections that worked.
    /// </summary>
    internal class LogInAttemptResult
    {
        /// <summary>
        /// Gives the form for failures, with level None and no connections.
        /// </summary>
        public LogInAttemptResult(LogInResult logInResult)
            : this(logInResult, UserAccessLevel.None, Enumerable.Empty<DeviceConnectionInfo>())
        {
        }

        public LogInAttemptResult(LogInResult logInResult, UserAccessLevel userAccessLevel, IEnumerable<DeviceConnectionInfo> deviceConnectionInfos)
        {
            this.LogInResult = logInResult;
            this.UserAccessLevel = userAccessLevel;
            // The ToList runs a lazy query once and keeps its items, so later changes to the
            // source leave this result unchanged. A null source makes ToList throw
            // ArgumentNullException.
            this.DeviceConnectionInfos = deviceConnectionInfos.ToList();
        }

        public LogInResult LogInResult { get; private set; }

        public UserAccessLevel UserAccessLevel { get; private set; }

        public IEnumerable<DeviceConnectionInfo> DeviceConnectionInfos { get; private set; }
    }
}
