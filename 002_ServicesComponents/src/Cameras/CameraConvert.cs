/*
 * Maps cameras between the install model, the stored Camera model and the Vapix types used to
 * reach devices.
 */
using Telvonex.Vapix;
using Services.Components.InstallCameras;

namespace Services.Components.Cameras {
    public static class CameraConvert {
        public static VapixCamera ToVapixCamera(InstallCamera camera) {
            return new VapixCamera(camera.SerialNumber, camera.Address, camera.Port, camera.Credentials,
                camera.VideoSourceIndex, camera.IsMultiplePortDevice, camera.IsMultipleViewDevice);
        }

        /// <summary>
        /// Camera carries no multi-port or multi-view flags, so the caller supplies them.
        /// </summary>
        public static VapixCamera ToVapixCamera(Camera camera, bool isMultiplePortDevice, bool isMultipleViewDevice) {
            return new VapixCamera(camera.SerialNumber, camera.Address, camera.Port, camera.Credentials,
                        camera.VideoSourceIndex, isMultiplePortDevice, isMultipleViewDevice);
        }

        /// <summary>
        /// The id comes from CameraId.NewId() rather than from the install camera; name, address,
        /// port, serial number, credentials and source index are copied.
        /// </summary>
        public static Camera ToCamera(InstallCamera camera) {
            return new Camera(CameraId.NewId(), camera.Name, camera.Address, camera.Port, camera.SerialNumber,
                camera.Credentials, camera.VideoSourceIndex);
        }
        
        public static VapixDevice ToVapixDevice(Camera camera) {
            return new VapixDevice(camera.Address, camera.Port, camera.Credentials, VapixSecurityMode.None);
        }
    }
}
