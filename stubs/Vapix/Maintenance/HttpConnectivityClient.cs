// Stand-in for the camera API's connectivity probe (Telvonex.Vapix.Maintenance), over the simulated
// cameras: a camera answers without credentials and tells its serial number.
namespace Telvonex.Vapix.Maintenance
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Whether a camera answered, and its serial number.
    /// </summary>
    public class HttpConnectivity
    {
        public HttpConnectivity(bool isConnectable, string serialNumber)
        {
            this.IsConnectable = isConnectable;
            this.SerialNumber = serialNumber;
        }

        public bool IsConnectable { get; private set; }

        public string SerialNumber { get; private set; }
    }

    /// <summary>
    ///     Probes whether a camera answers over HTTP.
    /// </summary>
    public interface IHttpConnectivityClient
    {
        /// <summary>Probes the camera, waiting at most the timeout.</summary>
        Task<HttpConnectivity> GetConnectivityAsync(VapixDevice device, TimeSpan timeout, CancellationToken ct);
    }

    /// <summary>
    ///     The connectivity probe over the simulated cameras.
    /// </summary>
    public class HttpConnectivityClient : IHttpConnectivityClient
    {
        public Task<HttpConnectivity> GetConnectivityAsync(VapixDevice device, TimeSpan timeout, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    try
                    {
                        return new HttpConnectivity(true, SimulatedCameras.Find(device).SerialNumber);
                    }
                    catch (NoContactException)
                    {
                        return new HttpConnectivity(false, null);
                    }
                },
                ct);
        }
    }
}
