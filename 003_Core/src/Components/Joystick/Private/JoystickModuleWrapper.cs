/*
 * Wraps an interop joystick library so the rest of the program sees plain .NET events.
 * ActivateJoystick creates the handler, subscribes to its move, button, error and status
 * callbacks, picks one device and configures its X, Y and Z axes. Move and button callbacks are
 * re-raised as JoystickMove and JoystickButtonDown with typed event args, while error and status
 * callbacks are only logged. Whether the chosen device's name contains the marker string decides
 * the dead zone and overlap sent to every axis. DeactivateJoystick unsubscribes and drops both
 * handler and device, so IsActivated is false until the next activation.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Telvonex.Core.Logging;

namespace Core.Components.Joystick.Private
{
    internal class JoystickModuleWrapper : IJoystickModuleWrapper
    {
        /// <summary>
        /// Matched with string.Contains, which is case-sensitive, so a device named in lower case
        /// gets the generic settings.
        /// </summary>
        private const string TelvonexJoystickName = "TELVONEX";
        /// <summary>
        /// Devices whose name contains the marker get dead zone 50 and overlap 10, all others 250
        /// and 50.
        /// </summary>
        private const int GenericDeadZone = 250;
        private const int GenericOverlap = 50;
        private const int TelvonexDeadZone = 50;
        private const int TelvonexOverlap = 10;

        // Axis Z not used on all joysticks, could need to be changed to support
        // other joystick models.
        private const int JoystickAxisX = 0;
        private const int JoystickAxisY = 1;
        private const int JoystickAxisZ = 2;

        // These parameters are mostley unused, could be changed to further 
        // enhance the user experience.
        private const int DefaultThreshold = 1;
        private const int DefaultSensitivity = 1;
        private const float DefaultCurveCoeff = 0.5f;
        private const bool DefaultInvertedYAxis = false;
        private const bool DefaultInvertedAxis = false;

        /// <summary>
        /// IsActivated compares the device's Status against this value.
        /// </summary>
        private const int JoystickActivatedStatus = 7;

        /// <summary>
        /// Cached at activation so the DeadZone and Overlap properties do not query the device name
        /// again.
        /// </summary>
        private bool hasTelvonexName;
        private TelvonexJoystickModuleLib.TelvonexJoystick currentJoystickDevice;
        private TelvonexJoystickModuleLib.TelvonexJoystickHandler joystickHandler;

        public event EventHandler<JoystickMoveEventArgs> JoystickMove;
        public event EventHandler<JoystickButtonDownEventArgs> JoystickButtonDown;

        public bool IsTelvonexJoystick
        {
            // Both parts are needed: after DeactivateJoystick the device is null, so this returns
            // false even though hasTelvonexName keeps its last value.
            get { return currentJoystickDevice != null && hasTelvonexName; }
        }

        public bool IsActivated
        {
            get { return currentJoystickDevice != null && currentJoystickDevice.Status == JoystickActivatedStatus; }
        }

        private int DeadZone
        {
            // For example, a matching device gives 50 and any other gives 250.
            get { return IsTelvonexJoystick ? TelvonexDeadZone : GenericDeadZone; }
        }

        private int Overlap
        {
            get { return IsTelvonexJoystick ? TelvonexOverlap : GenericOverlap; }
        }

        public void ActivateJoystick()
        {
            joystickHandler = new TelvonexJoystickModuleLib.TelvonexJoystickHandler();
            joystickHandler.DeviceMove += JoystickDeviceMove;
            joystickHandler.DeviceButtonDown += JoystickDeviceButtonDown;
            joystickHandler.DeviceError += JoystickDeviceError;
            joystickHandler.DeviceStatusChange += JoystickDeviceStatusChange;

            // With zero devices the method returns early, leaving the handler subscribed but
            // currentJoystickDevice null, so IsActivated stays false.
            var nbrJoysticks = joystickHandler.NbrJoysticks;
            if (nbrJoysticks == 0)
            {
                Log.Info("No joystick found.");
                return;
            }

            currentJoystickDevice = GetJoystick(nbrJoysticks);
            // Must be set before the SetConfiguration calls below, because DeadZone and Overlap
            // read IsTelvonexJoystick.
            hasTelvonexName = HasTelvonexName(currentJoystickDevice);
            // All three axes get the same dead zone and overlap; only Y takes its own inversion
            // flag.
            SetConfiguration(JoystickAxisX, DeadZone, Overlap, DefaultInvertedAxis);
            SetConfiguration(JoystickAxisY, DeadZone, Overlap, DefaultInvertedYAxis);
            SetConfiguration(JoystickAxisZ, DeadZone, Overlap, DefaultInvertedAxis);
        }

        public void DeactivateJoystick()
        {
            // The null check lets this run before ActivateJoystick or a second time without
            // failing.
            if (joystickHandler != null)
            {
                joystickHandler.DeviceMove -= JoystickDeviceMove;
                joystickHandler.DeviceButtonDown -= JoystickDeviceButtonDown;
                joystickHandler.DeviceError -= JoystickDeviceError;
                joystickHandler.DeviceStatusChange -= JoystickDeviceStatusChange;
            }

            joystickHandler = null;
            currentJoystickDevice = null;
        }

        private static bool HasTelvonexName(TelvonexJoystickModuleLib.TelvonexJoystick joystick)
        {
            return joystick.Name.Contains(TelvonexJoystickName);
        }

        /// <summary>
        /// COMException and InvalidComObjectException are rethrown as JoystickException with the
        /// original as inner exception; any other exception passes through unchanged.
        /// </summary>
        private void SetConfiguration(int axis, int deadzone, int overlap, bool invertedAxis)
        {
            try
            {
                // Threshold, sensitivity and curve coefficient are always the fixed defaults.
                currentJoystickDevice.SetConfiguration(axis, deadzone, overlap, DefaultThreshold,
                    DefaultSensitivity, DefaultCurveCoeff, invertedAxis);
            }
            catch (System.Runtime.InteropServices.COMException comException)
            {
                throw new JoystickException("Error configuring joystick.", comException);
            }
            catch (InvalidComObjectException invalidComObjectException)
            {
                throw new JoystickException("Error configuring joystick.", invalidComObjectException);
            }
        }

        private static void JoystickDeviceError(int joystickId, int errorCode, string errorInfo)
        {
            Log.Info("Joystick error, normal when set config. Joystick id: {0}, errorcode: {1}, errorinfo: {2}",
                joystickId, errorCode, errorInfo);
        }

        private static void JoystickDeviceStatusChange(int joystickId, int oldStatus, int newStatus)
        {
            Log.Info("Joystick status change. Joystick id: {0}, oldstatus: {1}, newstatus: {2}",
                joystickId, oldStatus, newStatus);
        }

        /// <summary>
        /// The joystick id is dropped, so subscribers cannot tell which device moved.
        /// </summary>
        private void JoystickDeviceMove(int joystickId, int x, int y, int z)
        {
            // Skips raising when there are no subscribers, which would otherwise throw
            // NullReferenceException.
            if (JoystickMove != null)
            {
                JoystickMove(this, new JoystickMoveEventArgs(x, y, z));
            }
        }

        private void JoystickDeviceButtonDown(int joystickId, int buttonIndex)
        {
            if (JoystickButtonDown != null)
            {
                JoystickButtonDown(this, new JoystickButtonDownEventArgs(buttonIndex));
            }
        }

        /// <summary>
        /// Returns the first device whose name contains the marker, else device 0; with three
        /// devices where only index 1 matches, index 1 is returned.
        /// </summary>
        private TelvonexJoystickModuleLib.TelvonexJoystick GetJoystick(int nbrJoysticks)
        {
            for (var i = 0; i < nbrJoysticks; i++)
            {
                var joystick = joystickHandler.GetJoystick(i);
                if (HasTelvonexName(joystick))
                {
                    return joystick;
                }
            }
            return joystickHandler.GetJoystick(0);
        }
    }
}
