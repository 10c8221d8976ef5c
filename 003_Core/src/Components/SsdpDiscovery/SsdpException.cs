/*
 * Exception type for SSDP discovery errors, with the usual message, inner-exception and
 * serialization constructors.
 */
namespace Core.Components.SsdpDiscovery
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class SsdpException : Exception
    {
        public SsdpException()
        {
        }

        public SsdpException(string message) : base(message)
        {
        }

        public SsdpException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Needed alongside [Serializable] so the exception can be rebuilt when it is deserialized.
        /// </summary>
        protected SsdpException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}
    }
}
