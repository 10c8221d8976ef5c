/*
 * Holds one controller's raw property values, converted when it is built: missing values become
 * null strings or id 0, and the status becomes IsEnabled through GraphicsCardHelper.
 */
namespace Services.Components.GraphicsCards.Private
{
   internal class VideoController
   {
      public VideoController(object adapterRam, object pnpDeviceId, object name, object status)
      {
         this.AdapterRam = adapterRam == null ? null : adapterRam.ToString();
         // The null check comes before ToString, so a missing PNP id gives 0 instead of throwing.
         this.AdapterId = pnpDeviceId == null ? 0 : GraphicsCardHelper.ExtractAdapterId(pnpDeviceId.ToString());
         this.Name = name == null ? null : name.ToString();
         this.IsEnabled = GraphicsCardHelper.IsAdapterEnabled(status);
      }

      public string AdapterRam
      {
         get;
         private set;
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

      public bool IsEnabled
      {
         get;
         private set;
      }
   }
}
