namespace Services.Components.StreamTranscoding
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A recording could not be streamed or decoded into images.
    /// </summary>
    [Serializable]
    public class TranscodeStreamException : Exception
    {
        public TranscodeStreamException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected TranscodeStreamException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
