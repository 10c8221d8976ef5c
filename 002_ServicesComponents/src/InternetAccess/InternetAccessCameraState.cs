using Telvonex.Core.Contracts;

namespace Services.Components.InternetAccess
{
    /// <summary>A type to represent the online/offline state of a camera in an internet access site.</summary>
    public class InternetAccessCameraState
    {
        /// <summary>Initializes a new instance of the <see cref="InternetAccessCameraState"/> class.</summary>
        /// <param name="serialNumber">The serial number of the camera.</param>
        /// <param name="state">The state of the camera.</param>
        public InternetAccessCameraState(string serialNumber, SiteCameraState state)
        {
            // An empty or whitespace serial number is rejected because the serial number
            // identifies the camera in the site.
            Parameter.RequiresNotNullOrWhiteSpace(serialNumber);

            SerialNumber = serialNumber;
            State = state;
        }

        /// <summary>Gets the serial number of the camera.</summary>
        public string SerialNumber { get; private set; }
        /// <summary>Gets the state of the camera.</summary>
        public SiteCameraState State { get; private set; }
    }
}
