/*
 * A read-only user-site setting that passes its value to the ReadSetting base.
 */
namespace Services.Components.Settings
{
    using Core.Components.Settings;

    public class UserReadOnlySetting<T> : ReadSetting<T>, IUserSiteSetting<T>
    {
        public UserReadOnlySetting(T value)
            : base(value)
        {
        }
    }
}
