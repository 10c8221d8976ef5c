/*
 * Declares the time setup step of installing a camera as one awaitable call.
 */
namespace Services.Components.InstallCameras
{
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Services.Components.Time;

    /// <summary>
    ///     The members of <see cref="TimeInstallation" />.
    /// </summary>
    public interface ITimeInstallation
    {
        /// <summary>
        /// Takes the InstallCamera being set up and returns no value.
        /// </summary>
        Task InstallTimeAsync(InstallCamera camera);
    }
}
