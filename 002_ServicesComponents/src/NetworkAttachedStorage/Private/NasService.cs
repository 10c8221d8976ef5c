/*
 * Configures a NAS for camera recording in two steps. BuildNasConfigurationAsync signs in, reads
 * the users, the share and its volume, and plans one user per active camera. ConfigureNasAsync
 * then applies that plan with the API and token the configuration carries, without signing in
 * again. WebException and NasException are turned into a NasCommunicationResult through ToResult,
 * while any other exception, cancellation included, reaches the caller.
 */
namespace Services.Components.NetworkAttachedStorage.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Core.Components.NetworkAttachedStorage;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Sets up a NAS (QNAP or Buffalo, through the NAS API the host answers) for the cameras:
    /// one user per camera with read and write rights on the share and an even quota, quotas on,
    /// the share's recycle bin and the NAS services that would work on recordings off.
    /// </summary>
    internal class NasService : INasService
    {
        #region Dependencies

        private readonly INasApiSelector nasApiSelector;
        private readonly INasUserService nasUserService;

        #endregion

        public NasService(INasApiSelector nasApiSelector, INasUserService nasUserService)
        {
            Parameter.RequiresNotNull(nasApiSelector, "nasApiSelector");
            Parameter.RequiresNotNull(nasUserService, "nasUserService");
            this.nasApiSelector = nasApiSelector;
            this.nasUserService = nasUserService;
        }

        public async Task<bool> IsAutoConfigurableNasAsync(string host, CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(host, "host");
            try
            {
                // True only when the selector finds an API for the host. A WebException or
                // NasException counts as no NAS.
                return await this.nasApiSelector.GetNasApiAsync(host, ct) != null;
            }
            catch (Exception e) when (e is WebException || e is NasException)
            {
                Log.Info("{0} is no NAS the client can set up: {1}", host, e.Message);
                return false;
            }
        }

        public bool IsAutoConfigurableNasFromCash(string host)
        {
            // Makes no network call and gives true only when GetNasApiFromCash returns an API for
            // the host.
            return this.nasApiSelector.GetNasApiFromCash(host) != null;
        }

        public async Task<NasConfiguration> BuildNasConfigurationAsync(string host, NetworkCredential credentials, string shareName, IEnumerable<CameraNasInfo> cameraNasInfoList, CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(host, "host");
            Parameter.RequiresNotNull(credentials, "credentials");
            Parameter.RequiresNotNullOrWhiteSpace(shareName, "shareName");
            Parameter.RequiresNotNull(cameraNasInfoList, "cameraNasInfoList");

            // Materialized once, because the infos are enumerated several times below.
            var cameraNasInfos = cameraNasInfoList.ToList();
            // Checked before any network call, so a list with manually configured cameras never
            // signs in to the NAS.
            if (this.nasUserService.CheckIfContainsManuallyConfiguredCameras(cameraNasInfos, host))
            {
                return new NasConfiguration(NasCommunicationResult.ContainsManualConfiguredCameras);
            }

            try
            {
                var nasApi = await this.nasApiSelector.GetNasApiAsync(host, ct);
                if (nasApi == null)
                {
                    return new NasConfiguration(NasCommunicationResult.CommunicationError);
                }

                var token = await nasApi.GetNasDeviceTokenAsync(host, credentials, ct);
                var allUsers = (await nasApi.ListUsersAsync(token, ct)).ToList();
                var share = await nasApi.GetShareInfoAsync(token, shareName, ct);
                // First throws InvalidOperationException when no volume matches the share's
                // VolumeId. The exception filter does not catch it, so it reaches the caller.
                var volume = (await nasApi.ListVolumesAsync(token, ct)).First(v => v.VolumeId == share.VolumeId);
                var activeSerials = cameraNasInfos.Where(info => info.IsActiveToConfigure).Select(info => info.CameraSerialNumber).ToList();
                // The quota is computed once and given to every planned user, so all users of one
                // configuration share the same quota.
                var quota = this.nasUserService.CalculateDefaultQuotaForUsers(activeSerials, this.nasUserService.ExtractCameraUsers(allUsers, cameraNasInfos), volume);
                var serialsWithUsersOnCamera = this.nasUserService.GetCameraSerialsWithExistingNasUsers(cameraNasInfos, token, shareName).ToList();
                var users = activeSerials.Select(
                    serial =>
                    {
                        var userName = this.nasUserService.CreateUserName(serial);
                        // User names are matched ignoring case. For example, a NAS user "CAM123"
                        // would count as existing for a created name "cam123".
                        var existing = allUsers.FirstOrDefault(user => string.Equals(user.UserName, userName, StringComparison.OrdinalIgnoreCase));

                        // A camera that already records with its user keeps that user's password.
                        var password = existing != null && serialsWithUsersOnCamera.Contains(serial)
                            ? cameraNasInfos.First(info => info.CameraSerialNumber == serial).NasCredentials.Password
                            : this.nasUserService.CreatePassword();
                        // A new user gets zero used space and IsExistingUser false, and is given
                        // read and write access to the one share only.
                        return new CameraNasUser(serial, userName, password, quota, existing == null ? 0 : existing.QuotaUsedSizeMB, existing != null, new[] { shareName });
                    }).ToList();

                Log.Info("NAS {0}: {1} camera users with {2} MB each", host, users.Count, quota);
                return new NasConfiguration(nasApi, token, serialsWithUsersOnCamera, cameraNasInfos, allUsers, users);
            }
            catch (Exception e) when (e is WebException || e is NasException)
            {
                Log.Warn("Could not read NAS {0}: {1}", host, e);
                return new NasConfiguration(ToResult(e));
            }
        }

        public async Task<ConfigureNasResult> ConfigureNasAsync(NasConfiguration nasConfiguration, CancellationToken ct)
        {
            Parameter.RequiresNotNull(nasConfiguration, "nasConfiguration");

            // A configuration that failed to build is returned as it is, with no users and its own
            // result, and the NAS is not contacted.
            if (nasConfiguration.NasCommunicationResult != NasCommunicationResult.Ok)
            {
                return new ConfigureNasResult(Enumerable.Empty<CameraNasUser>(), nasConfiguration.NasCommunicationResult);
            }

            var nasApi = nasConfiguration.NasApi;
            var token = nasConfiguration.NasDeviceToken;
            var users = nasConfiguration.UsersToAddOrModify.ToList();
            try
            {
                // Quota is switched on only when there are users to set. It takes the first user's
                // quota, which equals every user's quota in a configuration built by this class.
                if (users.Any() && !await nasApi.IsQuotaEnabledAsync(token, ct))
                {
                    await nasApi.EnableQuotaAsync(token, users.First().QuotaSizeMB, ct);
                }

                // Distinct disables each share's recycle bin once, however many users share it.
                foreach (var shareName in users.SelectMany(user => user.ShareNamesWithReadWriteAccess).Distinct())
                {
                    await nasApi.DisableRecycleBinAsync(token, shareName, ct);
                }

                await nasApi.DisableServicesAsync(token, ct);
                // New users are added before existing ones are modified, each group in one batch.
                // When the add call fails, the modify call is never made.
                await this.SetUsersAsync(nasApi, token, users.Where(user => !user.IsExistingUser).ToList(), false, ct);
                await this.SetUsersAsync(nasApi, token, users.Where(user => user.IsExistingUser).ToList(), true, ct);
                return new ConfigureNasResult(users, NasCommunicationResult.Ok);
            }
            catch (Exception e) when (e is WebException || e is NasException)
            {
                Log.Warn("Could not set up NAS {0}: {1}", token.Host, e);
                // Users whose status is still Unknown, such as those of a batch that failed or was
                // not reached, are marked Failed. Users of a batch that completed keep Added or
                // Modified.
                users.Where(user => user.UserConfigurationStatus == UserConfigurationStatus.Unknown).ToList().ForEach(user => user.UserConfigurationStatus = UserConfigurationStatus.Failed);
                return new ConfigureNasResult(users, ToResult(e));
            }
        }

        public async Task<bool> DeleteCameraFromNasAsync(CameraNasInfo cameraNasInfo, CancellationToken ct)
        {
            Parameter.RequiresNotNull(cameraNasInfo, "cameraNasInfo");

            try
            {
                var nasApi = await this.nasApiSelector.GetNasApiAsync(cameraNasInfo.Host, ct);
                if (nasApi == null)
                {
                    Log.Warn("No NAS the client can set up at {0}", cameraNasInfo.Host);
                    return false;
                }

                // Signs in with the camera's own NAS credentials, not with the credentials used to
                // configure the NAS.
                var token = await nasApi.GetNasDeviceTokenAsync(cameraNasInfo.Host, cameraNasInfo.NasCredentials, ct);
                var directory = this.nasUserService.GetCameraRecordingDirectory(cameraNasInfo.CameraSerialNumber);
                Log.Info("Deleting {0} from share {1} of NAS {2}", directory, cameraNasInfo.ShareName, cameraNasInfo.Host);
                return await nasApi.DeleteDirectoryAsync(token, cameraNasInfo.ShareName, directory, ct);
            }
            catch (Exception e) when (e is WebException || e is NasException)
            {
                Log.Warn("Could not delete camera {0} from NAS {1}: {2}", cameraNasInfo.CameraSerialNumber, cameraNasInfo.Host, e);
                return false;
            }
        }

        public async Task<NasCommunicationResult> ValidateCredentialsAsync(NetworkCredential networkCredentials, string host, CancellationToken ct)
        {
            Parameter.RequiresNotNull(networkCredentials, "networkCredentials");
            Parameter.RequiresNotNullOrWhiteSpace(host, "host");

            try
            {
                var nasApi = await this.nasApiSelector.GetNasApiAsync(host, ct);
                if (nasApi == null)
                {
                    return NasCommunicationResult.CommunicationError;
                }

                // Some NAS APIs check the credentials only with the first call that uses the token.
                var token = await nasApi.GetNasDeviceTokenAsync(host, networkCredentials, ct);
                await nasApi.ListUsersAsync(token, ct);
                return NasCommunicationResult.Ok;
            }
            catch (Exception e) when (e is WebException || e is NasException)
            {
                Log.Info("NAS {0} refused the credentials: {1}", host, e.Message);
                return ToResult(e);
            }
        }

        /// <summary>
        /// The specific NAS exceptions are checked first. Any other NasException gives
        /// ProtocolError, and a WebException gives CommunicationError.
        /// </summary>
        private static NasCommunicationResult ToResult(Exception e)
        {
            if (e is NasAuthenticationException)
            {
                return NasCommunicationResult.AuthenticationError;
            }

            if (e is NasInsufficientSpaceException)
            {
                return NasCommunicationResult.InsufficientSpaceError;
            }

            return e is WebException ? NasCommunicationResult.CommunicationError : NasCommunicationResult.ProtocolError;
        }

        private async Task SetUsersAsync(INasApi nasApi, NasDeviceToken token, IList<CameraNasUser> users, bool modify, CancellationToken ct)
        {
            // An empty group makes no API call, so the status loop below has nothing to change.
            if (!users.Any())
            {
                return;
            }

            var newUsers = users.Select(user => user.ToNewNasUser()).ToList();
            if (modify)
            {
                await nasApi.ModifyUsersAsync(token, newUsers, ct);
            }
            else
            {
                await nasApi.AddUsersAsync(token, newUsers, ct);
            }

            foreach (var user in users)
            {
                // Statuses are set only after the batch call has returned, so a call that throws
                // leaves them as they were, for the caller's catch to mark.
                user.UserConfigurationStatus = modify ? UserConfigurationStatus.Modified : UserConfigurationStatus.Added;
            }
        }
    }
}
