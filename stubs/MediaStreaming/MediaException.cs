// Stand-in for the media streaming SDK's base exception (Telvonex.MediaStreaming).
namespace Telvonex.MediaStreaming
{
    using System;

    /// <summary>
    ///     A media streaming call failed.
    /// </summary>
    [Serializable]
    public class MediaException : Exception
    {
        public MediaException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }

        public MediaException(string format, params object[] args)
            : base(string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args))
        {
        }
    }
}
