/*
 * Checks the camera limit service from the test container: its default limit, and where a camera
 * count stops reaching the limit and starts exceeding it.
 */
namespace Tests.Services.Configuration
{
    using Autofac;

    using global::Services.Components.Configuration;

    using Xunit;

    public class CameraLimitServiceTests
    {
        [Fact]
        public void TheLimitIsReachedAtItsCountAndExceededAboveIt()
        {
            using (var container = Container.Build())
            {
                var service = container.Resolve<ICameraLimitService>();

                // With a limit of 16, a count of 15 is below it, 16 reaches it without exceeding
                // it, and 17 exceeds it.
                Assert.Equal(16, service.DefaultCameraLimit);
                Assert.False(service.CameraLimitReached(15));
                Assert.True(service.CameraLimitReached(16));
                Assert.False(service.CameraLimitExceeded(16));
                Assert.True(service.CameraLimitExceeded(17));
            }
        }
    }
}
