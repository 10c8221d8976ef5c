/*
 * Declares the capture frequency step of installing a camera. It takes an InstallCamera instead of
 * the device and geo id that ICaptureFrequencyService needs.
 */
namespace Services.Components.InstallCameras
{
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using System.Threading.Tasks;
    using Services.Components.ImageConfiguration;
    using Services.Components.OS;
    using Services.Components.InstallCameras.Private;

    /// <summary>
    ///     The members of <see cref="CaptureFrequencyInstallation" />.
    /// </summary>
    public interface ICaptureFrequencyInstallation
    {
        /// <summary>
        /// Gives no result; callers await it for completion or failure.
        /// </summary>
        Task InstallCaptureFrequencyAsync(InstallCamera camera);
    }
}
