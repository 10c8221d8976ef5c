/*
 * Tests the graphics card service in two ways. Resolved from the container, its real query fails
 * on Mono. Built directly over an in-memory searcher, its filtering of video controllers can be
 * checked.
 */
namespace Tests.Services.GraphicsCards
{
    using System;
    using System.Collections.Generic;

    using Autofac;

    using global::Services.Components.GraphicsCards;
    using global::Services.Components.GraphicsCards.Private;

    using Xunit;

    public class GraphicsCardServiceTests
    {
        [Fact]
        public void TheCardsAreQueriedOnceAndWithoutWmiTheTaskFails()
        {
            using (var container = Container.Build())
            {
                var service = container.Resolve<IGraphicsCardService>();
                var cards = service.GetGraphicsCardsAsync();
                // A second resolve returns the same task instance, so the query runs once and its
                // result, failure included, is shared.
                Assert.Same(cards, container.Resolve<IGraphicsCardService>().GetGraphicsCardsAsync());
                // Mono's System.Management has no WMI queries.
                Assert.IsType<NotImplementedException>(Assert.Throws<AggregateException>(() => cards.Wait()).InnerException);
            }
        }

        [Fact]
        public void OnlyEnabledCardsWithMemoryIdAndNameAreListed()
        {
            // Only the first controller passes the filter. The second reports a degraded status
            // and the third has no memory value. The last has no DEV_ part in its id and a
            // lower-case status.
            var service = new GraphicsCardService(new Searcher(
                new VideoController(1024, @"PCI\VEN_10DE&DEV_1C82&SUBSYS_0", "NVIDIA GeForce", "OK"),
                new VideoController(1024, @"PCI\VEN_8086&DEV_3E92&SUBSYS_0", "Intel UHD", "Degraded"),
                new VideoController(null, @"PCI\VEN_8086&DEV_3E92&SUBSYS_0", "Intel UHD", "OK"),
                new VideoController(1024, @"ROOT\BASICDISPLAY", "Basic Display", "ok")));
            var card = Assert.Single(service.GetGraphicsCardsAsync().Result);
            // The card's id is taken from the DEV_ part of the device id, 1C82 here, and is shown
            // with the name.
            Assert.Equal("{1C82, NVIDIA GeForce}", card.ToString());
            // The card built from the VEN_10DE entry counts as NVIDIA.
            Assert.True(card.IsNvidia());
        }

        /// <summary>
        /// Returns the same given controllers on every call, so the service sees a fixed list.
        /// </summary>
        private class Searcher : IVideoControllerSearcher
        {
            private readonly VideoController[] controllers;

            public Searcher(params VideoController[] controllers)
            {
                this.controllers = controllers;
            }

            public IEnumerable<VideoController> ListControllers()
            {
                return this.controllers;
            }
        }
    }
}
