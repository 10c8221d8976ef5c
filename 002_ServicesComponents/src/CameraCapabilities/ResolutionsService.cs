using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Parameters;
using Services.Components.Cameras;
using Services.Components.StreamProfiles;

namespace Services.Components.CameraCapabilities
{
    [SingleInstance]
    internal class ResolutionsService : IResolutionsService
    {
        private const char ResolutionSeparator = ',';

        /// <summary>
        /// Holds the request task rather than its result, so concurrent callers for the same device
        /// share one camera request. Keyed by address and port only, so different credentials for
        /// one device share an entry.
        /// </summary>
        private readonly Dictionary<string, Task<NameValueCollection>> cachedResolutions = new Dictionary<string, Task<NameValueCollection>>();
        private readonly IParamClient paramClient;
        private readonly List<string> parameters = new List<string>()
        {
            Properties.Image.Resolution,
            ImageSource.I(0).Sensor.AspectRatio,
            ViewResolutions
        };
        /// <summary>
        /// Guards every access to cachedResolutions, which is a plain Dictionary.
        /// </summary>
        private readonly object resolutionLock = new object();

        private const string ViewResolutions = "Properties.Image.*.Resolution";

        public ResolutionsService(IParamClient paramClient)
        {
            this.paramClient = paramClient;
        }

        public async Task<IEnumerable<Resolution>> GetResolutionsAsync(VapixDevice device, int videoSourceIndex, CancellationToken ct)
        {
            try
            {
                return await RetrieveAndFilterResolutionsAsync(device, videoSourceIndex, ct);
            }
            catch (VapixException exception)
            {
                Log.Warn("Error when acquiring resolutions for: {0}:{1}, {2}", device.Address, device.Port, exception);
                throw;
            }
        }

        public async Task<IEnumerable<Resolution>> GetResolutionsAsync(VapixCamera vapixCamera, CancellationToken ct)
        {
            return await GetResolutionsAsync(vapixCamera, vapixCamera.VideoSourceIndex, ct);
        }

        public void ClearCacheExcept(IEnumerable<Camera> exclusions = null)
        {
            // Null and empty both mean that nothing is excluded, so the whole cache is cleared.
            if (exclusions == null || !exclusions.Any())
            {
                Log.Info("Clearing the resolution cache.");
                lock (resolutionLock)
                {
                    cachedResolutions.Clear();
                }

                return;
            }

            var deviceExclusions = exclusions
                .Select(device => GetDeviceKey(new VapixDevice(device.Address, device.Port, device.Credentials)));

            // Keys are copied under the lock, so an entry added after the copy is kept by this pass.
            List<string> cachedResolutionsKeysNotExcluded;
            lock (resolutionLock)
            {
                cachedResolutionsKeysNotExcluded = cachedResolutions.Keys
                    .Where(key => !deviceExclusions.Contains(key)).ToList();
            }

            foreach (var key in cachedResolutionsKeysNotExcluded)
            {
                lock (resolutionLock)
                {
                    cachedResolutions.Remove(key);
                }
            }
        }

        public void ClearCache(IEnumerable<Camera> cameras)
        {
            foreach (var camera in cameras)
            {
                ClearCache(camera);
            }
        }

        public void ClearCache(Camera camera)
        {
            Parameter.RequiresNotNull(camera);

            Log.Info("Clearing resolution cache for camera: {0}:{1}", camera.Address, camera.Port);

            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            lock (resolutionLock)
            {
                cachedResolutions.Remove(GetDeviceKey(device));
            }
        }

        /// <summary>
        /// This method retrieves the available resolutions for a specified camera and filters them.
        /// </summary>
        /// <param name="device">The device to retrieve resolutions for.</param>
        /// <param name="ct">The cancellation token to cancel the operation.</param>
        /// <returns>A collection of filtered resolutions.</returns>
        private async Task<IEnumerable<Resolution>> RetrieveAndFilterResolutionsAsync(VapixDevice device, int videoSourceIndex, CancellationToken ct)
        {
            try
            {
                Log.Info("Retrieving resolutions for: {0}:{1}", device.Address, device.Port);
                // The result may come from the cache, so a later call can reuse parameters fetched
                // with an earlier caller's cancellation token.
                var parameters = await RetrieveResolutionsAsync(device, ct);

                // The native aspect ratio is always read from image source 0, whatever
                // videoSourceIndex is.
                var nativeAspectRatio = GetNativeAspectRatio(parameters);
                var resolutions = ParseResolutions(parameters, videoSourceIndex, nativeAspectRatio);

                return ResolutionFilter.FilterResolutions(resolutions);
            }
            catch (VapixException exception)
            {
                Log.Warn("Error when acquiring resolutions for: {0}:{1}, {2}", device.Address, device.Port, exception);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the resolutions from the device. 
        /// </summary>
        /// <param name="device">The device to retrieve resolutions from.</param>
        /// <param name="ct">The cancellation token to cancel the asynchronous operation with. </param>
        /// <returns>A task with the retrieved parameters.</returns>
        private Task<NameValueCollection> RetrieveResolutionsAsync(VapixDevice device, CancellationToken ct)
        {
            Task<NameValueCollection> task;
            lock (resolutionLock)
            {
                if (cachedResolutions.TryGetValue(GetDeviceKey(device), out task))
                {
                    // Faulted or cancelled tasks are evicted so that the next call retries. A task
                    // that is still running or has succeeded is shared.
                    if (!task.IsFaulted && !task.IsCanceled)
                        return task;

                    cachedResolutions.Remove(GetDeviceKey(device));
                }
                
                Log.Info("Retrieving resolutions for: {0}:{1}", device.Address, device.Port);
                // The request starts while the lock is held, so a second caller cannot start a
                // duplicate fetch before this task is cached.
                task = paramClient.GetParametersAsync(device, parameters, ct);

                cachedResolutions.Add(GetDeviceKey(device), task);
                return task;
            }
        }

        /// <summary>
        /// Given a collection of parameters, a camera index and the native aspect ratio of an Telvonex device, the resolution parameter
        /// for that camera index is extracted from the collection of parameters and parsed into a collection of resolutions.
        /// </summary>
        /// <param name="parameters">A collection containing all parameters.</param>
        /// <param name="cameraIndex">The camera index to extract the resolutions for.</param>
        /// <param name="nativeAspectRatio">The aspect ratio of the device.</param>
        /// <returns>A collection of resolutions.</returns>
        private static IEnumerable<Resolution> ParseResolutions(NameValueCollection parameters, int cameraIndex, AspectRatio nativeAspectRatio)
        {
            // Prefers the per-source resolution list and falls back to the global
            // Properties.Image.Resolution when the device reports none for that index.
            var resolutionParameter = parameters[Properties.Image.I(cameraIndex).Resolution] ??
                parameters[Properties.Image.Resolution];

            if (!String.IsNullOrWhiteSpace(resolutionParameter))
            {
                return resolutionParameter.Split(ResolutionSeparator)
                    .Select(resolution => VideoResolutionConverter.ParseResolution(resolution, nativeAspectRatio));
            }

            return Enumerable.Empty<Resolution>();
        }

        private static string GetDeviceKey(VapixDevice device)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}:{1}", device.Address, device.Port);
        }

        private static AspectRatio GetNativeAspectRatio(NameValueCollection parameters)
        {
            var aspectRatioString = parameters[ImageSource.I(0).Sensor.AspectRatio];
            return AspectRatioCalculator.ParseAspectRatio(aspectRatioString);
        }
    }
}
