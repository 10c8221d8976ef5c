namespace Services.Components.Configuration.Cameras
{
    using System;
    using System.Collections.Specialized;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;
    using Services.Components.Cameras;
    using Parameters = Telvonex.Vapix.Parameters.Image;
    using Services.Components.Configuration.Cameras.Private;

    /// <summary>
    ///     The members of <see cref="VideoStreamOverlayService" />.
    /// </summary>
    public interface IVideoStreamOverlayService
    {
        /// <summary>Set video stream overlay.</summary>
        Task<CameraConfiguration> SetVideoStreamOverlayAsync(Camera camera, CameraConfiguration cameraConfiguration, OverlaySettings overlaySettings);

        /// <summary>Get overlay settings.</summary>
        Task<OverlaySettings> GetOverlaySettingsAsync(Camera camera);
    }
}
