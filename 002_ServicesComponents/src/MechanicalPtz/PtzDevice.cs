/*
 * Holds the connection details of a camera's mechanical PTZ device. Its constructor checks every
 * argument except the camera id, and all properties are read-only to outside code afterwards.
 */
using System.Net;

namespace Services.Components.MechanicalPtz
{
    using Telvonex.Core.Contracts;
    using Services.Components.Cameras;

    public class PtzDevice
    {
        /// <summary>
        /// address must hold non-whitespace text, port must be at least 1, credentials non-null and
        /// videoSourceIndex zero or more. Checks run before any property is set.
        /// </summary>
        public PtzDevice(CameraId id, string address, int port, NetworkCredential credentials, int videoSourceIndex)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, "address");
            Parameter.Requires(port > 0, "port must be greater than 0 but was {0}", port);
            Parameter.RequiresNotNull(credentials, "credentials");
            Parameter.Requires(videoSourceIndex >= 0, "videoSourceIndex must not be negative");

            this.Id = id;
            this.Address = address;
            this.Port = port;
            this.Credentials = credentials;
            this.VideoSourceIndex = videoSourceIndex;
        }

        public CameraId Id
        {
            get;
            private set;
        }

        public string Address
        {
            get;
            private set;
        }

        public int Port
        {
            get;
            private set;
        }

        public NetworkCredential Credentials
        {
            get;
            private set;
        }

        public int VideoSourceIndex
        {
            get;
            private set;
        }
    }
}
