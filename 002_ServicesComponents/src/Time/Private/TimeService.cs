/*
 * Reads and writes a camera's time settings through the VAPIX parameter and date clients, using
 * the computer's time zone, clock and registry DST setting as the reference. Each public method
 * performs one step of the installation sequence. The time zone and NTP steps first read the
 * camera's current parameters and write only when the existing value is missing or not accepted.
 * Time zone and DST are always written together by SetTimeZoneAndDtsAsync, which is also used for
 * a forced sync. Every device call passes CancellationToken.None, so these operations cannot be
 * cancelled from here.
 */
namespace Services.Components.Time.Private
{
    using System;
    using System.Collections.Specialized;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Telvonex.Vapix;
    using Telvonex.Vapix.DateAndTime;
    using Telvonex.Vapix.Param;
    using Telvonex.Vapix.Parameters;

    internal class TimeService : ITimeService
    {
        /// <summary>
        /// Fixed one-entry parameter sets for switching the sync source, shared by all instances
        /// and never modified here.
        /// </summary>
        private static readonly NameValueCollection ManualTimeParameters = new NameValueCollection
        {
            { Time.SyncSource, "None" }
        };

        private static readonly NameValueCollection NtpTimeParameters = new NameValueCollection
        {
            { Time.SyncSource, "NTP" }
        };

        private readonly IParamClient paramClient;
        private readonly IDateClient dateClient;
        private readonly INtpServerSetting ntpServerSetting;
        private readonly IPosixTimeConverter posixTimeConverter;
        private readonly IRegistryHelper registryHelper;
        private readonly ITimeSource timeSource;

        public TimeService(IParamClient paramClient, IDateClient dateClient, INtpServerSetting ntpServerSetting, IPosixTimeConverter posixTimeConverter, IRegistryHelper registryHelper, ITimeSource timeSource)
        {
            this.paramClient = paramClient;
            this.dateClient = dateClient;
            this.ntpServerSetting = ntpServerSetting;
            this.posixTimeConverter = posixTimeConverter;
            this.registryHelper = registryHelper;
            this.timeSource = timeSource;
        }

        public Task SetSyncSourceToNoneAsync(VapixDevice device)
        {
            return this.paramClient.SetParametersAsync(device, ManualTimeParameters, CancellationToken.None);
        }

        public Task InstallTimeZoneIfNotInstalledAsync(VapixDevice device)
        {
            Log.Info("Install time zone for device: {0}:{1}", device.Address, device.Port);
            // Only the POSIX time zone parameter is requested; HandleGetTimeZoneResponseAsync then
            // decides from the response whether anything is written.
            return this.paramClient.GetParametersAsync(device, new[] { Time.POSIXTimeZone }, CancellationToken.None)
                .Then(response => this.HandleGetTimeZoneResponseAsync(response, device))
                .Catch()
                .ExceptionAndThrow<VapixException>(e =>
                {
                    Log.Warn("Failed to get the time zone parameter for device: {0}:{1}.", device.Address, device.Port);
                });
        }

        public Task SyncTimeZoneAndDstWithComputerAsync(VapixDevice device)
        {
            // Unlike InstallTimeZoneIfNotInstalledAsync, this writes the time zone and DST without
            // first reading the camera's current value.
            return this.SetTimeZoneAndDtsAsync(device);
        }

        public Task InstallNtpServerAsync(VapixDevice device)
        {
            // The volatile and stored NTP servers are read in one request so that
            // ConfigureNtpIfNotValidAsync can choose between them.
            return this.paramClient.GetParametersAsync(device, new[] { Time.NTP.VolatileServer, Time.NTP.Server }, CancellationToken.None)
                .Then(parameters => this.ConfigureNtpIfNotValidAsync(parameters, device))
                .Catch()
                .ExceptionAndThrow<VapixException>(e =>
                {
                    Log.Warn("Failed to get the ntp server address parameter for device: {0}:{1}.", device.Address, device.Port);
                });
        }

        public Task SetSyncSourceToNtpAsync(VapixDevice device)
        {
            return this.paramClient.SetParametersAsync(device, NtpTimeParameters, CancellationToken.None);
        }

