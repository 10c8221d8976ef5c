// Stand-in for the cloud SDK's firmware catalogue types (Telvonex.Web.Firmware): a product model with
// its released firmware versions. The catalogue and download calls (FirmwareService.cs) take the
// sign-in token of the cloud stand-in (Telvonex.Web.OAuth).
namespace Telvonex.Web.Firmware
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///     A firmware version, compared part by part ("5.51.2" &lt; "5.60").
    /// </summary>
    public class FirmwareVersion : IComparable<FirmwareVersion>, IComparable
    {
        private readonly Version version;

        public FirmwareVersion(string version)
        {
            this.version = Version.Parse(version);
        }

        public static bool operator <(FirmwareVersion left, FirmwareVersion right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator >(FirmwareVersion left, FirmwareVersion right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator <=(FirmwareVersion left, FirmwareVersion right)
        {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >=(FirmwareVersion left, FirmwareVersion right)
        {
            return left.CompareTo(right) >= 0;
        }

        public int CompareTo(FirmwareVersion other)
        {
            return this.version.CompareTo(other.version);
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo((FirmwareVersion)obj);
        }

        public override string ToString()
        {
            return this.version.ToString();
        }
    }

    /// <summary>
    ///     One released firmware of a product and where it is downloaded from.
    /// </summary>
    public class FirmwareInfo
    {
        public FirmwareInfo(FirmwareVersion version, string downloadFirmwarePath)
        {
            this.Version = version;
            this.DownloadFirmwarePath = downloadFirmwarePath;
        }

        public FirmwareVersion Version { get; private set; }

        public string DownloadFirmwarePath { get; private set; }
    }

    /// <summary>
    ///     A product model and its released firmware.
    /// </summary>
    public class Product
    {
        public Product(string name, IEnumerable<FirmwareInfo> firmwareList)
        {
            this.Name = name;
            this.FirmwareList = firmwareList.ToList();
        }

        public string Name { get; private set; }

        public IList<FirmwareInfo> FirmwareList { get; private set; }
    }
}

namespace Telvonex.Web.Firmware.Exceptions
{
    using System;

    /// <summary>
    ///     The catalogue has no file for the firmware asked for.
    /// </summary>
    [Serializable]
    public class FirmwareNotFoundException : TelvonexWebException
    {
        public FirmwareNotFoundException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}

namespace Telvonex.Web.Net
{
    /// <summary>
    ///     Progress of a download.
    /// </summary>
    public class DownloadTaskProgress
    {
        public DownloadTaskProgress(long bytesReceived, long totalBytes)
        {
            this.BytesReceived = bytesReceived;
            this.TotalBytes = totalBytes;
        }

        public long BytesReceived { get; private set; }

        public long TotalBytes { get; private set; }
    }
}
