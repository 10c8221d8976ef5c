/*
 * Keeps the persisted camera list and applies add, remove, rename and reorder changes to it under
 * one lock. Add, remove and rename copy the stored entries into a new list, edit that copy and
 * then assign it to the setting's Value; reorder builds a fresh list from the caller's cameras
 * instead. Stored entries are CameraSerializable records, while callers get StoredCamera views in
 * read-only collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Core.Components.Settings;
using Services.Components.Configuration;
using Services.Components.InternetAccess;
using Services.Components.RemoteAccess;
using Log = Telvonex.Core.Logging.Log;

namespace Services.Components.Cameras {
    internal class CameraListSettingService : ICameraListSettingService {
        private readonly ICameraListSetting cameraListSetting;
        private readonly ICameraLimitService cameraLimitService;
        private readonly IInternetSiteSetting internetSiteSetting;
        private readonly IRemoteAccessInformationService remoteAccessInformationService;
        /// <summary>
        /// Guards the reads and writes of cameraListSetting.Value made by the public members, so
        /// concurrent calls cannot interleave their copy, edit and assign steps.
        /// </summary>
        private readonly object syncRoot = new object();
        
        public CameraListSettingService(ICameraListSetting cameraListSetting, ICameraLimitService cameraLimitService,
                                        IInternetSiteSetting internetSiteSetting, IRemoteAccessInformationService remoteAccessInformationService) {
            this.cameraListSetting = cameraListSetting;
            this.cameraLimitService = cameraLimitService;
            this.internetSiteSetting = internetSiteSetting;
            this.remoteAccessInformationService = remoteAccessInformationService;
        }

        #region ICameraListSettingService Members
        
        public ReadOnlyCollection<StoredCamera> Cameras {
            get {
                lock (this.syncRoot) {
                    return new ReadOnlyCollection<StoredCamera>(this.cameraListSetting.Value.List.Select(CreateStoredCamera).ToList());
                }
            }
        }
        
        public ReadOnlyCollection<StoredCamera> AddRange(IList<StoredCamera> cameras) {
            IList<StoredCamera> uniqueCameras;

            lock (this.syncRoot) {
                // Counts every incoming camera, including ones dropped below as already stored;
                // for example, 8 stored plus 3 incoming checks 11. Exceeding the limit is only
                // logged, and the add still goes ahead.
                int cameraCount = this.cameraListSetting.Value.List.Count + cameras.Count();
                if (this.cameraLimitService.CameraLimitExceeded(cameraCount)) {
                    Log.Warn("Number of cameras ({0}) exceeds the application camera limit ({1}).", cameraCount,
                        this.cameraLimitService.DefaultCameraLimit);
                }

                // Cameras matching a stored entry by serial number and video source index are
                // dropped silently rather than rejected.
                uniqueCameras = GetUniqueCameras(cameras);
                
                foreach (StoredCamera camera in uniqueCameras) {
                    Log.Info("Adding camera: {0}", camera);
                    // An id clash throws before the new list is assigned, so a failed call leaves
                    // the stored list as it was.
                    ThrowIfCameraExists(camera);
                }

                var newList = GetCameraListForSafeAdd();
                newList.List.AddRange(uniqueCameras.Select(CreateCameraSerializable));

                this.cameraListSetting.Value = newList;
            }
            // Returns only the cameras actually added, not the skipped duplicates.
            return new ReadOnlyCollection<StoredCamera>(uniqueCameras.ToList());    
        }

        public bool RemoveCamera(CameraId id) {
            return RemoveRange(new[] { id }).Any();
        }

        public ReadOnlyCollection<StoredCamera> RemoveRange(IEnumerable<CameraId> ids) {
            IList<StoredCamera> removedCameras; 
            lock (this.syncRoot) {
                var result = GetCameraListForSafeAdd();
                var existingCameras = result.List.Select(CreateStoredCamera).ToList();
                // Ids with no stored match are ignored; given 3 ids where 1 is unknown, 2 cameras
                // are removed and a warning is logged.
                removedCameras = existingCameras.FindAll(camera => ids.Contains(camera.Id));

                if (ids.Count() != removedCameras.Count()) {
                    Log.Warn("Not all specified ids could be removed.");
                }

                foreach (var removedCamera in removedCameras.Select(CreateCameraSerializable)) {
                    Log.Info("Removing camera: {0}", removedCamera);
                    // Removes the first entry with this id from the copy; if removal reports
                    // false, the camera is also dropped from the returned list so the result
                    // matches what left the setting.
                    var remove = result.List.Remove(result.List.First(camera => camera.Id == removedCamera.Id));
                    if (!remove) {
                        Log.Warn("Camera could not be removed. Id: {0}", removedCamera.Id);
                        removedCameras.Remove(removedCameras.First(c => c.Id == removedCamera.Id));
                        
                    }
                }
                this.cameraListSetting.Value = result;
            }

            return new ReadOnlyCollection<StoredCamera>(removedCameras);
        }

        public StoredCamera RenameCamera(StoredCamera camera, string name) {
            Log.Info("Changing name for camera {0} from {1} to {2}.", camera.Id, camera.Name, name);
            lock (this.syncRoot) {
                var newList = GetCameraListForSafeAdd();
                var index = newList.List.FindIndex(c => c.Id == camera.Id);
                // An unknown id leaves the setting untouched and returns null instead of throwing.
                if (index < 0) {
                    Log.Warn("Could not find camera to rename.");
                    return null;
                }
                var newCameraWithNewName = newList.List[index];
                newCameraWithNewName.Name = name;
                newList.List[index] = newCameraWithNewName;
                this.cameraListSetting.Value = newList;
                // Rereads the entry at the same index from the newly assigned setting to build the
                // result.
                return CreateStoredCamera(this.cameraListSetting.Value.List[index]);
            }
        }

        public void ReorderCameras(IList<StoredCamera> cameras) {
            Log.Info("Reorder cameras.");
            lock (this.syncRoot) {
                var sl = new SerializableList<CameraSerializable>();
                // The stored list is replaced by exactly the cameras passed in, in their order;
                // stored entries missing from the argument are dropped.
                sl.List.AddRange(cameras.Select(CreateCameraSerializable));
                sl.List.ForEach(c => {
                    // Remote addresses are swapped for the ManualAddress of the site camera with
                    // the same serial number; when none matches, the return skips only this
                    // element, which keeps its remote address.
                    if (this.remoteAccessInformationService.IsRemote(c.Address)) {
                        var internetSite = this.internetSiteSetting.Value.Cameras.List
                                               .FirstOrDefault(cam => cam.SerialNumber == c.SerialNumber);
                        if (internetSite==null) {
                            Log.Warn("Camera had remote address, but no local address was found in site settings. {0}", c.SerialNumber);
                            return;
                        }
                        c.Address = internetSite.ManualAddress;
                    }
                });
                this.cameraListSetting.Value = sl;
            }
        }

        #endregion
        #region Helper methods

        private IList<StoredCamera> GetUniqueCameras(IEnumerable<StoredCamera> cameras) {
            // An entry counts as already stored when its serial number and video source index both
            // match; ids are not compared here, which ThrowIfCameraExists covers.
            return cameras.Where(newCamera => !this.cameraListSetting.Value.List.Any(existingCamera =>
                                                       existingCamera.SerialNumber == newCamera.SerialNumber &&
                                                       existingCamera.VideoSourceIndex ==
                                                       newCamera.VideoSourceIndex)).ToList();
            
        }

        private SerializableList<CameraSerializable> GetCameraListForSafeAdd() {
            // Copies the current entries into a new list so edits are made on the copy and the
            // setting changes only when the copy is assigned.
            var newList = new SerializableList<CameraSerializable> {
                List = new List<CameraSerializable>()
            };
            foreach (var camera in this.cameraListSetting.Value.List) {
                newList.List.Add(camera);
            }
            return newList;
        }

        private void ThrowIfCameraExists(StoredCamera camera) {
            if (this.cameraListSetting.Value.List.Any(cam => cam.Id == camera.Id)) {
                throw new InvalidOperationException("Camera id already exists.");
            }
        }

        private static StoredCamera CreateStoredCamera(CameraSerializable camera) {
            return new StoredCamera(camera);
        }

        private static CameraSerializable CreateCameraSerializable(StoredCamera camera) {
            // Copies six fields: address, id, name, port, serial number and video source index.
            return new CameraSerializable {
                Address = camera.Address,
                Id = camera.Id,
                Name = camera.Name,
                Port = camera.Port,
                SerialNumber = camera.SerialNumber,
                VideoSourceIndex = camera.VideoSourceIndex
            };
        }
        #endregion

    }
}
