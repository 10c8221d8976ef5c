/*
 * Works out which cameras can take a firmware update by comparing each camera's reported firmware
 * with the newest release in a product catalogue fetched using token credentials.
 * GetUpdateableProductsAsync fetches the catalogue once for all the model names involved. It then
 * walks the cameras in order, parsing each one's version with GetCameraFirmwareVersion and picking
 * the newest release for its model with GetLatestFirmwareVersion. A camera is kept only when both
 * values exist and the installed one is lower.
 */
namespace Services.Components.Firmware.Private
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Threading;
   using System.Threading.Tasks;

   using Telvonex.Core.Logging;
   using Telvonex.Web;
   using Telvonex.Web.Firmware;

   using Services.Components.InternetAccess.OAuth;
   using Services.Components.SetupParameters;

   internal class FirmwareListService : IFirmwareListService
   {
      private readonly IFirmwareService firmwareService;
      private readonly ITokenCredentialsService tokenCredentialsService;
      public FirmwareListService(ITokenCredentialsService tokenCredentialsService, IFirmwareService firmwareService)
      {
         this.firmwareService = firmwareService;
         this.tokenCredentialsService = tokenCredentialsService;
      }

      /// <summary>
      /// Returns only cameras whose installed firmware parses and is older than the newest
      /// catalogue release. A product can appear once per matching camera, so duplicates are
      /// possible. Without credentials, or on an TelvonexWebException, the result is empty rather than
      /// an error.
      /// </summary>
      public async Task<IEnumerable<Product>> GetUpdateableProductsAsync(IList<WizardCamera> camerasForUpdate, CancellationToken ct)
      {
         if (this.tokenCredentialsService.HasCredentials)
         {
            try
            {
               // Each model name is sent once, so cameras of models A, A and B produce a request
               // for A and B only.
               IEnumerable<Product> telvonexFullFirmwareList =
                  await
                     this.firmwareService.GetProductsAsync(
                        this.tokenCredentialsService.GetCredentials(),
                        camerasForUpdate.Select(c => c.ModelName).Distinct(),
                        ct);
               var updateableProductList = new List<Product>();
               foreach (var camera in camerasForUpdate)
               {
                  var firmwareVersion = GetCameraFirmwareVersion(camera);
                  // Products are matched by exact, case-sensitive name; a model missing from the
                  // catalogue gives null here, and GetLatestFirmwareVersion then returns null so
                  // the camera is skipped.
                  var product = telvonexFullFirmwareList.FirstOrDefault(p => p.Name == camera.ModelName);
                  FirmwareInfo currentLatestFirmwareVersion = GetLatestFirmwareVersion(product);
                  // Uses FirmwareVersion's less-than comparison: a camera on 1.2.3 against a
                  // newest release of 1.3.0 is added, while a camera already on 1.3.0 is not.
                  if (firmwareVersion != null && currentLatestFirmwareVersion != null && firmwareVersion < currentLatestFirmwareVersion.Version)
                  {
                     updateableProductList.Add(product);
                  }
               }
               return updateableProductList;
            }
            catch (TelvonexWebException ex)
            {
               Log.Warn("Error when retrieving product firmware list. {0}", ex);
            }
         }
         // Also reached after a caught TelvonexWebException, so this message is logged in that case
         // too.
         Log.Info("Could not get product firmware list. No token credentials.");
         return Enumerable.Empty<Product>();
      }

      private static FirmwareInfo GetLatestFirmwareVersion(Product product)
      {
         if (product != null &&
             product.FirmwareList.Any())
         {
            // OrderByDescending is stable, so when several entries share the highest version, the
            // one earliest in FirmwareList is returned.
            return product.FirmwareList.OrderByDescending(f => f.Version).First();
         }
         return null;
      }

      private static FirmwareVersion GetCameraFirmwareVersion(WizardCamera camera)
      {
         Log.Info("Get firmware for device: {0}:{1}", camera.Address, camera.Port);
         Version version;
         // TryParse only checks the format and its parsed value is discarded; System.Version
         // accepts two to four numeric parts, so a value such as "5" or "5.40-beta" yields null.
         if (System.Version.TryParse(camera.FirmwareVersion, out version))
         {
            return new FirmwareVersion(camera.FirmwareVersion);
         }
         Log.Info("Could not parse firmware version: {0} for device: {1}:{2}.", camera.FirmwareVersion, camera.Address, camera.Port);
         return null;
      }
   }
}
