/*
 * Writes the player executable embedded in the entry assembly's resources into a destination
 * folder, and later removes that copy. CopyFilePlayerAsync runs the copy through LongRunningTask
 * and reports whether a file of that name was already there. CleanupDestinationFolder deletes the
 * file through an IFile from the injected factory, and logs I/O or access errors rather than
 * throwing them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;

namespace Services.Components.RecordingExport.Private
{
    internal class FilePlayerExporter : IFilePlayerExporter
    {
        private const string TelvonexPlayerFileName = "TelvonexFilePlayer.exe";
        /// <summary>
        /// Maps a full path to an IFile, so the deletion in cleanup goes through whatever IFile the
        /// factory returns.
        /// </summary>
        private readonly Func<string, IFile> fileProvider;

        public FilePlayerExporter(Func<string, IFile> fileProvider)
        {
            this.fileProvider = fileProvider;
        }

        public Task<bool> CopyFilePlayerAsync(string destinationFolder)
        {
            return LongRunningTask.Run(() =>
            {
                var executingAssembly = Assembly.GetEntryAssembly();
                // First throws InvalidOperationException when no resource name ends with the
                // player file name (ignoring case); when several do, the first one listed is used.
                var telvonexFilePlayerResourceName = executingAssembly.GetManifestResourceNames()
                    .First(resource => resource.EndsWith(TelvonexPlayerFileName, StringComparison.OrdinalIgnoreCase));

                var playerDestinationPath = Path.Combine(destinationFolder, TelvonexPlayerFileName);
                // Checked before File.Create, which overwrites an existing file, so the result can
                // tell whether a previous copy was replaced.
                var alreadyExists = System.IO.File.Exists(playerDestinationPath);

                using (var telvonexFilePlayerStream = executingAssembly.GetManifestResourceStream(telvonexFilePlayerResourceName))
                using (var playerFileStream = System.IO.File.Create(playerDestinationPath))
                {
                    telvonexFilePlayerStream.CopyTo(playerFileStream);
                }

                // True means an existing file was overwritten; false means a new file was created.
                return alreadyExists;
            });
        }

        public void CleanupDestinationFolder(string destinationFolder)
        {
            var playerDestinationPath = Path.Combine(destinationFolder, TelvonexPlayerFileName);
            var file = fileProvider(playerDestinationPath);
            // Only IOException and UnauthorizedAccessException are caught. Other exceptions from
            // the delete, and anything thrown by the factory call above, still propagate.
            try
            {
                file.DeleteIfExisting();
            }
            catch (IOException exception)
            {
                Log.Warn("Could not delete file \"{0}\": {1}", playerDestinationPath, exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                Log.Warn("Could not delete file \"{0}\": {1}", playerDestinationPath, exception);
            }
        }
    }
}
