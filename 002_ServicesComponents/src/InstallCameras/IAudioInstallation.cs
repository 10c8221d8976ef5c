/*
 * Declares the audio step of installing a camera as one awaitable call that takes the
 * InstallCamera being set up.
 */
namespace Services.Components.InstallCameras
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;
    using Telvonex.Vapix.Parameters;
    using Services.Components.InstallCameras.Private;

    /// <summary>
    ///     The members of <see cref="AudioInstallation" />.
    /// </summary>
    public interface IAudioInstallation
    {
        /// <summary>
        /// Returns a plain Task with no result, so a failure can reach the caller only through that
        /// task.
        /// </summary>
        Task InstallAudioAsync(InstallCamera camera);
    }
}
