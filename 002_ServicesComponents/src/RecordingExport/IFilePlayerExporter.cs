/*
 * Declares two operations on an export destination folder: copying the file player into it, with
 * the task's bool giving the outcome, and cleaning that folder up.
 */
namespace Services.Components.RecordingExport
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Services.Components.RecordingExport.Private;

    /// <summary>
    ///     The members of <see cref="FilePlayerExporter" />.
    /// </summary>
    public interface IFilePlayerExporter
    {
        Task<bool> CopyFilePlayerAsync(string destinationFolder);

        void CleanupDestinationFolder(string destinationFolder);
    }
}
