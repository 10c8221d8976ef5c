namespace Services.Components.Configuration.Cameras
{
    /// <summary>
    /// The state of the storage a camera records to; Unknown is the default value.
    /// </summary>
    public enum StorageStatus
    {
        Unknown,
        NoStorage,
        SDCard,
        SDCardError,
        NetworkShare,
        NetworkShareError
    }
}
