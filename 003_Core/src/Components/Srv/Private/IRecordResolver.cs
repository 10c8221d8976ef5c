namespace Core.Components.Srv.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Sends an SRV request to every DNS server of the computer over UDP and TCP.
    /// </summary>
    internal interface IRecordResolver
    {
        /// <summary>Gives the first usable endpoint, or <see cref="SrvRecordResult.Failed" />.</summary>
        Task<SrvRecordResult> ResolveSrvRecordAsync(Request srvRequest, CancellationToken ct);
    }
}
