/*
 * Drives a Buffalo NAS through a JSON-over-HTTP API. Each request-making operation has the
 * post-data builder make the URI and body, posts them with the web task client using the device
 * credentials, and hands the reply text to the response parser, which turns it into a result.
 * VerifyAsync probes a bare host. GetNasDeviceTokenAsync makes no request; it packs host, port and
 * credentials into the NasDeviceToken that every later call needs. The credentials travel twice:
 * as HTTP credentials and inside the body as a NasCredential. Wherever a body is logged it first
 * goes through HidePasswordsFromPostData, and most replies are logged as received.
 */
#region Import
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Newtonsoft.Json.Linq;
#endregion

namespace Core.Components.NetworkAttachedStorage {
    public class BuffaloNasApi : IBuffaloNasApi {
        private const string ContentTypeJson = "application/json";
        /// <summary>
        /// Every API URI uses this port, both in VerifyAsync and through the token that
        /// GetNasDeviceTokenAsync creates.
        /// </summary>
        private const int DefaultApiPort = 80;
        /// <summary>
        /// These spans go as the extra last argument of PostStringAsync for add/modify, delete and
        /// change-password requests; every other request leaves it out and gets the client's own
        /// default.
        /// </summary>
        private static readonly TimeSpan AddUserModifyUserTimeSpan = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan DeleteUsersTimeSpan = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan ChangePasswordTimeSpan = TimeSpan.FromSeconds(40);

        /// <summary>
        /// The three collaborators are the only state; the class keeps nothing between calls, so
        /// each call rebuilds its URI and body from the token.
        /// </summary>
        private readonly Net.IWebTaskClient webTaskClient;
        private readonly IBuffaloPostDataBuilder buffaloPostDataBuilder;
        private readonly IBuffaloResponseParser buffaloResponseParser;

        /// <summary>
        /// Stores the collaborators as given, with no null checks.
        /// </summary>
        public BuffaloNasApi(Net.IWebTaskClient webTaskClient,
            IBuffaloPostDataBuilder buffaloPostDataBuilder,
            IBuffaloResponseParser buffaloResponseParser) {
            this.webTaskClient = webTaskClient;
            this.buffaloPostDataBuilder = buffaloPostDataBuilder;
            this.buffaloResponseParser = buffaloResponseParser;
        }

        public async Task<bool> VerifyAsync(string host, CancellationToken ct) {
            Parameter.RequiresNotNull(host, "host");

            Log.Info("Verifying if the host: {0}:{1} is a Buffalo", host, DefaultApiPort);
            var hostUri = buffaloPostDataBuilder.BuildApiUri(host, DefaultApiPort);
            var postData = buffaloPostDataBuilder.BuildVerifyNasPostData();

            string response;
            try {
                // The probe sends fixed placeholder credentials instead of caller-supplied ones,
                // so any account-level outcome depends only on how the device answers them.
                response = await webTaskClient.PostStringAsync(hostUri, postData,
                    new NetworkCredential("dummy", "dummy"),
                    ContentTypeJson, ct);
            }
            catch (WebException ex) {
                // A timeout is recognised only by the text "Timeout" in the exception message; it
                // is rethrown so the caller sees an unreachable host rather than a plain "not a
                // Buffalo" answer.
                if (ex.Message.Contains("Timeout")) {
                    Log.Debug("Timeout when communicating with NAS: {0}", ex);
                    throw;
                }

                // Any other WebException, such as an error status or refused connection, is
                // treated as "not this kind of NAS" and yields false.
                Log.Debug("Not a Buffalo one click NAS.", ex);
                return false;
            }

            // Whether the host counts as verified is decided solely by the parser reading the
            // reply text.
            var isVerified = buffaloResponseParser.ParseVerifyNasResponse(response);
            if (isVerified)
                Log.Info("Verified successfully {0}:{1} is a Buffalo", host, DefaultApiPort);

            return isVerified;
        }

        public Task<NasDeviceToken> GetNasDeviceTokenAsync(string host, NetworkCredential credentials, CancellationToken ct) {
            Parameter.RequiresNotNullOrWhiteSpace(host);
            Parameter.RequiresNotNull(credentials);
            Log.Info("Got nas device token for host: {0}", host);
            // No request is made; the task is already complete, and the token's Token holds the
            // NetworkCredential that later calls cast back.
            return TaskBuilder.FromResult(new NasDeviceToken(host, DefaultApiPort, credentials));
        }

