/*
 * Holds downloaded internet sites in memory, keyed by Id, and raises IsCollectionChanged after
 * changes. Every access to the dictionary goes through collectionLock, and events are raised after
 * the lock is released, so handlers run without holding it. IsDownloading is a plain property, so
 * callers do their own locking around it.
 */
namespace Services.Components.CameraDiscovery.InternetCameras
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Services.Components.InternetAccess;

    public class InternetSiteStore : IInternetSiteStore
    {
        private readonly IDictionary<string, StoredInternetSite> storedInternetSites;
        private readonly object collectionLock = new object();

        public InternetSiteStore()
        {
            storedInternetSites = new Dictionary<string, StoredInternetSite>();
        }

        public event EventHandler IsCollectionChanged;

        public bool IsDownloading { get; set; }

        public void Clear()
        {
            lock (collectionLock)
            {
                storedInternetSites.Clear();
            }

            // The event is raised even when the store was already empty.
            RaiseEvent(IsCollectionChanged);
        }

        public IEnumerable<StoredInternetSite> GetSites()
        {
            lock (collectionLock)
            {
                // Returns a copy, so callers can enumerate it while other threads change the
                // store.
                return storedInternetSites.Values.ToList();
            }
        }

        public void StoreSite(StoredInternetSite storedInternetSite)
        {
            lock (collectionLock)
            {
                Log.Info("Storing site {0}", storedInternetSite);
                // An existing entry with the same Id is replaced, not added a second time.
                storedInternetSites[storedInternetSite.Id] = storedInternetSite;
            }

            RaiseEvent(IsCollectionChanged);
        }

        public void RemoveSites(IEnumerable<StoredInternetSite> storedInternetSitesToRemove)
        {
            var hasRemovedItems = false;
            lock (collectionLock)
            {
                Log.Info("Removing sites {0}", string.Join(",", storedInternetSites));
                // Materializing the input first lets callers pass a lazy query over this store's
                // own contents; the event fires only if some Id was actually removed.
                foreach (var site in storedInternetSitesToRemove.ToList())
                {
                    if (storedInternetSites.Remove(site.Id))
                    {
                        hasRemovedItems = true;
                    }
                }
            }
            if (hasRemovedItems)
            {
                RaiseEvent(IsCollectionChanged);
            }
        }

        private void RaiseEvent(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
