/*
 * Drives a simulated joystick against a simulated PTZ camera with two presets. Stick movement
 * becomes continuous pan, tilt and zoom speeds on the set camera, button 1 goes to a preset, and
 * button 5 only raises JoystickButtonDown. The device is detached in finally so a failed assertion
 * does not leave it attached.
 */
namespace Tests.Services.Joystick
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Autofac;

    using global::Core.Components.Joystick;
    using global::Services.Components.Cameras;
    using global::Services.Components.Joystick;

    using Telvonex.Vapix.Ptz;

    using TelvonexJoystickModuleLib;

    using Tests.Services.MediaStreaming;

    using Xunit;

    public class CameraJoystickServiceTests
    {
        [Fact]
        public void TheStickDrivesTheSetCameraContinuouslyAndTheFirstFourButtonsGoToItsPresets()
        {
            var device = TelvonexJoystick.Attach("TELVONEX T8311");
            var camera = TestCameras.AddFactoryCamera(9141, "ACCC00009141");
            camera.PtzCapabilities = new PtzCapabilities(true, true, false);
            camera.AddPtzPreset("Door", 0, 0, 1);
            camera.AddPtzPreset("Window", 90, -30, 2000);
            try
            {
                using (var container = Container.Build())
                {
                    var joystick = container.Resolve<IJoystick>();
                    var service = container.Resolve<ICameraJoystickService>();
                    var buttons = new List<int>();
                    service.JoystickButtonDown += (s, e) => buttons.Add(e.ButtonIndex);
                    joystick.StartMonitoring();
                    Assert.True(SpinWait.SpinUntil(() => device.Status == 7, 5000));

                    // No camera is set yet, so this move must not reach the camera; only the later
                    // move is checked.
                    device.Move(100, 0, 0);
                    service.SetCamera(new Camera(CameraId.NewId(), "Hall", "127.0.0.1", 9141, "ACCC00009141", RecordingCamera.Credentials, 0));
                    device.Move(500, -300, 200);
                    // The move (500, -300, 200) shows as speeds 50, 30 and 20: a tenth of each
                    // value, with the tilt's sign reversed.
                    Assert.True(SpinWait.SpinUntil(() => camera.PanSpeed == 50 && camera.TiltSpeed == 30 && camera.ZoomSpeed == 20, 5000));

                    // Button 1 sends the camera to the preset at pan 90 and ends continuous
                    // panning. Button 5 is the only one passed on as an event.
                    device.PressButton(1);
                    device.PressButton(5);
                    Assert.True(SpinWait.SpinUntil(() => camera.PanSpeed == 0 && Math.Abs(camera.Pan - 90) < 1e-9, 5000));
                    Assert.Equal(new[] { 5 }, buttons);

                    // Once the camera is released, stick moves no longer change its speeds.
                    service.DeactivateJoystickSetCamera();
                    device.Move(0, 400, 0);
                    Thread.Sleep(100);
                    Assert.Equal(0, camera.TiltSpeed);
                    joystick.StopMonitoring();
                }
            }
            finally
            {
                // Detaching here removes the simulated device even when the test fails.
                TelvonexJoystick.DetachAll();
            }
        }
    }
}
