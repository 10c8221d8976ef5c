using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.RemoteAccess;
using Telvonex.Vapix;
using Telvonex.Web;
using Services.Components.Cameras;
using Services.Components.InternetAccess;
using Services.Components.InternetAccess.OAuth;
using Services.Components.Sites;

namespace Services.Components.RemoteAccess.Private
{
    /// <summary>
    /// Implementation of the <see cref="IUpnpService"/> for state machine.
    /// </summary>
    internal class UpnpService : IUpnpService
    {
        private readonly IGatewayService gatewaywService;
        private readonly ITelvonexNSService telvonexNsService;
        private readonly IInternetSiteSyncService internetSiteSyncService;
        private readonly ISiteService siteService;
        private readonly ITokenCredentialsService tokenCredentialsService;
        private readonly IInternetSiteService internetSiteService;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpnpService"/> class.
        /// </summary>
        /// <param name="gatewaywService">GatewayService</param>
        /// <param name="telvonexNsService">TelvonexNSService</param>
        /// <param name="internetSiteSyncService">InternetSiteSyncService</param>
        /// <param name="siteService">SiteService</param>
        /// <param name="tokenCredentialsService">TokenCredentialsService</param>
        /// <param name="internetSiteService">InternetSiteService</param>
        public UpnpService(IGatewayService gatewaywService, ITelvonexNSService telvonexNsService, IInternetSiteSyncService internetSiteSyncService,
            ISiteService siteService, ITokenCredentialsService tokenCredentialsService, IInternetSiteService internetSiteService)
        {
            this.gatewaywService = gatewaywService;
            this.telvonexNsService = telvonexNsService;
            this.internetSiteSyncService = internetSiteSyncService;
            this.siteService = siteService;
            this.tokenCredentialsService = tokenCredentialsService;
            this.internetSiteService = internetSiteService;
        }

        /// <summary>
        /// The method is asynchronous.
        /// The method that determines if Remote is enabled or not for a camera or not.
        /// The method will return false if the camera is unreachable or some error occurred.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>True if remote is enabled for the provided camera; otherwise, false.</returns>
        public async Task<bool> IsUpnpEnabledAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");

            try
            {
                // Both features must be on for a true result; the && skips the NAT query when name
                // registration is already off. Only VapixException is caught here, so cancellation
                // and other failures reach the caller instead of becoming false.
                return await this.telvonexNsService.IsTelvonexNSEnabledAsync(camera, ct) && await this.gatewaywService.IsNATEnabledAsync(camera, ct);
            }
            catch (VapixException e)
            {
                Log.Warn("Failed to get whether UPnP is enabled. {0}", e);
            }

            return false;
        }

        /// <summary>
        /// The method is asynchronous.
        /// The method that determines if upnp is connected for a camera or not.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns><b>True</b> if camera is connected; otherwise, <b>false</b>.</returns>
        /// <exception cref="RemoteAccessException">thrown if the current site could not be retrieved</exception>
        public async Task<bool> IsCameraUpnpConnectedAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");

            var site = await this.GetCurrentInternetSiteAsync(ct);

            // A missing site is turned into an exception, unlike the other not-connected cases,
            // which return false.
            if (site == null)
            {
                Log.Warn("Could not get the current site.");
                throw new RemoteAccessException("Failed to get whether UPnP is running. Could not get the current site.");
            }

            // Cameras are matched by serial number only; if several share one, the first wins.
            var internetCamera = site.Cameras.FirstOrDefault(c => c.SerialNumber == camera.SerialNumber);

            if (internetCamera == null)
            {
                Log.Warn("No internet camera found on this site that matches. {0}", camera.SerialNumber);
                return false;
            }

            // Without both a public address and a registered host name the camera cannot be
            // reached from outside, so it counts as not connected whichever way its address is
            // written.
            if (internetCamera.ExternalAddress == null || internetCamera.HostName == null)
            {
                return false;
            }

            IPAddress cameraExternalAddress;

