/*
 * Builds and caches, per camera, a task that yields its capabilities. It reads a batch of VAPIX
 * parameters, then PTZ capabilities and resolutions from the device, and folds them into a
 * Capabilities object. AddCameras stores a TaskCompletionSource task for each camera under
 * syncRoot, and GetCapabilitiesAsync returns whatever task is stored at that moment. On a
 * VapixException the running fetch schedules a retry that replaces the stored entry with a fresh
 * task but keeps the same CancellationTokenSource. RemoveCameras cancels that source and drops the
 * entry, which ends a pending retry delay and stops further retries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.Serializers;
using Telvonex.Core.Threading;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Ptz;
using global::Services.Components.Cameras;
using global::Services.Components.MotionDetection.Vmd2;
using global::Services.Components.StreamProfiles;
using Parameters = Telvonex.Vapix.Parameters;

namespace Services.Components.CameraCapabilities
{
    public class CapabilitiesService : ICapabilitiesService
    {
        /// <summary>
        /// Pairs the task handed to callers with the token source shared by every attempt for one
        /// camera, so a single Cancel stops the current delay and any later retry.
        /// </summary>
        private class CancelableTask
        {
            public CancelableTask(Task<Capabilities> task, CancellationTokenSource cts)
            {
                Task = task;
                CancellationTokenSource = cts;
            }

            public Task<Capabilities> Task { get; private set; }
            public CancellationTokenSource CancellationTokenSource { get; private set; }
        }

        /// <summary>
        /// In seconds; the constructor turns it into a TimeSpan used as the delay before each
        /// retry.
        /// </summary>
        private const double DefaultReconnectInterval = 10;

        private const int DefaultVideoSourceCount = 1;
        private const int DefaultViewCount = 1;
        private const string Yes = "yes";
        private const string ViewAreaEnabled = "Image.*.Enabled";

        /// <summary>
        /// Requests the L5 limit group whose MinPan, MaxPan, MinTilt and MaxTilt values
        /// GetTiltOrientationFromMinMaxLimit parses as a fallback.
        /// </summary>
        private const string PtzLimits = "PTZ.Limit.L5";

        /// <summary>
        /// Degree values shared by the PTZ limit checks and the tilt orientation parameter mapping.
        /// </summary>
        private const int Ninety = 90;
        private const int MinusNinety = -90;
        private const int Zero = 0;

        private readonly IParamClient paramClient;
        private readonly IPtzClient ptzClient;
        private readonly TimeSpan reconnectInterval;
        private readonly IMinAcapVmd2Setting minAcapVmd21Setting;
        private readonly IResolutionsService resolutionsService;
        /// <summary>
        /// One entry per camera id, always read and written under syncRoot; a retry overwrites the
        /// entry, so the stored task is always the latest attempt.
        /// </summary>
        private readonly Dictionary<CameraId, CancelableTask> capabilities;

        private readonly object syncRoot = new object();
        /// <summary>
        /// Base request list; GetParametersAsync copies it before adding per-camera entries, so
        /// this list is never changed after construction.
        /// </summary>
        private readonly List<string> requestParameters = new List<string>
{
Parameters.Properties.System.SerialNumber,
Parameters.ImageSource.I(0).Sensor.AspectRatio,
Parameters.ImageSource.I(0).CameraTiltOrientation,
Parameters.ImageSource.NbrOfSources,
Parameters.Properties.Firmware.Version,
Parameters.Properties.Image.NbrOfViews,
Parameters.Properties.Image.Dewarp,
Parameters.PIRSensor.Sensitivity,
Parameters.Properties.EmbeddedDevelopment.Version,
Parameters.Properties.LightControl.LightControl,
PtzLimits,
ViewAreaEnabled
};

        public CapabilitiesService(IParamClient paramClient, IPtzClient ptzClient,
            IMinAcapVmd2Setting minAcapVmd21Setting, IResolutionsService resolutionsService,
            double reconnectInterval = DefaultReconnectInterval)
        {
            // Rejects zero and negative intervals, which would make the retry delay meaningless.
            Parameter.Requires(reconnectInterval > 0);
            this.paramClient = paramClient;
            this.ptzClient = ptzClient;
            this.minAcapVmd21Setting = minAcapVmd21Setting;
            this.resolutionsService = resolutionsService;
            this.reconnectInterval = TimeSpan.FromSeconds(reconnectInterval);
            capabilities = new Dictionary<CameraId, CancelableTask>();
        }

        /// <summary>
        /// Every caller for the same camera gets the same stored task, so results are fetched once
        /// per attempt. An unknown or removed camera gets an already faulted task, never null.
        /// </summary>
        public Task<Capabilities> GetCapabilitiesAsync(CameraId cameraId)
        {
            lock (syncRoot)
            {
                CancelableTask task;
                if (capabilities.TryGetValue(cameraId, out task))
                {
                    return task.Task;
                }
            }

            return TaskBuilder.FromException<Capabilities>(new CameraRemovedException("Camera removed"));
        }

        /// <summary>
        /// Cancelling wakes a retry that is waiting in its delay, which then fails its source with
        /// CameraRemovedException; cameras without an entry are skipped.
        /// </summary>
        public void RemoveCameras(IEnumerable<Camera> cameras)
        {
            lock (syncRoot)
            {
                foreach (var camera in cameras)
                {
                    CancelableTask task;
                    if (capabilities.TryGetValue(camera.Id, out task))
                    {
                        task.CancellationTokenSource.Cancel();
                        capabilities.Remove(camera.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Each camera's fetch starts at once while the lock is held; callers later pick up the
        /// result through GetCapabilitiesAsync.
        /// </summary>
        public void AddCameras(IEnumerable<Camera> cameras)
        {
            lock (syncRoot)
            {
                foreach (var camera in cameras)
                {
                    // This source is owned by the entry and reused by every retry for this camera.
                    var cts = new CancellationTokenSource();
                    // The entry must exist before the fetch starts, because the fetch's catch
                    // block looks it up to decide whether to retry.
                    var source = CreateCameraTaskSource(camera, cts);
                    source.TrySetOutcome(StartGetCameraCapabilitiesAsync(camera, cts.Token));
                }
            }
        }

        private TaskCompletionSource<Capabilities> CreateCameraTaskSource(Camera camera, CancellationTokenSource cts)
        {
            // Observes the task so the expected failures (cancellation, VAPIX errors and camera
            // removal) are swallowed; any other fault goes on to FailOnFaulted.
            var source = new TaskCompletionSource<Capabilities>();
            ((Task)source.Task)
                .Then(() => { })
                .Catch().Exception<OperationCanceledException>(e => { })
                .Catch().Exception<VapixException>(ex => { })
                .Catch().Exception<CameraRemovedException>(ex => { })
                .FailOnFaulted();

            // Overwrites any earlier entry for this camera. Both callers reach this point while
            // holding syncRoot.
            capabilities[camera.Id] = new CancelableTask(source.Task, cts);
            return source;
        }

        /// <summary>
        /// Parameters come first because the PTZ query needs the video source and view counts from
        /// them. The serial check in ParseCapabilities runs only after all three requests succeed.
        /// </summary>
        private async Task<Capabilities> StartGetCameraCapabilitiesAsync(Camera camera, CancellationToken ct)
        {
            try
            {
                Log.Info(
                    "Start get camera capabilities on {0}:{1} ",
                    camera.Address,
                    camera.Port);

                var device = new VapixDevice(
                    camera.Address,
                    port: camera.Port,
                    credentials: camera.Credentials);

                var parameters = await GetParametersAsync(device, camera.VideoSourceIndex, ct);

                Log.Info(
                    "Get PTZ capabilities on {0}:{1} ",
                    camera.Address,
                    camera.Port);

                var ptzCapabilities = await GetPtzCapabilitiesAsync(camera, parameters, ct);
                var resolutions = await resolutionsService.GetResolutionsAsync(device, camera.VideoSourceIndex, ct);

                return ParseCapabilities(camera, parameters, ptzCapabilities, resolutions);
            }
            catch (VapixException e)
            {
                // Only VapixException is caught here; any other failure faults the task without a
                // retry.
                Log.Warn("{0} Exception from device {1}", e.GetType(), camera);

                lock (syncRoot)
                {
                    CancelableTask cancelableTask;
                    // A missing entry or a cancelled source means the camera was removed, so no
                    // retry is started.
                    if (capabilities.TryGetValue(camera.Id, out cancelableTask)
                        && !cancelableTask.CancellationTokenSource.IsCancellationRequested)
                    {
                        // Not awaited. The retry runs synchronously up to its delay, so the entry
                        // is replaced before this catch rethrows, and new callers already get the
                        // retry's task.
                        RetryGetCameraCapabilitiesAsync(camera, cancelableTask).FailOnFaulted();
                    }
                    else
                    {
                        Log.Warn("Not retrying - camera {0} removed", camera);
                    }
                }

                // Rethrowing faults the current attempt's task for callers that already hold it.
                throw;
            }
        }

        private Task<NameValueCollection> GetParametersAsync(VapixDevice device, int videoSourceIndex, CancellationToken ct)
        {
            // Copied so the shared base list stays unchanged. For a non-zero index the resolution
            // of that image is added, which GetViewAspectRatio reads.
            var parameters = new List<string>(requestParameters);
            if (videoSourceIndex > 0)
            {
                parameters.Add(Parameters.Image.I(videoSourceIndex).Appearance.Resolution);
            }

            return paramClient.GetParametersAsync(device, parameters, ct);
        }

        private async Task<PtzCapabilities> GetPtzCapabilitiesAsync(Camera camera, NameValueCollection parameters,
            CancellationToken ct)
        {
            // A device with several sources or several views, or any camera with a non-zero video
            // source index, is queried through user interface requests.
            var isMultipleVideos = GetVideoSourceCount(parameters) > 1 || GetViewCount(parameters) > 1;
            var videoSource = new VapixVideoSource(
                camera.Address, camera.Port,
                camera.Credentials,
                videoSourceIndex: camera.VideoSourceIndex,
                useUserInterfaceRequests: isMultipleVideos || camera.VideoSourceIndex > 0);

            try
            {
                return await ptzClient.GetPtzCapabilitiesAsync(videoSource, ct);
            }
            catch (VapixException e)
            {
                Log.Info("Failed to get PTZ, camera {0}, error: {1}", camera.Id, e.Message);
                // An HTTP 500 is rethrown so the caller's retry path runs. For example, a 404
                // instead falls through and the camera is reported as having no PTZ.
                if (IsInternalServerError(e))
                {
                    Log.Info("Camera could be starting retry camera {0}, error: {1}",
                        camera.Id, e.Message);
                    throw;
                }

                // All three flags false: the camera is treated as having no PTZ support instead of
                // failing the whole fetch.
                return new PtzCapabilities(false, false, false);
            }
        }
        private Capabilities ParseCapabilities(Camera camera, NameValueCollection parameters,
            PtzCapabilities ptzCapabilities, IEnumerable<Resolution> resolutions)
        {
            Log.Info("Retrieved capabilities for {0}.", camera);
            var serialNumber = GetSerialNumber(parameters);
            // Only the device's value is uppercased, so a match needs camera.SerialNumber in
            // uppercase. A missing serial yields null and also fails unless the expected serial is
            // null.
            if (serialNumber != camera.SerialNumber)
            {
                Log.Warn("Expected serial {0}, was {1}", camera.SerialNumber, serialNumber);
                throw new NoContactException("Not same camera has responded.");
            }

            var viewCount = GetViewCount(parameters);
            var videoSourceCount = GetVideoSourceCount(parameters);
            var tiltOrientation = GetTiltOrientation(parameters, camera);
            var isLightSupported = GetIsLightSupported(parameters);
            // Example: 4 sources and 1 view give 4 views and no multiple views; 1 source and 3
            // views give 3 views with multiple views set.
            var numberOfViews = videoSourceCount > 1 ? videoSourceCount : viewCount;
            var isMultipleViews = videoSourceCount == 1 && viewCount > 1;
            if (camera.VideoSourceIndex > 0)
            {
                if (videoSourceCount == 1 && !isMultipleViews)
                {
                    Log.Warn("Camera is not multiple port/view device but has higher video index");
                    // Example: index 2 on a single-source, single-view device reports 3 views, so
                    // the index stays within the view count.
                    numberOfViews = camera.VideoSourceIndex + 1;
                }
            }

            var nativeAspectRatio = GetNativeAspectRatio(parameters);

            return new Capabilities(
                resolutions,
                numberOfViews,
                ptzCapabilities,
                GetPirSupport(parameters),
                GetApplicationSupport(parameters),
                nativeAspectRatio,
                hasMultipleViews: isMultipleViews,
                tiltOrientation: tiltOrientation,
                hasLightSupport: isLightSupported,
                viewAspectRatio: GetViewAspectRatio(parameters, camera.VideoSourceIndex, nativeAspectRatio));
        }

        /// <summary>
        /// Keeps the original token source, so RemoveCameras still cancels this retry. A failure in
        /// the new attempt schedules yet another retry, so retries repeat every interval until
        /// success, a non-VAPIX failure or removal.
        /// </summary>
        private async Task RetryGetCameraCapabilitiesAsync(Camera camera, CancelableTask cancelableTask)
        {
            var cts = cancelableTask.CancellationTokenSource;
            var source = CreateCameraTaskSource(camera, cts);
            try
            {
                // Cancellation here throws OperationCanceledException, handled below; the new
                // fetch does not start.
                await TaskEx.Delay(reconnectInterval, cts.Token);
                var task = StartGetCameraCapabilitiesAsync(camera, cts.Token);
                // The retry's source takes on the outcome of the new fetch.
                source.TrySetOutcome(task);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Camera removed {0}", camera.SerialNumber);
                // Faults the retry's task with CameraRemovedException, which the observer set up
                // in CreateCameraTaskSource swallows.
                source.TrySetException(new CameraRemovedException());
            }
        }
        
        /// <summary>
        /// A missing or non-numeric value is logged as an error and counted as one source.
        /// </summary>
        private static int GetVideoSourceCount(NameValueCollection parameters)
        {
            var parameterValue = parameters[Parameters.ImageSource.NbrOfSources];
            int count;
            if (int.TryParse(parameterValue, out count))
            {
                return count;
            }

            Log.Error("Could not parse video source count: \"{0}\"",
                parameterValue);

            return DefaultVideoSourceCount;
        }

        private static bool GetIsLightSupported(NameValueCollection parameters)
        {
            // Exact, case-sensitive match on "yes"; a missing parameter means no light support.
            return parameters[Parameters.Properties.LightControl.LightControl] == Yes;
        }

        /// <summary>
        /// Orientation applies only to index 0 on devices reporting a non-blank Dewarp property.
        /// The explicit tilt parameter is preferred, and the L5 PTZ limits are the fallback when it
        /// is blank.
        /// </summary>
        private static TiltOrientation GetTiltOrientation(NameValueCollection parameters, Camera camera)
        {
            var isDewarpedString = parameters[Parameters.Properties.Image.Dewarp];
            if (!string.IsNullOrWhiteSpace(isDewarpedString) && camera.VideoSourceIndex == 0)
            {
                var tiltOrientationValueString = parameters[Parameters.ImageSource
                    .I(camera.VideoSourceIndex).CameraTiltOrientation];
                
                if (string.IsNullOrWhiteSpace(tiltOrientationValueString))
                {
                    return GetTiltOrientationFromMinMaxLimit(parameters);
                }
                
                return GetTiltOrientationFromTiltOrientationParameter(tiltOrientationValueString);
            }

            return TiltOrientation.NotApplicable;
        }

        /// <summary>
        /// All four limits must parse, otherwise NotApplicable. Example: pan -180..180 with tilt
        /// -90..0 gives Ceiling, and with tilt 0..90 gives Desk. Pan -90..90 with tilt -90..90
        /// gives Wall; any other range gives NotApplicable.
        /// </summary>
        private static TiltOrientation GetTiltOrientationFromMinMaxLimit(NameValueCollection parameters)
        {
            int panMax, tiltMin, panMin, tiltMax;
            if (int.TryParse(parameters[Parameters.PTZ.Limit.L(5).MaxTilt], out tiltMax)
                && int.TryParse(parameters[Parameters.PTZ.Limit.L(5).MinTilt], out tiltMin)
                && int.TryParse(parameters[Parameters.PTZ.Limit.L(5).MaxPan], out panMax)
                && int.TryParse(parameters[Parameters.PTZ.Limit.L(5).MinPan], out panMin))
            {
                if (panMin == -180
                    && panMax == 180)
                {
                    if (tiltMin == MinusNinety
                        && tiltMax == Zero)
                    {
                        return TiltOrientation.Ceiling;
                    }

                    if (tiltMin == Zero
                        && tiltMax == Ninety)
                    {
                        return TiltOrientation.Desk;
                    }
                }
                else
                {
                    if (panMin == MinusNinety
                        && panMax == Ninety
                        && tiltMin == MinusNinety
                        && tiltMax == Ninety)
                    {
                        return TiltOrientation.Wall;
                    }
                }
            }

            return TiltOrientation.NotApplicable;
        }

        /// <summary>
        /// Maps -90 to Ceiling, 90 to Desk and 0 to Wall; any other number or unparsable text gives
        /// NotApplicable.
        /// </summary>
        private static TiltOrientation GetTiltOrientationFromTiltOrientationParameter(string tiltOrientation)
        {
            int tiltOrientationValue;
            if (int.TryParse(tiltOrientation, out tiltOrientationValue))
            {
                switch (tiltOrientationValue)
                {
                    case (MinusNinety):
                        return TiltOrientation.Ceiling;
                    case (Ninety):
                        return TiltOrientation.Desk;
                    case (Zero):
                        return TiltOrientation.Wall;
                }
            }

            return TiltOrientation.NotApplicable;
        }

        /// <summary>
        /// True only when the inner exception is a WebException carrying an HttpWebResponse with
        /// status 500. No inner exception, no response or another status all give false.
        /// </summary>
        private static bool IsInternalServerError(VapixException e)
        {
            if (e.InnerException != null)
            {
                var webException = e.InnerException as WebException;
                if (webException != null)
                {
                    var webResponse = webException.Response as HttpWebResponse;
                    if (webResponse != null
                        && webResponse.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uppercased with invariant culture so the serial comparison ignores letter case on the
        /// device side; null when the parameter is absent.
        /// </summary>
        private static string GetSerialNumber(NameValueCollection parameters)
        {
            var serialNumber = parameters[Parameters.Properties.System.SerialNumber];
            if (serialNumber != null)
            {
                return serialNumber.ToUpperInvariant();
            }

            return null;
        }

        /// <summary>
        /// Firmware older than the view-area minimum with a blank tilt orientation forces one view,
        /// whatever NbrOfViews says. Unparsable firmware skips that check, and a missing or
        /// non-numeric view count also gives one view.
        /// </summary>
        private static int GetViewCount(NameValueCollection parameters)
        {
            Version version;
            if (Version.TryParse(parameters[Parameters.Properties.Firmware.Version], out version))
            {
                if (version < FirmwareVersion.MinimumViewAreasVersion
                    && string.IsNullOrWhiteSpace(parameters[Parameters.ImageSource.I(0)
                    .CameraTiltOrientation]))
                {
                    return DefaultViewCount;
                }
            }

            int viewCount;
            if (int.TryParse(parameters[Parameters.Properties.Image.NbrOfViews], out viewCount))
            {
                return viewCount;
            }

            return DefaultViewCount;
        }

        private static bool GetPirSupport(NameValueCollection parameters)
        {
            // PIR counts as supported when the sensitivity parameter parses as an integer; its
            // value is not used.
            int dummy;
            return int.TryParse(parameters[Parameters.PIRSensor.Sensitivity], out dummy);
        }

        /// <summary>
        /// Instance method because it reads the configured minimum version. All three conditions
        /// must hold: parsable version, at least that minimum, and exactly one video source.
        /// </summary>
        private bool GetApplicationSupport(NameValueCollection parameters)
        {
            Version version;
            var parsedVersion = Version.TryParse(parameters[Parameters.Properties.EmbeddedDevelopment.Version], out version);

            return parsedVersion && version >= minAcapVmd21Setting.MinVersion && GetVideoSourceCount(parameters) == 1;
        }

        /// <summary>
        /// Always reads sensor 0, whichever video source index the camera uses.
        /// </summary>
        private static AspectRatio GetNativeAspectRatio(NameValueCollection parameters)
        {
            var aspectRatioText = parameters[Parameters.ImageSource.I(0).Sensor.AspectRatio];
            return AspectRatioCalculator.ParseAspectRatio(aspectRatioText);
        }

        /// <summary>
        /// Index 0 always gets the native ratio. A non-zero index uses the ratio derived from its
        /// image resolution and falls back to native when that resolution gives Unknown.
        /// </summary>
        private static AspectRatio GetViewAspectRatio(NameValueCollection parameters, int videoSourceIndex, AspectRatio nativeAspectRatio)
        {
            var aspectRatio = AspectRatio.Unknown;
            if (videoSourceIndex > 0)
            {
                aspectRatio = AspectRatioCalculator.ParseResolutionToAspectRatio(
                        parameters[Parameters.Image.I(videoSourceIndex).Appearance.Resolution]);
            }

            if (aspectRatio == AspectRatio.Unknown)
            {
                return nativeAspectRatio;
            }

            return aspectRatio;
        }
    }
}
