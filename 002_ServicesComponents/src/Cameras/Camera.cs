/*
 * Holds one camera's connection details as a value that is validated once at construction, and
 * treats two cameras as equal when their ids match, whatever their other fields hold.
 */
using System;
using System.Net;
using Telvonex.Core.Contracts;
using System.Globalization;

namespace Services.Components.Cameras {
    public class Camera : IEquatable<Camera> {
        public Camera(CameraId id, string name, string address, int port, string serialNumber, NetworkCredential credentials,
                      int videoSourceIndex) {
            Parameter.RequiresNotNullOrWhiteSpace(name, "name");
            Parameter.RequiresNotNullOrWhiteSpace(address, "address");
            // Port must fall in 1..65535: 0 and 65536 are rejected, while 80 and 65535 pass.
            Parameter.Requires(port > 0, "port must be greater than 0 but was {0}", port);
            Parameter.Requires(port < 65536, "port must be less than 65536 but was {0}", port);
            Parameter.RequiresNotNullOrWhiteSpace(serialNumber, "serialNumber");
            Parameter.RequiresNotNull(credentials, "credentials");
            Parameter.Requires(videoSourceIndex >= 0, "Invalid video source index: {0}", videoSourceIndex);
            // Every argument is checked through Parameter before any property is assigned, and the
            // setters are private, so these values stay fixed after construction.
            Id = id;
            Name = name;
            Address = address;
            Port = port;
            SerialNumber = serialNumber;
            Credentials = credentials;
            VideoSourceIndex = videoSourceIndex;
        }

        public string Name { get; private set; }

        public string Address { get; private set; }

        public CameraId Id { get; private set; }

        public int Port { get; private set; }

        public string SerialNumber { get; private set; }

        public NetworkCredential Credentials { get; private set; }

        public int VideoSourceIndex { get; private set; }

        public override string ToString() {
            // Formats with invariant culture as address:port - serial, VSI=index, id=id, so port
            // 554 with index 1 gives ...:554 - serial, VSI=1, id=....
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}:{1} - {2}, VSI={3}, id={4}", 
                Address,
                Port,
                SerialNumber,
                VideoSourceIndex,
                Id);
        }

        #region IEquatable<Camera> Members

        /// <summary>
        /// Only Id is compared, so two cameras at different addresses but with the same id are
        /// equal; null gives false.
        /// </summary>
        public bool Equals(Camera other) {
            if (other == null) {
                return false;
            }
            return Id.Equals(other.Id);
        }

        #endregion

        /// <summary>
        /// Hashes the id alone, matching what Equals compares.
        /// </summary>
        public override int GetHashCode() {
            return Id.GetHashCode();
        }
    }
}
