namespace Services.Components.Time
{
    using Core.Components.Settings;

    /// <summary>
    ///     The NTP server installed cameras use by default.
    /// </summary>
    public interface INtpServerSetting : IReadSetting<string>
    {
    }

    internal class NtpServerSetting : ApplicationReadOnlySetting<string>, INtpServerSetting
    {
        public NtpServerSetting()
            : base("pool.ntp.org")
        {
        }
    }
}
