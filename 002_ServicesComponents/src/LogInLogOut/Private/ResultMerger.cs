using System.Collections.Generic;
using System.Linq;
using Services.Components.DeviceConnection;
using Services.Components.UserAccess;

namespace Services.Components.LogInLogOut.Private
{
    /// <summary>
    /// The Result Merger is used to merges several <see cref="LogInResultForDevice" /> into one <see cref="LogInAttemptResult" />.
    /// </summary>
    /// <remarks>
    /// It is used in the LogInCommandViewModel when there are several devices.
    /// </remarks>
    internal class ResultMerger : IResultMerger
    {
        /// <summary>
        /// Gets the merged log in attempt result.
        /// </summary>
        public LogInAttemptResult GetMergedLogInAttemptResult(IEnumerable<DeviceLogInResult> logInResults)
        {
            // Order sets precedence: any cancellation wins over everything, then any success, then
            // invalid credentials; only when none of these occur, including an empty input, is the
            // result NoContact.
            if (logInResults.Any(result => result.LogInResult == LogInResultForDevice.Canceled))
            {
                return new LogInAttemptResult(LogInResult.Canceled);
            }

            if (logInResults.Any(result => result.LogInResult == LogInResultForDevice.Ok))
            {
                // Only the devices that logged in successfully are passed on, while the access
                // level is taken over all results, including failed ones.
                return new LogInAttemptResult(
                    LogInResult.Ok, GetHighestUserAccessLevel(logInResults), 
                    (from result in logInResults where result.LogInResult == LogInResultForDevice.Ok select result.DeviceConnectionInfo));
            }

            if (logInResults.Any(result => result.LogInResult == LogInResultForDevice.InvalidCredentials))
            {
                return new LogInAttemptResult(LogInResult.InvalidCredentials);
            }

            return new LogInAttemptResult(LogInResult.NoContact);
        }

        /// <summary>
        /// Gets the highest user access level.
        /// </summary>
        private static UserAccessLevel GetHighestUserAccessLevel(IEnumerable<DeviceLogInResult> results)
        {
            // Levels are checked from highest down, so one administrator result gives
            // Administrator for the whole set; anything else defaults to Viewer.
            if (results.Any(result => result.UserAccessLevel == UserAccessLevel.Administrator))
            {
                return UserAccessLevel.Administrator;
            }

            if (results.Any(result => result.UserAccessLevel == UserAccessLevel.Operator))
            {
                return UserAccessLevel.Operator;
            }

            return UserAccessLevel.Viewer;
        }
    }
}
