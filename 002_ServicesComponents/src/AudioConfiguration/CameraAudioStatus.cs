/*
 * Declares five camera audio states and an asynchronous, cancellable contract that reads a
 * camera's audio state or turns its audio on or off.
 */
using System.Threading.Tasks;
using Telvonex.Core.DependencyInjection;
using Telvonex.Vapix;
using Services.Components.Cameras;

namespace Services.Components.AudioConfiguration
{
    public enum CameraAudioStatus
    {
        Unknown,
        OldFirmware,
        NotSupported,
        Disabled,
        Enabled
    }

    public interface IAudioConfigurationService
    {
        Task<CameraAudioStatus> GetAudioStatusAsync(Camera camera, System.Threading.CancellationToken ct);
        Task SetAudioAsync(Camera camera, bool enabled, System.Threading.CancellationToken ct);
    }	
}
