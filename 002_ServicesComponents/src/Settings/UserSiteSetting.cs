/*
 * A writable user-site setting that passes its default value to the ReadWriteSetting base.
 */
namespace Services.Components.Settings
{
    using Core.Components.Settings;

    public class UserSiteSetting<T> : ReadWriteSetting<T>, IUserSiteSetting<T>
    {
        public UserSiteSetting(T defaultValue)
            : base(defaultValue)
        {
        }
    }
}
