/*
 * Converts raw video controller property values into the enabled flag and the numeric adapter id
 * that VideoController stores.
 */
namespace Services.Components.GraphicsCards.Private
{
   using System.Globalization;

   using Telvonex.Core.Logging;

   internal static class GraphicsCardHelper
   {
      private const char UnderscoreDelimeter = '_';
      private const char AmpersandDelimeter = '&';
      private const string EnabledState = "OK";

      public static bool IsAdapterEnabled(object status)
      {
         Log.Info("Getting adapter enabled state");

         // A missing status counts as disabled.
         if (status == null)
         {
            return false;
         }

         // The comparison ignores case, so "ok" also counts as enabled; any other status, such as
         // "Error", gives false.
         return status.ToString().ToUpperInvariant() == EnabledState;
      }

      /// <summary>Gets an adapter id from a PNPDeviceID string e.g. "PCI\VEN_102B&DEV_0536&SUBSYS_70200733&REV_04\3&13C0B0C5&0&F0"</summary>
      /// <param name="graphicsCardPnpId">The graphics card Pnp id.</param>
      /// <returns>Adapter id</returns>
      public static uint ExtractAdapterId(string graphicsCardPnpId)
      {
         Log.Info("Extracting adapter id from PNP device id: {0}", graphicsCardPnpId);

         if (graphicsCardPnpId == null)
         {
            return 0;
         }

         // For the example in the summary, element 1 of this split is "DEV_0536".
         var split = graphicsCardPnpId.Split(AmpersandDelimeter);

         if (split.Length < 2)
         {
            Log.Error("Failed to parse PNP device id after split with '{0}'", AmpersandDelimeter);

            return 0;
         }

         // PNP device PCI\VEN_102B&DEV_0536&SUBSYS_70200733&REV_04\3&13C0B0C5&0&F0
         // Adapter Id is the string after 'DEV_'
         split = split[1].Split(UnderscoreDelimeter);

         if (split.Length < 2)
         {
            Log.Error("Failed to parse PNP device id after split with '{0}'", UnderscoreDelimeter);
            return 0;
         }

         var adapterIdHexString = split[1];

         uint adapterIdUintValue;
         // "0536" parses as hex to 1334. Every failure path returns 0, which GraphicsCardService
         // treats as no usable adapter and filters out.
         if (!uint.TryParse(adapterIdHexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out adapterIdUintValue))
         {
            return 0;
         }

         return adapterIdUintValue;
      }
   }
}
