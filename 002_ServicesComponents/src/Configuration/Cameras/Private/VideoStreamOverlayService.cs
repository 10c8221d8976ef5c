/*
 * Reads and writes a camera's video-stream overlay (date/time, free text and background colour) as
 * VAPIX image parameters through the injected parameter client. A read fetches a fixed list of
 * parameter names for the camera's video source index and turns the returned name/value pairs into
 * an OverlaySettings. A write turns an OverlaySettings into a name/value collection and sends it
 * in one call. Four known exception types from a write are mapped to a ConfigurationStatus and
 * folded into a new configuration by the builder; the read path catches nothing. Each call builds
 * a fresh VapixDevice from the camera's address, port and credentials, and no state is kept
 * between calls.
 */
namespace Services.Components.Configuration.Cameras.Private
{
    using System;
    using System.Collections.Specialized;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;

    using Services.Components.Cameras;

    using Parameters = Telvonex.Vapix.Parameters.Image;

    internal class VideoStreamOverlayService : IVideoStreamOverlayService
    {
        /// <summary>
        /// Sent as the background colour whenever background colour is supported; the read side
        /// only checks that BGColor exists, never its value.
        /// </summary>
        private const string Semitransparent = "semitransparent";
        /// <summary>
        /// Camera values are compared with string ==, which is ordinal and case-sensitive, so a
        /// returned "Yes" reads as false.
        /// </summary>
        private const string Yes = "yes";
        private const string No = "no";

        private readonly IParamClient paramClient;
        private readonly ICameraConfigurationBuilder cameraConfigurationBuilder;
        private readonly IDateFormatConverter dateFormatConverter;

        public VideoStreamOverlayService(
            IParamClient paramClient,
            ICameraConfigurationBuilder cameraConfigurationBuilder,
            IDateFormatConverter dateFormatConverter)
        {
            Parameter.RequiresNotNull(paramClient, "paramClient");
            Parameter.RequiresNotNull(cameraConfigurationBuilder, "cameraConfigurationBuilder");
            Parameter.RequiresNotNull(dateFormatConverter, "DateFormatConverter");

            this.paramClient = paramClient;
            this.cameraConfigurationBuilder = cameraConfigurationBuilder;
            this.dateFormatConverter = dateFormatConverter;
        }

        /// <summary>
        /// Returns a configuration built from the input configuration and a status, which is Ok
        /// only if the set call completes; exceptions other than the four caught propagate to the
        /// caller.
        /// </summary>
        public async Task<CameraConfiguration> SetVideoStreamOverlayAsync(
            Camera camera,
            CameraConfiguration cameraConfiguration,
            OverlaySettings overlaySettings)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNull(cameraConfiguration, "cameraConfiguration");
            Parameter.RequiresNotNull(overlaySettings, "overlaySettings");
            Log.Info("Begin set overlay parameters on camera: {0}", camera.SerialNumber);
            ConfigurationStatus status;
            try
            {
                // The await sits inside the try so faults from the parameter client's task are
                // raised here and caught below.
                await SetOverlayParamsAsync(camera, overlaySettings);
                status = ConfigurationStatus.Ok;
            }
            catch (CameraRemovedException)
            {
                Log.Warn("{0} has been removed", camera.SerialNumber);
                // A removed camera has no status of its own and is reported as the generic Error.
                status = ConfigurationStatus.Error;
            }
            catch (InvalidCredentialsException)
            {
                Log.Warn("Wrong username or password on: {0}", camera.SerialNumber);
                status = ConfigurationStatus.InvalidCredentials;
            }
            catch (NoContactException)
            {
                Log.Warn("Could not contact {0}", camera.SerialNumber);
                status = ConfigurationStatus.NoContact;
            }
            catch (VapixProtocolException exception)
            {
                Log.Warn("Protocol error on: {0}, Exception: {1}", camera.SerialNumber, exception);
                status = ConfigurationStatus.Error;
            }

            var configurationInfo = new ConfigurationInfo(cameraConfiguration, status);
            return this.cameraConfigurationBuilder.BuildCameraConfiguration(configurationInfo);
        }

