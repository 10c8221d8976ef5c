namespace Services.Components.InternetAccess
{
    using Telvonex.Core.DependencyInjection;

    /// <summary>
    ///     Tells the internet access state of the cameras to the observers.
    /// </summary>
    [SingleInstance]
    public interface IInternetCameraStatusService
    {
        void RegisterObserver(IInternetAccessStatusObserver observer);

        void UnregisterObserver(IInternetAccessStatusObserver observer);

        /// <summary>Tells the state to every observer, in the order they registered.</summary>
        void NotifyStatus(InternetAccessCameraState cameraState);
    }

    /// <summary>
    ///     Is told the internet access state of the cameras.
    /// </summary>
    public interface IInternetAccessStatusObserver
    {
        void StatusUpdated(InternetAccessCameraState cameraState);
    }
}
