namespace Services.Components.Joystick.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix;
    using Cameras;

    /// <summary>
    /// Interface for Service sending goto preset to camera
    /// </summary>
    internal interface ICameraPtzPresetSender
    {
        /// <summary>
        /// Start sending goto preset using vapix ptz
        /// </summary>
        /// <param name="camera">Wanted camera</param>
        /// <param name="presetIndexCollection">The service to get preset index from</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Task for further processing after task end</returns>
        Task StartSendingGotoPresetAsync(Camera camera, IItemWaiter<int> presetIndexCollection, CancellationToken ct);
    }
}
