namespace Services.Components.Storage
{
    using Core.Components.Settings;

    /// <summary>
    ///     The days a disk keeps recordings when no age is given.
    /// </summary>
    public interface ICleanupMaxAgeDefaultValueSetting : IReadSetting<int>
    {
    }

    /// <summary>
    ///     The days a new network share keeps recordings when no age is given.
    /// </summary>
    public interface ICleanupAgeNetworkShareDefaultSetting : IReadSetting<int>
    {
    }

    internal class CleanupMaxAgeDefaultValueSetting : ApplicationReadOnlySetting<int>, ICleanupMaxAgeDefaultValueSetting
    {
        public CleanupMaxAgeDefaultValueSetting()
            : base(7)
        {
        }
    }

    internal class CleanupAgeNetworkShareDefaultSetting : ApplicationReadOnlySetting<int>, ICleanupAgeNetworkShareDefaultSetting
    {
        public CleanupAgeNetworkShareDefaultSetting()
            : base(30)
        {
        }
    }
}
