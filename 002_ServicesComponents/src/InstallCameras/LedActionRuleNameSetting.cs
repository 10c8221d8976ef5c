namespace Services.Components.InstallCameras
{
    using Core.Components.Settings;

    /// <summary>
    ///     The name of the rule that turns the status LED red when the recording storage fails.
    /// </summary>
    public interface ILedActionRuleNameSetting : IReadSetting<string>
    {
    }

    internal class LedActionRuleNameSetting : ApplicationReadOnlySetting<string>, ILedActionRuleNameSetting
    {
        public LedActionRuleNameSetting()
            : base("ACC_StorageStatusLed")
        {
        }
    }
}
