namespace Services.Components.Time.Private
{
    using Services.Components.Cameras;

    /// <summary>
    /// Outcome of setting one camera's clock.
    /// </summary>
    internal enum SyncResult
    {
        Ok,
        Failed,
        Canceled
    }

    /// <summary>
    /// A camera paired with the outcome of setting its clock.
    /// </summary>
    internal class DeviceTimeSyncResult
    {
        public DeviceTimeSyncResult(Camera camera, SyncResult result)
        {
            this.Camera = camera;
            this.Result = result;
        }

        public Camera Camera { get; private set; }

        public SyncResult Result { get; private set; }
    }
}
