/*
 * Signals joystick failures; the monitoring loop catches and logs it. The protected constructor
 * supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Core.Components.Joystick
{
    [Serializable]
    public class JoystickException : Exception
    {
        public JoystickException(string message = null, Exception innerException = null) : base(message, innerException)
        {
        }

        protected JoystickException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
