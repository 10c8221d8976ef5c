/*
 * Singleton-marked notification contract that receives lists of cameras that were added, removed
 * or changed, or the new camera order. It also declares an add/remove action enum.
 */
using System.Collections.Generic;
using Telvonex.Core.DependencyInjection;

namespace Services.Components.Cameras
{
    [SingleInstance]
    public interface ICameraChanged
    {
        void Added(IList<Camera> cameras);
        void Removed(IList<Camera> cameras);
        void Changed(IList<Camera> cameras);
        void Reordered(IEnumerable<Camera> cameras);
    }

    public enum CameraCollectionChangedAction
    {
        Add,
        Remove
    }
}
