/*
 * Wraps one file path given at construction, and deletes that file only when it exists, reporting
 * whether a deletion took place.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Services.Components.RecordingExport.Private
{
    internal class File : IFile
    {
        private readonly string path;

        public File(string path)
        {
            Parameter.RequiresNotNull(path, nameof(path));
            this.path = path;
        }

        /// <summary>
        /// Returns false when there is no file. Errors from System.IO.File.Delete propagate to the
        /// caller.
        /// </summary>
        public bool DeleteIfExisting()
        {
            if (System.IO.File.Exists(path))
            {
                Log.Info("Deleting file \"{0}\"", path);
                System.IO.File.Delete(path);
                return true;
            }
            return false;
        }
    }
}
