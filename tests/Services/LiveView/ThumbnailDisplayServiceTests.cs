/*
 * Checks that switching video in thumbnails off raises exactly one change notice, and that a
 * container built afterwards reads the value back as off.
 */
namespace Tests.Services.LiveView
{
    using Autofac;

    using global::Services.Components.LiveView;

    using Xunit;

    public class ThumbnailDisplayServiceTests
    {
        [Fact]
        public void AChangeIsToldOnceAndKept()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                var service = container.Resolve<IThumbnailDisplayService>();
                var told = 0;
                // A video-on notice adds 10 and a video-off notice adds 1, so a total of 1 means
                // exactly one notice, reporting off; the repeated assignment of the same value
                // must add nothing.
                service.VideoInThumbnailsChanged += (s, e) => told += e.IsShowingVideo ? 10 : 1;
                service.ShowVideoInThumbnails = false;
                service.ShowVideoInThumbnails = false;
                Assert.Equal(1, told);
            }

            using (var container = Container.Build())
            {
                Assert.False(container.Resolve<IThumbnailDisplayService>().ShowVideoInThumbnails);
            }
        }
    }
}
