/*
 * Keeps one shared playback position and announces each change through the Tick event.
 * MoveToPosition sets the position at once and then ignores UpdateTick until
 * StartAcceptTickUpdates is called, so position reports that arrive during a seek cannot overwrite
 * the seek target. UpdateTick raises Tick only when the position changes, and it flags whether
 * time moved forward.
 */
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using System;
using System.Globalization;

namespace Services.Components.Playback
{
    [SingleInstance]
    public class ClockService : IClockService
    {
        /// <summary>
        /// Defaults to false, so updates are accepted before the first seek.
        /// </summary>
        private bool isChangingPosition;

        public ClockService()
        {
            // A fixed local-kind start value that stays in place until the first MoveToPosition or
            // accepted UpdateTick.
            Position = new DateTime(1983, 2, 3, 0, 0, 0, DateTimeKind.Local);
        }

        public DateTime Position { get; private set; }

        public event EventHandler<TickEventArgs> Tick;

        public void MoveToPosition(DateTime newPosition)
        {
            Log.Info("Set playback position to {0}", FormatDateTime(newPosition));

            // Set before Tick is raised, so any UpdateTick made by handlers or afterwards is
            // dropped until StartAcceptTickUpdates.
            isChangingPosition = true;
            Position = newPosition;
            // A seek always reports playingForward as false.
            OnTick(new TickEventArgs(newPosition, false));
        }

        public void UpdateTick(DateTime updatedPosition)
        {
            // An update equal to the current position raises no Tick. Example: with Position at
            // 10:00:00, an update to 10:00:01 raises Tick with true, while 09:59:59 logs a warning
            // and still raises Tick with false.
            var ignoreUpdates = isChangingPosition || updatedPosition == Position;
            if (!ignoreUpdates)
            {
                var playingForward = Position <= updatedPosition;
                if (!playingForward)
                {
                    Log.Warn("Clock moved backwards. Previous position {0}, New position {1}",
                        FormatDateTime(Position), FormatDateTime(updatedPosition));
                }

                Position = updatedPosition;
                OnTick(new TickEventArgs(updatedPosition, playingForward));
            }
        }

        public void StartAcceptTickUpdates()
        {
            Log.Debug("Start");
            isChangingPosition = false;
        }

        protected virtual void OnTick(TickEventArgs e)
        {
            RaiseEvent(Tick, e);
        }

        private void RaiseEvent<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
        
        private static string FormatDateTime(DateTime dateTime)
        {
            // Uses invariant culture and appends the DateTimeKind, so Local and Utc values can be
            // told apart in the log.
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fffffff} ({1})", dateTime, dateTime.Kind);
        }
    }
}
