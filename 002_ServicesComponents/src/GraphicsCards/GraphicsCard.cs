/*
 * Immutable record of a display adapter's numeric id and non-blank name, with vendor checks done
 * as case-insensitive substring tests on the name.
 */
namespace Services.Components.GraphicsCards
{
   using System.Globalization;

   using Telvonex.Core.Contracts;

   public class GraphicsCard
   {
      private const string AdapterIdHexFormat = "X4";
      private const string Intel = "INTEL";
      private const string Nvidia = "NVIDIA";
      private const string Ati = "ATI";

      public GraphicsCard(uint adapterId, string name)
      {
         Parameter.RequiresNotNullOrWhiteSpace(name);

         this.Name = name;
         this.AdapterId = adapterId;
      }

      public uint AdapterId
      {
         get;
         private set;
      }

      public string Name
      {
         get;
         private set;
      }

      /// <summary>
      /// Upper-cases with the invariant culture before the substring test, so "Intel(R) UHD" and
      /// "intel uhd" both match.
      /// </summary>
      public bool IsIntel()
      {
         return this.Name.ToUpperInvariant().Contains(Intel);
      }

      public bool IsNvidia()
      {
         return this.Name.ToUpperInvariant().Contains(Nvidia);
      }

      public bool IsAti()
      {
         return this.Name.ToUpperInvariant().Contains(Ati);
      }

      public override string ToString()
      {
         // "X4" pads to at least four upper-case hex digits, so id 0x536 with name "Card" prints
         // as "{0536, Card}".
         var adapterId = AdapterId.ToString(AdapterIdHexFormat, CultureInfo.InvariantCulture);
         return "{" + string.Format(CultureInfo.InvariantCulture, "{0}, {1}", adapterId, this.Name) + "}";
      }
   }
}
