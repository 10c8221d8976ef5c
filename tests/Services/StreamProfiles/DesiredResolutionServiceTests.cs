/*
 * Checks how a best resolution is chosen from a camera's list and how aspect ratios are parsed
 * from text and computed from sizes. A resolution of the requested shape is preferred. When no
 * resolution has that shape, the closest of all wins.
 */
namespace Tests.Services.StreamProfiles
{
    using Autofac;

    using global::Services.Components.StreamProfiles;

    using Xunit;

    public class DesiredResolutionServiceTests
    {
        [Fact]
        public void TheClosestResolutionOfTheWantedShapeWinsElseTheClosestOfAll()
        {
            using (var container = Container.Build())
            {
                var service = container.Resolve<IDesiredResolutionService>();
                // The list includes Resolution.UnknownResolution, and none of the three wishes
                // selects it.
                var resolutions = new[] { new Resolution(1920, 1080), new Resolution(1280, 720), new Resolution(1024, 768), Resolution.UnknownResolution };

                // An exact match is returned as is.
                Assert.Equal("1280x720", service.CalculateBestResolution(resolutions, new Resolution(1280, 720)).ToString());
                // Only 1024x768 is 4:3, so it wins even though 1920x1080 matches the wished size
                // exactly.
                Assert.Equal("1024x768", service.CalculateBestResolution(resolutions, new Resolution(1920, 1080), AspectRatio.FourByThree).ToString());
                // No 5:4 entry exists, so the closest of all wins: against 1600x1200, 1920x1080 is
                // off by 320 and 120 while 1280x720 is off by 320 and 480.
                Assert.Equal("1920x1080", service.CalculateBestResolution(resolutions, new Resolution(1600, 1200), AspectRatio.FiveByFour).ToString());
            }
        }

        [Fact]
        public void AspectRatiosAreReadFromRatiosAndResolutions()
        {
            Assert.Equal(AspectRatio.SixteenByNine, AspectRatioCalculator.ParseAspectRatio("16:9"));
            // Three parts are not a ratio, so parsing gives Unknown.
            Assert.Equal(AspectRatio.Unknown, AspectRatioCalculator.ParseAspectRatio("16:9:1"));
            Assert.Equal(AspectRatio.FourByThree, AspectRatioCalculator.ParseResolutionToAspectRatio("800x600"));
            // 1366x768 is near 16:9 but does not reduce to it exactly, and Calculate returns
            // Unknown rather than the nearest ratio.
            Assert.Equal(AspectRatio.Unknown, AspectRatioCalculator.Calculate(1366, 768));
        }
    }
}
