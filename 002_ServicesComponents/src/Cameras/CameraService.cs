/*
 * Keeps the runtime camera list behind one lock and raises every change notification after that
 * lock is released. Logging in rebuilds the list from the saved cameras through the composer,
 * logging out clears it, and both go through Replace, which reports old cameras as removed and new
 * ones as added. The other operations change or swap the list, then raise the matching
 * notification.
 */
namespace Services.Components.Cameras
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    ///     The cameras of the logged-in site. Logging in fills the list from the saved cameras,
    ///     logging out empties it; every change is told to <see cref="ICameraChanged" />.
    /// </summary>
    internal class CameraService : ICameraService
    {
        #region Dependencies

        private readonly ICameraChanged cameraChanged;
        private readonly ICameraListSettingService cameraListSettingService;
        private readonly ICameraListComposer cameraListComposer;

        #endregion

        private readonly object syncRoot = new object();
        private List<Camera> cameras = new List<Camera>();
        private bool isLoggedIn;

        public CameraService(ICameraChanged cameraChanged, ICameraListSettingService cameraListSettingService, ICameraListComposer cameraListComposer)
        {
            Parameter.RequiresNotNull(cameraChanged, "cameraChanged");
            Parameter.RequiresNotNull(cameraListSettingService, "cameraListSettingService");
            Parameter.RequiresNotNull(cameraListComposer, "cameraListComposer");
            this.cameraChanged = cameraChanged;
            this.cameraListSettingService = cameraListSettingService;
            this.cameraListComposer = cameraListComposer;
        }

        public bool IsLoggedIn
        {
            get
            {
                return this.isLoggedIn;
            }

            set
            {
                Log.Info("Logged in: {0}", value);
                this.isLoggedIn = value;
                // Setting the same value again still rebuilds the list, so a repeated true reports
                // every camera removed and added again.
                this.Replace(value ? this.cameraListComposer.ComposeCameraList(this.cameraListSettingService.Cameras) : new List<Camera>());
            }
        }

        public ReadOnlyCollection<Camera> Cameras
        {
            get
            {
                lock (this.syncRoot)
                {
                    // A copy is returned, so callers can enumerate it while the list keeps
                    // changing.
                    return this.cameras.ToList().AsReadOnly();
                }
            }
        }

        public Camera TryGetCamera(CameraId id)
        {
            lock (this.syncRoot)
            {
                return this.cameras.FirstOrDefault(c => c.Id == id);
            }
        }

        public void AddRange(IEnumerable<Camera> newCameras)
        {
            Parameter.RequiresNotNull(newCameras, "newCameras");
            List<Camera> added;
            lock (this.syncRoot)
            {
                // Only cameras already in the list are filtered out, by List.Contains and so by
                // Camera's equality; Added is raised even when nothing was new, with an empty
                // list.
                added = newCameras.Where(c => !this.cameras.Contains(c)).ToList();
                this.cameras.AddRange(added);
            }

            this.cameraChanged.Added(added);
        }

        public void Remove(CameraId id)
        {
            this.RemoveRange(new[] { id });
        }

        public void RemoveRange(IEnumerable<CameraId> ids)
        {
            Parameter.RequiresNotNull(ids, "ids");
            List<Camera> removed;
            lock (this.syncRoot)
            {
                // The ids are searched once for each camera in the list; Removed is raised even
                // when no id matched.
                removed = this.cameras.Where(c => ids.Contains(c.Id)).ToList();
                this.cameras.RemoveAll(removed.Contains);
            }

            this.cameraChanged.Removed(removed);
        }

        public void ChangeName(CameraId id, string name)
        {
            this.Change(id, c => new Camera(c.Id, name, c.Address, c.Port, c.SerialNumber, c.Credentials, c.VideoSourceIndex));
        }

        public void ChangePassword(CameraId id, string newPassword)
        {
            // The user name is kept and only the password is replaced, in a new Camera object.
            this.Change(id, c => new Camera(c.Id, c.Name, c.Address, c.Port, c.SerialNumber, new NetworkCredential(c.Credentials.UserName, newPassword), c.VideoSourceIndex));
        }

        /// <summary>
        ///     The given cameras become the list, in their order.
        /// </summary>
        public void ReorderCameras(IEnumerable<Camera> orderedCameras)
        {
            Parameter.RequiresNotNull(orderedCameras, "orderedCameras");
            var list = orderedCameras.ToList();
            lock (this.syncRoot)
            {
                // The list becomes exactly the given cameras, so any left out are dropped with no
                // Removed notification.
                this.cameras = list;
            }

            this.cameraChanged.Reordered(list);
        }

        private void Change(CameraId id, System.Func<Camera, Camera> change)
        {
            Camera changed;
            lock (this.syncRoot)
            {
                var index = this.cameras.FindIndex(c => c.Id == id);
                if (index < 0)
                {
                    Log.Warn("No camera with id {0} to change.", id);
                    // An unknown id changes nothing and raises no notification.
                    return;
                }

                // The new object takes the same index, so the camera keeps its place in the order.
                changed = this.cameras[index] = change(this.cameras[index]);
            }

            this.cameraChanged.Changed(new List<Camera> { changed });
        }

        private void Replace(IList<Camera> newCameras)
        {
            List<Camera> old;
            lock (this.syncRoot)
            {
                // The list is swapped rather than cleared, so the old list stays intact for the
                // Removed notification.
                old = this.cameras;
                this.cameras = newCameras.ToList();
            }

            // Each notification is raised only when its list is non-empty, removals before
            // additions; logging out with two cameras raises one Removed with both and no Added.
            if (old.Any())
            {
                this.cameraChanged.Removed(old);
            }

            if (newCameras.Any())
            {
                this.cameraChanged.Added(newCameras);
            }
        }
    }
}
