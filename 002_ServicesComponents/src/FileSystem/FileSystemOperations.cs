/*
 * Provides a file-system helper whose methods wrap System.IO calls. Most of them turn the expected
 * I/O, permission and argument exceptions into a false result, an empty sequence or an empty
 * string, and log a warning or error through Log; the OpenFile overloads let exceptions propagate.
 * The copy, rename and read operations are asynchronous. ReadFileAsync reads through OpenFile and
 * the private ReadAsync. GetTimestampedFileName builds its default timestamp pattern with
 * GetDateTimeFormat.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;

using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;

namespace Services.Components.FileSystem
{
    public class FileSystemOperations : IFileSystemOperations
    {
        /// <summary>
        /// Builds "prefix_timestamp" followed by the extension as given, so the extension needs its
        /// own leading dot. When timestampFormat is null, the current culture's short date and long
        /// time patterns are used. In that pattern and in the prefix, every character that is
        /// invalid in a file name becomes '-'. For example, where '/' and ':' are invalid, the
        /// pattern "M/d/yyyy_h:mm:ss tt" becomes "M-d-yyyy_h-mm-ss tt" and a prefix "cam:1" becomes
        /// "cam-1". A caller-supplied timestampFormat is used as given.
        /// </summary>
        public string GetTimestampedFileName(string prefix, DateTime timestamp, string extension, string timestampFormat = null, bool includeMilliseconds = false)
        {
            Parameter.RequiresNotNullOrWhiteSpace(prefix, "prefix");
            Parameter.RequiresNotNullOrWhiteSpace(extension, "extension");

            string dateTimeFormat = GetDateTimeFormat(includeMilliseconds);
            foreach(char invalidFileNameCharacter in Path.GetInvalidFileNameChars())
            {
                prefix = prefix.Replace(invalidFileNameCharacter, '-');
                dateTimeFormat = dateTimeFormat.Replace(invalidFileNameCharacter, '-');
            }

            // The pattern comes from the current culture but is applied with the invariant
            // culture, so names like AM/PM are always rendered in invariant form.
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}",
                prefix, timestamp.ToString(timestampFormat ?? dateTimeFormat, CultureInfo.InvariantCulture), extension);
        }

        /// <summary>
        /// Returns true if the directory already exists or was created, including any missing
        /// parent directories. Returns false after logging a warning when access is denied, an I/O
        /// error occurs or the path is malformed.
        /// </summary>
        public bool CreateDirectoryIfNotExists(string directoryPath)
        {
            Parameter.RequiresNotNullOrWhiteSpace(directoryPath);

            try
            {
                if (Directory.Exists(directoryPath))
                    return true;

                if(directoryPath != null)
                {
                    Directory.CreateDirectory(directoryPath);
                    return true;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Warn("Failed to create directory: {0}", e);
            }
            catch (IOException e)
            {
                Log.Warn("Failed to create directory: {0}", e);
            }
            catch (ArgumentException e)
            {
                Log.Warn("Failed to create directory: {0}", e);
            }
            return false;
        }

        public bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// On a missing directory, denied access or a bad path or pattern, it logs a warning and
        /// returns an empty sequence rather than null, so callers can iterate the result directly.
        /// A null searchPattern matches every file.
        /// </summary>
        public IEnumerable<string> EnumerateFiles(string directoryPath, string searchPattern = null)
        {
            Parameter.RequiresNotNullOrWhiteSpace(directoryPath);
            try
            {
                return Directory.EnumerateFiles(directoryPath, searchPattern ?? "*");
            }
            catch (DirectoryNotFoundException e)
            {
                Log.Warn("Failed to read files in directory: {0}", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Warn("Failed to read files in directory: {0}", e);
            }
            catch (ArgumentException e)
            {
                Log.Warn("Failed to read files in directory: {0}", e);
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Replaces any existing file and writes the content through File.CreateText. It returns
        /// true on success. Both caught exception types log an error and return false.
        /// </summary>
        public bool CreateTextFile(string filePath, string fileContent)
        {
            try
            {
                if (File.Exists(filePath)) File.Delete(filePath);
                using (var fileStream = File.CreateText(filePath))
                    fileStream.Write(fileContent);
                return true;
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error("Failed to create file: {0}", e);
            }
            catch (IOException e)
            {
                Log.Error("Failed to create file: {0}", e);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Unlike most methods here, failures are not caught, and the caller owns the returned
        /// stream and must dispose it.
        /// </summary>
        public Stream OpenFile(string fileName, FileMode mode)
        {
            Parameter.RequiresNotNullOrWhiteSpace(fileName);
            return File.Open(fileName, mode);
        }

        public Stream OpenFile(string fileName, FileMode mode, FileAccess access, FileShare share)
        {
            Parameter.RequiresNotNullOrWhiteSpace(fileName);
            return File.Open(fileName, mode, access, share);
        }

        /// <summary>
        /// File.Delete does not throw for a file that does not exist, so a missing file also yields
        /// true; locked or protected files yield false.
        /// </summary>
        public bool DeleteFile(string fileName)
        {
            Parameter.RequiresNotNullOrWhiteSpace(fileName);
            try
            {
                File.Delete(fileName);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The non-recursive Directory.Delete is used, so a directory that is not empty throws an
        /// IOException and yields false, as does a missing directory.
        /// </summary>
        public bool DeleteDirectory(string directoryPath)
        {
            Parameter.RequiresNotNullOrWhiteSpace(directoryPath);
            try
            {
                Directory.Delete(directoryPath);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Renames within the source directory by copying to the new name and then deleting the
        /// original. An existing file with the new name is overwritten. It returns false when the
        /// source does not exist or one of the caught exceptions occurs. If the copy succeeds and
        /// the delete then fails, false is returned while both files exist.
        /// </summary>
        public async Task<bool> RenameFileAsync(string filePath, string newFileName)
        {
            Parameter.RequiresNotNullOrWhiteSpace(filePath);
            Parameter.RequiresNotNullOrWhiteSpace(newFileName);

            Log.Info("Renaming file: {0} -> {1}", filePath, newFileName);
            if (File.Exists(filePath))
            {
                try
                {
                    // Exceptions thrown inside the delegate surface at this await, so the catch
                    // blocks below handle them.
                    await TaskEx.Run(() =>
                    {
                        File.Copy(filePath, Path.Combine(Path.GetDirectoryName(filePath), newFileName), true);
                        File.Delete(filePath);
                    });
                    return true;
                }
                catch (IOException ioEx)
                {
                    Log.Warn("Could not rename file. Error: {0}", ioEx.Message);
                }
                catch (UnauthorizedAccessException ioEx)
                {
                    Log.Warn("Could not rename file. Error: {0}", ioEx.Message);
                }
                catch (NotSupportedException ioEx)
                {
                    Log.Warn("Could not rename file. Error: {0}", ioEx.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false without copying when the source is missing. With overwrite false, an
        /// existing target raises an IOException that is logged and turned into false.
        /// </summary>
        public async Task<bool> CopyFileAsync(string filePath, string newFilePath, bool overwrite)
        {
            Parameter.RequiresNotNullOrWhiteSpace(filePath);
            Parameter.RequiresNotNullOrWhiteSpace(newFilePath);

            Log.Info("Copying file: {0} -> {1}", filePath, newFilePath);
            if (File.Exists(filePath))
            {
                try
                {
                    await TaskEx.Run(() =>
                    {
                        File.Copy(filePath, newFilePath, overwrite);
                    });
                    return true;
                }
                catch (IOException ioEx)
                {
                    Log.Warn("Could not copy file. Error: {0}", ioEx.Message);
                }
                catch (UnauthorizedAccessException ioEx)
                {
                    Log.Warn("Could not copy file. Error: {0}", ioEx.Message);
                }
                catch (NotSupportedException ioEx)
                {
                    Log.Warn("Could not copy file. Error: {0}", ioEx.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns at most maxLength bytes from the start of the file, decoded as UTF-8. Every
        /// caught failure returns an empty string, which callers cannot tell apart from an empty
        /// file.
        /// </summary>
        public async Task<string> ReadFileAsync(string fileName, long maxLength = long.MaxValue)
        {
            Parameter.RequiresNotNullOrWhiteSpace(fileName);
            try
            {
                var info       = new FileInfo(fileName);
                // The buffer is the smaller of the file length and maxLength. For example, a
                // 10-byte file with maxLength 4 gets a 4-byte buffer, and only those 4 bytes are
                // read. A cut can fall inside a multi-byte character.
                var byteBuffer = new byte[info.Length < maxLength ? info.Length : maxLength];
                using (var fileStream = OpenFile(fileName, FileMode.Open))
                {
                    int total = 0;
                    int read;
                    // A single read may return fewer bytes than requested, so reads repeat at the
                    // advancing offset until the buffer is full or a read returns 0 at end of
                    // stream.
                    while (total < byteBuffer.Length && (read = await ReadAsync(fileStream, byteBuffer, total)) > 0)
                    {
                        total += read;
                    }
                    // Only the bytes actually read are decoded as UTF-8.
                    return System.Text.Encoding.UTF8.GetString(byteBuffer, 0, total);
                }
            }
            catch(SecurityException secEx)
            {
                Log.Warn("Could not read file. Error: {0}", secEx.Message);
            }
            catch(ArgumentException argEx)
            {
                Log.Warn("Could not read file. Error: {0}", argEx.Message);
            }
            catch (UnauthorizedAccessException unEx)
            {
                Log.Warn("Could not read file. Error: {0}", unEx.Message);
            }
            catch (PathTooLongException unEx)
            {
                Log.Warn("Could not read file. Error: {0}", unEx.Message);
            }
            catch (NotSupportedException unEx)
            {
                Log.Warn("Could not read file. Error: {0}", unEx.Message);
            }
            return string.Empty;    
        }

        /// <summary>
        /// Wraps the stream's Begin/End read pair in a Task. The task yields the byte count from a
        /// single read into data from offset to its end.
        /// </summary>
        private static Task<int> ReadAsync(Stream fileStream, byte[] data, int offset)
        {
            return Task<int>.Factory.FromAsync(
                fileStream.BeginRead, // How to start
                fileStream.EndRead,   // How to end
                data,                 // pass to the async function
                offset,               // Starting offset
                data.Length - offset, // maximum to read            
                null);                // additional state data
        }


        /// <summary>
        /// Combines the current culture's short date and long time patterns with an underscore
        /// between them.
        /// </summary>
        private static string GetDateTimeFormat(bool includeMilliseconds)
        {
            var result = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + "_" + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
            if(includeMilliseconds)
            {
                // Inserts milliseconds after the seconds specifier. For "h:mm:ss tt", the split
                // gives "h:mm:" and " tt", which are rejoined as "h:mm:ss.fff tt". Only the text
                // before the first "ss" and the text between the first and second "ss" are kept.
                var resultSplit = result.Split(new [] {"ss"}, StringSplitOptions.None);
                result = resultSplit[0] + "ss.fff"+resultSplit[1];
            }
            return result;
        }


    }
}
