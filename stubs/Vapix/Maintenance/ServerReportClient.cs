// Stand-in for the camera API's server report client (Telvonex.Vapix.Maintenance), over the simulated
// cameras: the report is made from the camera's own state.
namespace Telvonex.Vapix.Maintenance
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Fetches a camera's server report.
    /// </summary>
    public interface IServerReportClient
    {
        /// <summary>Gives the camera's server report as text; an administrator's credentials are needed.</summary>
        Task<string> GenerateServerReportAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));
    }

    /// <summary>
    ///     The server report client over the simulated cameras.
    /// </summary>
    public class ServerReportClient : IServerReportClient
    {
        public Task<string> GenerateServerReportAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Find(device).CreateServerReport(device.Credentials), ct);
        }
    }
}
