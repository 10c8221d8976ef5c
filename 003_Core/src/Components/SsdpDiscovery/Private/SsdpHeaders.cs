/*
 * Names the SSDP header fields in upper case, the form in which SsdpPacket stores its keys, and
 * lists the headers a received packet must carry.
 */
namespace Core.Components.SsdpDiscovery.Private
{
    using System.Collections.Generic;

    internal static class SsdpHeaders
   {
       internal const string Location = "LOCATION";
       internal const string CacheControl = "CACHE-CONTROL";
       internal const string Date = "DATE";
       internal const string Extension = "EXT";
       internal const string ServerNameAndVersion = "SERVER";
       internal const string UniqueServiceName = "USN";
       internal const string Host = "HOST";
       internal const string MandatoryExtension = "MAN";
       internal const string MaxResponseTime = "MX";
       internal const string SearchTarget = "ST";
       internal const string NotificationTarget = "NT";
       /// <summary>
       /// This is a header value, not a name: the MAN header carries the double quotes as part of
       /// its text.
       /// </summary>
       internal const string SsdpDiscoverExtension = "\"ssdp:discover\"";

       /// <summary>
       /// HasAllHeaders compares these names without changing their case, so entries must stay
       /// upper case. Only LOCATION is required.
       /// </summary>
       private static readonly IEnumerable<string> RequiredResponsePacketHeaders = new[] {Location};
       internal static IEnumerable<string> RequiredResponsePacketHeader => RequiredResponsePacketHeaders;
	}
}
