namespace Services.Components.InternetAccess.Monitoring
{
    using Telvonex.Core.DependencyInjection;

    using Services.Components.Cameras;

    /// <summary>
    ///     Watches cameras whose internet access was turned on until the dynamic DNS finds them at
    ///     the external address they report, telling each state on the way.
    /// </summary>
    [SingleInstance]
    public interface ICameraStateNotifyingService
    {
        /// <summary>Starts watching the camera, and the watch loop when it is not running.</summary>
        void StartNotifying(Camera camera);

        /// <summary>Stops watching the camera, and the loop when no camera is left.</summary>
        void StopNotifying(string serialNumber);

        /// <summary>Tells every watched camera as canceled and stops watching it.</summary>
        void CancelAll();
    }
}
