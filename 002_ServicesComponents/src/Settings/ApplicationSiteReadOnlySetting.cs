/*
 * A read-only application-site setting that passes its value to the ReadSetting base.
 */
namespace Services.Components.Settings
{
    using Core.Components.Settings;

    public class ApplicationSiteReadOnlySetting<T> : ReadSetting<T>, IApplicationSiteSetting<T>
    {
        public ApplicationSiteReadOnlySetting(T value)
            : base(value)
        {
        }
    }
}
