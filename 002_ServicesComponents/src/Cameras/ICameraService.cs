/*
 * Singleton-marked contract for the camera collection. It offers a read-only view, lookup by
 * identifier, bulk add, single and bulk removal, renaming, password changes, reordering and a
 * settable logged-in flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telvonex.Core;
using Telvonex.Core.DependencyInjection;

namespace Services.Components.Cameras
{
    [SingleInstance]
    public interface ICameraService
    {
        bool IsLoggedIn { get; set; }
        ReadOnlyCollection<Camera> Cameras { get; }
        Camera TryGetCamera(CameraId id);
        void AddRange(IEnumerable<Camera> cameras);
        void Remove(CameraId id);
        void RemoveRange(IEnumerable<CameraId> ids);
        void ChangeName(CameraId id, string name);
        void ChangePassword(CameraId id, string newPassword);
        void ReorderCameras(IEnumerable<Camera> cameras);
    }
}
