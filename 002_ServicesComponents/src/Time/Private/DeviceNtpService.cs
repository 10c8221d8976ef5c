using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Extensions;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Parameters = Telvonex.Vapix.Parameters;
using System.Collections.Specialized;
using Telvonex.Core;
using System.Collections.Generic;

namespace Services.Components.Time.Private
{
    internal class DeviceNtpService : IDeviceNtpService
    {
        private const string ZeroIpAdress = "0.0.0.0";

        private readonly Telvonex.Vapix.Param.IParamClient paramClient;
        private readonly INtpServerSetting ntpServerSetting;

        /// <summary>
        /// The parameter names requested together on every read; the helpers below look up only
        /// these three keys.
        /// </summary>
        private readonly List<string> ntpServerParameters;

        public DeviceNtpService(IParamClient paramClient, INtpServerSetting ntpServerSetting)
        {
            this.paramClient = paramClient;
            this.ntpServerSetting = ntpServerSetting;

            this.ntpServerParameters = new List<string>
            {
                Parameters.Time.NTP.Server,
                Parameters.Time.NTP.VolatileServer,
                Parameters.Time.ObtainFromDHCP
            };
        }

        public async Task<DeviceNtpConfig> GetNtpSettingsAsync(VapixDevice device, CancellationToken ct)
        {
            NameValueCollection result;
            try
            {
                result = await paramClient.GetParametersAsync(device, ntpServerParameters, ct);
            }
            catch (VapixException)
            {
                Log.Warn("Failed to get NTP setting from: {0}", device.Address);
                // A failed read reports neither default nor custom NTP and an empty address.
                return new DeviceNtpConfig(false, false, string.Empty);
            }
           
            // Custom detection and address lookup run only when default is false, so a device that
            // matches the setting never reports custom.
            var isDefaultNtpToUse = CheckIsUsingDefaultNtp(result);
            var isUsingCustomNtp = false;
            var customNtp = string.Empty;
            if (!isDefaultNtpToUse)
            {
                isUsingCustomNtp = CheckIsUsingCustomNtp(result);
                if (isUsingCustomNtp)
                {
                    customNtp = GetCustomNtpAddress(result);
                }
            }

            Log.Info("Device {0}:{1}, is default NTP: {2}, is custom NTP: {3}, custom address: {4}",
            device.Address, device.Port, isDefaultNtpToUse, isUsingCustomNtp, customNtp);
            return new DeviceNtpConfig(isDefaultNtpToUse, isUsingCustomNtp, customNtp);
        }

        private static string GetCustomNtpAddress(NameValueCollection ntpServerResult)
        {
            // The comparison is an exact match with "yes"; any other value, or a missing key
            // (null), selects the static server.
            if(ntpServerResult[Parameters.Time.ObtainFromDHCP] == "yes")
            {
                return ntpServerResult[Parameters.Time.NTP.VolatileServer];
            }
            return ntpServerResult[Parameters.Time.NTP.Server];
        }

        private static bool CheckIsUsingCustomNtp(NameValueCollection ntpServerResult)
        {
            if (ntpServerResult[Parameters.Time.ObtainFromDHCP] == "yes"
                && !string.IsNullOrEmpty(ntpServerResult[Parameters.Time.NTP.VolatileServer])
                && ntpServerResult[Parameters.Time.NTP.VolatileServer] != ZeroIpAdress)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(ntpServerResult[Parameters.Time.NTP.Server])
                && ntpServerResult[Parameters.Time.NTP.Server] != ZeroIpAdress)
            {
                return true;
            }

            return false;
        }

        private bool CheckIsUsingDefaultNtp(NameValueCollection ntpServerResult)
        {
            // A static server equal to the setting counts as default whatever the DHCP flag is;
            // the volatile server counts only when DHCP is "yes".
            return (ntpServerResult[Parameters.Time.NTP.Server] == ntpServerSetting.Value) ||
                   (ntpServerResult[Parameters.Time.ObtainFromDHCP] == "yes" &&
                    ntpServerResult[Parameters.Time.NTP.VolatileServer] == ntpServerSetting.Value);
        }

        public async Task<bool> SetNtpServerAsync(VapixDevice device, string address, CancellationToken ct)
        {           
            // ObtainFromDHCP is set to "no", so a later read of this device takes its address from
            // the static Server value.
            var newValues = new NameValueCollection
            {
                {Parameters.Time.NTP.Server, address},
                {Parameters.Time.ObtainFromDHCP, "no"},
                {Parameters.Time.SyncSource, "NTP"}
            };

            try
            {
                await paramClient.SetParametersAsync(device, newValues, ct);
            }
            catch (VapixException)
            {
                Log.Warn("Failed to update NTP setting on: {0}", device.Address);
                // Only VapixException yields false here; any other exception propagates to the
                // caller.
                return false;
            }

            return true;
        }
    }
}