            // Check if the camera address is equals to the external address of the internet camera.
            // If these is true it means it's connected.
            // Some machines don't have the decimal notation.
            return IPAddress.TryParse(camera.Address, out cameraExternalAddress) 
                ? cameraExternalAddress.Equals(internetCamera.ExternalAddress) 
                : camera.Address.Equals(internetCamera.HostName);
        }

        /// <summary>
        /// The method is asynchronous.
        /// The method is disabling UPnP and synchronizing the site.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns><b>True</b> if UPnP was disabled; otherwise, <b>false</b>.</returns>
        public async Task<bool> DisableUpnpAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");

            try
            {
                // Try disable UPnP.
                Log.Info("Try disable UPnP for. {0}", camera);
                // Name registration is turned off before NAT traversal. If the first call throws,
                // the second is never attempted, and the site is synchronized only after both
                // succeed.
                await this.telvonexNsService.DisableTelvonexNSAsync(camera, ct);
                await this.gatewaywService.DisableNATTraversalAsync(camera, ct);

                // Disable UPnP was successfully, synchronize the site.
                await this.internetSiteSyncService.SynchronizeCurrentSiteAsync(false, ct);
                Log.Info("Disabled UPnP successfully. {0}", camera);
                return true;
            }
            catch (NoContactException e)
            {
                // NoContactException is passed to IsInternalServerError as a VapixException. An
                // HTTP 500 from the camera returns false right away and skips the general failure
                // log below.
                if (IsInternalServerError(e))
                {
                    Log.Warn("Error when disabling UPnP. camera: {0}, error: {1}", camera, e.Message);
                    return false;
                }
                Log.Warn("Could not contact camera: {0}, {1}", camera, e);
            }
            catch (InvalidCredentialsException e)
            {
                Log.Warn("Invalid credentials: {0}, {1}", camera, e);
            }
            catch (VapixException e)
            {
                Log.Warn("Camera error: {0}, {1}", camera, e);
            }
            catch (TelvonexWebException e)
            {
                // Reached when the site sync fails after the camera changes were already applied;
                // the method still returns false.
                Log.Warn("Error occurred when synchronizing site with MyTelvonex.{0}", e);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Canceled {0}", camera);
            }

            Log.Warn("Failed to disable UPnP. {0}", camera);

            return false;
        }

        /// <summary>
        /// Asynchronously gets the internet site for the current site.
        /// </summary>
        /// <param name="ct">A cancellation token.</param>
        /// <returns>A <see cref="InternetSite"/> if gets one; otherwise, <b>null</b>.</returns>
        private async Task<InternetSite> GetCurrentInternetSiteAsync(CancellationToken ct)
        {
            try
            {
                var credentials = this.tokenCredentialsService.GetCredentials();
                var site = this.siteService.CurrentSite;
                // Without a site, credentials or an internet id there is nothing to look up
                // online, so null is returned without a remote call.
                if (site == null || credentials == null || String.IsNullOrWhiteSpace(site.InternetId))
                {
                    return null;
                }

                return await this.internetSiteService.GetSiteAsync(site, credentials, ct);
            }
            catch (TelvonexWebException e)
            {
                Log.Warn("Failed to get the internet site for the current site: {0}", e);
            }

            return null;
        }

        /// <summary>
        /// Method for checking if the VapixException is an InternalServerError or not.
        /// </summary>
        /// <param name="e">VapixException with Telvonex error message.</param>
        /// <returns>True if the error message is InternalServerError; otherwise, false.</returns>
        private static bool IsInternalServerError(VapixException e)
        {
            // True only for the chain VapixException, then an inner WebException, then an
            // HttpWebResponse with status 500; every other shape returns false.
            if (e.InnerException != null)
            {
                var webException = e.InnerException as WebException;
                if (webException != null)
                {
                    var response = webException.Response as HttpWebResponse;
                    if (response != null)
                        if (response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            return true;
                        }
                }
            }
            return false;
        }
    }
}
