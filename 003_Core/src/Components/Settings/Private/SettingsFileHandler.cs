/*
 * Resolves one settings file path from a directory setting and a file-name setting, then opens
 * UTF-8 readers and writers on it, checks whether it exists and creates its folder. The path is
 * fixed at construction, so later changes to either setting are not seen.
 * CreateSettingsPathIfNotExists should run before CreateTextWriter, because StreamWriter throws
 * when the directory is missing.
 */
using Telvonex.Core.Logging;
using System.IO;
using System.Text;

namespace Core.Components.Settings.Private
{
    internal class SettingsFileHandler : ISettingsFileHandler
    {
        public SettingsFileHandler(IProductSetting<string> directoryPath, IProductSetting<string> fileName)
        {
            FilePath = Path.Combine(directoryPath.Value, fileName.Value);
        }

        public string FilePath { get; private set; }

        public TextWriter CreateTextWriter()
        {
            // append set to false truncates any existing file, so each write replaces the whole
            // settings content.
            return new StreamWriter(FilePath, false, Encoding.UTF8);
        }

        public TextReader CreateTextReader()
        {
            return new StreamReader(FilePath, Encoding.UTF8);
        }

        public bool SettingsFileExists()
        {
            return File.Exists(FilePath);
        }

        public bool CreateSettingsPathIfNotExists()
        {
            // Returns true when the folder already exists or was created. IO and access errors are
            // logged and return false; any other exception propagates.
            var folderPath = Path.GetDirectoryName(FilePath);
            if (!Directory.Exists(folderPath))
            {
                try
                {
                    Log.Info("Creating path: {0}", folderPath);
                    Directory.CreateDirectory(folderPath);
                    return true;
                }
                catch (IOException ex)
                {
                    Log.Warn("Unable to create path {0}. Exception {1}.", folderPath, ex);
                    return false;
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    Log.Warn("No authority to create path {0}. Exception {1}.", folderPath, ex);
                    return false;
                }
            }

            return true;
        }
    }
}
