/*
 * Carries the index of a pressed joystick button as event data.
 */
using System;

namespace Core.Components.Joystick
{
    public class JoystickButtonDownEventArgs : EventArgs
    {
        public JoystickButtonDownEventArgs(int buttonIndex)
        {
            ButtonIndex = buttonIndex;
        }

        public int ButtonIndex { get; private set; }
    }
}
