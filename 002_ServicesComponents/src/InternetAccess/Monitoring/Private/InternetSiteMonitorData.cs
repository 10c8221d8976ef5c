/*
 * Pairs a site camera state with an optional internet site, which is null unless one is passed in.
 */
namespace Services.Components.InternetAccess.Monitoring.Private
{
    using Services.Components.InternetAccess;

    internal class InternetSiteMonitorData
    {
        public InternetSiteMonitorData(SiteCameraState status, InternetSite internetSite = null)
        {
            this.Status = status;
            this.InternetSite = internetSite;
        }

        public SiteCameraState Status { get; private set; }

        public InternetSite InternetSite { get; private set; }
    }
}
