// Stand-in for the camera API's exceptions (Telvonex.Vapix).
namespace Telvonex.Vapix
{
    using System;

    /// <summary>
    ///     A camera call failed.
    /// </summary>
    [Serializable]
    public class VapixException : Exception
    {
        public VapixException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     No camera answered at the address and port.
    /// </summary>
    [Serializable]
    public class NoContactException : VapixException
    {
        public NoContactException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     The camera refused the credentials; it still tells its serial number.
    /// </summary>
    [Serializable]
    public class InvalidCredentialsException : VapixException
    {
        public InvalidCredentialsException(string serialNumber, string message = null)
            : base(message)
        {
            this.SerialNumber = serialNumber;
        }

        public string SerialNumber { get; private set; }
    }

    /// <summary>
    ///     The camera answered with an error.
    /// </summary>
    [Serializable]
    public class VapixProtocolException : VapixException
    {
        public VapixProtocolException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     The camera did not answer in time.
    /// </summary>
    [Serializable]
    public class HttpTimeoutException : NoContactException
    {
        public HttpTimeoutException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
