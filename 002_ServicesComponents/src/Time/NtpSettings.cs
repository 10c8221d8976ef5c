/*
 * Immutable summary of how NTP is set across all cameras: all on default, all on custom, whether
 * that custom server is shared, and its address.
 */
using System;

namespace Services.Components.Time
{
    public class NtpSettings
    {
        /// <summary>
        /// Only the default flag is required. The other flags default to false, and the address
        /// defaults to null.
        /// </summary>
        public NtpSettings(bool isUsingDefaultNtp, bool isUsingCustomNtp = false, bool isUsingSameCustomNtp = false, String customNtpAddress = null)
        {
            IsAllCamerasUsingDefaultNtp = isUsingDefaultNtp;
            IsAllCamerasUsingCustomNtp = isUsingCustomNtp;
            IsAllCamerasUsingSameCustomNtp = isUsingSameCustomNtp;
            CustomNtpAddress = customNtpAddress;
        }

        public bool IsAllCamerasUsingDefaultNtp { get; private set; }
        public bool IsAllCamerasUsingCustomNtp { get; private set; }
        public bool IsAllCamerasUsingSameCustomNtp { get; private set; }
        public String CustomNtpAddress { get; private set; } 
    }
}
