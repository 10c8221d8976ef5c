namespace Services.Components.LogInLogOut.Private
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for the service merging login results for specific device connection together to one.
    /// </summary>
    internal interface IResultMerger
    {
        /// <summary>
        /// Merges together log in results for a specific device connection to one result.
        /// </summary>
        /// <param name="logInResults">The results to merge together.</param>
        /// <returns>The merged result.</returns>
        LogInAttemptResult GetMergedLogInAttemptResult(IEnumerable<DeviceLogInResult> logInResults);
    }
}
