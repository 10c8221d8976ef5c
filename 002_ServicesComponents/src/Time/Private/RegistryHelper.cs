namespace Services.Components.Time.Private
{
    using Microsoft.Win32;

    using Telvonex.Core.Logging;

    /// <summary>
    /// Reads the "adjust for daylight saving time" flag where Windows keeps it: the time zone key's
    /// DynamicDaylightTimeDisabled value, 0 or missing meaning the clock is adjusted.
    /// </summary>
    internal class RegistryHelper : IRegistryHelper
    {
        private const string TimeZoneKey = @"SYSTEM\CurrentControlSet\Control\TimeZoneInformation";
        private const string DynamicDaylightTimeDisabled = "DynamicDaylightTimeDisabled";

        public bool IsAutomaticallyAdjustClockForDstEnabled()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(TimeZoneKey))
            {
                var disabled = key == null ? null : key.GetValue(DynamicDaylightTimeDisabled) as int?;
                Log.Info("Adjust clock for DST disabled: {0}", disabled);
                return disabled.GetValueOrDefault() == 0;
            }
        }
    }
}
