// Stand-in state of a simulated camera (see SimulatedCameras.cs): its PTZ capabilities.
namespace Telvonex.Vapix
{
    using Telvonex.Vapix.Ptz;

    public partial class SimulatedCamera
    {
        /// <summary>Gets or sets the PTZ capabilities; null for a camera without PTZ.</summary>
        public PtzCapabilities PtzCapabilities { get; set; }
    }
}
