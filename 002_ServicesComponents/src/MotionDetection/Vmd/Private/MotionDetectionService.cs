/*
 * Reads and writes a network camera's motion detection windows through a parameter client and
 * converts them to and from MotionDetectionSettings rectangles. Each public entry point reads one
 * parameter set: the image source count, the sensor aspect ratio, the whole Motion group and the
 * view count. It turns every key ending in ".Name" into a MotionDetectionWindow and picks the
 * include and exclude windows by their configured names. Writing settings updates or adds the
 * include window, then adds, updates or removes the exclude window depending on whether the
 * requested exclude rectangle is empty. Windows built locally take their defaults from the medium
 * predefined sensitivity and fixed coordinates.
 */
namespace Services.Components.MotionDetection.Vmd.Private
{
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using global::Services.Components.Cameras;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CameraParameters = Telvonex.Vapix.Parameters;

    internal class MotionDetectionService : IMotionDetectionService
    {
        // Default include window
        private const int DefaultBottom = 9899;
        /// <summary>
        /// Id given to windows built locally before they exist on the camera; after an add, the
        /// window is re-read by name so the returned object carries the Id parsed from the camera's
        /// group key.
        /// </summary>
        private const string DefaultId = "1";
        /// <summary>
        /// With Left and Top at 100 and Right and Bottom at 9899, a default window becomes a
        /// rectangle of width and height 9799 (9899 - 100) when converted to settings.
        /// </summary>
        private const int DefaultLeft = 100;
        private const int DefaultRight = 9899;
        private const int DefaultTop = 100;
        private const int DefaultVideoSourceCount = 1;

        // Default exclude window
        private const int DefaultExcludeWindowHistory = 0;
        /// <summary>
        /// Object size, history and sensitivity for an exclude window used only when no exclude
        /// window is found on the camera; an existing one keeps its own values.
        /// </summary>
        private const int DefaultExcludeWindowObjectSize = 0;
        private const int DefaultExcludeWindowSensitivity = 0;
        /// <summary>
        /// Used for every read, add, set and remove of camera parameters; the service holds no
        /// other state between calls.
        /// </summary>
        private readonly Telvonex.Vapix.Param.IParamClient paramClient;

        /// <summary>
        /// Copied once from the medium predefined sensitivity in the constructor and used for every
        /// default include window this instance builds.
        /// </summary>
        private readonly int defaultHistory;
        private readonly int defaultObjectSize;
        private readonly int defaultSensitivity;
        private readonly IExcludeMotionWindowNameSetting excludeMotionWindowNameSetting;
        private readonly IMotionDetectionRequestBuilder motionDetectionRequestBuilder;
        private readonly IMotionWindowNameSetting motionWindowNameSetting;
        private readonly IVideoMotionSensitivityHandler videoMotionSensitivityHandler;

        /// <summary>
        /// The medium values are read into plain int fields here, so later changes to the
        /// predefined sensitivities do not reach an existing service.
        /// </summary>
        public MotionDetectionService(IMotionDetectionRequestBuilder motionDetectionRequestBuilder, Telvonex.Vapix.Param.IParamClient paramClient, IMotionWindowNameSetting motionWindowNameSetting, IPredefinedVideoMotionSensitivities predefinedVideoMotionSensitivities, IVideoMotionSensitivityHandler videoMotionSensitivityHandler, IExcludeMotionWindowNameSetting excludeMotionWindowNameSetting)
        {
            this.motionDetectionRequestBuilder = motionDetectionRequestBuilder;
            this.paramClient = paramClient;
            this.motionWindowNameSetting = motionWindowNameSetting;
            this.videoMotionSensitivityHandler = videoMotionSensitivityHandler;
            this.excludeMotionWindowNameSetting = excludeMotionWindowNameSetting;
            defaultObjectSize = predefinedVideoMotionSensitivities.Medium.ObjectSize;
            defaultHistory = predefinedVideoMotionSensitivities.Medium.History;
            defaultSensitivity = predefinedVideoMotionSensitivities.Medium.Sensitivity;
        }

        /// <summary>
        /// Returns null when no parsed window has the include name; unlike
        /// GetOrAddDefaultMotionDetectionWindowAsync it never writes to the camera.
        /// </summary>
        public async Task<MotionDetectionWindow> GetDefaultMotionDetectionWindowAsync(VapixVideoSource device, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device);

