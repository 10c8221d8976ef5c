// Stand-in for the cloud SDK's base exception (Telvonex.Web).
namespace Telvonex.Web
{
    using System;

    /// <summary>
    ///     A cloud call failed.
    /// </summary>
    [Serializable]
    public class TelvonexWebException : Exception
    {
        public TelvonexWebException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}

namespace Telvonex.Web
{
    using System;

    /// <summary>
    ///     The cloud refused the token.
    /// </summary>
    [Serializable]
    public class InvalidCredentialsWebException : TelvonexWebException
    {
        public InvalidCredentialsWebException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     No cloud answered at the hosts.
    /// </summary>
    [Serializable]
    public class NoContactWebException : TelvonexWebException
    {
        public NoContactWebException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     The cloud refused the request (unknown item, stale version).
    /// </summary>
    [Serializable]
    public class TelvonexWebProtocolException : TelvonexWebException
    {
        public TelvonexWebProtocolException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
