// Stand-in for the cloud SDK's firmware catalogue and download (Telvonex.Web.Firmware), over the
// firmware images the test or the example releases in the simulated cloud; a download is kept in a
// file under the temporary folder until it is removed.
namespace Telvonex.Web.Firmware
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.Firmware.Exceptions;
    using Telvonex.Web.Net;
    using Telvonex.Web.OAuth;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     One firmware image released in the simulated cloud.
    /// </summary>
    internal class FirmwareImage
    {
        public FirmwareImage(string product, string version, byte[] image)
        {
            this.Product = product;
            this.Version = version;
            this.Image = image;
        }

        public string Product { get; private set; }

        public string Version { get; private set; }

        public byte[] Image { get; private set; }

        /// <summary>Gets where the cloud serves the image.</summary>
        public string Path
        {
            get { return "firmware/" + this.Product + "/" + this.Version + ".bin"; }
        }
    }

    /// <summary>
    ///     The cloud's firmware catalogue.
    /// </summary>
    public interface IFirmwareService
    {
        /// <summary>Gives the products among the models that the catalogue knows, with their released firmware.</summary>
        Task<IEnumerable<Product>> GetProductsAsync(TokenCredentials credentials, IEnumerable<string> models, CancellationToken ct);
    }

    /// <summary>
    ///     Downloads firmware from the cloud to local files.
    /// </summary>
    public interface IFirmwareDownloadManager
    {
        /// <summary>Downloads the firmware, reporting progress, and gives the downloaded file opened for reading.</summary>
        Task<Stream> DownloadFirmwareAsync(TokenCredentials credentials, FirmwareInfo firmware, string model, Action<DownloadTaskProgress> progress, CancellationToken ct);

        /// <summary>Removes the downloaded file of the model's firmware version, if any.</summary>
        Task RemoveFirmwareFilesAsync(string model, FirmwareVersion version);
    }

    /// <summary>
    ///     The catalogue of the simulated cloud.
    /// </summary>
    public class FirmwareService : IFirmwareService
    {
        private readonly ITelvonexWebServiceHostsService hosts;

        public FirmwareService(ITelvonexWebServiceHostsService hosts)
        {
            this.hosts = hosts;
        }

        public Task<IEnumerable<Product>> GetProductsAsync(TokenCredentials credentials, IEnumerable<string> models, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var images = SimulatedCloud.ConnectFirmware(this.hosts, credentials);
                    return (IEnumerable<Product>)models
                        .Where(model => images.Any(i => i.Product == model))
                        .Select(model => new Product(model, images.Where(i => i.Product == model).Select(i => new FirmwareInfo(new FirmwareVersion(i.Version), i.Path))))
                        .ToList();
                },
                ct);
        }
    }

    /// <summary>
    ///     The download from the simulated cloud.
    /// </summary>
    public class FirmwareDownloadManager : IFirmwareDownloadManager
    {
        private const int ChunkSize = 64 * 1024;

        private readonly ITelvonexWebServiceHostsService hosts;

        public FirmwareDownloadManager(ITelvonexWebServiceHostsService hosts)
        {
            this.hosts = hosts;
        }

        public Task<Stream> DownloadFirmwareAsync(TokenCredentials credentials, FirmwareInfo firmware, string model, Action<DownloadTaskProgress> progress, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var image = SimulatedCloud.ConnectFirmware(this.hosts, credentials).FirstOrDefault(i => i.Path == firmware.DownloadFirmwarePath);
                    if (image == null)
                    {
                        throw new FirmwareNotFoundException("No firmware at " + firmware.DownloadFirmwarePath);
                    }

                    // Each download gets its own file, so cameras of one model can be upgraded
                    // at once; the file is read through the handle that wrote it.
                    var folder = Folder(model, firmware.Version);
                    Directory.CreateDirectory(folder);
                    var file = new FileStream(Path.Combine(folder, Guid.NewGuid().ToString("N") + ".bin"), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete);
                    try
                    {
                        for (var offset = 0; offset < image.Image.Length; offset += ChunkSize)
                        {
                            ct.ThrowIfCancellationRequested();
                            file.Write(image.Image, offset, Math.Min(ChunkSize, image.Image.Length - offset));
                            progress(new DownloadTaskProgress(file.Length, image.Image.Length));
                        }
                    }
                    catch
                    {
                        file.Dispose();
                        throw;
                    }

                    file.Position = 0;
                    return (Stream)file;
                },
                ct);
        }

        public Task RemoveFirmwareFilesAsync(string model, FirmwareVersion version)
        {
            return Task.Run(
                () =>
                {
                    // Files only: a download of the same model may be writing into the folder.
                    var folder = Folder(model, version);
                    foreach (var file in Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0])
                    {
                        File.Delete(file);
                    }
                });
        }

        private static string Folder(string model, FirmwareVersion version)
        {
            return Path.Combine(Path.GetTempPath(), "TelvonexFirmware", model, version.ToString());
        }
    }
}
