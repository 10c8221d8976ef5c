namespace Services.Components.LogInLogOut
{
    using System;

    using Core.Components.Settings;

    /// <summary>
    /// Interface for configuring how long to search for devices during login.
    /// </summary>
    public interface IDiscoveryTimeoutSetting : IReadSetting<int>
    {
        /// <summary>
        /// Gets the timeout in <see cref="TimeSpan"/>.
        /// </summary>
        TimeSpan Timeout { get; }
    }
}
