namespace Services.Components.Cameras
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Telvonex.Core.Logging;

    /// <summary>
    ///     The shared notifier: turns each change of the camera list into an event that listeners
    ///     (the client's views) subscribe to on this class.
    /// </summary>
    public class CameraChanged : ICameraChanged
    {
        /// <summary>Cameras were added to or removed from the list.</summary>
        public event EventHandler<CameraCollectionChangedEventArgs> CollectionChanged;

        /// <summary>Cameras of the list were changed (name, password, address).</summary>
        public event EventHandler<CamerasEventArgs> CamerasChanged;

        /// <summary>The list got a new order.</summary>
        public event EventHandler<CamerasEventArgs> CamerasReordered;

        public void Added(IList<Camera> cameras)
        {
            Log.Info("Cameras added: {0}", cameras.Count);
            this.CollectionChanged?.Invoke(this, new CameraCollectionChangedEventArgs(CameraCollectionChangedAction.Add, cameras));
        }

        public void Removed(IList<Camera> cameras)
        {
            Log.Info("Cameras removed: {0}", cameras.Count);
            this.CollectionChanged?.Invoke(this, new CameraCollectionChangedEventArgs(CameraCollectionChangedAction.Remove, cameras));
        }

        public void Changed(IList<Camera> cameras)
        {
            this.CamerasChanged?.Invoke(this, new CamerasEventArgs(cameras));
        }

        public void Reordered(IEnumerable<Camera> cameras)
        {
            this.CamerasReordered?.Invoke(this, new CamerasEventArgs(cameras.ToList()));
        }
    }

    /// <summary>
    ///     The cameras a change is about.
    /// </summary>
    public class CamerasEventArgs : EventArgs
    {
        public CamerasEventArgs(IList<Camera> cameras)
        {
            this.Cameras = cameras;
        }

        public IList<Camera> Cameras { get; private set; }
    }

    /// <summary>
    ///     Cameras added to or removed from the list.
    /// </summary>
    public class CameraCollectionChangedEventArgs : CamerasEventArgs
    {
        public CameraCollectionChangedEventArgs(CameraCollectionChangedAction action, IList<Camera> cameras)
            : base(cameras)
        {
            this.Action = action;
        }

        public CameraCollectionChangedAction Action { get; private set; }
    }
}
