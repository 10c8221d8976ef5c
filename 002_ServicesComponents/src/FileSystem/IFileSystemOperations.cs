namespace Services.Components.FileSystem
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    ///     File and folder operations on the local file system; failures are logged and reported
    ///     as false or null.
    /// </summary>
    public interface IFileSystemOperations
    {
        /// <summary>Gives "prefix_timestamp" plus the extension, with invalid characters replaced.</summary>
        string GetTimestampedFileName(string prefix, DateTime timestamp, string extension, string timestampFormat = null, bool includeMilliseconds = false);

        /// <summary>Creates the folder unless it exists; false on failure.</summary>
        bool CreateDirectoryIfNotExists(string directoryPath);

        /// <summary>Tells whether the folder exists.</summary>
        bool DirectoryExists(string directoryPath);

        /// <summary>Tells whether the file exists.</summary>
        bool FileExists(string filePath);

        /// <summary>Lists the files of the folder that match the pattern.</summary>
        IEnumerable<string> EnumerateFiles(string directoryPath, string searchPattern = null);

        /// <summary>Writes a text file; false on failure.</summary>
        bool CreateTextFile(string filePath, string fileContent);

        /// <summary>Opens a file.</summary>
        Stream OpenFile(string fileName, FileMode mode);

        /// <summary>Opens a file.</summary>
        Stream OpenFile(string fileName, FileMode mode, FileAccess access, FileShare share);

        /// <summary>Deletes a file; false on failure.</summary>
        bool DeleteFile(string fileName);

        /// <summary>Deletes a folder and its content; false on failure.</summary>
        bool DeleteDirectory(string directoryPath);

        /// <summary>Renames a file within its folder; false on failure.</summary>
        Task<bool> RenameFileAsync(string filePath, string newFileName);

        /// <summary>Copies a file; false on failure.</summary>
        Task<bool> CopyFileAsync(string filePath, string newFilePath, bool overwrite);

        /// <summary>Reads a text file up to the length, or null.</summary>
        Task<string> ReadFileAsync(string fileName, long maxLength = long.MaxValue);
    }
}
