namespace Services.Components.Diagnostics
{
    using Core.Components.Settings;

    /// <summary>
    /// The interval of the resource monitor's log lines, in milliseconds.
    /// </summary>
    public interface IDiagnosticsLoggingIntervalSetting : IReadSetting<int>
    {
    }

    internal class DiagnosticsLoggingIntervalSetting : ApplicationReadOnlySetting<int>, IDiagnosticsLoggingIntervalSetting
    {
        public DiagnosticsLoggingIntervalSetting()
            : base(10 * 60 * 1000)
        {
        }
    }
}
