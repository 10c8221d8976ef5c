/*
 * A serializable exception with the standard constructors plus one that builds its message from a
 * format string and arguments.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace Core.Components.Srv.Private
{
    [Serializable]
    class DataStreamingException : Exception
    {
        public DataStreamingException()
            : base()
        { }

        public DataStreamingException(string message)
            : base(message)
        { }

        public DataStreamingException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Formats with the invariant culture, so message "bad {0}" with argument 5 gives "bad 5"
        /// in any locale. Note that innerException comes first here, unlike in the two-argument
        /// constructor.
        /// </summary>
        public DataStreamingException(Exception innerException, string message, params object[] args)
            : base(String.Format(CultureInfo.InvariantCulture, message, args), innerException)
        { }

        protected DataStreamingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
