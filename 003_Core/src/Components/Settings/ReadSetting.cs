/*
 * A typed setting whose Value is read through an injected ISettingsService, falling back to
 * DefaultValue. SetSettingsService must be called before Value or WriteSetting is used.
 */
namespace Core.Components.Settings
{
    public class ReadSetting<T> : IReadSetting<T>
    {
        public ReadSetting(T defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public T DefaultValue { get; set; }

        public T Value
        {
            get { return SettingsService.ReadSetting(this, DefaultValue); }
        }

        protected ISettingsService SettingsService { get; private set; }

        public void WriteSetting()
        {
            // Writes the current value back, so a setting that was never stored gets its default
            // persisted.
            SettingsService.WriteSetting(this, Value);
        }

        public void SetSettingsService(ISettingsService settingsService)
        {
            SettingsService = settingsService;
        }
    }
}
