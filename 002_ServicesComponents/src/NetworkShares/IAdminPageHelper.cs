namespace Services.Components.NetworkShares
{
    using System.IO;
    using Telvonex.Core.Contracts;
    using Core.Components.SsdpDiscovery;

    /// <summary>
    ///     The members of <see cref="AdminPageHelper" />.
    /// </summary>
    public interface IAdminPageHelper
    {
        /// <summary>Get admin page.</summary>
        string GetAdminPage(SsdpDevice device);
    }
}
