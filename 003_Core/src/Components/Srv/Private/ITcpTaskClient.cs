namespace Core.Components.Srv.Private
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Exchanges one DNS message with a server over TCP, port 53.
    /// </summary>
    internal interface ITcpTaskClient
    {
        /// <summary>
        ///     Sends the data to the server address and gives its reply; a closed socket ends in
        ///     <see cref="System.OperationCanceledException" />, a network error in <see cref="DataStreamingException" />.
        /// </summary>
        Task<IEnumerable<byte>> WriteAndReadAsync(string dnsAddress, IEnumerable<byte> data, CancellationToken ct);
    }
}
