/*
 * Collects file and directory paths and writes them to a zip archive through DotNetZip. The add
 * methods only record paths, and nothing is read from disk until Save. Save creates a UTF-8
 * ZipFile, applies the comment, adds the recorded files and then the directories, and writes the
 * result. The lists are never cleared, so each Save writes every entry added so far.
 */
namespace Core.Components.ZipArchive
{
    using System.Collections.Generic;
    using System.Text;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Ionic.Zip;

    public class ZipArchiveWriter : IZipArchiveWriter
    {
        /// <summary>
        /// Each pair holds a source path and the target folder inside the archive, which may be
        /// null.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> archiveFiles = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> archiveDirectories = new List<KeyValuePair<string, string>>(); 

        public string ArchiveComment { get; set; }

        public void AddFile(string filePath, string archiveDirectoryPath = null)
        {
            Parameter.RequiresNotNullOrWhiteSpace(filePath);

            this.archiveFiles.Add(new KeyValuePair<string, string>(filePath, archiveDirectoryPath));
        }

        public void AddFilesFromDirectory(string directoryPath, string archiveDirectoryPath = null)
        {
            Parameter.RequiresNotNullOrWhiteSpace(directoryPath);

            this.archiveDirectories.Add(new KeyValuePair<string, string>(directoryPath, archiveDirectoryPath));
        }

        public void Save(string outputFilePath)
        {
            Log.Info("Saving zip file: {0}", outputFilePath);

            // The path is logged before it is validated, so a blank path is logged and then
            // rejected.
            Parameter.RequiresNotNullOrWhiteSpace(outputFilePath);

            using(var zipFile = new ZipFile(Encoding.UTF8))
            {
                // A null or whitespace comment leaves the archive without a comment.
                if (!string.IsNullOrWhiteSpace(this.ArchiveComment))
                {
                    zipFile.Comment = this.ArchiveComment;
                }

                this.AddFiles(zipFile);
                this.AddFilesFromDirectories(zipFile);

                zipFile.Save(outputFilePath);

                Log.Info("Saving zip file done: {0}", outputFilePath);
            }
        }

        public Task SaveAsync(string outputFilePath)
        {
            // Wraps the synchronous Save in LongRunningTask.Run so the caller gets a task instead
            // of blocking.
            return LongRunningTask.Run(() => Save(outputFilePath));
        }

        private void AddFiles(ZipFile zipFile)
        {
            foreach (var archiveFile in this.archiveFiles)
            {
                // A null or empty folder becomes string.Empty, which places the file at the
                // archive root.
                zipFile.AddFile(archiveFile.Key, string.IsNullOrEmpty(archiveFile.Value) ? string.Empty : archiveFile.Value);
            }
        }

        private void AddFilesFromDirectories(ZipFile zipFile)
        {
            foreach (var directory in this.archiveDirectories)
            {
                // Adds the directory's contents under the given archive folder, which likewise
                // defaults to the root.
                zipFile.AddDirectory(directory.Key, string.IsNullOrEmpty(directory.Value) ? string.Empty : directory.Value);
            }
        }
    }
}