            Log.Info("Gets default motion detection include window {0}:{1}, VideoSourceIndex: {2}", device.Address, device.Port, device.VideoSourceIndex);
            var parameters = await GetCameraParametersAsync(device, ct);
            bool isMultipleViewDevice = IsMultipleViewDevice(parameters);
            IList<MotionDetectionWindow> windows = ParseMotionDetectionWindows(parameters, device, isMultipleViewDevice);
            string includeWindowName = GetIncludeWindowName(device, isMultipleViewDevice);
            return windows.FirstOrDefault(w => w.Name == includeWindowName);
        }

        /// <summary>
        /// When the include window is missing, the default one is added and the result is re-read
        /// from the camera by name, so the returned window reflects what the camera stored, or null
        /// if no window with that name comes back.
        /// </summary>
        public async Task<MotionDetectionWindow> GetOrAddDefaultMotionDetectionWindowAsync(VapixVideoSource device, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device);

            Log.Info("Gets or adds default motion detection include window {0}:{1}, VideoSourceIndex: {2}", device.Address, device.Port, device.VideoSourceIndex);
            NameValueCollection parameters = await GetCameraParametersAsync(device, ct);
            bool isMultipleViewDevice = IsMultipleViewDevice(parameters);
            IList<MotionDetectionWindow> windows = ParseMotionDetectionWindows(parameters, device, isMultipleViewDevice);
            string windowName = GetIncludeWindowName(device, isMultipleViewDevice);
            MotionDetectionWindow window = windows.FirstOrDefault(w => w.Name == windowName);
            if (window != null)
            {
                return window;
            }

