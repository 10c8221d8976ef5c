// Stand-in for the remote access SDK's exceptions (Telvonex.RemoteAccess).
namespace Telvonex.RemoteAccess
{
    using System;

    /// <summary>
    ///     A remote access call failed.
    /// </summary>
    [Serializable]
    public class RemoteAccessException : Exception
    {
        public RemoteAccessException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     A certificate or token the remote connection needs is missing.
    /// </summary>
    [Serializable]
    public class RemoteAccessCertificateException : RemoteAccessException
    {
        public RemoteAccessCertificateException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
