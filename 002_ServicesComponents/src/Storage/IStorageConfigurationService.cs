namespace Services.Components.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;
    using Telvonex.Vapix.Shares;
    using Services.Components.Cameras;
    using Services.Components.NetworkAttachedStorage;

    /// <summary>
    ///     The members of <see cref="StorageConfigurationService" />.
    /// </summary>
    public interface IStorageConfigurationService
    {
        /// <summary>Retrieve storage configurations.</summary>
        Task<IList<StorageConfiguration>> RetrieveStorageConfigurationsAsync(Camera camera, CancellationToken ct);

        /// <summary>Set storage configuration.</summary>
        Task<StorageConfiguration> SetStorageConfigurationAsync(StorageConfiguration configuration, Camera camera);
    }
}
