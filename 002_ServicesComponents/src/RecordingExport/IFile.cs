namespace Services.Components.RecordingExport
{
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Services.Components.RecordingExport.Private;

    /// <summary>
    ///     The members of <see cref="File" />.
    /// </summary>
    public interface IFile
    {
        /// <summary>
        /// Returns true only when a file was present and deleted; Delete can still throw
        /// IOException or UnauthorizedAccessException.
        /// </summary>
        bool DeleteIfExisting();
    }
}
