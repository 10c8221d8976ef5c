/*
 * Reads and changes a camera's audio settings through the device parameter API. Each call builds a
 * VapixDevice from the camera's address, port and credentials. Status queries and enable requests
 * fetch one fixed set of parameters. GetAudioStatusAsync reduces that response to a
 * CameraAudioStatus in tiers. When enabling, SetAudioAsync uses the response to find the camera's
 * audio source index, then writes the enable flag along with AAC encoding and support for that
 * source. Values are matched as the strings "yes", "no" and "aac".
 */
namespace Services.Components.AudioConfiguration.Private
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;

    using Services.Components.Cameras;

    using Parameters = Telvonex.Vapix.Parameters;

    internal class AudioConfigurationService : IAudioConfigurationService
    {
        private const string Yes = "yes";

        private const string No = "no";

        private const string Aac = "aac";

        private const char EncoderSeparator = ',';

        /// <summary>
        /// Wildcard names fetch the encoding of every audio source, because the camera's source
        /// index is only known once the response arrives.
        /// </summary>
        private const string AudioSourcesAudioEncoding = "AudioSource.*.AudioEncoding";

        /// <summary>
        /// Same wildcard idea for the support flag, so IsAudioSourceForCameraEnabled can look up
        /// whichever source index the response names.
        /// </summary>
        private const string AudioSourcesAudioSupport = "AudioSource.*.AudioSupport";

        private static readonly Version DemandedFirmwareVersion = new Version(5, 40, 9, 2);

        private readonly IParamClient paramClient;

        public AudioConfigurationService(IParamClient paramClient)
        {
            this.paramClient = paramClient;
        }

        public async Task<CameraAudioStatus> GetAudioStatusAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");

            Log.Info("Getting audio configuration for camera {0}", camera);

            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            // One round trip returns every parameter the status decision needs.
            var response = await this.paramClient.GetParametersAsync(device, BuildGetParameters(camera), ct);
            return GetAudioStatusFromParameters(response, camera.VideoSourceIndex);
        }

        public Task SetAudioAsync(Camera camera, bool enabled, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");

            Log.Info("Setting audio enabled={0} on camera {1}", enabled, camera);

            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            if (enabled)
            {
                // The write depends on the read, because the audio source index to configure is
                // taken from the read response.
                return this.paramClient.GetParametersAsync(device, BuildGetParameters(camera), ct)
                    .Then(response => BuildSetAudioParameters(camera, response))
                    .Then(parameters => this.paramClient.SetParametersAsync(device, parameters, ct));
            }

            // Disabling writes only the camera-level flag, so no read is needed and the audio
            // source settings stay as they are.
            return this.paramClient.SetParametersAsync(device, BuildSetDisabledAudioParameters(camera), ct);
        }

        private static NameValueCollection BuildSetDisabledAudioParameters(Camera camera)
        {
            return new NameValueCollection
                       {
                           { Parameters.Audio.A(camera.VideoSourceIndex).Enabled, No },
                       };
        }

        /// <summary>
        /// Example: if the response holds Source "1", this writes yes to the camera's Audio enable
        /// flag, and sets AudioSupport to yes and AudioEncoding to aac for AudioSource 1. A missing
        /// or non-numeric Source throws VapixProtocolException.
        /// </summary>
        private static NameValueCollection BuildSetAudioParameters(Camera camera, NameValueCollection response)
        {
            int audioSourceIndex;
            if (int.TryParse(response[Parameters.Audio.A(camera.VideoSourceIndex).Source], out audioSourceIndex))
            {
                return new NameValueCollection
                           {
                               {
                                   Parameters.Audio.A(camera.VideoSourceIndex).Enabled, 
                                   Yes
                               },
                               {
                                   Parameters.AudioSource.A(audioSourceIndex).AudioSupport,
                                   Yes
                               },
                               {
                                   Parameters.AudioSource.A(audioSourceIndex).AudioEncoding,
                                   Aac
                               },
                           };
            }

            throw new VapixProtocolException("Error when parsing audio source index.", null);
        }

        /// <summary>
        /// Both the status path and the enable path use this list. The Source entry is what lets
        /// later code pick the matching AudioSource entries from the wildcard results.
        /// </summary>
        private static string[] BuildGetParameters(Camera camera)
        {
            return new[]
                       {
                           Parameters.Audio.A(camera.VideoSourceIndex).Enabled,
                           Parameters.Properties.Audio.Audio,
                           Parameters.Properties.Audio.Format,
                           Parameters.Properties.Firmware.Version,
                           Parameters.Audio.A(camera.VideoSourceIndex).Source,
                           AudioSourcesAudioEncoding,
                           AudioSourcesAudioSupport
                       };
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that fails decides. Missing AAC or
        /// device audio not "yes" gives NotSupported even if the firmware is also old. Old firmware
        /// is reported before any per-camera disabled check.
        /// </summary>
        private static CameraAudioStatus GetAudioStatusFromParameters(
            NameValueCollection response,
            int videoSourceIndex)
        {
            if (!HasAacEncoder(response) || !IsDeviceAudioEnabled(response))
            {
                return CameraAudioStatus.NotSupported;
            }

            if (NeedsFirmwareUpgrade(response))
            {
                return CameraAudioStatus.OldFirmware;
            }

            if (!IsAudioSourceForCameraEnabled(response, videoSourceIndex) || !IsCameraAudioEnabled(response, videoSourceIndex))
            {
                return CameraAudioStatus.Disabled;
            }

            return CameraAudioStatus.Enabled;
        }

        private static bool HasAacEncoder(NameValueCollection response)
        {
            // Example: "g711,aac" splits into "g711" and "aac" and matches. Each entry must equal
            // "aac" exactly and case-sensitively, with no trimming. A missing or blank property
            // means no AAC.
            var encodersProperty = response[Parameters.Properties.Audio.Format];
            if (string.IsNullOrWhiteSpace(encodersProperty))
            {
                return false;
            }

            return encodersProperty
                .Split(new[] { EncoderSeparator })
                .Any(e => e.Equals(Aac));
        }

        private static bool IsDeviceAudioEnabled(NameValueCollection response)
        {
            return ParameterEquals(Yes, response[Parameters.Properties.Audio.Audio]);
        }

        private static bool NeedsFirmwareUpgrade(NameValueCollection response)
        {
            var firmwareVersion = response[Parameters.Properties.Firmware.Version];
            Version deviceFirmwareVersion;
            // An unparsable or missing version makes TryParse fail, so the device is not flagged
            // as needing an upgrade.
            return Version.TryParse(firmwareVersion, out deviceFirmwareVersion) && deviceFirmwareVersion < DemandedFirmwareVersion;
        }

        private static bool IsCameraAudioEnabled(NameValueCollection response, int videoSourceIndex)
        {
            return ParameterEquals(Yes, response[Parameters.Audio.A(videoSourceIndex).Enabled]);
        }

        /// <summary>
        /// True only if the camera's Source parses as an int, and that audio source reports aac
        /// encoding and yes support.
        /// </summary>
        private static bool IsAudioSourceForCameraEnabled(NameValueCollection response, int videoSourceIndex)
        {
            int audioSourceIndex;
            return int.TryParse(response[Parameters.Audio.A(videoSourceIndex).Source], out audioSourceIndex)
                 && ParameterEquals(Aac, response[Parameters.AudioSource.A(audioSourceIndex).AudioEncoding])
                 && ParameterEquals(Yes, response[Parameters.AudioSource.A(audioSourceIndex).AudioSupport]);
        }

        private static bool ParameterEquals(string expected, string response)
        {
            // A missing parameter arrives as null and never equals the expected value. Case is
            // ignored here, unlike the encoder list check.
            return string.Equals(response, expected, StringComparison.OrdinalIgnoreCase);
        }
    }
}
