/*
 * Resolves ITimeSource from the container and checks its delay, its timed cancellation and its
 * time zone against the real clock.
 */
namespace Tests.Core.Threading
{
    using System;
    using System.Diagnostics;

    using Autofac;

    using Xunit;

    public class TimeSourceTests
    {
        [Fact]
        public void TheClockDelaysAndCancelsAfterTheGivenTime()
        {
            using (var container = Container.Build())
            {
                var clock = container.Resolve<ITimeSource>();
                var watch = Stopwatch.StartNew();
                clock.DelayAsync(TimeSpan.FromMilliseconds(100)).Wait();
                // The 90 ms bound gives 10 ms of room for timer granularity below the requested
                // 100 ms.
                Assert.True(watch.ElapsedMilliseconds >= 90);

                using (var cts = clock.CreateCtsCanceledAfter(TimeSpan.FromMilliseconds(50)))
                {
                    // The token must be canceled within 2000 ms of the 50 ms timeout.
                    Assert.True(cts.Token.WaitHandle.WaitOne(2000));
                }

                Assert.Equal(TimeZoneInfo.Local, clock.LocalTimeZoneInfo);
            }
        }
    }
}
