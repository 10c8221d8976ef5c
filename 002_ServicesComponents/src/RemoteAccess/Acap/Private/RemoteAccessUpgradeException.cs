/*
 * Exception type with an optional message and inner exception, plus a serialization constructor.
 */
namespace Services.Components.RemoteAccess.Acap.Private
{
    #region Using Directives

    using System;
    using System.Runtime.Serialization;

    #endregion

    [Serializable]
    internal class RemoteAccessUpgradeException : Exception
    {
        /// <summary>
        /// Both arguments default to null, so it can be thrown with no details at all.
        /// </summary>
        public RemoteAccessUpgradeException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when deserializing; restores the state saved by the base exception.
        /// </summary>
        protected RemoteAccessUpgradeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
