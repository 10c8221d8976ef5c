/*
 * One device's NTP setup: default server, custom server, and its address.
 */
using System;
using Telvonex.Core.Contracts;

namespace Services.Components.Time.Private
{
    internal class DeviceNtpConfig
    {
        public DeviceNtpConfig(bool isUsingDefaultNtp, bool isUsingCustomNtp, String customNtpAddress)
        {
            IsUsingDefaultNtp = isUsingDefaultNtp;
            IsUsingCustomNtp = isUsingCustomNtp;
            CustomNtpAddress = customNtpAddress;
        }

        /// <summary>
        /// Shorthand for a device on default NTP. The flag must be true, and the custom address is
        /// empty rather than null.
        /// </summary>
        public DeviceNtpConfig(bool isUsingDefaultNtp): this (isUsingDefaultNtp, false, String.Empty)
        {
            Parameter.Requires(isUsingDefaultNtp);
        }
        
        /// <summary>
        /// True when either mode is on. A device with both flags false counts as unconfigured.
        /// </summary>
        public bool IsConfigured
        {
            get { return IsUsingCustomNtp || IsUsingDefaultNtp; }
        }

        public bool IsUsingDefaultNtp { get; private set; }
        public bool IsUsingCustomNtp { get; private set; }
        public String CustomNtpAddress { get; private set; }
    }
}
