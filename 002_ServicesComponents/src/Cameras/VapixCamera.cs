/*
 * Adds a serial number and a multi-view flag to a VAPIX video source. The base class receives the
 * address, port, credentials, source index, multi-port flag and security mode, and the security
 * mode defaults to HTTP.
 */
using Telvonex.Vapix;
using System.Net;

namespace Services.Components.Cameras
{
    public class VapixCamera : VapixVideoSource
    {
        public VapixCamera(string serialNumber,
                           string address,
                           int port,
                           NetworkCredential credentials,
                           int videoSourceIndex,
                           bool isMultiplePortDevice,
                           bool isMultipleViewDevice,
                           VapixSecurityMode securityMode = VapixSecurityMode.Http)
            : base(address, port, credentials, videoSourceIndex, isMultiplePortDevice, securityMode)
        {
            SerialNumber = serialNumber;
            // The multi-view flag is kept only here. The multi-port flag is passed to the base
            // constructor instead.
            IsMultipleViewDevice = isMultipleViewDevice;
        }

        public string SerialNumber { get; private set; }

        public bool IsMultipleViewDevice { get; private set; }
    }
}
