/*
 * Queries the WMI Win32_VideoController class and wraps each result's AdapterRam, PNPDeviceID,
 * Name and Status values in a VideoController.
 */
namespace Services.Components.GraphicsCards.Private
{
   using System.Collections.Generic;
   using System.Linq;
   using System.Management;

   internal class VideoControllerSearcher : IVideoControllerSearcher
   {
      public IEnumerable<VideoController> ListControllers()
      {
         using (var mos = new ManagementObjectSearcher("select * from Win32_VideoController"))
         {
            // ToList runs the whole query before the using block disposes the searcher; a deferred
            // sequence would only be read after disposal.
            return
               mos.Get().Cast<ManagementBaseObject>().Select(
                  videoController => new VideoController(
                     videoController["AdapterRam"],
                     videoController["PNPDeviceID"],
                     videoController["Name"],
                     videoController["Status"])).ToList();
         }
      }
   }
}
