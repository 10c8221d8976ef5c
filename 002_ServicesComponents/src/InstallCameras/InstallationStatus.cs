namespace Services.Components.InstallCameras
{
    /// <summary>
    /// The phase an installing camera has reached, reported to the caller of the install.
    /// </summary>
    public enum InstallationStatus
    {
        Download,
        Upload,
        Restarting,
        DownloadCanceled,
        FormatSdCard,
        Configuration,
        Done
    }
}
