namespace Services.Components.InstallCameras
{
    using System;

    /// <summary>
    /// The chosen SD card has no file system and could not be mounted.
    /// </summary>
    [Serializable]
    public class UnmountedSDStoreException : Exception
    {
        public UnmountedSDStoreException(string message)
            : base(message)
        {
        }
    }
}
