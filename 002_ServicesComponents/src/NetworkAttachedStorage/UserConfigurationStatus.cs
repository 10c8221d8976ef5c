namespace Services.Components.NetworkAttachedStorage
{
    /// <summary>
    /// How far a camera's NAS user got while the NAS was set up; Unknown is the default value.
    /// </summary>
    public enum UserConfigurationStatus
    {
        Unknown,
        Added,
        Modified,
        Failed
    }
}
