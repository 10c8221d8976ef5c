namespace Services.Components.InstallCameras
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;
    using Services.Components.Storage;

    /// <summary>
    ///     The members of <see cref="DiskInstallation" />.
    /// </summary>
    public interface IDiskInstallation
    {
        /// <summary>Install disk.</summary>
        Task<Disk> InstallDiskAsync(IEnumerable<InstallCamera> camerasSameSerial);
    }
}
