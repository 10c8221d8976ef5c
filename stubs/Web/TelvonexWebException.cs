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
