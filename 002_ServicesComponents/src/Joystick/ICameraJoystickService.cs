namespace Services.Components.Joystick
{
    using System;

    using Telvonex.Vapix;
    using Cameras;
    using Core.Components.Joystick;

    /// <summary>
    /// Interface for service handling use of the joystick, see <see cref="Joystick"/>, for a specific camera
    /// </summary>
    public interface ICameraJoystickService
    {
        /// <summary>
        /// Sets the camera to use the joystick with.
        /// </summary>
        /// <param name="camera">Wanted camera</param>
        void SetCamera(Services.Components.Cameras.Camera camera);
        
        /// <summary>
        /// Deactivate service from setting camera, to get it used by joystick
        /// </summary>
        void DeactivateJoystickSetCamera();

        /// <summary>
        /// Subscribe to event to be notified when joystick button was pressed
        /// </summary>
        event EventHandler<JoystickButtonDownEventArgs> JoystickButtonDown;
    }
}
