/*
 * Carries a clock position and whether the tick continued playback or jumped, which selects
 * advance or reposition logic.
 */
namespace Services.Components.Playback
{
    using System;

    public class TickEventArgs : EventArgs
    {
        public TickEventArgs(DateTime position, bool isContinuation = false)
        {
            Position = position;
            IsContinuation = isContinuation;
        }

        public DateTime Position { get; private set; }

        public bool IsContinuation { get; private set; }
    }
}
