/*
 * Raised by PdfCreatorService with the PdfSharpCore failure as inner exception; the protected
 * constructor supports [Serializable] deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Core.Components.Pdf
{
    [Serializable]
    public class PdfException : Exception
    {
        public PdfException(string message = null, Exception innerException = null) : base(message, innerException)
        {
        }

        protected PdfException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
