namespace Services.Components.Configuration.Cameras
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Services.Components.Cameras;

    /// <summary>
    ///     Works on the recording setup of several cameras at once.
    /// </summary>
    public interface ICameraConfigurationService
    {
        /// <summary>Restarts the enabled recording rules of each camera (once per device); a camera that fails is logged and skipped.</summary>
        Task RestartRecordingRulesAsync(IEnumerable<Camera> cameras);
    }
}
