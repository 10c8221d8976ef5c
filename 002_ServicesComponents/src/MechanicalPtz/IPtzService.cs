namespace Services.Components.MechanicalPtz
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix.Ptz;

    /// <summary>
    /// Interface for service handling controlling PTZ on certain devices
    /// </summary>
    public interface IPtzService
    {
        /// <summary>
        /// Center PTZ device
        /// </summary>
        /// <param name="device">Wanted device</param>
        /// <param name="centerCoordinates">The view coordinates</param>
        /// <returns>Task for further processing after task end</returns>
        Task CenterAsync(PtzDevice device, PtzCenterCoordinates centerCoordinates);

        /// <summary>
        /// Get PTZ device to move in specific direction
        /// </summary>
        /// <param name="device">Wanted device</param>
        /// <param name="direction">The direction to move to</param>
        /// <returns>Task for further processing after task end</returns>
        Task MoveAsync(PtzDevice device, PtzDirection direction);

        /// <summary>
        /// Start PTZ device to move continuously
        /// </summary>
        /// <param name="device">Wanted device</param>
        /// <param name="panSpeed">The wanted pan speed</param>
        /// <param name="tiltSpeed">The wanted tilt speed</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Task for further processing after task end</returns>
        Task ContinuousPanTiltMoveAsync(PtzDevice device, int panSpeed, int tiltSpeed, CancellationToken ct);

        /// <summary>
        /// Make zoom on PTZ device for specified amount of steps
        /// </summary>
        /// <param name="device">Wanted device</param>
        /// <param name="steps">The number of steps to take</param>
        /// <returns>Task for further processing after task end</returns>
        Task ZoomAsync(PtzDevice device, int steps);

        /// <summary>
        /// Start PTZ device to zoom continuously
        /// </summary>
        /// <param name="device">Wanted device</param>
        /// <param name="zoomSpeed">The wanted zoom speed</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Task for further processing after task end</returns>
        Task ContinuousZoomAsync(PtzDevice device, int zoomSpeed, CancellationToken ct);

        /// <summary>
        /// Gets the names of presets on PTZ device
        /// </summary>
        /// <param name="device">Wanted device</param>
        /// <returns>Task for further processing after task end</returns>
        Task<IList<string>> GetPresetNamesAsync(PtzDevice device);

        /// <summary>
        /// Go to the named preset on PTZ device
        /// </summary>
        /// <param name="device">Wanted device</param>
        /// <param name="presetName">The name of the preset to go to</param>
        /// <returns>Task for further processing after task end</returns>
        Task GotoPresetAsync(PtzDevice device, string presetName);

        /// <summary>
        /// Go to the preset on PTZ device
        /// </summary>
        /// <param name="device">Wanted device</param>
        /// <param name="presetIndex">The index of the preset to go to</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Task for further processing after task end</returns>
        Task GotoPresetAsync(PtzDevice device, int presetIndex, CancellationToken ct);
    }
}
