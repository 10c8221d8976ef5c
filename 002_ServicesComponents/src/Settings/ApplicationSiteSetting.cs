/*
 * A writable application-site setting that passes its default value to the ReadWriteSetting base.
 */
namespace Services.Components.Settings
{
    using Core.Components.Settings;

    public class ApplicationSiteSetting<T> : ReadWriteSetting<T>, IApplicationSiteSetting<T>
    {
        public ApplicationSiteSetting(T defaultValue)
            : base(defaultValue)
        {
        }
    }
}
