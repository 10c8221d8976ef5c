/*
 * Signals that RFC 5545 text could not be parsed, with an optional inner exception keeping the
 * underlying cause.
 */
namespace Services.Components.RecordSchedule
{
    using System;

    [Serializable]
    public class Rfc5545ParseException : Exception
    {
        public Rfc5545ParseException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
