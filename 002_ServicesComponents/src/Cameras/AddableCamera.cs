/*
 * Wraps a camera that also remembers the address it had on its original site, and can turn itself
 * back into a plain camera that uses that local address when one was recorded.
 */
using System;
using System.Net;
using Telvonex.Core.Contracts;

namespace Services.Components.Cameras {
    public class AddableCamera : Camera {
        private readonly string localAddressInOriginalSite;

        public AddableCamera(CameraId id, string name, string address, int port, string serialNumber,
                             NetworkCredential credentials, int videoSourceIndex, string localAddressInOriginalSite)
            : base(id, name, address, port, serialNumber, credentials, videoSourceIndex) {
            this.localAddressInOriginalSite = localAddressInOriginalSite;
        }

        public Camera ToCameraWithLocalAddress() {
            // A null or empty local address falls back to the inherited Address; every other field
            // is copied unchanged.
            string address;
            if (!String.IsNullOrEmpty(localAddressInOriginalSite)) {
                address = localAddressInOriginalSite;
            } else {
                address = Address;
            }
            return new Camera(Id, Name, address, Port, SerialNumber, Credentials, VideoSourceIndex);
        }
    }
}