        public async Task<ShareInfo> GetShareInfoAsync(NasDeviceToken nasDeviceToken, string shareName, CancellationToken ct) {
            Parameter.RequiresNotNull(nasDeviceToken);
            Parameter.RequiresNotNull(shareName);
            Log.Info("Getting ShareInfo for share:{0}", shareName);

            // The cast assumes the token came from GetNasDeviceTokenAsync; a token holding any
            // other object type throws InvalidCastException here.
            var credentials = (NetworkCredential)nasDeviceToken.Token;
            var hostUri = buffaloPostDataBuilder.BuildApiUri(nasDeviceToken.Host, nasDeviceToken.ApiPort);
            var postData = buffaloPostDataBuilder.BuildGetShareInfoPostData(new NasCredential(credentials.UserName, credentials.Password), shareName);
            Log.Info("Sending get share info command: {0}", buffaloPostDataBuilder.HidePasswordsFromPostData(postData));

            var response = await webTaskClient.PostStringAsync(hostUri, postData, credentials, ContentTypeJson, ct);
            Log.Info("Got ShareInfo response.");

            // The share name is passed again so the parser can pick that share out of the reply.
            return buffaloResponseParser.ParseGetShareInfoResponse(response, shareName);
        }


        public async Task<IEnumerable<NasUser>> ListUsersAsync(NasDeviceToken nasDeviceToken, CancellationToken ct) {
            Parameter.RequiresNotNull(nasDeviceToken);
            Log.Info("Listing users");

            var credentials = (NetworkCredential)nasDeviceToken.Token;
            var hostUri = buffaloPostDataBuilder.BuildApiUri(nasDeviceToken.Host, nasDeviceToken.ApiPort);
            var postData = buffaloPostDataBuilder.BuildListUsersPostData(new NasCredential(credentials.UserName, credentials.Password));

            Log.Info("Sending list users command: {0}", buffaloPostDataBuilder.HidePasswordsFromPostData(postData));
            var response = await webTaskClient.PostStringAsync(hostUri, postData, credentials, ContentTypeJson, ct);
            // Unlike the request body, the reply is logged unfiltered.
            Log.Info("Got list users response: {0}", response);

            return buffaloResponseParser.ParseListUsersResponse(response);
        }

        public async Task AddUsersAsync(NasDeviceToken nasDeviceToken, IEnumerable<NewNasUser> users, CancellationToken ct) {
            Parameter.RequiresNotNull(nasDeviceToken);
            // All entries are validated before anything is sent, so one bad entry throws and no
            // user is added. The sequence is enumerated here, by Any and by the builder, so a lazy
            // sequence runs each time.
            foreach (var user in users) {
                Parameter.RequiresNotNullOrWhiteSpace(user.UserName);
                Parameter.RequiresNotNull(user.Password);
                Parameter.RequiresNotNull(user.ShareNamesWithReadWriteAccess);
                // A quota of 0 MB or less is rejected; 1 MB is the smallest value accepted.
                Parameter.Requires(user.QuotaSizeMB > 0);
                Log.Info("Adding user with username: {0} and quota: {1}", user.UserName, user.QuotaSizeMB);
            }

            // An empty list passes validation and returns without contacting the device.
            if (!users.Any())
                return;

            var credentials = (NetworkCredential)nasDeviceToken.Token;
            var hostUri = buffaloPostDataBuilder.BuildApiUri(nasDeviceToken.Host, nasDeviceToken.ApiPort);
            var postData = buffaloPostDataBuilder.BuildAddUsersPostData(new NasCredential(credentials.UserName, credentials.Password), users);
            Log.Info("Sending add users command: {0}", buffaloPostDataBuilder.HidePasswordsFromPostData(postData));
            var response = await webTaskClient.PostStringAsync(hostUri, postData, credentials, ContentTypeJson, ct, AddUserModifyUserTimeSpan);
            Log.Info("Got add users response: {0}", response);

            // Nothing is returned; only what the parser does with the reply, such as throwing,
            // reaches the caller.
            buffaloResponseParser.ParseAddUsersResponse(response);
        }

