#region Using Directives

using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Settings;
using Telvonex.Vapix.Common;
using Services.Components.CameraCapabilities;
using Services.Components.Cameras;
using Services.Components.StreamProfiles.Private;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace Services.Components.StreamProfiles
{
    /// <summary>
    /// Service for manipulating stream profiles on a camera.
    /// </summary>
    public class StreamProfileService : IStreamProfileService
    {
        #region Private Constant Fields

        const string StreamProfileGroup = "StreamProfile";
        const string ProfileToRemove = "Bandwidth-Panorama";
        const string Dot = ".";

        #endregion

        #region Private Read-only Fields

        private readonly IParamClient paramClient;
        private readonly IStreamProfileRequestBuilder streamProfileRequestBuilder;
        private readonly IDesiredResolutionService desiredResolutionService;
        private readonly IResolutionsService resolutionsService;
        private readonly IStreamProfileSettingsService streamProfileSettingsService;

        #endregion

        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of the StreamProfileService type.
        /// </summary>
        /// <param name="paramClient">The Parameter client for communicating with cameras.</param>
        /// <param name="streamProfileRequestBuilder">The request builder for stream profiles.</param>
        /// <param name="desiredResolutionService">The desired resolution service.</param>
        /// <param name="resolutionsService">The resolutions service.</param>
        /// <param name="streamProfileSettingsService">The stream profile settings service.</param>
        public StreamProfileService(IParamClient paramClient, IStreamProfileRequestBuilder streamProfileRequestBuilder, IDesiredResolutionService desiredResolutionService, IResolutionsService resolutionsService, IStreamProfileSettingsService streamProfileSettingsService)
        {
            this.paramClient = paramClient;
            this.streamProfileRequestBuilder = streamProfileRequestBuilder;
            this.desiredResolutionService = desiredResolutionService;
            this.resolutionsService = resolutionsService;
            this.streamProfileSettingsService = streamProfileSettingsService;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Finds a stream profile on a camera.
        /// </summary>
        /// <param name="camera">The camera to look up the stream profile on.</param>
        /// <param name="streamProfileName">The name of the stream profile to look up.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The stream profile with the specified name. If no stream profile with the stream profile name is
        /// found, null will be returned.</returns>
        async public Task<StreamProfile> TryGetStreamProfileAsync(VapixCamera camera, string streamProfileName, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNull(streamProfileName, "streamProfileName");

            var streamProfiles = await GetStreamProfilesAsync(camera, new[] { streamProfileName }, ct);
            // A missing profile gives null instead of an exception, because the bulk lookup drops
            // names it cannot find.
            return streamProfiles.FirstOrDefault();
        }

        /// <summary>
        /// Gets the stream profiles with the specified stream profile names.
        /// </summary>
        /// <param name="camera">The camera to get the stream profiles from.</param>
        /// <param name="streamProfileNames">The names of the stream profiles.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The stream profiles matching the names.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        async public Task<IEnumerable<StreamProfile>> GetStreamProfilesAsync(VapixDevice camera, IEnumerable<string> streamProfileNames, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNull(streamProfileNames, "streamProfileNames");
            // At least one name is required. Names with no matching profile are dropped silently,
            // so the result can be shorter than the input.
            Parameter.Requires(streamProfileNames.Any(), "streamProfileNames");

            try
            {
                NameValueCollection result = await GetStreamProfileParametersAsync(camera, ct);
                // The list is built before returning, so the lazy query does not read the
                // parameters again after the try block.
                return streamProfileNames.Select(streamProfileName => ParseStreamProfile(streamProfileName, result)).Where(profile => profile != null).ToList();
            }
            catch (VapixException ex)
            {
                Log.Warn("Failed to get stream profiles from {0}:{1},\n{2}", camera.Address, camera.Port, ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the stream profiles with the specified stream profile names. Note that the stream profiles containing
        /// names similar to the provided ones are returned.
        /// </summary>
        /// <param name="camera">The camera to get the stream profiles from.</param>
        /// <param name="streamProfileNames">The names of the stream profiles.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        async public Task<IEnumerable<StreamProfile>> GetStreamProfilesContainingNamesAsync(VapixDevice camera, IEnumerable<string> streamProfileNames, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNull(streamProfileNames, "streamProfileNames");
            Parameter.Requires(streamProfileNames.Any(), "streamProfileNames");

            List<StreamProfile> result = new List<StreamProfile>();
            try
            {
                NameValueCollection parameters = await GetStreamProfileParametersAsync(camera, ct);
                foreach (var streamProfileName in streamProfileNames)
                {
                    // One profile can match several names and then appears more than once in the
                    // result.
                    result.AddRange(ParseStreamProfilesContainingName(streamProfileName, parameters));
                }
            }
            catch (VapixException ex)
            {
                Log.Warn("Failed to get stream profiles from {0}:{1},\n{2}", camera.Address, camera.Port, ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Creates default stream profiles on the camera.
        /// </summary>
        /// <param name="camera">
        /// The camera to create stream profiles on.
        /// </param>
        /// <param name="ct">
        /// A CancellationToken to cancel the operation.
        /// </param>
        /// <returns>
        /// A task representing the asynchronous operation.
        /// </returns>
        public Task CreateDefaultStreamProfilesAsync(VapixCamera camera, CancellationToken ct)
        {
            return CreateDefaultStreamProfilesAsync(new VapixCamera[] { camera }, ct);
        }

        /// <summary>
        /// Creates the default stream profiles for the alias cameras that don't
        /// exist on the device yet.
        /// </summary>
        /// <param name="camerasSameSerial">
        /// The cameras sharing the same device to create stream profiles on.
        /// </param>
        /// <param name="ct">
        /// A CancellationToken to cancel the operation.
        /// </param>
        /// <returns>
        /// A task representing the asynchronous operation.
        /// </returns>
        async public Task CreateDefaultStreamProfilesAsync(IEnumerable<VapixCamera> camerasSameSerial, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camerasSameSerial, "camerasSameSerial");
            Parameter.Requires(camerasSameSerial.Any(), "camerasSameSerial");

            // All cameras sharing one serial number are served by the first camera's connection.
            // One parameter read is shared for the whole device, and every new profile is created
            // through that camera.
            var mainCamera = camerasSameSerial.First();
            Log.Info("Creating default stream profiles for device {0}:{1}", mainCamera.Address, mainCamera.Port);
            NameValueCollection parameters = await GetStreamProfileParametersAsync(mainCamera, ct);
            List<StreamProfile> streamProfilesToAdd = new List<StreamProfile>();
            // Profiles missing for all views are gathered first, then created in one batch. This
            // lets the multi-view slot check see the total number at once.
            foreach (var camera in camerasSameSerial)
            {
                // Each view is checked against the same snapshot taken before any creation. Views
                // whose default names are the same would each add the profile again.
                var missingStreamProfiles = await GetMissingStreamProfilesAsync(camera, parameters, ct);
                streamProfilesToAdd.AddRange(missingStreamProfiles);
            }
            await CreateStreamProfilesAsync(mainCamera, streamProfilesToAdd, ct);
        }

        /// <summary>
        /// Gets the high and low stream profiles from the specified camera.
        /// </summary>
        /// <param name="camera">The camera to get the stream profiles from.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The high and low stream profiles.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        async public Task<IEnumerable<StreamProfile>> GetHighAndLowStreamProfilesAsync(VapixCamera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");

            Log.Info("Retrieving high and low stream profiles from the camera.");
            // The high name comes before the low name, but missing profiles are left out, so a
            // caller cannot rely on the position of an entry.
            var streamProfilesToFetch = new[] { streamProfileSettingsService.GetDefaultHighProfileName(camera), streamProfileSettingsService.GetDefaultLowProfileName(camera) };

            return await GetStreamProfilesAsync(camera, streamProfilesToFetch, ct);
        }

        /// <summary>
        /// Gets the default high stream profile for the specified camera.
        /// </summary>
        /// <param name="camera">The camera to get the default high stream profile from.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The default high stream profile.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        async public Task<StreamProfile> GetDefaultHighStreamProfileAsync(VapixCamera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");

            NameValueCollection parameters = await GetStreamProfileParametersAsync(camera, ct);
            return await GetDefaultHighStreamProfileAsync(camera, parameters, ct);
        }

        /// <summary>
        /// Gets the default low stream profile for the specified camera.
        /// </summary>
        /// <param name="camera">The camera too get the stream profile from.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The default low stream profile.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        async public Task<StreamProfile> GetDefaultLowStreamProfileAsync(VapixCamera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");

            NameValueCollection parameters = await GetStreamProfileParametersAsync(camera, ct);
            return await GetDefaultLowStreamProfileAsync(camera, parameters, ct);
        }

        /// <summary>
        /// Updates the settings of a stream profile on the specified camera.
        /// </summary>
        /// <param name="camera">The camera which the stream profile is created for.</param>
        /// <param name="profile">The stream profile to update.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        async public Task UpdateStreamProfileAsync(VapixDevice camera, StreamProfile profile, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNull(profile, "profile");

            var streamProfileParameters = streamProfileRequestBuilder.MakeUpdateStreamProfileRequest(profile);
            try
            {
                await paramClient.SetParametersAsync(camera, streamProfileParameters, ct);
            }
            catch (VapixException ex)
            {
                // Only the error message is logged here, not the full exception, before it is
                // thrown again unchanged.
                Log.Warn("Failed to update the stream profile {0} {1} for camera: {2}:{3},\n{4}", profile.Id, profile.Name, camera.Address, camera.Port, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Removes the stream profiles from the camera.
        /// </summary>
        /// <param name="device">The camera to remove the stream profiles on.</param>
        /// <param name="profilesToRemove">The stream profiles to remove.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        async public Task RemoveStreamProfilesAsync(VapixDevice device, IEnumerable<StreamProfile> profilesToRemove)
        {
            foreach (var profile in profilesToRemove)
            {
                // Profiles are removed one at a time in the given order. A failure stops the loop
                // and leaves the earlier removals in place.
                await RemoveStreamProfileAsync(device, profile.Id);
            }
        }

        /// <summary>
        /// Removes the stream profile from the camera
        /// </summary>
        /// <param name="device">The device to remove the stream profile from.</param>
        /// <param name="profileId">The Id of the profile to remove.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        async public Task RemoveStreamProfileAsync(VapixDevice device, string profileId)
        {
            Log.Info("Removing stream profile with id of {0} on device: {1}", profileId, device);
            // Removal addresses the whole profile group by id and ignores cancellation once
            // started.
            await paramClient.RemoveParametersAsync(device, new[] { StreamProfileGroup + Dot + profileId }, CancellationToken.None);
        }

        /// <summary>
        /// Creates a list of stream profiles on the provided camera.
        /// </summary>
        /// <param name="camera">The camera on which uses should be created.</param>
        /// <param name="streamProfilesToAdd">The stream profiles to add to the camera.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        async public Task CreateStreamProfilesAsync(VapixCamera camera, IEnumerable<StreamProfile> streamProfilesToAdd, CancellationToken ct)
        {
            if (camera.IsMultipleViewDevice)
            {
                // Slot counting needs a fresh parameter read, because profiles added or removed
                // since the caller's last read change the count.
                NameValueCollection response = await GetStreamProfileParametersAsync(camera, ct);
                int freeStreamProfileSlot = GetFreeStreamProfileSlotCount(response);
                // When the device lacks exactly one free slot, removing the predefined bandwidth
                // profile frees that slot, so creation can go ahead. For example, 1 free slot and
                // 2 profiles to add gives 1 + 1 == 2, so the predefined profile is removed first.
                if (freeStreamProfileSlot + 1 == streamProfilesToAdd.Count())
                {
                    await RemovePredefinedStreamProfileAsync(camera, response);
                }
                else if (freeStreamProfileSlot < streamProfilesToAdd.Count())
                {
                    Log.Warn("Not enough free stream profile slots to install device");
                    throw new VapixException("Not enough free stream profile slots");
                }
            }
            // On single-view devices no slot check is made, and every profile is sent as given.
            await AddStreamProfilesAsync(camera, streamProfilesToAdd, ct);
        }

        #endregion

        #region Private Static Methods

        async private Task<NameValueCollection> GetStreamProfileParametersAsync(VapixDevice device, CancellationToken ct)
        {
            IList<string> listStreamProfilesRequest = streamProfileRequestBuilder.MakeListStreamProfileParametersRequest();
            return await paramClient.GetParametersAsync(device, listStreamProfilesRequest, ct);
        }

        async private Task<List<StreamProfile>> GetMissingStreamProfilesAsync(VapixCamera camera,
            NameValueCollection parameters, CancellationToken ct)
        {
            List<StreamProfile> streamProfilesToAdd = new List<StreamProfile>();

            string streamProfileNameHigh = streamProfileSettingsService.GetDefaultHighProfileName(camera);
            StreamProfile existingHighStreamProfile = ParseStreamProfile(streamProfileNameHigh, parameters);
            // A profile is created only when no profile with the exact default name exists. An
            // existing profile is left as it is, even if its settings differ from the defaults.
            if (existingHighStreamProfile == null)
            {
                streamProfilesToAdd.Add(await GetDefaultHighStreamProfileAsync(camera, parameters, ct));
            }

            string streamProfileNameLow = streamProfileSettingsService.GetDefaultLowProfileName(camera);
            StreamProfile existingLowStreamProfile = ParseStreamProfile(streamProfileNameLow, parameters);
            if (existingLowStreamProfile == null)
            {
                streamProfilesToAdd.Add(await GetDefaultLowStreamProfileAsync(camera, parameters, ct));
            }

            return streamProfilesToAdd;
        }

        private static StreamProfile ParseStreamProfile(string streamProfileNameUsed, NameValueCollection parameters)
        {
            string profileId = GetProfileId(streamProfileNameUsed, parameters);
            if (profileId == null)
            {
                return null;
            }

            string profileIdGroup = StreamProfileGroup + Dot + profileId + Dot;
            NameValueCollection videoParameters = GetVideoParametersForProfileId(parameters, profileIdGroup);
            // Resolution, fps and codec are taken out of the collection, so the collection passed
            // to the profile holds only the remaining settings.
            Resolution resolution = VideoResolutionConverter.ParseResolution(GetAndRemove("resolution", videoParameters), AspectRatio.Unknown);
            return new StreamProfile(
                streamProfileNameUsed,
                profileId,
                parameters[profileIdGroup + "Description"] ?? string.Empty,
                GetFrameRate(videoParameters),
                resolution,
                GetAndRemove("videocodec", videoParameters),
                videoParameters
                );
        }

        private static IEnumerable<StreamProfile> ParseStreamProfilesContainingName(string streamProfileNameUsed, NameValueCollection parameters)
        {
            IEnumerable<String> profilesIds = GetProfileIdsContainingName(streamProfileNameUsed, parameters);
            if (!profilesIds.Any())
            {
                return Enumerable.Empty<StreamProfile>();
            }

            List<StreamProfile> result = new List<StreamProfile>();

            foreach (var profileId in profilesIds)
            {
                string profileIdGroup = StreamProfileGroup + Dot + profileId + Dot;
                NameValueCollection videoParameters = GetVideoParametersForProfileId(parameters, profileIdGroup);
                Resolution resolution = VideoResolutionConverter.ParseResolution(GetAndRemove("resolution", videoParameters), AspectRatio.Unknown);
                result.Add(new StreamProfile(
                    parameters[profileIdGroup + "Name"],
                    profileId,
                    parameters[profileIdGroup + "Description"] ?? string.Empty,
                    GetFrameRate(videoParameters),
                    resolution,
                    GetAndRemove("videocodec", videoParameters),
                    videoParameters
                    ));
            }

            return result;
        }

        /// <summary>
        /// Gets the default high stream profile for the provided camera, with the best
        /// resolution the camera supports.
        /// </summary>
        private async Task<StreamProfile> GetDefaultHighStreamProfileAsync(VapixCamera camera,
            NameValueCollection parameters, CancellationToken ct)
        {
            StreamProfile streamProfile = streamProfileSettingsService.GetDefaultHighStreamProfile(camera);
            // Resolutions are queried per video source, so each view of a multi-view device gets a
            // resolution from its own source.
            IEnumerable<Resolution> supportedResolutions = await resolutionsService.GetResolutionsAsync(camera, camera.VideoSourceIndex, ct);

            var supportedNonTiledResolutions = ResolutionFilter.FilterHighResolutions(supportedResolutions).ToList();
            // When the filter leaves no high resolutions, the largest resolution by pixel count is
            // taken instead. Only a camera that reports no resolutions at all fails.
            if (!supportedNonTiledResolutions.Any())
            {
                if (supportedResolutions.Any())
                {
                    Log.Info("No high resolutions for camera using highest low: {0}", camera.ToString());
                    supportedNonTiledResolutions.Add(supportedResolutions.OrderByDescending(res => res.PixelCount).First());
                }
                else
                {
                    throw new VapixProtocolException(string.Format(CultureInfo.InvariantCulture, "Failed to receive resolutions for camera: {0}", camera), null);
                }
            }

            AspectRatio aspectRatio = ParseAspectRatio(parameters, camera.VideoSourceIndex);
            // The best resolution is chosen from the filtered high resolution list, matched against the
            // profile's requested resolution and the view's aspect ratio.
            Resolution bestResolution = desiredResolutionService.CalculateBestResolution(supportedNonTiledResolutions, streamProfile.VideoResolution, aspectRatio);
            return streamProfile.WithResolution(bestResolution);
        }

        private static AspectRatio ParseAspectRatio(NameValueCollection response, int videoSourceIndex)
        {
            AspectRatio aspectRatio = AspectRatio.Unknown;

            // First see if the user has changed the resolution in the web GUI. This defines aspect ratio
            // for the view and should be used if it has been changed.
            if (videoSourceIndex > 0)
            {
                aspectRatio = AspectRatioCalculator.ParseResolutionToAspectRatio(response[Telvonex.Vapix.Parameters.Image.I(videoSourceIndex).Appearance.Resolution]);
            }

            // If the user hasn't changed the resolution, use the lens specification for the sensor below.
            if (aspectRatio == AspectRatio.Unknown)
            {
                // The sensor aspect ratio is always read from image source 0, whatever the view
                // index.
                aspectRatio = AspectRatioCalculator.ParseAspectRatio(response[Telvonex.Vapix.Parameters.ImageSource.I(0).Sensor.AspectRatio]);
            }

            return aspectRatio;
        }

        private async Task<StreamProfile> GetDefaultLowStreamProfileAsync(VapixCamera camera,
            NameValueCollection parameters, CancellationToken ct)
        {
            StreamProfile streamProfile = streamProfileSettingsService.GetDefaultLowStreamProfile(camera);
            IEnumerable<Resolution> supportedResolutions = await resolutionsService.GetResolutionsAsync(camera, camera.VideoSourceIndex, ct);
            // Low profiles pick only from the filtered low resolution set. Unlike the high profile
            // there is no fallback, so an empty set throws.
            supportedResolutions = ResolutionFilter.FilterLowResolutions(supportedResolutions);

            if (!supportedResolutions.Any())
            {
                Log.Warn("Failed to receive the supported resolutions for camera: {0}:{1}", camera.Address, camera.Port);
                throw new VapixProtocolException(string.Format(CultureInfo.InvariantCulture, "Failed to receive resolutions for camera: {0}:{1}", camera.Address, camera.Port), null);
            }

            AspectRatio aspectRatio = ParseAspectRatio(parameters, camera.VideoSourceIndex);
            Resolution bestResolution = desiredResolutionService.CalculateBestResolution(supportedResolutions, streamProfile.VideoResolution, aspectRatio);
            return streamProfile.WithResolution(bestResolution);
        }

        private static int GetFreeStreamProfileSlotCount(NameValueCollection parameters)
        {
            var maxGroupsValues = parameters.GetValues(Telvonex.Vapix.Parameters.StreamProfile.MaxGroups);
            if (maxGroupsValues == null)
            {
                // A device that does not report a maximum group count is treated as having no free
                // slots. In CreateStreamProfilesAsync this means one missing slot when a single
                // profile is added, and a refusal for two or more.
                return 0;
            }

            // Every key that matches the stream profile list pattern counts as one existing
            // profile. If the pattern matched several keys per profile, the count would be too
            // high and fewer slots would seem free.
            var numberOfProfiles = parameters.AllKeys.Count(key => VapixResponseRegex.ListStreamProfilesResponseExp.IsMatch(key));
            int maxGroups = int.Parse(maxGroupsValues.First(), CultureInfo.InvariantCulture);

            // The result can be negative when the device already holds more profiles than the
            // reported maximum. For example, MaxGroups 20 with 18 profiles gives 2 free slots.
            return maxGroups - numberOfProfiles;
        }

        async private Task AddStreamProfilesAsync(VapixDevice device, IEnumerable<StreamProfile> streamProfilesToAdd, CancellationToken ct)
        {
            // Profiles are added one by one. A failure partway leaves the earlier profiles on the
            // device, and a later run sees them as already present.
            foreach (var profile in streamProfilesToAdd)
            {
                Log.Info("Adding stream profile {0} to device {1}:{2}", profile.Name, device.Address, device.Port);
                NameValueCollection requestParameters = streamProfileRequestBuilder.MakeAddStreamProfileRequest(profile);
                await paramClient.AddParametersAsync(device, StreamProfileGroup, "streamprofile", requestParameters, ct);
            }
        }

        private static string GetProfileId(string profileName, NameValueCollection parameters)
        {
            foreach (var key in parameters.Cast<string>())
            {
                // This needs an exact, case-sensitive match on any parameter value, not only on
                // name keys. When several profiles match, the first key in the collection wins.
                if (parameters[key] == profileName)
                {
                    // A value can equal the name under a key that is not a profile list key. Such
                    // keys are skipped, and the search goes on.
                    Match match = VapixResponseRegex.ListStreamProfilesResponseExp.Match(key);
                    if (match.Success)
                    {
                        return match.Result("${id}");
                    }
                }
            }

            return null;
        }

        private static IEnumerable<string> GetProfileIdsContainingName(string profileName, NameValueCollection parameters)
        {
            List<string> result = new List<string>();
            foreach (var key in parameters.Cast<string>())
            {
                // This is a case-sensitive substring match, so a short name can pull in many
                // profiles. A key with a null value would throw here.
                if (parameters[key].Contains(profileName))
                {
                    Match match = VapixResponseRegex.ListStreamProfilesResponseExp.Match(key);
                    if (match.Success)
                    {
                        result.Add(match.Result("${id}"));
                    }
                }
            }

            return result;
        }

        private static NameValueCollection GetVideoParametersForProfileId(NameValueCollection parameters, string profileIdGroup)
        {
            NameValueCollection videoParameters = new NameValueCollection();
            string stringOfCameraParameters = parameters[profileIdGroup + "Parameters"] ?? string.Empty;
            // The profile's Parameters value is a query-string such as
            // "resolution=1280x720&fps=25". Pairs without exactly one '=' are dropped, and a
            // missing value gives an empty collection.
            foreach (string keyValue in stringOfCameraParameters.Split('&'))
            {
                string[] tempKeyValue = keyValue.Split('=');
                if (tempKeyValue.Count() == 2)
                {
                    // Values are kept as sent, without URL decoding. A repeated key adds a further
                    // value under the same key.
                    videoParameters.Add(tempKeyValue[0], tempKeyValue[1]);
                }
            }
            return videoParameters;
        }

        /// <summary>
        /// Gets the frame rate of the profile and removes it from the collection.
        /// </summary>
        private static int GetFrameRate(NameValueCollection videoParameters)
        {
            int frameRate;
            string rawFrameRate = GetAndRemove("fps", videoParameters);
            // A missing or non-numeric fps leaves the frame rate at 0 after the warning, so 0
            // means unknown rather than a failure.
            if (!int.TryParse(rawFrameRate, out frameRate))
            {
                Log.Warn("Failed to parse the frame rate {0}.", rawFrameRate);
            }
            return frameRate;
        }

        /// <summary>
        /// Gets a value from the collection with the key and removes the value-pair from the collection.
        /// </summary>
        private static string GetAndRemove(string key, NameValueCollection collection)
        {
            // A missing key gives an empty string rather than null, so callers never get null for
            // codec or resolution.
            string returnValue = string.Empty;
            if (collection[key] != null)
            {
                returnValue = collection[key];
                collection.Remove(key);
            }
            return returnValue;
        }

        async private Task RemovePredefinedStreamProfileAsync(VapixDevice device, NameValueCollection response)
        {
            // The id is taken from the first key whose value equals the predefined profile name.
            // The default-name pattern is tried before the generic list pattern.
            string streamProfileToRemove = FindProfileIdsToRemove(response);
            try
            {
                // A successful removal returns at once, so the factory user retry runs only after
                // a credentials failure.
                await RemoveStreamProfileAsync(device, streamProfileToRemove);
                return;
            }
            catch (InvalidCredentialsException ex)
            {
                Log.Info("Not allowed to remove predefined stream profiles on camera: {0}:{1}, {2}", device.Address,
                    device.Port, ex);
            }
            catch (VapixException ex)
            {
                Log.Info("Failed to remove predefined stream profile - maybe already removed: {0}:{1}, {2}", device.Address, device.Port, ex);
                return;
            }

            try
            {   // Not allowed with the given user, try to remove with the factory user name.
                // The retry keeps the caller's password and swaps only the user name for the
                // default factory account. A new device object is built so the caller's device
                // keeps its own credentials.
                var factoryCredentialDevice = new VapixDevice(device.Address, device.Port,
                    new NetworkCredential(DefaultCredentials.TelvonexUserName, device.Credentials.Password));
                await RemoveStreamProfileAsync(factoryCredentialDevice, streamProfileToRemove);
            }
            catch (VapixException ex)
            {   // Maybe removed already by using the factory credentials.
                Log.Info("Failed to remove predefined stream profile - maybe already removed: {0}:{1}, {2}",
                    device.Address, device.Port, ex);
            }
        }

        private static string FindProfileIdsToRemove(NameValueCollection response)
        {
            foreach (var streamProfileKey in response.AllKeys)
            {
                if (ProfileToRemove.Equals(response[streamProfileKey]))
                {
                    Match match = VapixResponseRegex.ListStreamProfilesDefaultNameResponseExp.Match(streamProfileKey);
                    if (match.Success)
                    {
                        return match.Result("${id}");
                    }

                    match = VapixResponseRegex.ListStreamProfilesResponseExp.Match(streamProfileKey);
                    if (match.Success)
                    {
                        return match.Result("${id}");
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
