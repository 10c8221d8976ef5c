/*
 * Turns two fixed templates, high and low, into profile names and StreamProfile objects for a
 * given camera. Motion recording is mapped to the high template and continuous recording to the
 * low one. Name building and profile building share one naming rule, so a created profile always
 * carries the name that lookups by name expect.
 */
namespace Services.Components.StreamProfiles.Private
{
    using System.Collections.Specialized;
    using System.Globalization;

    using Services.Components.Cameras;

    /// <summary>
    /// The client's two profile templates. A name is the template's prefix, with the one-based
    /// source number appended on a multiple-port device (except source 0 of a multiple-view
    /// device), as the record rule names are.
    /// </summary>
    internal class StreamProfileSettingsService : IStreamProfileSettingsService
    {
        /// <summary>
        /// The high template takes its frame rate from StreamProfile.MaxFrameRate rather than from
        /// a fixed number.
        /// </summary>
        private static readonly DefaultStreamProfile High = new DefaultStreamProfile
        {
            NamePrefix = "ACC_High",
            Description = "Camera Companion high quality",
            FrameRate = StreamProfile.MaxFrameRate,
            VideoResolution = "1920x1080",
            VideoEncoding = "h264"
        };

        /// <summary>
        /// The low template caps the frame rate at 15 and aims at a 640x360 image, far below the
        /// high template's 1920x1080.
        /// </summary>
        private static readonly DefaultStreamProfile Low = new DefaultStreamProfile
        {
            NamePrefix = "ACC_Low",
            Description = "Camera Companion low quality",
            FrameRate = 15,
            VideoResolution = "640x360",
            VideoEncoding = "h264"
        };

        public string GetDefaultHighProfileName(VapixCamera camera)
        {
            return GetName(High, camera);
        }

        public string GetDefaultLowProfileName(VapixCamera camera)
        {
            return GetName(Low, camera);
        }

        public string GetDefaultMotionProfileName(VapixCamera camera)
        {
            // Motion recording uses the high profile, so its name is the high name, for example
            // ACC_High2.
            return this.GetDefaultHighProfileName(camera);
        }

        public string GetDefaultContinuousProfileName(VapixCamera camera)
        {
            // Continuous recording uses the low profile, so its name is the low name.
            return this.GetDefaultLowProfileName(camera);
        }

        public string GetDefaultHighProfileNamePrefix()
        {
            return High.NamePrefix;
        }

        public string GetDefaultLowProfileNamePrefix()
        {
            return Low.NamePrefix;
        }

        public StreamProfile GetDefaultHighStreamProfile(VapixCamera camera)
        {
            return ToStreamProfile(High, camera);
        }

        public StreamProfile GetDefaultLowStreamProfile(VapixCamera camera)
        {
            return ToStreamProfile(Low, camera);
        }

        private static string GetName(DefaultStreamProfile profile, VapixCamera camera)
        {
            var name = profile.NamePrefix;
            // The suffix is skipped for a single-port device and for source 0 of a multiple-view
            // device. For example, a multiple-port device that is not multiple-view with index 1
            // gives ACC_High2, while multiple-view index 0 gives ACC_High.
            if (camera.IsMultiplePortDevice && (!camera.IsMultipleViewDevice || camera.VideoSourceIndex != 0))
            {
                // The invariant culture keeps the appended digits the same whatever the current
                // culture is.
                name += (camera.VideoSourceIndex + 1).ToString(CultureInfo.InvariantCulture);
            }

            return name;
        }

        private static StreamProfile ToStreamProfile(DefaultStreamProfile profile, VapixCamera camera)
        {
            // Each call builds a new StreamProfile with its own empty options collection. The
            // resolution string is parsed with an Unknown aspect ratio.
            return new StreamProfile(
                GetName(profile, camera),
                profile.Id,
                profile.Description,
                profile.FrameRate,
                VideoResolutionConverter.ParseResolution(profile.VideoResolution, AspectRatio.Unknown),
                profile.VideoEncoding,
                new NameValueCollection());
        }
    }
}
