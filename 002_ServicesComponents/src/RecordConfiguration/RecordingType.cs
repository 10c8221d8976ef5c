namespace Services.Components.RecordConfiguration
{
    /// <summary>
    /// What starts a recording rule.
    /// </summary>
    public enum RecordingType
    {
        Continuous,
        VideoMotion,
        PirMotion,
        CustomTrigger,
        EnhancedVideoMotion
    }
}
