namespace Services.Components.Playback
{
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;
    using System;
    using System.Globalization;

    /// <summary>
    ///     The members of <see cref="ClockService" />.
    /// </summary>
    public interface IClockService
    {
        /// <summary>Gets the position.</summary>
        DateTime Position { get; }

        /// <summary>Occurs when tick.</summary>
        event EventHandler<TickEventArgs> Tick;

        /// <summary>
        /// Explicit seeks raise Tick with playingForward false and block further UpdateTick calls
        /// until StartAcceptTickUpdates is called.
        /// </summary>
        void MoveToPosition(DateTime newPosition);

        /// <summary>Update tick.</summary>
        void UpdateTick(DateTime updatedPosition);

        /// <summary>
        /// Must be called after a MoveToPosition once the player is at the new position, or the
        /// clock stays frozen.
        /// </summary>
        void StartAcceptTickUpdates();
    }
}
