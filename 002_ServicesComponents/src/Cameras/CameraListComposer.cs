/*
 * Turns saved cameras into runtime cameras and back. Composing asks three services on every call,
 * so each composed camera carries the user name, password and known connection as they are at that
 * moment. Decomposing just wraps each camera in a new StoredCamera.
 */
namespace Services.Components.Cameras
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    using Telvonex.Core.Contracts;

    using Services.Components.DeviceConnection;
    using Services.Components.Password;
    using Services.Components.UserAccess;

    /// <summary>
    ///     A saved camera becomes a camera with the logged-in user's credentials, at the address
    ///     the log-in reached it on (or its saved one); a camera becomes a saved camera as it is.
    /// </summary>
    internal class CameraListComposer : ICameraListComposer
    {
        #region Dependencies

        private readonly ICurrentUserService currentUserService;
        private readonly IPasswordService passwordService;
        private readonly IConnectionInfoService connectionInfoService;

        #endregion

        public CameraListComposer(ICurrentUserService currentUserService, IPasswordService passwordService, IConnectionInfoService connectionInfoService)
        {
            Parameter.RequiresNotNull(currentUserService, "currentUserService");
            Parameter.RequiresNotNull(passwordService, "passwordService");
            Parameter.RequiresNotNull(connectionInfoService, "connectionInfoService");
            this.currentUserService = currentUserService;
            this.passwordService = passwordService;
            this.connectionInfoService = connectionInfoService;
        }

        public IList<Camera> ComposeCameraList(IEnumerable<StoredCamera> rawCameras)
        {
            // ToList runs ComposeCamera at once, so credentials are read now rather than when the
            // list is later enumerated; a null element fails the check in ComposeCamera.
            return rawCameras.Select(this.ComposeCamera).ToList();
        }

        public IList<StoredCamera> DecomposeCameraList(IEnumerable<Camera> cameras)
        {
            return cameras.Select(this.DecomposeCamera).ToList();
        }

        public StoredCamera DecomposeCamera(Camera camera)
        {
            return new StoredCamera(camera);
        }

        public Camera ComposeCamera(StoredCamera rawCamera)
        {
            Parameter.RequiresNotNull(rawCamera, "rawCamera");
            // The connection found by serial number wins; when the lookup returns null, the saved
            // address and port are used, so a camera with no known connection keeps the address it
            // was saved with.
            var connection = this.connectionInfoService.GetConnectionInfo(rawCamera.SerialNumber) ?? new ConnectionInfo(rawCamera.Address, rawCamera.Port);
            // Every camera composed in one call gets the same user name and password.
            var credentials = new NetworkCredential(this.currentUserService.CurrentUserName, this.passwordService.Password);
            // Id, name, serial number and video source index come unchanged from the saved camera.
            return new Camera(rawCamera.Id, rawCamera.Name, connection.Address, connection.Port, rawCamera.SerialNumber, credentials, rawCamera.VideoSourceIndex);
        }
    }
}
