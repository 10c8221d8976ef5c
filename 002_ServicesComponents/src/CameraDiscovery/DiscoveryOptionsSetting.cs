namespace Services.Components.CameraDiscovery
{
    using Core.Components.Settings;

    /// <summary>
    ///     The discovery options: the address filter of the search.
    /// </summary>
    public interface IDiscoveryOptionsSettings : IReadSetting<DiscoveryOptionsSettings>
    {
    }

    internal class DiscoveryOptionsSetting : ApplicationReadOnlySetting<DiscoveryOptionsSettings>, IDiscoveryOptionsSettings
    {
        public DiscoveryOptionsSetting()
            : base(new DiscoveryOptionsSettings())
        {
        }
    }
}
