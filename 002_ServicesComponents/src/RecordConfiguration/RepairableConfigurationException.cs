/*
 * Serializable exception whose message and inner exception are both optional and passed unchanged
 * to Exception.
 */
using System;

namespace Services.Components.RecordConfiguration
{
    [Serializable]
    public class RepairableConfigurationException : Exception
    {
        public RepairableConfigurationException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
