namespace Core.Components.Srv.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Sends SRV requests to a DNS server over TCP.
    /// </summary>
    internal interface ITcpRequestService
    {
        /// <summary>Gives the server's parsed reply, or null when the request was cancelled or failed.</summary>
        Task<SrvRecord> MakeSrvRecordRequestAsync(Request request, string hostName, CancellationToken ct);
    }
}
