namespace Core.Components.SsdpDiscovery.Private
{
    /// <summary>
    ///     Reads SSDP datagrams.
    /// </summary>
    internal interface ISsdpPacketParser
    {
        /// <summary>Gives the search reply or NOTIFY packet with a LOCATION, or null for anything else.</summary>
        SsdpPacket ParseSearchResponsePacket(byte[] udpPacket);
    }
}
