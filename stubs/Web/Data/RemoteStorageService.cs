// Stand-in for the cloud SDK's remote storage (Telvonex.Web.Data): one versioned text per account,
// kept by the simulated cloud; a save made from an older version is refused as stale.
namespace Telvonex.Web.Data
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.OAuth;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     Stored text and the version it was read or saved at.
    /// </summary>
    public class RemoteData
    {
        public RemoteData(string data, long? version)
        {
            this.Data = data;
            this.Version = version;
        }

        public string Data { get; private set; }

        public long? Version { get; private set; }
    }

    /// <summary>
    ///     Reads and saves the user's data in the cloud.
    /// </summary>
    public interface IRemoteStorageService
    {
        /// <summary>Gives the stored data; empty with no version when nothing is stored.</summary>
        Task<RemoteData> GetDataAsync(TokenCredentials credentials, CancellationToken ct);

        /// <summary>Saves the data over the version it names and gives the new version; throws <see cref="StaleDataException" /> when the stored version differs.</summary>
        Task<long?> SaveDataAsync(RemoteData data, TokenCredentials credentials, CancellationToken ct);
    }

    /// <summary>
    ///     The remote storage of the simulated cloud.
    /// </summary>
    public class RemoteStorageService : IRemoteStorageService
    {
        private readonly ITelvonexWebServiceHostsService hosts;

        public RemoteStorageService(ITelvonexWebServiceHostsService hosts)
        {
            this.hosts = hosts;
        }

        public Task<RemoteData> GetDataAsync(TokenCredentials credentials, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var account = SimulatedCloud.Connect(this.hosts, credentials);
                    lock (account)
                    {
                        return new RemoteData(account.StoredData ?? string.Empty, account.StoredDataVersion);
                    }
                },
                ct);
        }

        public Task<long?> SaveDataAsync(RemoteData data, TokenCredentials credentials, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var account = SimulatedCloud.Connect(this.hosts, credentials);
                    lock (account)
                    {
                        if (data.Version != account.StoredDataVersion)
                        {
                            throw new StaleDataException("Stored data is at version " + account.StoredDataVersion);
                        }

                        account.StoredData = data.Data;
                        account.StoredDataVersion = (account.StoredDataVersion ?? 0) + 1;
                        return account.StoredDataVersion;
                    }
                },
                ct);
        }
    }
}

namespace Telvonex.Web
{
    using System;

    /// <summary>
    ///     The data was changed in the cloud since it was read.
    /// </summary>
    [Serializable]
    public class StaleDataException : TelvonexWebException
    {
        public StaleDataException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
