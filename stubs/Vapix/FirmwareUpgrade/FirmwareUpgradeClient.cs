// Stand-in for the camera API's firmware upgrade (Telvonex.Vapix.FirmwareUpgrade): the simulated
// camera takes an image whose first line is "FIRMWARE <version>" and then runs that version.
namespace Telvonex.Vapix.FirmwareUpgrade
{
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Upgrades a camera's firmware.
    /// </summary>
    public interface IFirmwareUpgradeClient
    {
        /// <summary>Uploads the image; false when the camera refuses it.</summary>
        Task<bool> StartFirmwareUpgradeAsync(VapixDevice device, Stream firmware, CancellationToken ct);
    }

    /// <summary>
    ///     The firmware upgrade over the simulated cameras.
    /// </summary>
    public class FirmwareUpgradeClient : IFirmwareUpgradeClient
    {
        public Task<bool> StartFirmwareUpgradeAsync(VapixDevice device, Stream firmware, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var camera = SimulatedCameras.Connect(device);
                    var header = new StreamReader(firmware).ReadLine();
                    if (header == null || !header.StartsWith("FIRMWARE "))
                    {
                        return false;
                    }

                    camera.SetParameters(new System.Collections.Generic.Dictionary<string, string> { { Parameters.Properties.Firmware.Version, header.Substring("FIRMWARE ".Length).Trim() } });
                    return true;
                },
                ct);
        }
    }
}
