namespace Core.Components.Srv
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Looks up the video service (DNS SRV record) of a host at the computer's DNS servers.
    /// </summary>
    public interface ISrvRecordService
    {
        /// <summary>Gives the endpoint of the host's video service, or <see cref="SrvRecordResult.Failed" />.</summary>
        Task<SrvRecordResult> GetSrvRecordAsync(string hostName, CancellationToken ct);
    }
}
