using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;

namespace Services.Components.ConfigurationSheet.Composer
{
    internal class ImageFileService : IImageFileService
    {
        private const string FolderPrefix = "ACC_";
        private const string PngExtension = ".png";

        // Store the temp folder to be able to clean it up between each print or on
        // application termination. Since it's stored between print jobs, we can change
        // between paper sizes.
        private string tempFolder;
        /// <summary>
        /// Fixed per instance, so every print reuses the same folder name and removing it clears
        /// all pages at once.
        /// </summary>
        private readonly Guid uniqueFolderSuffix = Guid.NewGuid();
        /// <summary>
        /// Never reset, so file names stay unique across prints even while earlier files remain in
        /// the folder.
        /// </summary>
        private int fileCount;

        /// <summary>
        /// Deletion failures are only logged, leaving tempFolder set so a later call can retry.
        /// </summary>
        public void RemoveTempFolder()
        {
            try
            {
                if (!string.IsNullOrEmpty(tempFolder))
                {
                    Log.Info("Removing temp folder {0}", tempFolder);
                    Directory.Delete(tempFolder, true);
                    // Cleared so the next save recreates the folder instead of writing into a
                    // deleted path.
                    tempFolder = null;
                }
            }
            catch (IOException e)
            {
                Log.Warn("Could not delete temp files: {0}", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Warn("Could not delete temp files: {0}", e);
            }
        }

        public Task<IList<string>> SaveImagesAsync(IList<Image> images)
        {
            // Save the page image to a temporary file on a background thread. 
            return LongRunningTask.Run(() => SaveImages(images));
        }

        private IList<string> SaveImages(IEnumerable<Image> images)
        {
            // Use custom temporary directory to be able to remove all files at the same time.
            if (string.IsNullOrEmpty(tempFolder))
            {
                // The path is assigned before creation; if creation throws, the field stays set
                // and later saves skip creating it.
                tempFolder = Path.Combine(Path.GetTempPath(), FolderPrefix + uniqueFolderSuffix);

                try
                {
                    Directory.CreateDirectory(tempFolder);
                }
                catch (IOException e)
                {
                    throw new ConfigurationSheetException("Could not create directory", e);
                }
                catch (UnauthorizedAccessException e)
                {
                    throw new ConfigurationSheetException("Could not create directory", e);
                }
            }

            var imageFiles = new List<string>();

            foreach (var image in images)
            {
                // Use unique file names per page using a counter, formatted with the invariant
                // culture since int.ToString is culture sensitive.
                var path = Path.Combine(tempFolder, (++fileCount).ToString(CultureInfo.InvariantCulture) + PngExtension);

                try
                {
                    image.Save(path, ImageFormat.Png);
                    // Added only after a successful save, so the list holds just the written
                    // files.
                    imageFiles.Add(path);
                }
                catch (ExternalException e)
                {
                    // One failed page discards the whole folder, including earlier pages of this
                    // and previous prints.
                    RemoveTempFolder();

                    throw new ConfigurationSheetException("Could not save image", e);
                }
            }

            return imageFiles;
        }
    }
}
