using System;

namespace Core.Components.Joystick
{

    /// <summary>
    /// Reprecents one or multiple joysick moves.
    /// </summary>
    public class JoystickMoveEventArgs: EventArgs
    {
        /// <summary>
        /// Values are passed through exactly as the device move callback delivers them, with no
        /// scaling, dead-zone handling or axis inversion applied here.
        /// </summary>
        public JoystickMoveEventArgs(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        /// <summary>
        /// X axis of a joystick
        /// </summary>
        public int X { get; private set; }

        /// <summary>
        /// Y axis of a joystick
        /// </summary>
        public int Y { get; private set; }

        /// <summary>
        /// Z axis of a joystick, not activated on all joysticks.
        /// </summary>
        public int Z { get; private set; }


    }
}
