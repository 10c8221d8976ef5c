/*
 * Tests the diagnostics components: CPU usage measured between two calls, resource and thread pool
 * monitors that write to trace output at an interval taken from the settings, and data size
 * formatting. Each GetCpuUsage call returns a call history to pass into the next call. The loads
 * come from the timing difference between those two calls.
 */
namespace Tests.Services.Diagnostics
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Diagnostics;

    using Xunit;

    public class DiagnosticsTests
    {
        [Fact]
        public void TheCpuUsageIsReadAfterBusyWork()
        {
            using (var container = Container.Build())
            {
                var usage = container.Resolve<ICpuUsage>();
                // The first call has nothing to compare with, so only its call history is kept.
                var history = usage.GetCpuUsage(null).CallHistory;
                var watch = Stopwatch.StartNew();
                // A busy loop of half a second gives the process CPU time to report.
                while (watch.ElapsedMilliseconds < 500)
                {
                }

                var result = usage.GetCpuUsage(history).Result;
                Assert.InRange(result.TotalLoad, 0, 100);
                Assert.InRange(result.ProcessLoad, 0, 100);
            }
        }

        [Fact]
        public void TheLoadsAreSharesOfTheSystemCpuTimeSinceTheLastCall()
        {
            var helper = new TimesHelper();
            // A fake helper supplies fixed timings, so the computed loads can be checked exactly.
            var usage = new CpuUsage(helper, new global::System.TimeSource());
            // With no earlier history there is nothing to compare, so the result is null.
            Assert.Null(usage.GetCpuUsage(null).Result);

            helper.Set(idle: 0, kernel: 0, user: 0, process: 0);
            var history = usage.GetCpuUsage(null).CallHistory;
            // Between the calls idle rises by 75 ms, kernel by 80 ms and user by 20 ms. System
            // time is 80 + 20 = 100 ms, and kernel time includes idle, so busy time is 100 - 75 =
            // 25, a 25% total load. The process time of 10 ms out of 100 gives 10%.
            helper.Set(idle: 75, kernel: 80, user: 20, process: 10);
            var result = usage.GetCpuUsage(history).Result;
            Assert.Equal(25, result.TotalLoad, 6);
            Assert.Equal(10, result.ProcessLoad, 6);
        }

        [Fact]
        public void TheResourceMonitorLogsAtTheSettingsInterval()
        {
            var lines = new LineCollector();
            Trace.Listeners.Add(lines);
            try
            {
                using (var container = Container.BuildWithoutSettings())
                {
                    var interval = container.Resolve<IDiagnosticsLoggingIntervalSetting>();
                    // A 100 ms interval is written to the settings before the monitors are
                    // resolved, so three memory lines fit well within the five-second wait.
                    interval.DefaultValue = 100;
                    interval.WriteSetting();

                    using (var monitor = container.Resolve<IResourceMonitor>())
                    using (var threadPoolMonitor = container.Resolve<IThreadPoolMonitor>())
                    {
                        monitor.Start();
                        threadPoolMonitor.Start();
                        // SpinUntil polls for up to 5000 ms. The test needs three logged memory
                        // lines and at least one line reporting that measuring started.
                        Assert.True(SpinWait.SpinUntil(() => lines.Count("Total .NET memory") >= 3, 5000));
                        Assert.True(SpinWait.SpinUntil(() => lines.Count("Started measuring.") >= 1, 5000));
                    }
                }
            }
            finally
            {
                // Removing the listener in finally stops it collecting output in later tests, even
                // when an assertion fails.
                Trace.Listeners.Remove(lines);
            }
        }

        [Fact]
        public void SizesAreShownInTheLargestUnitReached()
        {
            Assert.Equal("5 B", DataSizeToString.FromBytes(5));
            // 1536 bytes is shown as 1.50 KB with two decimals, while an exact 150 MB is shown
            // with none.
            Assert.Equal("1.50 KB", DataSizeToString.FromBytes(1536L));
            Assert.Equal("150 MB", DataSizeToString.FromBytes(150UL * 1024 * 1024));
            // A negative size is rejected with an argument exception.
            Assert.ThrowsAny<ArgumentException>(() => DataSizeToString.FromBytes(-1));
        }

        /// <summary>
        /// A fake timing source: Set stores the values, and both getters return them unchanged
        /// until the next Set.
        /// </summary>
        private class TimesHelper : ICpuUsageHelper
        {
            private SystemTimingInfo system;
            private ProcessTimingInfo process;

            public void Set(int idle, int kernel, int user, int process)
            {
                this.system = new SystemTimingInfo(TimeSpan.FromMilliseconds(idle), TimeSpan.FromMilliseconds(kernel), TimeSpan.FromMilliseconds(user));
                this.process = new ProcessTimingInfo(DateTime.UtcNow, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(process));
            }

            public SystemTimingInfo GetSystemTimes()
            {
                return this.system;
            }

            public ProcessTimingInfo GetCurrentProcessTimeInfo()
            {
                return this.process;
            }
        }

        private class LineCollector : TraceListener
        {
            /// <summary>
            /// A concurrent queue, because trace output may arrive from other threads while the
            /// test counts lines.
            /// </summary>
            private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

            public int Count(string text)
            {
                // Counts the stored messages that contain the text, whether they came through
                // Write or WriteLine.
                return this.lines.Count(line => line.Contains(text));
            }

            public override void Write(string message)
            {
                this.lines.Enqueue(message);
            }

            public override void WriteLine(string message)
            {
                this.lines.Enqueue(message);
            }
        }
    }
}
