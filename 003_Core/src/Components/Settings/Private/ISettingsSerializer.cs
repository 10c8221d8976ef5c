namespace Core.Components.Settings.Private
{
    /// <summary>
    ///     Turns setting values into XML and back.
    /// </summary>
    public interface ISettingsSerializer
    {
        /// <summary>Reads a value from its XML.</summary>
        T Deserialize<T>(string xmlValue);

        /// <summary>Writes a value as XML.</summary>
        string Serialize<T>(string settingsName, T value);
    }
}
