namespace Services.Components.Storage
{
    using Telvonex.Core.Contracts;
    using Telvonex.Vapix.Disks;
    using Telvonex.Vapix.Shares;

    /// <summary>
    /// A storage a camera can record to: its SD card, a network share bound to it, or a new network
    /// share still to be added (no disk yet).
    /// </summary>
    public class StorageConfiguration
    {
        public StorageConfiguration(Disk disk)
        {
            Parameter.RequiresNotNull(disk, "disk");
            this.Disk = disk;
        }

        public StorageConfiguration(Disk disk, NetworkShare networkShare, bool isAutoConfigurable)
            : this(disk)
        {
            Parameter.RequiresNotNull(networkShare, "networkShare");
            this.NetworkShare = networkShare;
            this.NetworkShareInfo = new NetworkShareInfo(networkShare.NiceName, networkShare.Address, networkShare.ShareName, networkShare.UserName, networkShare.Password);
            this.IsAutoConfigurable = isAutoConfigurable;
        }

        /// <summary>
        /// A network share to add to the camera.
        /// </summary>
        public StorageConfiguration(NetworkShareInfo networkShareInfo)
        {
            Parameter.RequiresNotNull(networkShareInfo, "networkShareInfo");
            this.NetworkShareInfo = networkShareInfo;
        }

        public Disk Disk { get; private set; }

        public NetworkShare NetworkShare { get; private set; }

        public NetworkShareInfo NetworkShareInfo { get; private set; }

        /// <summary>
        /// Whether the share lies on a NAS the client can set up (users, share, quotas).
        /// </summary>
        public bool IsAutoConfigurable { get; private set; }

        /// <summary>
        /// The cleanup age of the disk's recordings in days, or null when cleanup is off.
        /// </summary>
        public int? CleanUpMaxAgeForDisk { get; set; }

        public string DiskId
        {
            get { return this.Disk == null ? null : this.Disk.Id; }
        }

        public bool IsSDCard
        {
            get { return this.Disk != null && this.Disk.IsSDCard; }
        }

        public bool IsNetworkShare
        {
            get { return this.Disk == null ? this.NetworkShareInfo != null : this.Disk.IsNetworkShare; }
        }

        /// <summary>
        /// Whether the storage is already a disk of the camera.
        /// </summary>
        public bool IsConfigured
        {
            get { return this.Disk != null; }
        }
    }
}
