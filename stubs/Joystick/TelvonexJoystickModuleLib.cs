// Stand-in for the joystick COM module TelvonexJoystickModuleLib (the maker's joystick driver and
// its interop assembly): joysticks a caller attaches in memory, configured axis by axis, whose
// moves, buttons and errors the caller raises through the handler that opened them.
namespace TelvonexJoystickModuleLib
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public delegate void DeviceMoveHandler(int joystickId, int x, int y, int z);

    public delegate void DeviceButtonDownHandler(int joystickId, int buttonIndex);

    public delegate void DeviceErrorHandler(int joystickId, int errorCode, string errorInfo);

    public delegate void DeviceStatusChangeHandler(int joystickId, int oldStatus, int newStatus);

    /// <summary>
    ///     One joystick; its status has a bit per configured axis (0, 1, 2), so 7 is activated.
    /// </summary>
    public class TelvonexJoystick
    {
        internal static readonly List<TelvonexJoystick> Attached = new List<TelvonexJoystick>();

        private readonly int id;
        private TelvonexJoystickHandler handler;

        private TelvonexJoystick(int id, string name)
        {
            this.id = id;
            this.Name = name;
        }

        public string Name { get; }

        public int Status { get; private set; }

        /// <summary>Plugs a joystick in; the caller raises its device events.</summary>
        public static TelvonexJoystick Attach(string name)
        {
            lock (Attached)
            {
                var joystick = new TelvonexJoystick(Attached.Count, name);
                Attached.Add(joystick);
                return joystick;
            }
        }

        /// <summary>Unplugs every joystick.</summary>
        public static void DetachAll()
        {
            lock (Attached)
            {
                Attached.Clear();
            }
        }

        public void SetConfiguration(int axis, int deadZone, int overlap, int threshold, int sensitivity, float curve, bool inverted)
        {
            if (axis < 0 || axis > 2 || deadZone < 0 || overlap < 0)
            {
                throw new COMException("Invalid configuration.");
            }

            var oldStatus = this.Status;
            this.Status |= 1 << axis;
            if (oldStatus != this.Status)
            {
                this.handler?.RaiseStatusChange(this.id, oldStatus, this.Status);
            }
        }

        public void Move(int x, int y, int z)
        {
            this.handler?.RaiseMove(this.id, x, y, z);
        }

        public void PressButton(int buttonIndex)
        {
            this.handler?.RaiseButtonDown(this.id, buttonIndex);
        }

        public void Fail(int errorCode, string errorInfo)
        {
            this.handler?.RaiseError(this.id, errorCode, errorInfo);
        }

        internal void OpenBy(TelvonexJoystickHandler openingHandler)
        {
            this.handler = openingHandler;
        }
    }

    /// <summary>
    ///     The module's entry: gives the attached joysticks and raises their device events.
    /// </summary>
    public class TelvonexJoystickHandler
    {
        public event DeviceMoveHandler DeviceMove;

        public event DeviceButtonDownHandler DeviceButtonDown;

        public event DeviceErrorHandler DeviceError;

        public event DeviceStatusChangeHandler DeviceStatusChange;

        public int NbrJoysticks
        {
            get
            {
                lock (TelvonexJoystick.Attached)
                {
                    return TelvonexJoystick.Attached.Count;
                }
            }
        }

        public TelvonexJoystick GetJoystick(int index)
        {
            lock (TelvonexJoystick.Attached)
            {
                if (index < 0 || index >= TelvonexJoystick.Attached.Count)
                {
                    throw new COMException("No joystick " + index + ".");
                }

                var joystick = TelvonexJoystick.Attached[index];
                joystick.OpenBy(this);
                return joystick;
            }
        }

        internal void RaiseMove(int id, int x, int y, int z) => this.DeviceMove?.Invoke(id, x, y, z);

        internal void RaiseButtonDown(int id, int buttonIndex) => this.DeviceButtonDown?.Invoke(id, buttonIndex);

        internal void RaiseError(int id, int errorCode, string errorInfo) => this.DeviceError?.Invoke(id, errorCode, errorInfo);

        internal void RaiseStatusChange(int id, int oldStatus, int newStatus) => this.DeviceStatusChange?.Invoke(id, oldStatus, newStatus);
    }
}
