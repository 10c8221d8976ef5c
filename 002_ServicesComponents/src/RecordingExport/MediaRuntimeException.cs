/*
 * Media exception that always carries one fixed message saying the Windows Media Format Runtime is
 * unavailable.
 */
using Telvonex.MediaStreaming;

namespace Services.Components.RecordingExport
{
    public class MediaRuntimeException : MediaException
    {
        public MediaRuntimeException()
            : base("Windows Media Format Runtime is not available.")
        {
        }
    }
}
