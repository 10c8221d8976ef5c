/*
 * Creates default high and low stream profiles for every view of a two-view camera. Profile names
 * carry a suffix for the second view, and resolutions are taken from that view's resolution list.
 * The profiles are then updated, read back by name and removed. A second test checks a camera
 * whose profile slots are limited: one free slot short, it gives up a predefined profile; two
 * short, creation fails and the predefined profile stays.
 */
namespace Tests.Services.StreamProfiles
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.StreamProfiles;

    using Telvonex.Vapix;

    using Xunit;

    public class StreamProfileServiceTests
    {
        [Fact]
        public void EveryViewGetsDefaultProfilesOfItsShapeWhichCanBeUpdatedAndRemoved()
        {
            var simulated = TestCameras.AddFactoryCamera(8817, "ACCE57");
            // View I1 lists resolutions from 1600x1200 down to 320x240, and its appearance is set
            // to 800x600, which neither default profile uses.
            simulated.SetParameters(new Dictionary<string, string>
            {
                { "Properties.Image.NbrOfViews", "2" },
                { "Properties.Image.I1.Resolution", "1600x1200,1024x768,800x600,640x480,320x240" },
                { "Image.I1.Appearance.Resolution", "800x600" }
            });
            var credentials = new NetworkCredential("root", "pass");
            // Both objects address the same camera and differ only in the view index, 0 for the
            // overview and 1 for the view.
            var overview = new VapixCamera("ACCE57", "127.0.0.1", 8817, credentials, 0, true, true);
            var view = new VapixCamera("ACCE57", "127.0.0.1", 8817, credentials, 1, true, true);
            using (var container = Container.Build())
            {
                var service = container.Resolve<IStreamProfileService>();

                // One call creates the defaults for both views.
                service.CreateDefaultStreamProfilesAsync(new[] { overview, view }, CancellationToken.None).Wait();
                // The list is captured now; the assertions run at the end, after these profiles
                // have been changed and removed.
                var viewProfiles = service.GetHighAndLowStreamProfilesAsync(view, CancellationToken.None).Result.ToList();
                var low = service.GetDefaultLowStreamProfileAsync(view, CancellationToken.None).Result;
                // viewProfiles[1] is ACC_Low2; the resolution is kept and the 8 ends up as the
                // frame rate read back below.
                service.UpdateStreamProfileAsync(view, viewProfiles[1].WithQuality(viewProfiles[1].VideoResolution, 8), CancellationToken.None).Wait();
                var updated = service.TryGetStreamProfileAsync(view, "ACC_Low2", CancellationToken.None).Result;
                // Removing the view's two profiles leaves the overview's unsuffixed profiles,
                // which the name-fragment lookup below still finds through the view camera.
                service.RemoveStreamProfilesAsync(view, viewProfiles).Wait();

                Assert.Equal(new[] { "ACC_High2", "ACC_Low2" }, viewProfiles.Select(p => p.Name).ToArray());
                // High takes the largest listed size, 1600x1200, and low takes 640x480 rather than
                // the appearance value.
                Assert.Equal(new[] { "1600x1200", "640x480" }, viewProfiles.Select(p => p.VideoResolution.ToString()).ToArray());
                Assert.Equal("640x480", low.VideoResolution.ToString());
                Assert.Equal(8, updated.FrameRate);
                Assert.Equal(new[] { "ACC_High", "ACC_Low" }, service.GetStreamProfilesContainingNamesAsync(view, new[] { "ACC_" }, CancellationToken.None).Result.Select(p => p.Name).OrderBy(n => n).ToArray());
            }
        }

        [Fact]
        public void AMultiViewCameraShortOfOneSlotGivesUpItsPredefinedProfileAndShorterRefuses()
        {
            var credentials = new NetworkCredential("root", "pass");
            var overview = new VapixCamera("ACCE59", "127.0.0.1", 8819, credentials, 0, true, true);
            using (var container = Container.Build())
            {
                var service = container.Resolve<IStreamProfileService>();
                // Each pass adds the camera at port 8819 again with one predefined profile in S0
                // and a different MaxGroups.
                foreach (var maxGroups in new[] { "2", "1" })
                {
                    TestCameras.AddFactoryCamera(8819, "ACCE59").SetParameters(new Dictionary<string, string>
                    {
                        { "Properties.Image.NbrOfViews", "2" },
                        { "StreamProfile.MaxGroups", maxGroups },
                        { "StreamProfile.S0.Name", "Bandwidth-Panorama" },
                        { "StreamProfile.S0.Description", "Predefined" },
                        { "StreamProfile.S0.Parameters", "resolution=1920x1080" }
                    });

                    // Record.Exception returns null when nothing is thrown; Wait wraps any failure
                    // in AggregateException, hence the InnerException check below.
                    var created = Record.Exception(() => service.CreateDefaultStreamProfilesAsync(overview, CancellationToken.None).Wait());
                    // The fragments "-" and "ACC_" match both the predefined name and the default
                    // names.
                    var names = service.GetStreamProfilesContainingNamesAsync(overview, new[] { "-", "ACC_" }, CancellationToken.None).Result.Select(p => p.Name).ToArray();

                    if (maxGroups == "2")
                    {
                        Assert.Null(created);
                        // With two slots, creation succeeds and the predefined Bandwidth-Panorama
                        // profile is no longer found, leaving just the two defaults.
                        Assert.Equal(new[] { "ACC_High", "ACC_Low" }, names.OrderBy(n => n).ToArray());
                    }
                    else
                    {
                        Assert.IsType<VapixException>(created.InnerException);
                        // With one slot, creation fails with a VapixException and the predefined
                        // profile is left in place.
                        Assert.Equal(new[] { "Bandwidth-Panorama" }, names);
                    }
                }
            }
        }
    }
}