        public async Task ModifyUsersAsync(NasDeviceToken nasDeviceToken, IEnumerable<NewNasUser> users, CancellationToken ct) {
            Parameter.RequiresNotNull(nasDeviceToken);
            // Same checks and order as AddUsersAsync: every entry is validated before any request
            // is sent.
            foreach (var user in users) {
                Parameter.RequiresNotNullOrWhiteSpace(user.UserName);
                Parameter.RequiresNotNull(user.Password);
                Parameter.RequiresNotNull(user.ShareNamesWithReadWriteAccess);
                Parameter.Requires(user.QuotaSizeMB > 0);
                Log.Info("Modifying user with username: {0} and quota: {1}", user.UserName, user.QuotaSizeMB);
            }

            // An empty list ends the call without a request.
            if (!users.Any())
                return;

            var credentials = (NetworkCredential)nasDeviceToken.Token;
            var hostUri = buffaloPostDataBuilder.BuildApiUri(nasDeviceToken.Host, nasDeviceToken.ApiPort);
            var postData = buffaloPostDataBuilder.BuildModifyUsersPostData(new NasCredential(credentials.UserName, credentials.Password), users);
            Log.Info("Sending modify users command: {0}", buffaloPostDataBuilder.HidePasswordsFromPostData(postData));
            var response = await webTaskClient.PostStringAsync(hostUri, postData, credentials, ContentTypeJson, ct, AddUserModifyUserTimeSpan);
            Log.Info("Got modify users response: {0}", response);

            // The reply is checked with the same parser method that AddUsersAsync uses.
            buffaloResponseParser.ParseAddUsersResponse(response);
        }

        public async Task DeleteUsersAsync(NasDeviceToken nasDeviceToken, IEnumerable<string> userNames, CancellationToken ct) {
            Parameter.RequiresNotNull(nasDeviceToken);
            // There is no empty-list shortcut here, so an empty list still sends a delete request.
            Parameter.RequiresNotNull(userNames);
            Log.Info("Deleting users!", string.Join(",", userNames.ToArray()));

            var credentials = (NetworkCredential)nasDeviceToken.Token;
            var hostUri = buffaloPostDataBuilder.BuildApiUri(nasDeviceToken.Host, nasDeviceToken.ApiPort);
            var postData = buffaloPostDataBuilder.BuildDeleteUsersPostData(new NasCredential(credentials.UserName, credentials.Password), userNames);
            Log.Info("Sending delete users command: {0}", buffaloPostDataBuilder.HidePasswordsFromPostData(postData));
            var response = await webTaskClient.PostStringAsync(hostUri, postData, credentials, ContentTypeJson, ct, DeleteUsersTimeSpan);
            Log.Info("Got delete users response: {0}", response);

            buffaloResponseParser.ParseDeleteUsersResponse(response);
        }

        public async Task<bool> DeleteDirectoryAsync(NasDeviceToken nasDeviceToken, string shareName, string directoryPath, CancellationToken ct) {
            Parameter.RequiresNotNull(nasDeviceToken);
            Parameter.RequiresNotNullOrWhiteSpace(shareName);
            Parameter.RequiresNotNullOrWhiteSpace(directoryPath);
            // The second placeholder receives the directory path; the words "directoryPath,"
            // appear literally in the logged text.
            Log.Info("Deleting directory! Share: {0}, Directory: directoryPath, {1}", shareName, directoryPath);

            var credentials = (NetworkCredential)nasDeviceToken.Token;
            var hostUri = buffaloPostDataBuilder.BuildApiUri(nasDeviceToken.Host, nasDeviceToken.ApiPort);
            var postData = buffaloPostDataBuilder.BuildDeleteDirectoryPostData(new NasCredential(credentials.UserName, credentials.Password), shareName, directoryPath);
            // The body is never logged and the client's default request time applies.
            var response = await webTaskClient.PostStringAsync(hostUri, postData, credentials, ContentTypeJson, ct);
            Log.Info("Got delete directory response: {0}", response);

            // Only a NasProtocolException from parsing becomes false; network errors and other
            // exceptions still propagate to the caller.
            try {
                buffaloResponseParser.ParseDeleteDirectoryResponse(response);
                return true;
            }
            catch (NasProtocolException protocolException) {
                Log.Warn("Could not delete directory: ", protocolException.Message);
                return false;
            }
        }

