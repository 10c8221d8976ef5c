/*
 * Drives the joystick component against simulated devices attached through TelvonexJoystick, which
 * stay attached until DetachAll in each finally block. The first test resolves IJoystick from the
 * container. It checks that starting monitoring activates only the device named "TELVONEX T8311",
 * that moves and button presses reach the events, and that nothing arrives after stopping. The
 * second test builds Joystick directly over a JoystickModuleWrapper and checks that stopping after
 * activation deactivates it.
 */
namespace Tests.Core.Joystick
{
    using System.Collections.Generic;
    using System.Threading;

    using Autofac;

    using global::Core.Components.Joystick;
    using global::Core.Components.Joystick.Private;

    using TelvonexJoystickModuleLib;

    using Xunit;

    public class JoystickTests
    {
        [Fact]
        public void MonitoringActivatesTheMakersJoystickAndReportsEachRealMoveAndButtonUntilStopped()
        {
            var generic = TelvonexJoystick.Attach("Generic gamepad");
            var device = TelvonexJoystick.Attach("TELVONEX T8311");
            try
            {
                using (var container = Container.Build())
                {
                    var joystick = container.Resolve<IJoystick>();
                    var moves = new List<string>();
                    var buttons = new List<int>();
                    joystick.JoystickMove += (sender, e) => moves.Add(e.X + "," + e.Y + "," + e.Z);
                    joystick.JoystickButtonDown += (sender, e) => buttons.Add(e.ButtonIndex);

                    joystick.StartMonitoring();
                    // Status 7 on the maker's device, while the generic gamepad stays at 0, shows
                    // that only the named device was activated.
                    Assert.True(SpinWait.SpinUntil(() => device.Status == 7, 5000));
                    Assert.Equal(0, generic.Status);

                    // A move to (20, 20, 0) is reported as "20,-20,0", so Y arrives negated; the
                    // next move, only 2 away on X, is not reported at all.
                    device.Move(20, 20, 0);
                    device.Move(22, 20, 0);
                    device.Move(20, 40, 0);
                    device.PressButton(5);
                    // A handler added during monitoring takes effect at once: press 5 reaches only
                    // the first handler and press 6 reaches both, giving 5, 6, -6.
                    joystick.JoystickButtonDown += (sender, e) => buttons.Add(-e.ButtonIndex);
                    device.PressButton(6);
                    Assert.Equal(new[] { "20,-20,0", "20,-40,0" }, moves);
                    Assert.Equal(new[] { 5, 6, -6 }, buttons);

                    joystick.StopMonitoring();
                    var x = 0;
                    // After stopping, each pass moves X a further 100 and succeeds once a move
                    // leaves the count unchanged, so a report still in flight does not fail the
                    // test.
                    Assert.True(SpinWait.SpinUntil(() => { var count = moves.Count; device.Move(x += 100, 0, 0); return moves.Count == count; }, 5000));
                }
            }
            finally
            {
                TelvonexJoystick.DetachAll();
            }
        }

        [Fact]
        public void StoppingWhileTheActivationIsRecheckedDeactivatesTheJoystick()
        {
            TelvonexJoystick.Attach("TELVONEX T8311");
            try
            {
                var wrapper = new JoystickModuleWrapper();
                var joystick = new Joystick(wrapper);
                joystick.StartMonitoring();
                Assert.True(SpinWait.SpinUntil(() => wrapper.IsActivated, 5000));
                // The wait lets monitoring run on for a while after activation before it is
                // stopped.
                Thread.Sleep(100);

                joystick.StopMonitoring();
                Assert.True(SpinWait.SpinUntil(() => !wrapper.IsActivated, 5000));
            }
            finally
            {
                TelvonexJoystick.DetachAll();
            }
        }
    }
}
