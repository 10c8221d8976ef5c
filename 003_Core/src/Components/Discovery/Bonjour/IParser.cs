namespace Core.Components.Discovery.Bonjour
{
    /// <summary>
    ///     Reads a multicast DNS reply into a device.
    /// </summary>
    internal interface IParser
    {
        /// <summary>
        ///     Gives the device of the reply, or null when the data is not a device reply; throws
        ///     <see cref="System.FormatException" /> when a field is missing or cut short.
        /// </summary>
        BonjourDevice Parse(byte[] data);
    }
}