            var defaultMotionDetectionWindow = CreateDefaultMotionDetectionWindow(device, windowName, isMultipleViewDevice);
            return await AddMotionDetectionWindowAsync(device, defaultMotionDetectionWindow, isMultipleViewDevice, ct);
        }

        /// <summary>
        /// The request content is produced by the request builder from the given window; this
        /// method only logs and forwards it.
        /// </summary>
        public Task SetMotionDetectionWindowAsync(VapixVideoSource device, MotionDetectionWindow motionDetectionWindow, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device);
            Parameter.RequiresNotNull(motionDetectionWindow);

            Log.Info("Sets the motion detection window {0}:{1}, VideoSourceIndex: {2}", device.Address, device.Port, device.VideoSourceIndex);
            var param = motionDetectionRequestBuilder.MakeSetMotionDetectionWindowRequest(motionDetectionWindow);
            return paramClient.SetParametersAsync(device, param, ct);
        }

        public Task RemoveMotionDetectionWindowAsync(VapixVideoSource device, MotionDetectionWindow motionDetectionWindow, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device);
            Parameter.RequiresNotNull(motionDetectionWindow);

            Log.Info("Removes the motion detection window {0}:{1}, VideoSourceIndex: {2}", device.Address, device.Port, device.VideoSourceIndex);
            int windowId;
            // The parameter removed is derived from the Id, so Id "3" removes "Motion.M3"; an
            // empty or non-numeric Id, such as one from a group without the "Motion.M" prefix,
            // throws before any request is sent.
            if (!int.TryParse(motionDetectionWindow.Id, out windowId))
            {
                throw new VapixProtocolException(motionDetectionWindow.Id);
            }

            var motionParam = new[] { $"Motion.M{windowId}" };
            return paramClient.RemoveParametersAsync(device, motionParam, ct);
        }

        public async Task<MotionDetectionSettings> GetMotionDetectionSettingsAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera);

            Log.Info("Gets the motion detection settings {0}:{1}, VideoSourceIndex: {2}", camera.Address, camera.Port, camera.VideoSourceIndex);
            // A plain device is enough for the first read; the video source, with its
            // multi-channel flag, can only be built after the source and view counts are known.
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            var parameters = await GetCameraParametersAsync(device, ct);
            VapixVideoSource videoSource = GetVapixVideoSource(parameters, camera);
            bool isMultipleViewDevice = IsMultipleViewDevice(parameters);
            IList<MotionDetectionWindow> windows = ParseMotionDetectionWindows(parameters, videoSource, isMultipleViewDevice);
            var settings = CreateMotionDetectionSettingsFromWindows(videoSource, windows, isMultipleViewDevice);
            // The settings object is built from windows alone, so the caller's camera is attached
            // here before returning.
            settings.Camera = camera;
            return settings;
        }

        public async Task SetMotionDetectionSettingsAsync(Camera camera, MotionDetectionSettings settings, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera);
            Parameter.RequiresNotNull(settings);

            Log.Info("Sets motion detection settings {0}:{1}, VideoSourceIndex: {2}", camera.Address, camera.Port, camera.VideoSourceIndex);
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            // A single read feeds both window lookups below, so the include and exclude updates
            // work on the state as it was before either write.
            var parameters = await GetCameraParametersAsync(device, ct);
            var videoSource = GetVapixVideoSource(parameters, camera);
            var isMultipleViewDevice = IsMultipleViewDevice(parameters);
            var motionDetectionWindows = ParseMotionDetectionWindows(parameters, videoSource, isMultipleViewDevice);
            var includeWindow = motionDetectionWindows.FirstOrDefault(window => window.Name == GetIncludeWindowName(videoSource, isMultipleViewDevice));
            var excludeWindow = motionDetectionWindows.FirstOrDefault(window => window.Name == GetExcludeWindowName(videoSource, isMultipleViewDevice));
            // Awaited in order: the include window is written completely before the exclude window
            // is changed.
            await SetOrAddIncludeWindowAsync(videoSource, includeWindow, settings, isMultipleViewDevice, ct);
            await UpdateExcludeWindowAsync(videoSource, excludeWindow, settings, isMultipleViewDevice, ct);
        }

        /// <summary>
        /// Parses one window per group found by GetMotionDetectionGroups; the Device argument only
        /// decides the default ImageSource, which is overwritten below anyway.
        /// </summary>
        private IList<MotionDetectionWindow> ParseMotionDetectionWindows(NameValueCollection motionDetectionParams, VapixVideoSource device, bool isMultipleViewDevice)
        {
            IList<MotionDetectionWindow> windows = new List<MotionDetectionWindow>();
            var windowGroups = GetMotionDetectionGroups(motionDetectionParams);
            foreach (string group in windowGroups)
            {
                string name = ParamToString(motionDetectionParams.GetValues(group + ".Name"));

                // Create windows with default values in case vapix not supported
                MotionDetectionWindow window = CreateDefaultMotionDetectionWindow(device, name, isMultipleViewDevice);
                // Every field after the name is overwritten from the parameters; a missing or
                // non-numeric value becomes 0 through ParamToInt rather than keeping the value
                // from the default window.
                window.Id = GetIdFromGroup(group);
                window.Group = group;
                window.Left = ParamToInt(motionDetectionParams.GetValues(group + ".Left"));
                window.Right = ParamToInt(motionDetectionParams.GetValues(group + ".Right"));
                window.Top = ParamToInt(motionDetectionParams.GetValues(group + ".Top"));
                window.Bottom = ParamToInt(motionDetectionParams.GetValues(group + ".Bottom"));
                window.ImageSource = ParamToInt(motionDetectionParams.GetValues(group + ".ImageSource"));
                window.History = ParamToInt(motionDetectionParams.GetValues(group + ".History"));
                window.ObjectSize = ParamToInt(motionDetectionParams.GetValues(group + ".ObjectSize"));
                window.Sensitivity = ParamToInt(motionDetectionParams.GetValues(group + ".Sensitivity"));
                // Anything other than exactly "include", including a missing WindowType that
                // yields an empty string, marks the window as exclude.
                window.IsExclude = ParamToString(motionDetectionParams.GetValues(group + ".WindowType")) != "include";
                windows.Add(window);
            }

            return windows;
        }

        /// <summary>
        /// A device with more than one image source is never treated as multiple-view, even if it
        /// also reports more than one view; a missing or non-numeric view count also gives false.
        /// </summary>
        private static bool IsMultipleViewDevice(NameValueCollection parameters)
        {
            if (IsMultiVideoSourceDevice(parameters))
            {
                return false;
            }

            int nbrOfViews;
            return int.TryParse(parameters[CameraParameters.Properties.Image.NbrOfViews], out nbrOfViews) && nbrOfViews > 1;
        }

        /// <summary>
        /// On multi-port devices that are not multiple-view, the configured name gets the 1-based
        /// source index appended, so with setting value V and VideoSourceIndex 1 the name is "V2";
        /// otherwise the setting value is used unchanged.
        /// </summary>
        private string GetIncludeWindowName(VapixVideoSource videoSource, bool isMultipleViewDevice)
        {
            if (videoSource.IsMultiplePortDevice && !isMultipleViewDevice)
            {
                return motionWindowNameSetting.Value + (videoSource.VideoSourceIndex + 1);
            }

            return motionWindowNameSetting.Value;
        }

        /// <summary>
        /// Multiple-view devices always use image source 0, because their views share one source;
        /// other devices use the video source index.
        /// </summary>
        private MotionDetectionWindow CreateDefaultMotionDetectionWindow(VapixVideoSource device, string name, bool isMultipleViewDevice)
        {
            return new MotionDetectionWindow(
                DefaultId, null, name, false, defaultObjectSize, defaultHistory, defaultSensitivity, DefaultLeft,
                DefaultRight, DefaultTop, DefaultBottom, isMultipleViewDevice ? 0 : device.VideoSourceIndex);
        }

        /// <summary>
        /// Adds under the "Motion" group with the "motion" template, then re-reads the whole Motion
        /// group and returns the first window whose name matches, or null if none does.
        /// </summary>
        private async Task<MotionDetectionWindow> AddMotionDetectionWindowAsync(VapixVideoSource device, MotionDetectionWindow motionDetectionWindow, bool isMultipleViewDevice, CancellationToken ct = default(CancellationToken))
        {
            Log.Info("Adds motion detection window to {0}:{1}, VideoSourceIndex: {2}", device.Address, device.Port, device.VideoSourceIndex);
            var param = motionDetectionRequestBuilder.MakeAddMotionDetectionWindowParametersRequest(motionDetectionWindow);
            await paramClient.AddParametersAsync(device, "Motion", "motion", param, ct);
            return await GetWindowByNameAsync(device, motionDetectionWindow.Name, isMultipleViewDevice, ct);
        }

        private async Task<MotionDetectionWindow> GetWindowByNameAsync(VapixVideoSource device, string name, bool isMultipleViewDevice, CancellationToken ct)
        {
            Log.Info("Gets the motion detection window {0}:{1}, VideoSourceIndex: {2}", device.Address, device.Port, device.VideoSourceIndex);
            string[] parameters = { "Motion" };
            // Only the Motion group is requested here, so the source and view counts are not
            // re-read and the caller's multiple-view flag is reused.
            var result = await paramClient.GetParametersAsync(device, parameters, ct);
            var windows = ParseMotionDetectionWindows(result, device, isMultipleViewDevice);
            return windows.FirstOrDefault(window => window.Name == name);
        }

        private Task<NameValueCollection> GetCameraParametersAsync(VapixDevice camera, CancellationToken ct)
        {
            // A new VapixDevice is built from the address, port and credentials, so a
            // VapixVideoSource passed in is queried as a plain device.
            var vapixDevice = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            var parameters = new List<string>
                             {
                                 CameraParameters.ImageSource.NbrOfSources,
                                 CameraParameters.ImageSource.I(0).Sensor.AspectRatio,
                                 "Motion",
                                 CameraParameters.Properties.Image.NbrOfViews
                             };
            return paramClient.GetParametersAsync(vapixDevice, parameters, ct);
        }

        /// <summary>
        /// The flag passed to VapixVideoSource is true when the device has several image sources or
        /// several views, and that flag later drives the per-source name suffix.
        /// </summary>
        private static VapixVideoSource GetVapixVideoSource(NameValueCollection parameters, Camera camera)
        {
            var isMultipleChannelDevice = IsMultiVideoSourceDevice(parameters) || IsMultipleViewDevice(parameters);
            return new VapixVideoSource(camera.Address, camera.Port, camera.Credentials, camera.VideoSourceIndex, isMultipleChannelDevice);
        }

        /// <summary>
        /// True only when the source count parses and exceeds 1; a missing entry counts as a single
        /// source.
        /// </summary>
        private static bool IsMultiVideoSourceDevice(NameValueCollection parameters)
        {
            int nbrOfImageSources;
            return int.TryParse(parameters[CameraParameters.ImageSource.NbrOfSources], out nbrOfImageSources) && nbrOfImageSources > 1;
        }

        /// <summary>
        /// Rectangles are built from edges, so a window with Left 100 and Right 400 gives X 100 and
        /// width 300; the sensitivity comes from the include window alone.
        /// </summary>
        private MotionDetectionSettings CreateMotionDetectionSettingsFromWindows(VapixVideoSource device, IList<MotionDetectionWindow> windows, bool isMultipleViewDevice)
        {
            var includeWindow = windows.FirstOrDefault(window => window.Name == GetIncludeWindowName(device, isMultipleViewDevice));
            var excludeWindow = windows.FirstOrDefault(window => window.Name == GetExcludeWindowName(device, isMultipleViewDevice));

            // if there is no include window int Vapix, create a default one
            if (includeWindow == null)
            {
                // When the camera has no include window, the returned settings describe the
                // default window, but nothing is written to the camera.
                includeWindow = CreateDefaultMotionDetectionWindow(device, GetIncludeWindowName(device, isMultipleViewDevice), isMultipleViewDevice);
            }

            var includeWindowRectangle = new Rectangle(
                includeWindow.Left,
                includeWindow.Top,
                includeWindow.Right - includeWindow.Left,
                includeWindow.Bottom - includeWindow.Top);

            // Rectangle.Empty marks a missing exclude window, matching the test
            // UpdateExcludeWindowAsync uses to decide on removal.
            var excludeWindowRectangle = Rectangle.Empty;
            if (excludeWindow != null)
            {
                excludeWindowRectangle = new Rectangle(
                    excludeWindow.Left,
                    excludeWindow.Top,
                    excludeWindow.Right - excludeWindow.Left,
                    excludeWindow.Bottom - excludeWindow.Top);
            }

            var createdSensitivity = videoMotionSensitivityHandler.GetMotionDetectionSensitivity(includeWindow);
            return new MotionDetectionSettings(includeWindowRectangle, excludeWindowRectangle, createdSensitivity);
        }

        /// <summary>
        /// Returns the add or set Task without awaiting; when adding, the re-read window is
        /// discarded because the caller sees only a Task.
        /// </summary>
        private Task SetOrAddIncludeWindowAsync(VapixVideoSource device, MotionDetectionWindow includeWindow, MotionDetectionSettings settings, bool isMultipleViewDevice, CancellationToken ct)
        {
            if (includeWindow == null)
            {
                // With no existing window the new one gets DefaultId and a null group; otherwise
                // the camera's Id and Group are kept so the set request targets the same entry.
                return AddMotionDetectionWindowAsync(device, CreateIncludeWindowFromSettings(settings, device, null, isMultipleViewDevice), isMultipleViewDevice, ct);
            }

            return SetMotionDetectionWindowAsync(device, CreateIncludeWindowFromSettings(settings, device, includeWindow, isMultipleViewDevice), ct);
        }

        private async Task UpdateExcludeWindowAsync(VapixVideoSource device, MotionDetectionWindow currentExcludeWindow, MotionDetectionSettings settings, bool isMultipleViewDevice, CancellationToken ct)
        {
            // An exclude rectangle equal to Rectangle.Empty (all zero) means no exclude window, so
            // one at 0,0 with size 0 is removed rather than written.
            if (settings.ExcludeWindow == Rectangle.Empty)
            {
                if (currentExcludeWindow != null)
                {
                    await RemoveMotionDetectionWindowAsync(device, currentExcludeWindow, ct);
                }
            }
            else
            {
                // Built before the add or set branch so both paths send the same name, coordinates
                // and image source.
                var excludeWindow = CreateExcludeWindowFromSettings(device, currentExcludeWindow, settings, isMultipleViewDevice);
                if (currentExcludeWindow == null)
                {
                    await AddMotionDetectionWindowAsync(device, excludeWindow, isMultipleViewDevice, ct);
                }
                else
                {
                    await SetMotionDetectionWindowAsync(device, excludeWindow, ct);
                }
            }
        }

        #region parameter helper methods

        /// <summary>
        /// "Motion.M0.Name" yields group "Motion.M0"; the cut is made at the first ".Name", so a
        /// key containing it earlier is truncated there.
        /// </summary>
        private static IEnumerable<string> GetMotionDetectionGroups(NameValueCollection parameters)
        {
            IList<string> groups = new List<string>();
            foreach (string key in parameters.AllKeys)
            {
                if (!key.EndsWith(".Name", StringComparison.CurrentCulture))
                {
                    continue;
                }

                int index = key.IndexOf(".Name", StringComparison.CurrentCulture);
                groups.Add(key.Substring(0, index));
            }

            return groups;
        }

        /// <summary>
        /// A missing key (null) becomes an empty string, while a present key with no values becomes
        /// null.
        /// </summary>
        private static string ParamToString(IEnumerable<string> names)
        {
            return names != null ? names.FirstOrDefault() : string.Empty;
        }

        /// <summary>
        /// Missing, empty or non-numeric values all become 0, since int.TryParse fails on null and
        /// empty strings.
        /// </summary>
        private static int ParamToInt(IEnumerable<string> names)
        {
            var param = names == null ? string.Empty : names.FirstOrDefault();
            int intValue;
            if (!int.TryParse(param, out intValue))
            {
                intValue = 0; // default if vapix doesn't return a value
            }

            return intValue;
        }

        #endregion

        /// <summary>
        /// The edge values come from the settings rectangle, where Right is X plus Width and Bottom
        /// is Y plus Height, reversing the conversion in CreateMotionDetectionSettingsFromWindows;
        /// the handler gets the existing window, or null, along with the requested sensitivity.
        /// </summary>
        private MotionDetectionWindow CreateIncludeWindowFromSettings(MotionDetectionSettings settings, VapixVideoSource device, MotionDetectionWindow includeWindow, bool isMultipleViewDevice)
        {
            var sensitivity = videoMotionSensitivityHandler.GetVideoMotionSensitivity(settings.Sensitivity, includeWindow);
            return new MotionDetectionWindow(includeWindow != null ? includeWindow.Id : DefaultId, includeWindow?.Group, GetIncludeWindowName(device, isMultipleViewDevice), false, sensitivity.ObjectSize, sensitivity.History, sensitivity.Sensitivity, settings.IncludeWindow.Left, settings.IncludeWindow.Right, settings.IncludeWindow.Top, settings.IncludeWindow.Bottom, isMultipleViewDevice ? 0 : device.VideoSourceIndex);
        }

        /// <summary>
        /// The group is always null and the sensitivity values come from the current exclude window
        /// when there is one, else all zero.
        /// </summary>
        private MotionDetectionWindow CreateExcludeWindowFromSettings(VapixVideoSource device, MotionDetectionWindow excludeWindow, MotionDetectionSettings settings, bool isMultipleViewDevice)
        {
            return new MotionDetectionWindow(excludeWindow != null ? excludeWindow.Id : DefaultId, null, GetExcludeWindowName(device, isMultipleViewDevice), true, excludeWindow?.ObjectSize ?? DefaultExcludeWindowObjectSize, excludeWindow?.History ?? DefaultExcludeWindowHistory, excludeWindow?.Sensitivity ?? DefaultExcludeWindowSensitivity, settings.ExcludeWindow.Left, settings.ExcludeWindow.Right, settings.ExcludeWindow.Top, settings.ExcludeWindow.Bottom, isMultipleViewDevice ? 0 : device.VideoSourceIndex);
        }

        /// <summary>
        /// Returns the text after the "Motion.M" prefix length, so "Motion.M3" gives "3"; a group
        /// without the prefix gives an empty Id.
        /// </summary>
        private static string GetIdFromGroup(string group)
        {
            if (group.IndexOf("Motion.M", StringComparison.Ordinal) < 0)
            {
                return string.Empty;
            }

            return group.Substring("Motion.M".Length);
        }

        /// <summary>
        /// Uses the same suffix rule as GetIncludeWindowName, so include and exclude names for one
        /// source always share the same suffix.
        /// </summary>
        private string GetExcludeWindowName(VapixVideoSource videoSource, bool isMultipleViewDevice)
        {
            if (videoSource.IsMultiplePortDevice && !isMultipleViewDevice)
            {
                return excludeMotionWindowNameSetting.Value + (videoSource.VideoSourceIndex + 1);
            }

            return excludeMotionWindowNameSetting.Value;
        }
    }
}
