/*
 * Hides the base Value with a settable one; through a ReadSetting reference only the read-only
 * Value is reachable.
 */
using Core.Components.Settings.Attributes;

namespace Core.Components.Settings
{
    public class ReadWriteSetting<T> : ReadSetting<T>, IReadWriteSetting<T>
    {
        public ReadWriteSetting(T defaultValue) : base(defaultValue)
        {
            
        }
     
        public new T Value
        {
            get { return SettingsService.ReadSetting(this, DefaultValue); }
            set { SettingsService.WriteSetting(this, value); }
        }
    }
}
