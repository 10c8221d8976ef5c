/*
 * Converts between stored camera records and camera objects in both directions, one at a time or
 * as whole lists.
 */
using System.Collections.Generic;
using Telvonex.Core.DependencyInjection;

namespace Services.Components.Cameras
{
    public interface ICameraListComposer
    {
        IList<Camera> ComposeCameraList(IEnumerable<StoredCamera> rawCameras);
        IList<StoredCamera> DecomposeCameraList(IEnumerable<Camera> cameras);
        StoredCamera DecomposeCamera(Camera camera);
        Camera ComposeCamera(StoredCamera rawCamera);
    }
}
