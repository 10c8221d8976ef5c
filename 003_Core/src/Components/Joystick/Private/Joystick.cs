/*
 * Watches a joystick through a wrapper on a single STA worker thread and republishes its moves and
 * button presses as this class's own events. StartMonitoring launches MonitorJoystickAsync, which
 * subscribes to the wrapper's events and re-activates the device every five seconds while it
 * reports inactive. The loop unsubscribes when it ends. StopMonitoring ends the loop through the
 * shared flag and the cancellation source. Moves are compared with the last reported position, so
 * jitter within the threshold raises nothing.
 */
using Telvonex.Core;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Components.Joystick.Private
{
    [SingleInstance]
    internal class Joystick : IJoystick
    {
        /// <summary>
        /// This is the largest per-axis change still treated as jitter; the smaller value applies
        /// when the wrapper reports a Telvonex device.
        /// </summary>
        private const int GenericThreshold = 10;
        private const int TelvonexThreshold = 5;

        /// <summary>
        /// One shared STA thread runs the monitoring loop for every instance.
        /// </summary>
        private static readonly StaTaskScheduler StaTaskScheduler = new StaTaskScheduler(concurrentTaskThreads: 1);

        private static readonly TimeSpan JoystickActivationRecheckDelay = TimeSpan.FromSeconds(5);
        /// <summary>
        /// With a five-second delay per pass, giving up after more than 720 reactivations means
        /// about an hour of an inactive device.
        /// </summary>
        private const int MaximumNumberOfPolling = 720;

        private readonly IJoystickModuleWrapper joystickModuleWrapper;
        private bool isStarted;
        private JoystickMoveEventArgs currentJoystickMove;

        public event EventHandler<JoystickMoveEventArgs> JoystickMove;
        public event EventHandler<JoystickButtonDownEventArgs> JoystickButtonDown;

        private CancellationTokenSource stopMonitoringTokenSource;
        private int timesPolled;

        public Joystick(IJoystickModuleWrapper joystickModuleWrapper)
        {
            this.joystickModuleWrapper = joystickModuleWrapper;
        }

        private int Threshold => joystickModuleWrapper.IsTelvonexJoystick ? TelvonexThreshold : GenericThreshold;

        public void StartMonitoring()
        {
            // Calling this twice without StopMonitoring in between breaks the precondition; the
            // flag also stays set after the loop gives up on its own.
            Asserter.Requires(!isStarted);

            isStarted = true;
            stopMonitoringTokenSource = new CancellationTokenSource();
            // The count restarts with each start and is not reset when activation succeeds, so it
            // counts every reactivation in this run.
            timesPolled = 0;

            Task.Factory.StartNew(MonitorJoystickAsync, stopMonitoringTokenSource.Token, TaskCreationOptions.None,
                                  StaTaskScheduler).Unwrap().FailOnFaulted();
        }

        public void StopMonitoring()
        {
            isStarted = false;
            stopMonitoringTokenSource.Cancel();
        }

        private async Task MonitorJoystickAsync()
        {
            try
            {
                joystickModuleWrapper.JoystickMove += JoystickDeviceMove;
                joystickModuleWrapper.JoystickButtonDown += JoystickDeviceButtonDown;

                while (isStarted)
                {
                    if (!joystickModuleWrapper.IsActivated)
                    {
                        if (timesPolled > MaximumNumberOfPolling)
                        {
                            Log.Info("Stopped polling");
                            break;
                        }

                        currentJoystickMove = new JoystickMoveEventArgs(0, 0, 0); //Preventing key tipping bug
                        joystickModuleWrapper.DeactivateJoystick();
                        joystickModuleWrapper.ActivateJoystick();
                        timesPolled++;
                    }

                    // Cancellation ends this delay with OperationCanceledException, whose catch
                    // deactivates the joystick too.
                    await Task.Delay(JoystickActivationRecheckDelay, stopMonitoringTokenSource.Token);
                }

                // This is reached when the poll limit is hit or when the flag is cleared while no
                // delay is running.
                joystickModuleWrapper.DeactivateJoystick();
            }
            catch (JoystickException ex)
            {
                // A JoystickException skips deactivation; other exceptions leave the task faulted,
                // though the finally block still unsubscribes.
                Log.Error("Unable to monitor joystick {0}", ex);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Stopped monitoring");
                joystickModuleWrapper.DeactivateJoystick();
            }
            finally
            {
                joystickModuleWrapper.JoystickMove -= JoystickDeviceMove;
                joystickModuleWrapper.JoystickButtonDown -= JoystickDeviceButtonDown;
            }
        }

        private void JoystickDeviceMove(object sender, JoystickMoveEventArgs joystickMoveEventArgs)
        {
            // Example: a stored X of 0 and a new X of 8 is within the generic threshold of 10 but
            // beyond the Telvonex threshold of 5, so only the Telvonex device reports it.
            var xAxisIsWithInThreshold = MovementIsWithinThreshold(joystickMoveEventArgs.X, currentJoystickMove.X);
            var yAxisIsWithInThreshold = MovementIsWithinThreshold(InvertAxis(joystickMoveEventArgs.Y), currentJoystickMove.Y);
            var zAxisIsWithInThreshold = MovementIsWithinThreshold(joystickMoveEventArgs.Z, currentJoystickMove.Z);

            // The event is suppressed only when all three axes stay within the threshold; a larger
            // change on any one axis reports all three values.
            if(xAxisIsWithInThreshold && yAxisIsWithInThreshold && zAxisIsWithInThreshold)
                return;

            // Y is negated before it is stored and reported, so the next raw Y is negated too
            // before it is compared.
            currentJoystickMove = new JoystickMoveEventArgs(joystickMoveEventArgs.X, InvertAxis(joystickMoveEventArgs.Y), joystickMoveEventArgs.Z);
            JoystickMove?.Invoke(sender, currentJoystickMove);
        }

        /// <summary>
        /// Hands each button press on to the handlers subscribed at the time it happens.
        /// </summary>
        private void JoystickDeviceButtonDown(object sender, JoystickButtonDownEventArgs joystickButtonDownEventArgs)
        {
            JoystickButtonDown?.Invoke(sender, joystickButtonDownEventArgs);
        }

        private static int InvertAxis(int axisValue)
        {
            return axisValue * -1;
        }

        private bool MovementIsWithinThreshold(int value, int oldValue)
        {
            return Math.Abs(value - oldValue) <= Threshold;
        }
    }
}
