/*
 * Imports a company picture from a given folder: it finds the first file named "Image" whose
 * extension matches an installed GDI+ image encoder and that the verifier service accepts, copies
 * it into the application data folder under a fixed name, and renames the source.
 * GetCompanyImageAsync drives the flow, using GetValidImageFile, which filters candidates through
 * IsCorrectExtension and GetSupportedExtensions. The stored picture path in the contact
 * information setting is read, and its file deleted, but the setting is not written here. The
 * caller gets either the new path or the setting's current path.
 */
namespace Services.Components.ContactInformation.Private
{
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Core.Components.Settings;
    using FileSystem;

    /// <summary>
    /// Class used to import company image from usb key.
    /// </summary>
    /// <seealso cref="Services.Components.ContactInformation.ICompanyImageImporter" />
    internal class CompanyImageImporter : ICompanyImageImporter
    {
        private const string CompanyImageFileName = "Image";
        private const string SavedCompanyImageFileName = "Image_Saved";
        private const string ContactInformationImageFileName = "ContactInfoPicture";
        private const char ImageFileExtensionSeparator = ';';
        private const string ImageFileExtensionNotUsedCharacter = "*";
        private readonly IContactInformationSetting contactInformationSetting;
        private readonly IFileSystemOperations fileSystemOperations;
        private readonly IImageVerifierService imageVerifierService;
        private readonly IApplicationDataPath applicationDataPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompanyImageImporter"/> class.
        /// </summary>
        /// <param name="contactInformationSetting">The contact information setting.</param>
        /// <param name="fileSystemOperations">The file system operations.</param>
        /// <param name="imageVerifierService">The image verifier service.</param>
        /// <param name="applicationDataPath">The application data path.</param>
        public CompanyImageImporter(
            IContactInformationSetting contactInformationSetting,
            IFileSystemOperations fileSystemOperations,
            IImageVerifierService imageVerifierService,
            IApplicationDataPath applicationDataPath)
        {
            this.contactInformationSetting = contactInformationSetting;
            this.fileSystemOperations = fileSystemOperations;
            this.imageVerifierService = imageVerifierService;
            this.applicationDataPath = applicationDataPath;
        }

        /// <summary>
        /// Gets the company image asynchronously.
        /// </summary>
        /// <param name="contactInformationFolder">The base folder.</param>
        /// <returns>The path to the company image.</returns>
        public async Task<string> GetCompanyImageAsync(string contactInformationFolder)
        {
            // Null when no file qualifies, in which case nothing is touched and the current
            // setting path is returned.
            var path = GetValidImageFile(contactInformationFolder);
            if (path != null)
            {
                try
                {
                    // A bare file name with the source extension, e.g. "Image_Saved.png" for
                    // "Image.png".
                    var savedCompanyImagePath = SavedCompanyImageFileName + Path.GetExtension(path);
                    // Keeping the source extension means a later import with a different extension
                    // lands at a different path, which is why the old picture is deleted
                    // explicitly below.
                    var filePath = Path.Combine(this.applicationDataPath.Value, ContactInformationImageFileName + Path.GetExtension(path));

                    // Only deletes when a path is stored; a blank or null setting means there is
                    // no earlier picture.
                    if (!string.IsNullOrWhiteSpace(this.contactInformationSetting.Value.PictureFilePath))
                    {
                        // Delete current picture
                        this.fileSystemOperations.DeleteFile(this.contactInformationSetting.Value.PictureFilePath);
                    }

                    // Overwrite is true, so an earlier picture with the same extension at the
                    // destination is replaced.
                    await this.fileSystemOperations.CopyFileAsync(path, filePath, true);

                    // Rename image file in external device to 'SavedCompanyImageFileName'
                    await this.fileSystemOperations.RenameFileAsync(path, savedCompanyImagePath);
                    Log.Info("Company image imported.");
                    return filePath;
                }
                catch (IOException)
                {
                    // IO and access failures are logged and fall through to return the current
                    // setting path.
                    Log.Warn("Could not read file {0}", path);
                }
                catch (System.UnauthorizedAccessException)
                {
                    Log.Warn("Could not access file {0}", path);
                }
            }

            Log.Info("Company image not imported.");
            return this.contactInformationSetting.Value.PictureFilePath;
        }

        private string GetValidImageFile(string folder)
        {
            // The extension check runs first so the verifier only sees candidates with an encoder
            // extension; FirstOrDefault gives null on no match.
            return this.fileSystemOperations.EnumerateFiles(folder, CompanyImageFileName + ".*")
                .Where(IsCorrectExtension)
                .FirstOrDefault(file => this.imageVerifierService.IsImageFile(file));
        }

        private static bool IsCorrectExtension(string file)
        {
            var extensions = GetSupportedExtensions();
            // Path.GetExtension includes the dot, matching the ".BMP"-style entries, and case is
            // ignored so "image.png" and ".PNG" match.
            return extensions.Any(ext => string.Equals(Path.GetExtension(file), ext, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<string> GetSupportedExtensions()
        {
            var allExtensions = new List<string>();
            // Built on every call; each encoder reports a list such as "*.BMP;*.DIB;*.RLE".
            var imageEncoders = ImageCodecInfo.GetImageEncoders();
            foreach (var ice in imageEncoders)
            {
                // Removing "*" turns "*.BMP;*.DIB" into ".BMP;.DIB", which the split then yields
                // as ".BMP" and ".DIB".
                var exts = ice.FilenameExtension.Replace(ImageFileExtensionNotUsedCharacter, string.Empty);
                foreach (var ext in exts.Split(ImageFileExtensionSeparator))
                {
                    allExtensions.Add(ext);
                }
            }

            return allExtensions;
        }
    }
}