        public Task<OverlaySettings> GetOverlaySettingsAsync(Camera camera)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Log.Info("Begin get overlay settings on camera: {0}", camera.SerialNumber);
            // Read failures are not caught here, unlike the write path, so they reach the caller
            // through the returned task.
            return this.GetOverlayParamsAsync(camera).Then(overlayParams => CreateOverlaySettings(camera, overlayParams));
        }

        private OverlaySettings CreateOverlaySettings(Camera camera, NameValueCollection overlayParams)
        {
            // Date/time counts as shown only when both clock and date are "yes"; for example,
            // clock "yes" and date "no" gives false, and writing those settings back sets both to
            // "no".
            var showDateTime = overlayParams[Parameters.I(camera.VideoSourceIndex).Text.ClockEnabled] == Yes &&
                               overlayParams[Parameters.I(camera.VideoSourceIndex).Text.DateEnabled] == Yes;

            // A key the camera did not return reads as null from the NameValueCollection indexer,
            // so support means the camera reported BGColor at all.
            var backgroundColorSupported = overlayParams[Parameters.I(camera.VideoSourceIndex).Text.BGColor] != null;

            var useOwnDateFormat = overlayParams[Parameters.OwnDateFormatEnabled] == Yes;
            // If the own-format flag is not "yes", the date format is an empty string and the
            // camera's stored format is ignored.
            var dateFormat = useOwnDateFormat
                                 ? this.dateFormatConverter.FromCameraFormat(overlayParams[Parameters.OwnDateFormat])
                                 : string.Empty;

            // Taken unconverted; it is null if the camera returned no TimeFormat.
            var timeFormat = overlayParams[Parameters.TimeFormat];

            // Stays null when text is disabled, even if the camera still holds a string.
            string overlayText = null;
            if (overlayParams[Parameters.I(camera.VideoSourceIndex).Text.TextEnabled] == Yes)
            {
                overlayText = overlayParams[Parameters.I(camera.VideoSourceIndex).Text.String];
            }

            return new OverlaySettings(overlayText, showDateTime, dateFormat, timeFormat, backgroundColorSupported);
        }

        private NameValueCollection BuildNameValueCollection(Camera camera, OverlaySettings overlaySettings)
        {
            // Date and clock are always written with the same value, matching the both-must-be-yes
            // rule in CreateOverlaySettings.
            var parameterCollection = new NameValueCollection
                                          {
                                              {
                                                  Parameters.I(camera.VideoSourceIndex).Text.DateEnabled,
                                                  overlaySettings.ShowDateTime ? Yes : No
                                              },
                                              {
                                                  Parameters.I(camera.VideoSourceIndex).Text.ClockEnabled,
                                                  overlaySettings.ShowDateTime ? Yes : No
                                              }
                                          };

            // Format parameters are sent only when date/time is shown, so turning it off leaves
            // the camera's formats unchanged. OwnDateFormatEnabled is set because the read side
            // only reads OwnDateFormat back when that flag is "yes".
            if (overlaySettings.ShowDateTime)
            {
                parameterCollection.Add(
                    Parameters.OwnDateFormat,
                    this.dateFormatConverter.ToCameraFormat(overlaySettings.DateFormat));

                parameterCollection.Add(Parameters.TimeFormat, overlaySettings.TimeFormat);
                parameterCollection.Add(Parameters.OwnDateFormatEnabled, Yes);
            }

            // TextEnabled is always sent, but String only when text is shown, so disabling text
            // leaves the previous string on the camera.
            parameterCollection.Add(
                Parameters.I(camera.VideoSourceIndex).Text.TextEnabled,
                overlaySettings.ShowOverlayText ? Yes : No);
            
            if (overlaySettings.ShowOverlayText)
            {
                parameterCollection.Add(
                    Parameters.I(camera.VideoSourceIndex).Text.String,
                    overlaySettings.OverlayText);
            }

            // BackgroundColorSupported is derived on read from whether the camera reported
            // BGColor.
            if (overlaySettings.BackgroundColorSupported)
            {
                parameterCollection.Add(
                    Parameters.I(camera.VideoSourceIndex).Text.BGColor,
                    Semitransparent);
            }
            
            return parameterCollection;
        }

        /// <summary>
        /// Not async: the client's task is returned directly, so its faults surface at the await in
        /// SetVideoStreamOverlayAsync.
        /// </summary>
        private Task SetOverlayParamsAsync(Camera camera, OverlaySettings overlaySettings)
        {
            Log.Info(
                "Set overlay parameters, Display date/time {0}, text: {1}",
                overlaySettings.ShowDateTime,
                overlaySettings.OverlayText);

            var parameterCollection = this.BuildNameValueCollection(camera, overlaySettings);

            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            return this.paramClient.SetParametersAsync(device, parameterCollection, CancellationToken.None);
        }

        private Task<NameValueCollection> GetOverlayParamsAsync(Camera camera)
        {
            // Must list every key that CreateOverlaySettings reads; a missing key reads as null,
            // so dropping BGColor, for example, would report background colour as unsupported.
            var parameterNames = new[]
                                     {
                                         Parameters.I(camera.VideoSourceIndex).Text.ClockEnabled,
                                         Parameters.I(camera.VideoSourceIndex).Text.DateEnabled,
                                         Parameters.I(camera.VideoSourceIndex).Text.TextEnabled,
                                         Parameters.I(camera.VideoSourceIndex).Text.String,
                                         Parameters.I(camera.VideoSourceIndex).Text.BGColor,
                                         Parameters.OwnDateFormat,
                                         Parameters.OwnDateFormatEnabled,
                                         Parameters.TimeFormat
                                        };
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            // CancellationToken.None means a caller has no way to cancel this request, nor the set
            // request.
            return this.paramClient.GetParametersAsync(device, parameterNames, CancellationToken.None);
        }
    }
}
