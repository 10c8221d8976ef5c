/*
 * Turns joystick input into pan, tilt, zoom and preset commands for one selected camera at a time,
 * and passes the remaining buttons on to listeners. The constructor subscribes to the joystick's
 * move and button events. SetCamera cancels any earlier session, creates a fresh token source and
 * two waiters, and starts the move and preset senders reading from them. The handlers only push
 * items into the current session's waiters, and the senders take them from there.
 */
using System;
using System.Threading;
using Telvonex.Core;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Core.Components.Joystick;
using Services.Components.Cameras;

namespace Services.Components.Joystick.Private
{
    [SingleInstance]
    internal class CameraJoystickService : ICameraJoystickService
    {
        private const int PresetButtons = 4;
        private const int JoystickMovementDivider = 10;
        private readonly ICameraPtzMoveSender cameraPtzMoveSender;
        private readonly ICameraPtzPresetSender cameraPtzPresetSender;

        /// <summary>
        /// Session state, replaced together on each SetCamera call with a camera. After a cancel or
        /// SetCamera(null), these fields still hold the last session's objects.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private IItemWaiter<CameraMovement> movements;
        private ItemWaiter<int> ptzPresetIndexCollection;

        public CameraJoystickService(IJoystick joystick, ICameraPtzMoveSender cameraPtzMoveSender, ICameraPtzPresetSender cameraPtzPresetSender)
        {
            this.cameraPtzMoveSender = cameraPtzMoveSender;
            this.cameraPtzPresetSender = cameraPtzPresetSender;
            joystick.JoystickButtonDown += OnJoystickButtonDown;
            joystick.JoystickMove += OnJoystickMove;
        }

        public event EventHandler<JoystickButtonDownEventArgs> JoystickButtonDown;

        public void SetCamera(Camera camera)
        {
            DeactivateJoystickSetCamera();

            if (camera != null)
            {
                Log.Debug(
                    "Start sending movement and presets to serial: {0}, address: {1}, port: {2}",
                    camera.SerialNumber,
                    camera.Address,
                    camera.Port);

                // Both waiters and both senders share this one token, so a single Cancel in
                // DeactivateJoystickSetCamera stops the whole session.
                cancellationTokenSource = new CancellationTokenSource();
                movements = new ItemWaiter<CameraMovement>(cancellationTokenSource.Token);
                ptzPresetIndexCollection = new ItemWaiter<int>(cancellationTokenSource.Token);

                // Neither start call is awaited, so SetCamera returns without waiting for the
                // senders.
                cameraPtzMoveSender.StartSendingCameraMovementsAsync(camera, movements, cancellationTokenSource.Token);
                cameraPtzPresetSender.StartSendingGotoPresetAsync(camera, ptzPresetIndexCollection, cancellationTokenSource.Token);
            }
        }

        public void DeactivateJoystickSetCamera()
        {
            // Null only before the first session. Calling Cancel again on an already cancelled
            // CancellationTokenSource has no further effect.
            if (cancellationTokenSource != null)
            {
                Log.Debug("Cancel sending movement and presets to camera.");
                cancellationTokenSource.Cancel();
            }
        }

        private void OnJoystickMove(object sender, JoystickMoveEventArgs joystickMoveEventArgs)
        {
            var panSpeed = CalcuclateJoystickMovement(joystickMoveEventArgs.X);
            var tiltSpeed = CalcuclateJoystickMovement(joystickMoveEventArgs.Y);
            var zoomSpeed = CalcuclateJoystickMovement(joystickMoveEventArgs.Z);
            // Before any camera is set there is no waiter, and the move goes nowhere.
            movements?.Add(new CameraMovement(panSpeed, tiltSpeed, zoomSpeed));
            Log.Debug("Added joystick movement in event. X: {0} Y: {1} Z: {2}", panSpeed, tiltSpeed, zoomSpeed);
        }

        private void OnJoystickButtonDown(object sender, JoystickButtonDownEventArgs e)
        {
            // Buttons 0 to 3 select the preset with the same index. Buttons 4 and up go only to
            // JoystickButtonDown subscribers, so no button is both a preset and forwarded.
            if (e.ButtonIndex < PresetButtons)
            {
                ptzPresetIndexCollection?.Add(e.ButtonIndex);
                Log.Debug("Added joystick button in event. ButtonIndex: {0}", e.ButtonIndex);
            }

            if (JoystickButtonDown != null && e.ButtonIndex >= PresetButtons)
            {
                JoystickButtonDown(sender, e);
            }
        }

        /// <summary>
        /// Integer division truncates toward zero: a raw axis value of 95 becomes 9, -95 becomes
        /// -9, and anything from -9 to 9 becomes 0.
        /// </summary>
        private static int CalcuclateJoystickMovement(int joystickMovement)
        {
            return joystickMovement/JoystickMovementDivider;
        }
    }

    /// <summary>
    /// Per-axis speeds for one joystick sample, already divided, queued for the move sender.
    /// </summary>
    internal class CameraMovement
    {
        public CameraMovement(int panSpeed, int tiltSpeed, int zoomSpeed)
        {
            PanSpeed = panSpeed;
            TiltSpeed = tiltSpeed;
            ZoomSpeed = zoomSpeed;
        }

        public int PanSpeed { get; private set; }
        public int TiltSpeed { get; private set; }
        public int ZoomSpeed { get; private set; }
    }
}
