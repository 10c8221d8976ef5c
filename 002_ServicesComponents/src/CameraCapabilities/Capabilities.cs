/*
 * Holds a fixed snapshot of a camera's capabilities: resolutions, video source count, aspect
 * ratios, view and tilt settings, and feature flags. Every value is set in the constructor and the
 * setters are private. PTZ, zoom and focus flags come from the PTZ capabilities object.
 */
using System.Collections.Generic;
using Telvonex.Vapix.Ptz;
using Services.Components.StreamProfiles;

namespace Services.Components.CameraCapabilities
{
    public class Capabilities
    {
        private const int OneCount = 1;

        public Capabilities(IEnumerable<Resolution> resolutions, int videoSourceCount, PtzCapabilities ptzCapabilities, bool hasPirSupport, bool hasApplicationSupport, AspectRatio nativeAspectRatio, bool hasMultipleViews, TiltOrientation tiltOrientation, bool hasLightSupport, AspectRatio viewAspectRatio)
        {
            // The sequence is stored as given, with no null check.
            Resolutions = resolutions;
            VideoSourceCount = videoSourceCount;
            HasPirSupport = hasPirSupport;
            HasApplicationSupport = hasApplicationSupport;
            NativeAspectRatio = nativeAspectRatio;
            HasMultipleViews = hasMultipleViews;
            TiltOrientation = tiltOrientation;
            HasLightSupport = hasLightSupport;
            ViewAspectRatio = viewAspectRatio;

            // When ptzCapabilities is null, the PTZ, zoom and focus flags keep their default
            // false, so the camera reports none of them.
            if (ptzCapabilities != null)
            {
                HasPtzSupport = ptzCapabilities.IsPtzSupported;
                HasZoomSupport = ptzCapabilities.IsZoomSupported;
                HasFocusSupport = ptzCapabilities.IsFocusSupported;
            }
        }

        public IEnumerable<Resolution> Resolutions { get; private set; }

        public bool IsMultiplePortDevice {
            // Only two or more sources count as multi-port: a count of 0 or 1 gives false, and 2
            // gives true.
            get { return VideoSourceCount > OneCount; }
        }

        public int VideoSourceCount { get; private set; }

        public bool HasPtzSupport { get; private set; }

        public bool HasZoomSupport { get; private set; }

        public bool HasFocusSupport { get; private set; }

        public bool HasPirSupport { get; private set; }

        public bool HasApplicationSupport { get; private set; }

        public AspectRatio NativeAspectRatio { get; private set; }

        public AspectRatio ViewAspectRatio { get; private set; }

        public bool HasMultipleViews { get; private set; }

        public TiltOrientation TiltOrientation { get; private set; }

        public bool HasLightSupport { get; private set; }
    }
}