        private Task HandleGetTimeZoneResponseAsync(NameValueCollection result, VapixDevice device)
        {
            // There are three outcomes: a value the converter accepts leaves the camera untouched,
            // while a rejected value or a missing one falls through to a full time zone and DST
            // write.
            if (result[Time.POSIXTimeZone] != null)
            {
                if (this.posixTimeConverter.HasCorrectId(result[Time.POSIXTimeZone]))
                {
                    Log.Info("Time zone for device: {0}:{1}, was already set in previous installation, no changes.", device.Address, device.Port);
                    return TaskBuilder.FromIsCompleted();
                }
            }
            else
            {
                Log.Warn("The time zone parameter for device: {0}:{1} has no value.", device.Address, device.Port);
            }

            return this.SetTimeZoneAndDtsAsync(device);
        }

        private async Task ConfigureNtpIfNotValidAsync(NameValueCollection result, VapixDevice device)
        {
            // The volatile server takes priority; the stored server is only consulted when the
            // volatile one is empty or all zeros.
            string addressToVerify = result[Time.NTP.VolatileServer];
            if (string.IsNullOrWhiteSpace(addressToVerify) || addressToVerify == new IPAddress(0).ToString())
            {
                addressToVerify = result[Time.NTP.Server];
            }

            bool configureNtp = string.IsNullOrWhiteSpace(addressToVerify) || addressToVerify == new IPAddress(0).ToString();
            if (configureNtp)
            {
                Log.Info("Set date and time for device: {0}:{1}", device.Address, device.Port);
                // The camera clock is set to the computer's current UTC time first, then the
                // static NTP server is written; if the first await throws, the second is skipped.
                await this.dateClient.SetDateAndTimeAsync(device, this.timeSource.GetUtcTime(), CancellationToken.None);
                await this.SetStaticNtpServerAsync(device);
            }
            else
            {
                Log.Info("Camera already uses Ntp server: {0}, for device: {1}:{2}, no changes made", addressToVerify, device.Address, device.Port);
            }
        }

        private Task SetStaticNtpServerAsync(VapixDevice device)
        {
            var parameters = new NameValueCollection();

            Log.Info("Set NTP server for device: {0}:{1}", device.Address, device.Port);
            // The NTP server from ntpServerSetting and ObtainFromDHCP=no are sent together in one
            // SetParametersAsync call.
            parameters.Add(Time.NTP.Server, this.ntpServerSetting.Value);

            parameters.Add(Time.ObtainFromDHCP, "no");

            return this.paramClient.SetParametersAsync(device, parameters, CancellationToken.None);
        }

        private Task SetTimeZoneAndDtsAsync(VapixDevice device)
        {
            var setTimezoneTeterminedBasedOnDtsParams = new NameValueCollection();
            // DST is enabled only when the registry setting is on and the local time zone supports
            // daylight saving; if either is missing, the value is "no".
            if (this.registryHelper.IsAutomaticallyAdjustClockForDstEnabled() && this.timeSource.LocalTimeZoneInfo.SupportsDaylightSavingTime)
            {
                Log.Info("Enable automatically adjust clock for DTS for camera: {0}:{1}", device.Address, device.Port);
                setTimezoneTeterminedBasedOnDtsParams.Add(Time.DST.Enabled, "yes");
            }
            else
            {
                Log.Info("Disable automatically adjust clock for DTS for device: {0}:{1}", device.Address, device.Port);
                setTimezoneTeterminedBasedOnDtsParams.Add(Time.DST.Enabled, "no");
            }

            // The POSIX string is built from the local time zone at the current UTC time and sent
            // in the same request as the DST flag.
            string timeZone = this.posixTimeConverter.CreatePosixString(this.timeSource.LocalTimeZoneInfo, this.timeSource.GetUtcTime());
            setTimezoneTeterminedBasedOnDtsParams.Add(Time.POSIXTimeZone, timeZone);

            Log.Info("Set time zone for device: {0}:{1}", device.Address, device.Port);

            return this.paramClient.SetParametersAsync(device, setTimezoneTeterminedBasedOnDtsParams, CancellationToken.None);
        }
    }
}
