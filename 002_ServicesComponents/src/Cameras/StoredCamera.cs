/*
 * Immutable record of a camera's identity and connection details, created from loose values, an
 * internet camera, a serializable form or a Camera. Every constructor goes through the validating
 * one, and equality and hashing depend on the id alone.
 */
namespace Services.Components.Cameras
{
    using System;
    using System.Globalization;

    using Telvonex.Core.Contracts;
    using Services.Components.InternetAccess;

    public class StoredCamera : IEquatable<StoredCamera>
    {
        public StoredCamera(
            CameraId id,
            string name,
            string address,
            int port,
            string serialNumber,
            int videoSourceIndex)
        {
            // Name, address and serial number must be non-blank, port must be in 1..65535 (so 0
            // and 65536 fail), and the video source index must be zero or more.
            Parameter.RequiresNotNullOrWhiteSpace(name, "name");
            Parameter.RequiresNotNullOrWhiteSpace(address, "address");
            Parameter.Requires(port > 0, "port must be greater than 0 but was {0}", port);
            Parameter.Requires(port < 65536, "port must be less than 65536 but was {0}", port);
            Parameter.RequiresNotNullOrWhiteSpace(serialNumber, "serialNumber");
            Parameter.Requires(videoSourceIndex >= 0, "Invalid video source index: {0}", videoSourceIndex);

            this.Id = id;
            this.Name = name;
            this.Address = address;
            this.Port = port;
            this.SerialNumber = serialNumber;
            this.VideoSourceIndex = videoSourceIndex;
        }

        /// <summary>
        /// Unlike the other conversions, this one carries over no id; it takes a new one from
        /// CameraId.NewId on each call.
        /// </summary>
        public StoredCamera(InternetCamera internetCamera)
            : this(
            CameraId.NewId(),
            internetCamera.Name,
            internetCamera.ManualAddress,
            internetCamera.ManualPort,
            internetCamera.SerialNumber,
            internetCamera.VideoSource)
        {
        }

        public StoredCamera(CameraSerializable cameraSerializable)
            : this(
                 cameraSerializable.Id,
                 cameraSerializable.Name,
                 cameraSerializable.Address,
                 cameraSerializable.Port,
                 cameraSerializable.SerialNumber,
                 cameraSerializable.VideoSourceIndex)
        {   
        }

        public StoredCamera(Camera camera)
            : this(
                camera.Id,
                camera.Name,
                camera.Address,
                camera.Port,
                camera.SerialNumber,
                camera.VideoSourceIndex)
        {
        }

        public string Name { get; private set; }

        public string Address { get; private set; }

        public CameraId Id { get; private set; }

        public int Port { get; private set; }

        public string SerialNumber { get; private set; }

        public int VideoSourceIndex { get; private set; }

        public override string ToString()
        {
            // Invariant culture keeps the port formatting independent of locale; for example,
            // address host, port 80 and serial SN1 give host:80 - SN1, id= followed by the id.
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1} - {2}, id={3}", this.Address, this.Port, this.SerialNumber, this.Id);
        }

        public bool Equals(StoredCamera other)
        {
            if (other == null)
            {
                return false;
            }

            // Two cameras with the same id are equal even if their name, address, port or other
            // fields differ.
            return this.Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            // Hashes the id only, matching Equals so that equal cameras get equal hash codes.
            return this.Id.GetHashCode();
        }
    }
}
