namespace Services.Components.RemoteAccess.Acap
{
    /// <summary>
    ///     The state of the remote-access add-on on a camera.
    /// </summary>
    public enum AcapStatus
    {
        Success,
        Running,
        NotRunning,
        Stopped,
        NotInstalled,
        NotSupported,
        NoContact,
        InvalidCredentials,
        Error,
        WaitingForCredentials
    }

    /// <summary>
    ///     How an install or setup of the add-on ended.
    /// </summary>
    public enum RemoteAccessInstallationResult
    {
        Successfully,
        Failed,
        NotSupported,
        AlreadyInstalled,
        Unknown
    }

    /// <summary>
    ///     How an upgrade of the add-on on one camera ended.
    /// </summary>
    public enum AcapUpgradeStatus
    {
        UpgradedSuccessfully,
        NoNeedToUpgrade,
        ClientUpgradeNeeded,
        UnknownAcapCompatibility,
        Canceled,
        FailedToUpgradeCompatibleCamera,
        FailedToUpgradeIncompatibleLocalCamera,
        FailedToUpgradeIncompatibleRemoteCamera
    }

    /// <summary>
    ///     How the upgrade of a site's add-ons ended.
    /// </summary>
    public enum RemoteAccessUpgradeResult
    {
        Ok,
        ClientUpgradeNeeded,
        AcapIncompatibleAndRemote
    }

    /// <summary>
    ///     How a request to the add-on to back up its setup ended.
    /// </summary>
    public enum AcapBackupRequestResult
    {
        Success,
        Failed,
        NoContact
    }
}
