namespace Services.Components.InternetAccess
{
    using Core.Components.Settings;

    using Services.Components.Settings;

    /// <summary>
    ///     The current site's cloud copy; null until a synchronisation stores one.
    /// </summary>
    public interface IInternetSiteSetting : IReadWriteSetting<InternetSiteSerializable>
    {
    }

    internal class InternetSiteSetting : ApplicationSiteSetting<InternetSiteSerializable>, IInternetSiteSetting
    {
        public InternetSiteSetting()
            : base(null)
        {
        }
    }
}
