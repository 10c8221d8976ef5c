// Stand-in for the camera API's device types (Telvonex.Vapix): the address, port and credentials a
// client call is made with. The calls themselves work on the simulated cameras (SimulatedCameras).
namespace Telvonex.Vapix
{
    using System.Net;

    /// <summary>
    ///     How a client call authenticates and which scheme it uses.
    /// </summary>
    public enum VapixSecurityMode
    {
        Default,
        None,
        Basic,
        Digest,
        Http,
        Https
    }

    /// <summary>
    ///     A camera as the client calls address it.
    /// </summary>
    public class VapixDevice
    {
        public VapixDevice(string address, int port, NetworkCredential credentials, VapixSecurityMode securityMode = VapixSecurityMode.Default, IWebProxy proxy = null)
        {
            this.Address = address;
            this.Port = port;
            this.Credentials = credentials;
            this.SecurityMode = securityMode;
            this.Proxy = proxy;
        }

        public string Address { get; private set; }

        public int Port { get; private set; }

        public NetworkCredential Credentials { get; private set; }

        public VapixSecurityMode SecurityMode { get; private set; }

        public IWebProxy Proxy { get; private set; }
    }

    /// <summary>
    ///     One video source (view or port) of a camera.
    /// </summary>
    public class VapixVideoSource : VapixDevice
    {
        public VapixVideoSource(string address, int port, NetworkCredential credentials, int videoSourceIndex, bool isMultiplePortDevice, VapixSecurityMode securityMode = VapixSecurityMode.Default)
            : base(address, port, credentials, securityMode)
        {
            this.VideoSourceIndex = videoSourceIndex;
            this.IsMultiplePortDevice = isMultiplePortDevice;
        }

        /// <summary>A source addressed through the user interface requests of a multiple-source camera.</summary>
        public VapixVideoSource(string address, int port, NetworkCredential credentials, int videoSourceIndex, bool useUserInterfaceRequests)
            : this(address, port, credentials, videoSourceIndex, useUserInterfaceRequests, VapixSecurityMode.Default)
        {
        }

        public int VideoSourceIndex { get; private set; }

        public bool IsMultiplePortDevice { get; private set; }
    }
}
