/*
 * Takes the first configured cloud host and sends it to the add-on as an Address request over a
 * stream that is already open. It then reads exactly one answer from the same stream before
 * returning. The writer frames the request and the reader takes the next frame, so each request
 * must be followed by its own read in order. Any answer other than Success, whatever its payload,
 * becomes a RemoteAccessSetupException, so callers see a refused address the same way as the other
 * setup steps.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Web.WebService;

    using Services.Components.RemoteAccess.Private;

    /// <summary>
    ///     Tells the add-on the first cloud host, which it connects to.
    /// </summary>
    internal class AddressConfigurationService : IAddressConfigurationService
    {
        #region Dependencies

        private readonly IMessageWriter writer;
        private readonly IMessageReader reader;
        private readonly ITelvonexWebServiceHostsService webServiceHostsService;

        #endregion

        public AddressConfigurationService(IMessageWriter writer, IMessageReader reader, ITelvonexWebServiceHostsService webServiceHostsService)
        {
            this.writer = writer;
            this.reader = reader;
            this.webServiceHostsService = webServiceHostsService;
        }

        public async Task ConfigureAsync(IStreamWrapper stream, CancellationToken ct)
        {
            Parameter.RequiresNotNull(stream, nameof(stream));

            // LINQ First throws InvalidOperationException when no host is configured. When several
            // hosts are configured, only the first is sent and the rest are ignored here.
            var address = this.webServiceHostsService.GetTelvonexWebServiceHosts().First().ToString();
            Log.Info("Sending the address {0} to the Remote Access ACAP", address);
            await this.writer.WriteAsync(new SetupRequest(AcapRequestType.Address, address), stream, ct);
            // The answer is read straight after the write, so this request's reply is never left
            // on the stream for the next request's read to pick up by mistake.
            if ((await this.reader.ReadAsync(stream, ct)).ResponseCode != ResponseCode.Success)
            {
                throw new RemoteAccessSetupException("An error occured while sending the address to ACAP");
            }
        }
    }
}
