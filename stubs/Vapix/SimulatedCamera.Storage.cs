// Stand-in state of a simulated camera (see SimulatedCameras.cs): its SD card, its network shares
// and the disks the bound shares become, with each disk's Storage.<group> cleanup parameters.
namespace Telvonex.Vapix
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Telvonex.Vapix.Disks;
    using Telvonex.Vapix.Shares;

    public partial class SimulatedCamera
    {
        /// <summary>The id of the SD card disk.</summary>
        public const string SdCardDiskId = "SD_DISK";

        /// <summary>The id of the disk a bound network share becomes.</summary>
        public const string NetworkShareDiskId = "NetworkShare";

        private readonly List<Disk> disks = new List<Disk>();
        private readonly List<NetworkShare> shares = new List<NetworkShare>();
        private readonly Dictionary<string, RequiredFileSystem> requiredFileSystems = new Dictionary<string, RequiredFileSystem>();
        private int nextShareId = 1;

        /// <summary>Puts an SD card in the camera.</summary>
        public Disk InsertSdCard(DiskFileSystem fileSystem, bool mounted)
        {
            return this.AddDisk(new Disk(SdCardDiskId, "S0", true, mounted ? DiskConnectionStatus.Mounted : DiskConnectionStatus.Unmounted, fileSystem));
        }

        public IList<Disk> GetDisks()
        {
            lock (this.syncRoot)
            {
                return this.disks.Select(d => d.Copy()).ToList();
            }
        }

        public RequiredFileSystem GetRequiredFileSystem(string diskId)
        {
            lock (this.syncRoot)
            {
                RequiredFileSystem fileSystem;
                return this.requiredFileSystems.TryGetValue(diskId, out fileSystem) ? fileSystem : RequiredFileSystem.none;
            }
        }

        public IList<FileSystemCapabilities> GetDiskCapabilities(string diskId)
        {
            var disk = this.FindDisk(diskId);
            return disk.IsSDCard
                ? new List<FileSystemCapabilities> { new FileSystemCapabilities(DiskFileSystem.Ext4, true), new FileSystemCapabilities(DiskFileSystem.Vfat, false) }
                : new List<FileSystemCapabilities> { new FileSystemCapabilities(DiskFileSystem.Cifs, false) };
        }

        public void SetRequiredFileSystem(string diskId, RequiredFileSystem fileSystem)
        {
            lock (this.syncRoot)
            {
                this.FindDisk(diskId);
                this.requiredFileSystems[diskId] = fileSystem;
            }
        }

        /// <summary>Mounts a formatted disk, or unmounts a disk.</summary>
        public void MountDisk(string diskId, bool mount)
        {
            lock (this.syncRoot)
            {
                var disk = this.FindDisk(diskId);
                if (mount && disk.FileSystem == DiskFileSystem.None)
                {
                    throw new VapixProtocolException("Disk not formatted: " + diskId);
                }

                disk.Status = mount ? DiskConnectionStatus.Mounted : DiskConnectionStatus.Unmounted;
            }
        }

        /// <summary>Formats an unmounted SD card; its recordings are lost.</summary>
        public void FormatDisk(string diskId, DiskFileSystem fileSystem)
        {
            lock (this.syncRoot)
            {
                var disk = this.FindDisk(diskId);
                if (!disk.IsSDCard || disk.Status == DiskConnectionStatus.Mounted)
                {
                    throw new VapixProtocolException("Disk cannot be formatted: " + diskId);
                }

                disk.FileSystem = fileSystem;
                this.recordings.RemoveAll(r => r.DiskId == diskId);
            }
        }

        public IEnumerable<NetworkShare> GetShares()
        {
            lock (this.syncRoot)
            {
                return this.shares.Select(s => s.Copy()).ToList();
            }
        }

        /// <summary>Adds the share (no id) or replaces the share of its id; gives the id.</summary>
        public string SetShare(NetworkShare share)
        {
            lock (this.syncRoot)
            {
                if (share.ShareId == null)
                {
                    var added = new NetworkShare("share" + (this.nextShareId++).ToString(CultureInfo.InvariantCulture), share.NiceName, share.Address, share.ShareName, share.UserName, share.Password);
                    this.shares.Add(added);
                    return added.ShareId;
                }

                var index = this.shares.FindIndex(s => s.ShareId == share.ShareId);
                if (index < 0)
                {
                    throw new VapixProtocolException("No share " + share.ShareId);
                }

                share.DiskId = this.shares[index].DiskId;
                this.shares[index] = share;
                return share.ShareId;
            }
        }

        /// <summary>Binds a share to the network share disk and gives the disk's id.</summary>
        public string BindShare(string shareId, bool autoMount)
        {
            lock (this.syncRoot)
            {
                var share = this.FindShare(shareId);
                if (share.IsBound || this.disks.Any(d => d.Id == NetworkShareDiskId))
                {
                    throw new VapixProtocolException("Network share disk already bound");
                }

                share.DiskId = NetworkShareDiskId;
                this.AddDisk(new Disk(NetworkShareDiskId, "S1", false, autoMount ? DiskConnectionStatus.Mounted : DiskConnectionStatus.Unmounted, DiskFileSystem.Cifs));
                return NetworkShareDiskId;
            }
        }

        public void UnbindShare(string shareId)
        {
            lock (this.syncRoot)
            {
                var share = this.FindShare(shareId);
                if (!share.IsBound)
                {
                    throw new VapixProtocolException("Share not bound: " + shareId);
                }

                this.disks.RemoveAll(d => d.Id == share.DiskId);
                share.DiskId = null;
            }
        }

        private Disk AddDisk(Disk disk)
        {
            lock (this.syncRoot)
            {
                this.disks.RemoveAll(d => d.Id == disk.Id);
                this.disks.Add(disk);
                var group = "Storage." + disk.Group + ".";
                if (!this.parameters.ContainsKey(group + "CleanupPolicyActive"))
                {
                    this.parameters[group + "CleanupPolicyActive"] = "none";
                    this.parameters[group + "CleanupMaxAge"] = "0";
                }

                return disk.Copy();
            }
        }

        private Disk FindDisk(string diskId)
        {
            lock (this.syncRoot)
            {
                var disk = this.disks.FirstOrDefault(d => d.Id == diskId);
                if (disk == null)
                {
                    throw new VapixProtocolException("No disk " + diskId);
                }

                return disk;
            }
        }

        private NetworkShare FindShare(string shareId)
        {
            var share = this.shares.FirstOrDefault(s => s.ShareId == shareId);
            if (share == null)
            {
                throw new VapixProtocolException("No share " + shareId);
            }

            return share;
        }
    }
}
