namespace Core.Components.NetworkAttachedStorage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    using Core.Net;

    /// <summary>
    /// The nas api.
    /// </summary>
    public class QnapNasApi : IQnapNasApi, INasApi
    {
        /// <summary>
        /// The default api port.
        /// </summary>
        private const int DefaultApiPort = 8080;

        /// <summary>
        /// The web task client.
        /// </summary>
        private readonly IWebTaskClient webTaskClient;

        /// <summary>
        /// The task client timeout.
        /// </summary>
        private readonly TimeSpan taskClientTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Initializes a new instance of the <see cref="QnapNasApi"/> class.
        /// </summary>
        /// <param name="webTaskClient">
        /// The web task client.
        /// </param>
        public QnapNasApi(IWebTaskClient webTaskClient)
        {
            this.webTaskClient = webTaskClient;
        }

        /// <summary>
        /// The verify.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<bool> VerifyAsync(string host, CancellationToken ct)
        {
            // Empty or whitespace host names are rejected here, whereas the token request below
            // only rejects null.
            Parameter.RequiresNotNullOrWhiteSpace(host);

            Log.Info("Verifying if the host: {0}:{1} is a Qnap.", host, DefaultApiPort);

            // No user name or password is sent. The check depends only on whether the reply parses
            // as an auth-passed response.
            var uri = QnapUriBuilder.BuildGetSidUri(host, DefaultApiPort, string.Empty, string.Empty);
            // Declared outside the try block so the NasException handler can log the reply that
            // failed to parse.
            string response = string.Empty;
            try
            {
                response = await this.webTaskClient.GetStringAsync(uri, ct);
                // The return value is ignored. A reply of the wrong shape surfaces as NasException
                // and gives false.
                QnapResponseParser.ParseGetAuthPassedResponse(response);
            }
            catch (WebException exception)
            {
                // Timeouts are told apart only by the exception message text. They are rethrown so
                // the caller can tell "no answer yet" from "not a Qnap". Any other WebException
                // counts as a negative result.
                if (exception.Message.Contains("Timeout"))
                {
                    Log.Debug("Timeout when communicating with NAS: {0}", exception);
                    throw;                    
                }

                Log.Debug("Not a QNAP one click Nas. {0}", exception);
                return false;
            }
            catch (NasException)
            {
                Log.Debug("Not a QNAP one click Nas. Nas response: " + response);
                return false;
            }

            Log.Info("Verified successfully {0}:{1} is a Qnap", host, DefaultApiPort);

            return true;
        }

        /// <summary>
        /// The get nas device token.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="credentials">
        /// The credentials.
        /// </param>
        /// <param name="ct">
        /// The task.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public async Task<NasDeviceToken> GetNasDeviceTokenAsync(string host, NetworkCredential credentials, CancellationToken ct)
        {
            // Only null is rejected; an empty host or user name still sends a request.
            Parameter.RequiresNotNull(host);
            Parameter.RequiresNotNull(credentials);

            Log.Info("Getting NasDeviceToken for {0}:{1}", host, DefaultApiPort);

            var uri = QnapUriBuilder.BuildGetSidUri(host, DefaultApiPort, credentials.UserName, credentials.Password);
            var response = await this.webTaskClient.GetStringAsync(uri, ct);
            var sid = QnapResponseParser.ParseGetSidResponse(response);

            Log.Info("Got NasDeviceToken successfully.");
            // The token fixes the port at DefaultApiPort, and every later call reads host and port
            // back from it.
            return new NasDeviceToken(host, DefaultApiPort, sid);
        }

        /// <summary>
        /// The get share info.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="shareName">
        /// The share name.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<ShareInfo> GetShareInfoAsync(NasDeviceToken nasDeviceToken, string shareName, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);
            Parameter.RequiresNotNull(shareName);

            Log.Info("Getting ShareInfo for share:{0}", shareName);

            // The token is expected to hold the string sid from GetNasDeviceTokenAsync. A Token of
            // any other type makes this cast throw.
            var token = (string)nasDeviceToken.Token;
            var uri = QnapUriBuilder.BuildGetShareInfoUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token, shareName);
            var response = await this.webTaskClient.GetStringAsync(uri, ct);
            Log.Info("Got ShareInfo response.");

            return QnapResponseParser.ParseGetShareInfoResponse(response);
        }

        /// <summary>
        /// The list users.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<IEnumerable<NasUser>> ListUsersAsync(NasDeviceToken nasDeviceToken, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);

            Log.Info("Listing users");

            var token = (string)nasDeviceToken.Token;
            var uri = QnapUriBuilder.BuildListUsersUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token);
            // Listing users passes the 60-second timeout, while most other calls use the client's
            // own default.
            var response = await this.webTaskClient.GetStringAsync(uri, ct, this.taskClientTimeout);
            Log.Info("Got list users response.");

            return QnapResponseParser.ParseListUsersResponse(response);
        }

        /// <summary>
        /// The add user async.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="users">
        /// The users.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task AddUsersAsync(NasDeviceToken nasDeviceToken, IEnumerable<NewNasUser> users, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);

            // A null users sequence throws here. Users are sent one request each, in order. A
            // failed request or a failed parameter check stops the loop, and users already added
            // stay on the NAS.
            foreach (var user in users)
            {
                // Each user is checked just before its own request, so an invalid entry is only
                // found after every user ahead of it has been sent.
                Parameter.RequiresNotNullOrWhiteSpace(user.UserName);
                Parameter.RequiresNotNull(user.Password);
                Parameter.RequiresNotNull(user.ShareNamesWithReadWriteAccess);
                // The quota must be at least 1 MB; zero and negative values are rejected before
                // any request is made.
                Parameter.Requires(user.QuotaSizeMB > 0);

                Log.Info("Adding user with username: {0} and quota: {1}", user.UserName, user.QuotaSizeMB);

                var token = (string)nasDeviceToken.Token;

                var uri = QnapUriBuilder.BuildAddUserUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token, user);
                var response = await this.webTaskClient.GetStringAsync(uri, ct);
                Log.Info("Got add user response, user: {0}", user.UserName);

                // The parsed result is not used, so a failed add can only stop the loop by
                // throwing from the parser.
                QnapResponseParser.ParseAddUsersResponse(response);
            }
        }

        /// <summary>
        /// The modify users async.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="users">
        /// The users.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task ModifyUsersAsync(NasDeviceToken nasDeviceToken, IEnumerable<NewNasUser> users, CancellationToken ct)
        {
            // Modification goes through the add path unchanged. The same checks and the same add
            // request apply, one request per user.
            await this.AddUsersAsync(nasDeviceToken, users, ct);
        }

        /// <summary>
        /// The delete user async.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="userNames">
        /// The user names.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task DeleteUsersAsync(NasDeviceToken nasDeviceToken, IEnumerable<string> userNames, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);
            Parameter.RequiresNotNull(userNames);

            Log.Info("Deleting users");

            var token = (string)nasDeviceToken.Token;

            // All names travel in a single request. The sequence is enumerated once here, and an
            // empty list still sends a request.
            var fullUri = QnapUriBuilder.BuildDeleteUsersUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token, userNames.ToList());
            // Uses the 60-second timeout, like listing users.
            var fullResponse = await this.webTaskClient.GetStringAsync(fullUri, ct, this.taskClientTimeout);
            // The whole reply is written to the info log.
            Log.Info("Got delete users response: {0}", fullResponse);

            QnapResponseParser.ParseDeleteUsersResponse(fullResponse);
        }

        /// <summary>
        /// The delete directory.
        /// Deletes a directory recursively in a nas share.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="shareName">
        /// The share name.
        /// </param>
        /// <param name="directoryPath">
        /// The directory path.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<bool> DeleteDirectoryAsync(NasDeviceToken nasDeviceToken, string shareName, string directoryPath, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);
            Parameter.RequiresNotNull(shareName);
            Parameter.RequiresNotNull(directoryPath);

            Log.Info("Deleting directory");

            var token = (string)nasDeviceToken.Token;

            // Only a failure to build the URI is turned into false. Network errors and parser
            // failures from the request below still propagate.
            Uri uri;
            try
            {
                uri = QnapUriBuilder.BuildDeleteDirectoryUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token, shareName, directoryPath);
            }
            catch (UriFormatException uriFormatException)
            {
                // A path or share name that cannot form a valid URI ends here without contacting
                // the NAS.
                Log.Warn("The uri for deleting a directory on the Qnap NAS is broken.", uriFormatException);
                return false;
            }            

            var response = await this.webTaskClient.GetStringAsync(uri, ct);
            Log.Info("Got delete directory response: {0}", response);

            return QnapResponseParser.ParseDeleteDirectoryResponse(response);
        }

        /// <summary>
        /// The change password async.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<bool> ChangePasswordAsync(NasDeviceToken nasDeviceToken, string userName, string password, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);
            Parameter.RequiresNotNull(userName);
            Parameter.RequiresNotNull(password);

            Log.Info("Changing password");

            var token = (string)nasDeviceToken.Token;

            var uri = QnapUriBuilder.BuildChangePasswordUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token, userName, password);
            var response = await this.webTaskClient.GetStringAsync(uri, ct);
            Log.Info("Got change password response");

            return QnapResponseParser.ParseChangePasswordResponse(response);
        }

        /// <summary>
        /// The list volumes.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<IEnumerable<VolumeInfo>> ListVolumesAsync(NasDeviceToken nasDeviceToken, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);

            var token = (string)nasDeviceToken.Token;

            Log.Info("Listing volumes");

            // First of two requests. This reply supplies the volume ids and free sizes; the second
            // reply supplies the total sizes, and the two are joined by id.
            var uri = QnapUriBuilder.BuildQuotaAndVolumeInformationUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token);
            var response = await this.webTaskClient.GetStringAsync(uri, ct);
            Log.Info("Got list volumeinfo response.");

            var volumeInfoList = QnapResponseParser.ParseListVolumesResponse(response);

            Log.Info("Listing additional volume info");

            uri = QnapUriBuilder.BuildAdditionalVolumeInformationUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token);
            response = await this.webTaskClient.GetStringAsync(uri, ct);
            Log.Info("Got list additional volume info response.");

            var additionalVolumeInfoList = QnapResponseParser.ParseAdditionalVolumeInformationResponse(response);

            var mergedVolumeInfoList = GetMergedVolumeInfo(volumeInfoList, additionalVolumeInfoList);

            // Guess at the unit: if any single volume's free size is below its total divided by
            // 1024, every volume's free size is taken as GB. Example: total 2,000,000 MB and free
            // 1,500 gives 1,500 < 1,953, so the value is treated as GB.
            if (IsFreeSizeReportedInGb(mergedVolumeInfoList))
            {
                // Multiplies every free size by 1024, so the 1,500 from the example becomes
                // 1,536,000 MB. Total sizes are left as they are.
                mergedVolumeInfoList = UpdateFreeSizeReportedFromGbToMb(mergedVolumeInfoList);
            }

            return mergedVolumeInfoList;
        }

        /// <summary>
        /// The is quota enabled.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<bool> IsQuotaEnabledAsync(NasDeviceToken nasDeviceToken, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);

            Log.Info("Get if quota is enabled.");

            var token = (string)nasDeviceToken.Token;

            // Same request as the first call in ListVolumesAsync; this method reads only the quota
            // flag from the reply.
            var uri = QnapUriBuilder.BuildQuotaAndVolumeInformationUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token);
            var response = await this.webTaskClient.GetStringAsync(uri, ct);
            Log.Info("Got if quota is enabled response");

            return QnapResponseParser.ParseIsQuotaEnabledResponse(response);
        }

        /// <summary>
        /// The enable quota async.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="defaultSizeMB">
        /// The default size mB.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<bool> EnableQuotaAsync(NasDeviceToken nasDeviceToken, int defaultSizeMB, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);
            // The default quota must be at least 1 MB.
            Parameter.Requires(defaultSizeMB > 0);

            Log.Info("Enable quota with defaultsize: {0}.", defaultSizeMB);

            var token = (string)nasDeviceToken.Token;

            var uri = QnapUriBuilder.BuildEnableQuotaUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token, defaultSizeMB);
            var response = await this.webTaskClient.GetStringAsync(uri, ct);
            Log.Info("Got enable quota response");

            return QnapResponseParser.ParseEnableQuotaResponse(response);
        }

        /// <summary>
        /// The disable recycle bin async.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="shareName">
        /// The share name.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<bool> DisableRecycleBinAsync(NasDeviceToken nasDeviceToken, string shareName, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);

            Log.Info("Disabling recycle bin.");

            var token = (string)nasDeviceToken.Token;

            var uri = QnapUriBuilder.BuildDisableRecycleBinUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token);

            // Only WebException is mapped to false; exceptions thrown by the parser reach the
            // caller.
            try
            {
                var response = await this.webTaskClient.GetStringAsync(uri, ct);
                return QnapResponseParser.ParseDisableRecycleBinResponse(response);
            }
            catch (WebException webException)
            {
                Log.Warn("Failed to disable recycle bin. {0}", webException);
                return false;
            }
        }

        /// <summary>
        /// The disable services async.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<bool> DisableServicesAsync(NasDeviceToken nasDeviceToken, CancellationToken ct)
        {
            // Disabling services currently means only disabling the media library; its result is
            // returned as is.
            return await this.DisableMediaLibraryAsync(nasDeviceToken, ct);
        }

        /// <summary>
        /// The merge volume infos.
        /// </summary>
        /// <param name="volumeInfoList">
        /// The volume info list.
        /// </param>
        /// <param name="additionalVolumeInfoList">
        /// The additional volume info list.
        /// </param>
        private static IEnumerable<VolumeInfo> GetMergedVolumeInfo(IEnumerable<VolumeInfo> volumeInfoList, IEnumerable<VolumeInfo> additionalVolumeInfoList)
        {
            // Cross join filtered on VolumeId: free size comes from the first list and total size
            // from the second. A volume missing from either list is dropped, and a VolumeId that
            // appears twice in both yields one entry per pair (2 × 2 = 4). Cost grows with the
            // product of the two list sizes.
            return volumeInfoList
                .SelectMany(
                    volumeInfo => additionalVolumeInfoList,
                    (volumeInfo, additionalVolumeInfo) => new { volumeInfo, additionalVolumeInfo })
                .Where(a => a.volumeInfo.VolumeId == a.additionalVolumeInfo.VolumeId)
                .Select(a => new VolumeInfo(a.volumeInfo.VolumeId, a.volumeInfo.FreeSizeMB, a.additionalVolumeInfo.TotalSizeMB))
                .ToList();
        }

        /// <summary>
        /// The is free size reported in gb.
        /// </summary>
        /// <param name="volumes">
        /// The volumes.
        /// </param>
        private static bool IsFreeSizeReportedInGb(IEnumerable<VolumeInfo> volumes)
        {
            // conclusion from trial and error; as there is no Setting in the API that says so
            return volumes.Any(volume => volume.FreeSizeMB < (volume.TotalSizeMB / 1024));
        }

        /// <summary>
        /// The update free size reported from gb to mb.
        /// </summary>
        /// <param name="volumes">
        /// The volumes.
        /// </param>
        private static IEnumerable<VolumeInfo> UpdateFreeSizeReportedFromGbToMb(IEnumerable<VolumeInfo> volumes)
        {
            // conclusion from trial and error; as there is no Setting in the API that says so
            return volumes.Select(volume => new VolumeInfo(volume.VolumeId, volume.FreeSizeMB * 1024, volume.TotalSizeMB)).ToList();
        }

        /// <summary>
        /// The disable media library async.
        /// </summary>
        /// <param name="nasDeviceToken">
        /// The nas device token.
        /// </param>
        /// <param name="ct">
        /// The ct.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task<bool> DisableMediaLibraryAsync(NasDeviceToken nasDeviceToken, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasDeviceToken);

            Log.Info("Disabling media library.");

            var token = (string)nasDeviceToken.Token;

            // Disable media library service
            var disableMediaLibraryUri = QnapUriBuilder.BuildDisableMediaLibraryUri(nasDeviceToken.Host, nasDeviceToken.ApiPort, token);
            // A WebException gives false; parser exceptions propagate.
            try
            {
                var response = await
                    this.webTaskClient.GetStringAsync(disableMediaLibraryUri, ct);

                // The parsed value is ignored. Success means the request completed and the parser
                // did not throw.
                QnapResponseParser.ParseDisableMediaLibraryResponse(response);
                return true;
            }
            catch (WebException webException)
            {
                Log.Warn("Failed to disable media library. {0}", webException);
                return false;
            }
        }
    }
}
