// Stand-in for the camera API's PTZ capabilities (Telvonex.Vapix.Ptz), over the simulated cameras.
namespace Telvonex.Vapix.Ptz
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     What a video source can move and adjust.
    /// </summary>
    public class PtzCapabilities
    {
        public PtzCapabilities(bool isPtzSupported, bool isZoomSupported, bool isFocusSupported)
        {
            this.IsPtzSupported = isPtzSupported;
            this.IsZoomSupported = isZoomSupported;
            this.IsFocusSupported = isFocusSupported;
        }

        public bool IsPtzSupported { get; private set; }

        public bool IsZoomSupported { get; private set; }

        public bool IsFocusSupported { get; private set; }
    }

    /// <summary>
    ///     Reads a video source's PTZ capabilities.
    /// </summary>
    public interface IPtzClient
    {
        /// <summary>Gives the capabilities; a camera without PTZ throws a VapixProtocolException.</summary>
        Task<PtzCapabilities> GetPtzCapabilitiesAsync(VapixVideoSource videoSource, CancellationToken ct);

        /// <summary>Turns so that the point of the image becomes its center.</summary>
        Task CenterAsync(VapixVideoSource videoSource, PtzCenterCoordinates centerCoordinates, CancellationToken ct);

        /// <summary>Turns half a view in the direction, goes home or stops.</summary>
        Task MoveAsync(VapixVideoSource videoSource, PtzDirection direction, CancellationToken ct);

        /// <summary>Starts (or with zero speeds stops) a continuous pan and tilt, speeds -100 to 100.</summary>
        Task ContinuousPanTiltMoveAsync(VapixVideoSource videoSource, int panSpeed, int tiltSpeed, CancellationToken ct);

        /// <summary>Zooms the steps in (positive) or out.</summary>
        Task ZoomAsync(VapixVideoSource videoSource, int steps, CancellationToken ct);

        /// <summary>Starts (or with zero speed stops) a continuous zoom, speed -100 to 100.</summary>
        Task ContinuousZoomAsync(VapixVideoSource videoSource, int zoomSpeed, CancellationToken ct);

        /// <summary>Gives the preset names in the camera's order.</summary>
        Task<IEnumerable<string>> GetPresetNamesAsync(VapixVideoSource videoSource, CancellationToken ct);

        /// <summary>Goes to the named preset; an unknown one throws a VapixProtocolException.</summary>
        Task GotoPresetAsync(VapixVideoSource videoSource, string presetName, CancellationToken ct);

        /// <summary>Goes to the preset at the zero-based index of the preset list.</summary>
        Task GotoPresetAsync(VapixVideoSource videoSource, int presetIndex, CancellationToken ct);
    }

    /// <summary>
    ///     The PTZ client over the simulated cameras; moves, zooms and presets work on the camera's
    ///     PTZ head (SimulatedCamera.PtzControl.cs).
    /// </summary>
    public class PtzClient : IPtzClient
    {
        public Task<PtzCapabilities> GetPtzCapabilitiesAsync(VapixVideoSource videoSource, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var capabilities = SimulatedCameras.Connect(videoSource).PtzCapabilities;
                    if (capabilities == null)
                    {
                        throw new VapixProtocolException("No PTZ driver");
                    }

                    return capabilities;
                },
                ct);
        }

        public Task CenterAsync(VapixVideoSource videoSource, PtzCenterCoordinates centerCoordinates, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(videoSource).PtzCenter(centerCoordinates), ct);
        }

        public Task MoveAsync(VapixVideoSource videoSource, PtzDirection direction, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(videoSource).PtzMove(direction), ct);
        }

        public Task ContinuousPanTiltMoveAsync(VapixVideoSource videoSource, int panSpeed, int tiltSpeed, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(videoSource).PtzContinuousPanTilt(panSpeed, tiltSpeed), ct);
        }

        public Task ZoomAsync(VapixVideoSource videoSource, int steps, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(videoSource).PtzZoom(steps), ct);
        }

        public Task ContinuousZoomAsync(VapixVideoSource videoSource, int zoomSpeed, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(videoSource).PtzContinuousZoom(zoomSpeed), ct);
        }

        public Task<IEnumerable<string>> GetPresetNamesAsync(VapixVideoSource videoSource, CancellationToken ct)
        {
            return Task.Run<IEnumerable<string>>(() => SimulatedCameras.Connect(videoSource).GetPtzPresetNames(), ct);
        }

        public Task GotoPresetAsync(VapixVideoSource videoSource, string presetName, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(videoSource).PtzGotoPreset(presetName), ct);
        }

        public Task GotoPresetAsync(VapixVideoSource videoSource, int presetIndex, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(videoSource).PtzGotoPreset(null, presetIndex), ct);
        }
    }
}
