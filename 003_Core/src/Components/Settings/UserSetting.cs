/*
 * A read-write setting marked as user-scoped through IUserSetting.
 */
namespace Core.Components.Settings
{
    public class UserSetting<T> : ReadWriteSetting<T>, IUserSetting<T>
    {
        public UserSetting(T defaultValue) : base(defaultValue)
        {
        }
    }
}
