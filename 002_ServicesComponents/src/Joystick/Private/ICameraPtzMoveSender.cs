namespace Services.Components.Joystick.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix;
    using Cameras;

    /// <summary>
    /// Interface for service sending camera PTZ moves, see <see cref="CameraMovement"/>, to camera
    /// </summary>
    internal interface ICameraPtzMoveSender
    {
        /// <summary>
        /// Start sending camera movements using vapix ptz
        /// </summary>
        /// <param name="camera">Wanted camera</param>
        /// <param name="movements">The service to get movements from</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Task for further processing after task end</returns>
        Task StartSendingCameraMovementsAsync(Camera camera, IItemWaiter<CameraMovement> movements, CancellationToken ct);
    }
}
