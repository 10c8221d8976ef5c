namespace Services.Components.Cameras
{
    using System;

    /// <summary>
    /// The camera was removed while something was still being done for it.
    /// </summary>
    [Serializable]
    public class CameraRemovedException : Exception
    {
        public CameraRemovedException(string message = null)
            : base(message)
        {
        }
    }
}
