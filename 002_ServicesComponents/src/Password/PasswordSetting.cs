/*
 * Stores the current site's password setting per user and site, starting from an empty
 * PasswordSerializable.
 */
namespace Services.Components.Password
{
    using Core.Components.Settings;

    using Services.Components.Settings;

    /// <summary>
    ///     The user's password of the current site.
    /// </summary>
    public interface IPasswordSetting : IReadWriteSetting<PasswordSerializable>
    {
    }

    internal class PasswordSetting : UserSiteSetting<PasswordSerializable>, IPasswordSetting
    {
        public PasswordSetting()
            : base(new PasswordSerializable())
        {
        }
    }
}
