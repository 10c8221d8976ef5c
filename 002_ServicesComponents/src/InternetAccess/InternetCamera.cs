/*
 * Holds one camera of an internet site as an immutable value checked on construction. It can be
 * built from explicit values or from the XML-serializable form, and both paths go through the same
 * checks.
 */
namespace Services.Components.InternetAccess
{
    using System.Net;

    using Telvonex.Core.Contracts;

    public class InternetCamera
    {
        /// <summary>
        /// Serial number, name and manual address must be non-blank, the video source must be zero
        /// or more and the manual port positive; host name and local and external addresses and
        /// ports are not checked and may be null.
        /// </summary>
        public InternetCamera(string serialNumber, string name, int videoSource, string manualAddress, int manualPort, string hostName, IPAddress localAddress, int? localPort, IPAddress externalAddress, int? externalPort)
        {
            Parameter.RequiresNotNullOrWhiteSpace(serialNumber);
            Parameter.RequiresNotNullOrWhiteSpace(name);
            Parameter.Requires(videoSource >= 0);
            Parameter.RequiresNotNullOrWhiteSpace(manualAddress);
            Parameter.Requires(manualPort > 0);

            this.SerialNumber = serialNumber;
            this.Name = name;
            this.VideoSource = videoSource;
            this.HostName = hostName;
            this.LocalAddress = localAddress;
            this.LocalPort = localPort;
            this.ExternalAddress = externalAddress;
            this.ExternalPort = externalPort;
            this.ManualAddress = manualAddress;
            this.ManualPort = manualPort;
        }

        /// <summary>
        /// Chains to the checking constructor, so a stored camera with, for example, a blank manual
        /// address or a manual port of 0 throws here instead of producing an object;
        /// VideoSourceIndex maps to VideoSource.
        /// </summary>
        public InternetCamera(InternetCameraSerializable internetCameraSerializable)
            : this(
                internetCameraSerializable.SerialNumber,
                internetCameraSerializable.Name,
                internetCameraSerializable.VideoSourceIndex,
                internetCameraSerializable.ManualAddress,
                internetCameraSerializable.ManualPort,
                internetCameraSerializable.HostName,
                internetCameraSerializable.LocalAddress,
                internetCameraSerializable.LocalPort,
                internetCameraSerializable.ExternalAddress,
                internetCameraSerializable.ExternalPort)
        {
        }

        public string SerialNumber { get; private set; }

        public string Name { get; private set; }

        public int VideoSource { get; private set; }

        public string HostName { get; private set; }

        public IPAddress LocalAddress { get; private set; }

        public int? LocalPort { get; private set; }

        public IPAddress ExternalAddress { get; private set; }

        public int? ExternalPort { get; private set; }

        public string ManualAddress { get; private set; }

        public int ManualPort { get; private set; }
    }
}
