namespace Core.Components.Joystick.Private
{
    using System;

    /// <summary>
    ///     The joystick COM module: activates a joystick and hands on its device events.
    /// </summary>
    internal interface IJoystickModuleWrapper
    {
        /// <summary>Raised for every move the module reports.</summary>
        event EventHandler<JoystickMoveEventArgs> JoystickMove;

        /// <summary>Raised for every button the module reports.</summary>
        event EventHandler<JoystickButtonDownEventArgs> JoystickButtonDown;

        /// <summary>Whether the active joystick is the maker's own.</summary>
        bool IsTelvonexJoystick { get; }

        /// <summary>Whether a joystick is active.</summary>
        bool IsActivated { get; }

        /// <summary>Opens the module, picks a joystick (the maker's first) and configures its three axes.</summary>
        void ActivateJoystick();

        /// <summary>Lets go of the module and the joystick.</summary>
        void DeactivateJoystick();
    }
}
