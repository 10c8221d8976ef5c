// Stand-in state of a simulated camera (see SimulatedCameras.cs): its clock, which runs at the
// host's pace from where it was last set.
namespace Telvonex.Vapix
{
    using System;

    public partial class SimulatedCamera
    {
        private TimeSpan clockOffset;

        /// <summary>Gets or sets the camera's UTC time.</summary>
        public DateTime UtcTime
        {
            get { return DateTime.SpecifyKind(DateTime.UtcNow + this.clockOffset, DateTimeKind.Utc); }
            set { this.clockOffset = value.ToUniversalTime() - DateTime.UtcNow; }
        }
    }
}
