namespace Services.Components.LightControl
{
    using System.Threading;
    using System.Threading.Tasks;

    using Cameras;

    /// <summary>
    /// Service controlling lights for devices with integrated light.
    /// </summary>
    public interface ILightControlService
    {
        /// <summary>
        /// Turns the light on.
        /// </summary>
        /// <param name="camera">The camera to turn the light on.</param>
        /// <param name="lightLevel">How strong the turned on light should shine.</param>
        /// <param name="token">For cancelling turning on the light.</param>
        /// <returns>Task.</returns>
        Task TurnLightOnAsync(Camera camera, int lightLevel, CancellationToken token);

        /// <summary>
        /// Turns the light off.
        /// </summary>
        /// <param name="camera">The camera to turn the light off.</param>
        /// <param name="token">For cancelling turning off the light.</param>
        /// <returns>Task.</returns>
        Task TurnLightOffAsync(Camera camera, CancellationToken token);

        /// <summary>
        /// Gets if the camera has a light control (if the camera has a built in light source).
        /// </summary>
        /// <param name="camera">The camera to check for light control.</param>
        /// <returns>True if the camera has a built in light source, false otherwise.</returns>
        Task<bool> GetLightExistsAsync(Camera camera);

        /// <summary>
        /// Gets if light is turned on or not.
        /// </summary>
        /// <param name="camera">The camera to check for light status.</param>
        /// <param name="token">The cancellation token used if light requires polling to get current state.</param>
        /// <returns>True if light is on, false otherwise.</returns>
        Task<bool> IsLightOnAsync(Camera camera, CancellationToken token);
    }
}
