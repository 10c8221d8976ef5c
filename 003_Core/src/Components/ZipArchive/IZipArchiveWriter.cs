namespace Core.Components.ZipArchive
{
    using System.Threading.Tasks;

    /// <summary>
    ///     Collects files and folders and saves them as one zip archive.
    /// </summary>
    public interface IZipArchiveWriter
    {
        /// <summary>Gets or sets the comment of the archive.</summary>
        string ArchiveComment { get; set; }

        /// <summary>Adds a file, in the given folder of the archive.</summary>
        void AddFile(string filePath, string archiveDirectoryPath = null);

        /// <summary>Adds the files of a folder, in the given folder of the archive.</summary>
        void AddFilesFromDirectory(string directoryPath, string archiveDirectoryPath = null);

        /// <summary>Saves the archive.</summary>
        void Save(string outputFilePath);

        /// <summary>Saves the archive on another thread.</summary>
        Task SaveAsync(string outputFilePath);
    }
}
