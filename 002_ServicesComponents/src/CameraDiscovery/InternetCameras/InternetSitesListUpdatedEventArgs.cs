/*
 * Carries a sequence of internet sites with an event; the constructor passes the sequence to
 * Parameter.RequiresNotNull before storing it.
 */
namespace Services.Components.CameraDiscovery.InternetCameras
{
    using System;
    using System.Collections.Generic;

    using Telvonex.Core.Contracts;

    using InternetAccess;

    public class InternetSitesListUpdatedEventArgs : EventArgs
    {
        public InternetSitesListUpdatedEventArgs(IEnumerable<InternetSite> internetSites)
        {
            Parameter.RequiresNotNull(internetSites);
            this.InternetSites = internetSites;
        }

        /// <summary>
        /// The constructor stores the given sequence itself, so a lazy query passed in is evaluated
        /// each time it is enumerated.
        /// </summary>
        public IEnumerable<InternetSite> InternetSites { get; private set; }
    }
}
