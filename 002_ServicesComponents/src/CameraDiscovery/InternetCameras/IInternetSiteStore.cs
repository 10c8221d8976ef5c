/*
 * Singleton-marked store of internet sites. Callers add, list, remove or clear stored sites,
 * toggle a downloading flag, and subscribe to a collection change event.
 */
using System;
using System.Collections.Generic;
using Telvonex.Core.DependencyInjection;
using Services.Components.InternetAccess;

namespace Services.Components.CameraDiscovery.InternetCameras
{
    [SingleInstance]
    public interface IInternetSiteStore
    {
        event EventHandler IsCollectionChanged;
        bool IsDownloading { get; set; }
        void Clear();
        IEnumerable<StoredInternetSite> GetSites();
        void RemoveSites(IEnumerable<StoredInternetSite> storedInternetSitesToRemove);
        void StoreSite(StoredInternetSite storedInternetSite);
    }
}
