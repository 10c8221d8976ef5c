/*
 * Contract over the stored camera list: a read-only view plus add, remove, rename and reorder
 * operations. Bulk add and remove return read-only collections, and single removal returns a flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telvonex.Core.DependencyInjection;

namespace Services.Components.Cameras
{
    public interface ICameraListSettingService
    {
        ReadOnlyCollection<StoredCamera> Cameras { get; }
        ReadOnlyCollection<StoredCamera> AddRange(IList<StoredCamera> cameras);
        bool RemoveCamera(CameraId id);
        ReadOnlyCollection<StoredCamera> RemoveRange(IEnumerable<CameraId> ids);
        StoredCamera RenameCamera(StoredCamera camera, string name);
        void ReorderCameras(IList<StoredCamera> cameras);
    }
}
