namespace Services.Components.InstallCameras
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;
    using Services.Components.CameraCapabilities;
    using Telvonex.Vapix.Parameters;
    using Services.Components.InstallCameras.Private;

    /// <summary>
    ///     The members of <see cref="InitialWebGuiParametersInstallation" />.
    /// </summary>
    public interface IInitialWebGuiParametersInstallation
    {
        /// <summary>Set parameters.</summary>
        Task SetParametersAsync(InstallCamera installCamera);
    }
}
