namespace Services.Components.StreamProfiles
{
    using Services.Components.Cameras;

    /// <summary>
    ///     The names and settings of the stream profiles the client puts on a camera: a high one
    ///     (motion recording) and a low one (continuous recording), one pair per video source.
    /// </summary>
    public interface IStreamProfileSettingsService
    {
        /// <summary>Gets the high profile's name for the camera's video source.</summary>
        string GetDefaultHighProfileName(VapixCamera camera);

        /// <summary>Gets the low profile's name for the camera's video source.</summary>
        string GetDefaultLowProfileName(VapixCamera camera);

        /// <summary>Gets the name of the profile motion recording uses (the high one).</summary>
        string GetDefaultMotionProfileName(VapixCamera camera);

        /// <summary>Gets the name of the profile continuous recording uses (the low one).</summary>
        string GetDefaultContinuousProfileName(VapixCamera camera);

        /// <summary>Gets the prefix of every high profile name.</summary>
        string GetDefaultHighProfileNamePrefix();

        /// <summary>Gets the prefix of every low profile name.</summary>
        string GetDefaultLowProfileNamePrefix();

        /// <summary>Gets the high profile to create, with the resolution it aims at.</summary>
        StreamProfile GetDefaultHighStreamProfile(VapixCamera camera);

        /// <summary>Gets the low profile to create, with the resolution it aims at.</summary>
        StreamProfile GetDefaultLowStreamProfile(VapixCamera camera);
    }
}
