namespace Core.Components.Joystick
{
    using System;

    /// <summary>
    ///     Watches the joystick and reports its moves and buttons.
    /// </summary>
    public interface IJoystick
    {
        /// <summary>Raised when the stick moves past the threshold; Y is up-positive.</summary>
        event EventHandler<JoystickMoveEventArgs> JoystickMove;

        /// <summary>Raised when a button is pressed.</summary>
        event EventHandler<JoystickButtonDownEventArgs> JoystickButtonDown;

        /// <summary>Activates the joystick module and keeps it active until stopped.</summary>
        void StartMonitoring();

        /// <summary>Stops watching.</summary>
        void StopMonitoring();
    }
}
