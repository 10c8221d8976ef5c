namespace Services.Components.Time
{
    /// <summary>
    ///     Reads the computer's clock settings from the registry.
    /// </summary>
    public interface IRegistryHelper
    {
        /// <summary>Gets whether Windows adjusts the clock for daylight saving time.</summary>
        bool IsAutomaticallyAdjustClockForDstEnabled();
    }
}
