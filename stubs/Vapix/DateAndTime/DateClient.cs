// Stand-in for the camera API's date and time client (Telvonex.Vapix.DateAndTime), over the
// simulated cameras' clocks.
namespace Telvonex.Vapix.DateAndTime
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Reads and sets a camera's clock.
    /// </summary>
    public interface IDateClient
    {
        /// <summary>Gives the camera's local time.</summary>
        Task<DateTime> GetDateAndTimeAsync(VapixDevice device, CancellationToken ct);

        /// <summary>Sets the camera's clock to the UTC time.</summary>
        Task SetDateAndTimeAsync(VapixDevice device, DateTime utcTime, CancellationToken ct);
    }

    /// <summary>
    ///     The date and time client over the simulated cameras.
    /// </summary>
    public class DateClient : IDateClient
    {
        public Task<DateTime> GetDateAndTimeAsync(VapixDevice device, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).UtcTime.ToLocalTime(), ct);
        }

        public Task SetDateAndTimeAsync(VapixDevice device, DateTime utcTime, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).UtcTime = utcTime, ct);
        }
    }
}
