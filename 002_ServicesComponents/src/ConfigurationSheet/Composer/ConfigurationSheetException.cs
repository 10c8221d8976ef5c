/*
 * Defines the exception that ImageFileService throws when it cannot create its temp folder or save
 * a page image, wrapping the underlying error.
 */
using System;
using System.Runtime.Serialization;

namespace Services.Components.ConfigurationSheet.Composer
{
    [Serializable]
    public class ConfigurationSheetException : Exception
    {
        /// <summary>
        /// Both arguments default to null, so it can be thrown with just a message or can wrap an
        /// IOException, UnauthorizedAccessException or ExternalException as the inner cause.
        /// </summary>
        public ConfigurationSheetException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }

#pragma warning disable 1591
        protected ConfigurationSheetException(SerializationInfo info, StreamingContext context) : base(info, context)
#pragma warning restore 1591
        {
        }
    }
}
