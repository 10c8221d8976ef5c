/*
 * Supplies the current local and UTC times directly from the system clock.
 */
using System;

namespace Core.Components.Discovery
{
    class TimeSource : System.TimeSource
    {
        public DateTime GetLocalTime()
        {
            return DateTime.Now;
        }

        public DateTime GetUtcTime()
        {
            return DateTime.UtcNow;
        }
    }
}
