namespace Services.Components.InternetAccess.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;

    using Services.Components.InternetAccess.OAuth;

    /// <summary>
    ///     BRIDGE until the cloud issue brings TokenCredentialsService, InternetSiteSettingService
    ///     and InternetSiteSyncService into the build: what those classes do while no cloud token
    ///     is stored (no credentials, no stored cloud copy, synchronisations do nothing). Delete this
    ///     file, and its Compile lines in the project, when they come in.
    /// </summary>
    internal class CloudlessInternetAccess : ITokenCredentialsService, IInternetSiteSettingService, IInternetSiteSyncService
    {
        public bool HasCredentials
        {
            get { return false; }
        }

        public InternetSite GetInternetSite()
        {
            return null;
        }

        public Task SynchronizeAsync(bool incrementLocalVersion, CancellationToken ct)
        {
            return this.NoCredentials();
        }

        public Task SynchronizeCurrentSiteAsync(bool incrementLocalVersion, CancellationToken ct)
        {
            return this.NoCredentials();
        }

        public Task SynchronizeSiteListAsync(CancellationToken ct)
        {
            return this.NoCredentials();
        }

        public void SynchronizeCurrentSiteWithLocalInternetSettings()
        {
        }

        private Task NoCredentials()
        {
            Log.Info("No token credentials.");
            return TaskBuilder.FromIsCompleted();
        }
    }
}
