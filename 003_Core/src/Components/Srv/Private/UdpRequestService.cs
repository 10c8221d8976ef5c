namespace Core.Components.Srv.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Makes UDP request, given a request object
    /// </summary>
    internal class UdpRequestService : IUdpRequestService
    {
        #region Constants and Fields

        /// <summary>
        /// System wrapper
        /// </summary>
        private readonly IUdpTaskClient udpTaskClient;

        /// <summary>
        /// Data reader, converter responses to records
        /// </summary>
        private readonly IRecordDataReader recordDataReader;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpRequestService"/> class.
        /// </summary>
        /// <param name="udpTaskClient">Task client wrapper</param>
        /// <param name="recordDataReader">Data reader for lookup records</param>
        public UdpRequestService(IUdpTaskClient udpTaskClient, IRecordDataReader recordDataReader)
        {
            this.udpTaskClient = udpTaskClient;
            this.recordDataReader = recordDataReader;
        }

        #endregion

        #region IUdpRequestService Members

        /// <summary>
        /// Makes a srv record request
        /// </summary>
        /// <param name="request">The request</param>
        /// <param name="hostName">The request name</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>A task that represents the work queued to execute in the ThreadPool with a return value</returns>
        public async Task<SrvRecord> MakeSrvRecordRequestAsync(Request request, string hostName, CancellationToken ct)
        {
            // hostName is passed on as the DNS server address, so it must be an IP literal, not
            // the name being queried.
            Parameter.RequiresNotNull(request, "request");
            Parameter.RequiresNotNullOrWhiteSpace(hostName, "hostName");
            try
            {
                var data = await this.udpTaskClient.WriteAndReadAsync(hostName, request.RequestData, ct);
                return this.recordDataReader.ParseData(data);
            }
            catch (OperationCanceledException)
            {
                // Cancellation and network failure both return null instead of throwing, so
                // callers must treat null as "no record".
                Log.Info("SRV record request over UDP was canceled.");
                return null;
            }
            catch (DataStreamingException ex)
            {
                // Exceptions raised by ParseData are not caught here and reach the caller.
                Log.Warn("SRV record request resulted in streaming exception: {0}.", ex);
                return null;
            }
        }

        #endregion
    }
}
