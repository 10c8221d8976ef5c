namespace Services.Components.LogInLogOut
{
    using System;

    using Core.Components.Settings;

    /// <summary>
    ///     The top-level domain of the cameras' remote access host names.
    /// </summary>
    public interface IRemoteAccessTopLevelDomainNameSetting : IReadSetting<string>
    {
    }

    internal class RemoteAccessTopLevelDomainNameSetting : ApplicationReadOnlySetting<string>, IRemoteAccessTopLevelDomainNameSetting
    {
        public RemoteAccessTopLevelDomainNameSetting()
            : base("remote.telvonex.invalid")
        {
        }
    }

    /// <summary>
    ///     The discovery time of a log-in, in seconds.
    /// </summary>
    internal class DiscoveryTimeoutSetting : ApplicationReadOnlySetting<int>, IDiscoveryTimeoutSetting
    {
        public DiscoveryTimeoutSetting()
            : base(10)
        {
        }

        public TimeSpan Timeout
        {
            get { return TimeSpan.FromSeconds(this.Value); }
        }
    }
}