        /// <summary>
        /// A password that is null is rejected, but an empty string is passed on to the builder.
        /// </summary>
        public async Task<bool> ChangePasswordAsync(NasDeviceToken nasDeviceToken, string userName, string password, CancellationToken ct) {
            Parameter.RequiresNotNull(nasDeviceToken);
            Parameter.RequiresNotNull(userName);
            Parameter.RequiresNotNull(password);
            Log.Info("Changing password.", userName);

            var credentials = (NetworkCredential)nasDeviceToken.Token;
            var hostUri = buffaloPostDataBuilder.BuildApiUri(nasDeviceToken.Host, nasDeviceToken.ApiPort);
            var postData = buffaloPostDataBuilder.BuildChangePasswordPostData(new NasCredential(credentials.UserName, credentials.Password), userName, password);
            Log.Info("Sending change password command: {0}", buffaloPostDataBuilder.HidePasswordsFromPostData(postData));
            // This request uses the 40-second span rather than the client default.
            var response = await webTaskClient.PostStringAsync(hostUri, postData, credentials, ContentTypeJson, ct, ChangePasswordTimeSpan);
            Log.Info("Got change password response: {0}", response);

            buffaloResponseParser.ParseChangePasswordResponse(response);
            // True is returned whenever parsing finishes, so a rejected change surfaces as an
            // exception from the parser, not as false.
            return true;
        }

        public async Task<IEnumerable<VolumeInfo>> ListVolumesAsync(NasDeviceToken nasDeviceToken, CancellationToken ct) {
            Parameter.RequiresNotNull(nasDeviceToken);
            Log.Info("Listing volumes");

            var credentials = (NetworkCredential)nasDeviceToken.Token;
            var hostUri = buffaloPostDataBuilder.BuildApiUri(nasDeviceToken.Host, nasDeviceToken.ApiPort);
            var postData = buffaloPostDataBuilder.BuildListVolumesPostData(new NasCredential(credentials.UserName, credentials.Password));

            Log.Info("Sending list volumes command: {0}", buffaloPostDataBuilder.HidePasswordsFromPostData(postData));
            var response = await webTaskClient.PostStringAsync(hostUri, postData, credentials, ContentTypeJson, ct);
            Log.Info("Got list volumes response: {0}", response);

            // The parser turns the reply into the returned volume list.
            return buffaloResponseParser.ParseListVolumesResponse(response);
        }


        /// <summary>
        /// No request is made; quota is reported as enabled for any token, even null.
        /// </summary>
        public Task<bool> IsQuotaEnabledAsync(NasDeviceToken nasDeviceToken, CancellationToken ct) {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Logs and reports success without contacting the device; defaultSizeMB is not used.
        /// </summary>
        public Task<bool> EnableQuotaAsync(NasDeviceToken nasDeviceToken, int defaultSizeMB, CancellationToken ct) {
           Log.Info("Enable recycle bin ");
           return Task.FromResult(true);
        }

        /// <summary>
        /// shareName is not checked here and goes straight to the builder.
        /// </summary>
        public async Task<bool> DisableRecycleBinAsync(NasDeviceToken nasDeviceToken, string shareName, CancellationToken ct) {
            Parameter.RequiresNotNull(nasDeviceToken);
            Log.Info("Disable recycle bin ");

            var credentials = (NetworkCredential)nasDeviceToken.Token;
            var hostUri = buffaloPostDataBuilder.BuildApiUri(nasDeviceToken.Host, nasDeviceToken.ApiPort);
            // Building the body happens outside the try, so an exception from the builder
            // propagates instead of becoming false.
            var postData = buffaloPostDataBuilder.BuildDisableRecycleBinPostData(new NasCredential(credentials.UserName, credentials.Password), shareName);
            Log.Info("Sending disable recycle bin command: {0}", buffaloPostDataBuilder.HidePasswordsFromPostData(postData));

            try {
                // Sending and parsing sit inside the try so that network and NAS failures become a
                // false result.
                var response = await webTaskClient.PostStringAsync(hostUri, postData, credentials, ContentTypeJson, ct);
                Log.Info("Got disable recycle bin volumes response: {0}", response);

                buffaloResponseParser.ParseDisableRecycleBinResponse(response);
                return true;
            }
            catch (WebException) {
                // A network failure yields false instead of throwing.
                return false;
            }
            catch (NasException) {
                // A NasException from the parser also yields false.
                return false;
            }
        }

        /// <summary>
        /// No request is made; success is reported for any token.
        /// </summary>
        public Task<bool> DisableServicesAsync(NasDeviceToken nasDeviceToken, CancellationToken ct) {
            return TaskBuilder.FromResult(true);
        }

    }
}
