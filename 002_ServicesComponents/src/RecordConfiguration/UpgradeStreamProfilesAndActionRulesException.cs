/*
 * Internal exception that takes a required message and an optional inner exception, both handed
 * unchanged to Exception.
 */
using System;

namespace Services.Components.RecordConfiguration
{
    internal class UpgradeStreamProfilesAndActionRulesException : Exception
    {
        public UpgradeStreamProfilesAndActionRulesException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
