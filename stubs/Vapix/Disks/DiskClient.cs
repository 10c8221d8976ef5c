// Stand-in for the camera API's disk client (Telvonex.Vapix.Disks), over the simulated cameras'
// SD cards and bound network shares.
namespace Telvonex.Vapix.Disks
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>File systems of a disk (both spellings callers use name the same value).</summary>
    public enum DiskFileSystem
    {
        None,
        Vfat,
        Ext4,
        Cifs,
        none = None,
        ext4 = Ext4
    }

    /// <summary>Whether a disk is mounted; a mounted disk is connected and OK.</summary>
    public enum DiskConnectionStatus
    {
        Unmounted,
        Mounted,
        Connected = Mounted,
        Ok = Mounted,
        unmounted = Unmounted
    }

    /// <summary>The file system a camera formats an SD card to by itself.</summary>
    public enum RequiredFileSystem
    {
        none,
        ext4
    }

    /// <summary>
    ///     One disk of a camera: its SD card or a bound network share.
    /// </summary>
    public class Disk
    {
        public Disk(string id, string group, bool isSDCard, DiskConnectionStatus status, DiskFileSystem fileSystem)
        {
            this.Id = id;
            this.Group = group;
            this.IsSDCard = isSDCard;
            this.Status = status;
            this.FileSystem = fileSystem;
        }

        public string Id { get; private set; }

        /// <summary>Gets the parameter group of the disk's storage settings (Storage.&lt;Group&gt;).</summary>
        public string Group { get; private set; }

        public bool IsSDCard { get; private set; }

        public bool IsNetworkShare
        {
            get { return !this.IsSDCard; }
        }

        public DiskConnectionStatus Status { get; internal set; }

        public DiskFileSystem FileSystem { get; internal set; }

        public bool IsDiskFull { get; set; }

        public bool IsDiskLocked { get; set; }

        public bool IsDiskReadOnly { get; set; }

        internal Disk Copy()
        {
            return (Disk)this.MemberwiseClone();
        }
    }

    /// <summary>
    ///     A file system a disk can be formatted to.
    /// </summary>
    public class FileSystemCapabilities
    {
        public FileSystemCapabilities(DiskFileSystem fileSystem, bool requiredFileSystemSupported)
        {
            this.FileSystem = fileSystem;
            this.RequiredFileSystemSupported = requiredFileSystemSupported;
        }

        public DiskFileSystem FileSystem { get; private set; }

        /// <summary>Gets whether the camera can keep the disk in this file system by itself.</summary>
        public bool RequiredFileSystemSupported { get; private set; }
    }

    /// <summary>
    ///     Lists, mounts, unmounts and formats a camera's disks.
    /// </summary>
    public interface IDiskClient
    {
        /// <summary>Lists the disks.</summary>
        Task<IEnumerable<Disk>> ListDisksAsync(VapixDevice device, CancellationToken ct);

        /// <summary>Lists the file systems the disk can be formatted to.</summary>
        Task<IList<FileSystemCapabilities>> GetCapabilitiesAsync(VapixDevice device, string diskId, CancellationToken ct);

        /// <summary>Sets the file system the camera keeps the disk in.</summary>
        Task SetRequiredFileSystemAsync(VapixDevice device, string diskId, RequiredFileSystem fileSystem, CancellationToken ct);

        /// <summary>Mounts a formatted disk.</summary>
        Task MountDiskAsync(VapixDevice device, string diskId, CancellationToken ct);

        /// <summary>Unmounts a disk.</summary>
        Task UnmountDiskAsync(VapixDevice device, string diskId, CancellationToken ct);

        /// <summary>Formats an unmounted disk.</summary>
        Task FormatDiskAsync(VapixDevice device, string diskId, DiskFileSystem fileSystem, CancellationToken ct);
    }

    /// <summary>
    ///     The disk client over the simulated cameras.
    /// </summary>
    public class DiskClient : IDiskClient
    {
        public Task<IEnumerable<Disk>> ListDisksAsync(VapixDevice device, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).GetDisks().AsEnumerable(), ct);
        }

        public Task<IList<FileSystemCapabilities>> GetCapabilitiesAsync(VapixDevice device, string diskId, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).GetDiskCapabilities(diskId), ct);
        }

        public Task SetRequiredFileSystemAsync(VapixDevice device, string diskId, RequiredFileSystem fileSystem, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).SetRequiredFileSystem(diskId, fileSystem), ct);
        }

        public Task MountDiskAsync(VapixDevice device, string diskId, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).MountDisk(diskId, true), ct);
        }

        public Task UnmountDiskAsync(VapixDevice device, string diskId, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).MountDisk(diskId, false), ct);
        }

        public Task FormatDiskAsync(VapixDevice device, string diskId, DiskFileSystem fileSystem, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).FormatDisk(diskId, fileSystem), ct);
        }
    }
}
