// Stand-in for the camera API's PTZ capabilities (Telvonex.Vapix.Ptz), over the simulated cameras.
namespace Telvonex.Vapix.Ptz
{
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
    }

    /// <summary>
    ///     The PTZ client over the simulated cameras.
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
    }
}
