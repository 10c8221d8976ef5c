/*
 * Exercises the camera time services against simulated cameras: the step-by-step time setup,
 * syncing every camera added to a site, reading and writing the NTP server, and building POSIX
 * zone strings. Each test uses its own port and reads camera state back through the Parameter
 * helper. A camera whose clock starts in the year 2000 must end within a minute of the computer's
 * UTC time, which shows its clock was actually set.
 */
namespace Tests.Services.Time
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.Sites;
    using global::Services.Components.Time;

    using Telvonex.Vapix;

    using Xunit;

    public class TimeServiceTests
    {
        /// <summary>
        /// The first round runs on a factory camera. The second round starts with an ACC-form zone
        /// and a real server already present, so the "if not installed" steps must leave both
        /// alone.
        /// </summary>
        [Fact]
        public async Task TheStepsSetTheComputersZoneOnceAndTheDefaultNtpServerOnlyWhereNoneIsSet()
        {
            var camera = TestCameras.AddFactoryCamera(9711, "ACCC71");
            camera.UtcTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var device = new VapixDevice("127.0.0.1", 9711, new NetworkCredential("root", "pass"));
            using (var container = Container.Build())
            {
                var time = container.Resolve<ITimeService>();
                // Zone strings depend on the date, so the expected zone is built for now with the
                // same converter the service uses.
                var computerZone = container.Resolve<IPosixTimeConverter>().CreatePosixString(TimeZoneInfo.Local, DateTime.UtcNow);

                await time.SetSyncSourceToNoneAsync(device);
                Assert.Equal("None", Parameter(camera, "Time.SyncSource"));
                await time.InstallTimeZoneIfNotInstalledAsync(device);
                await time.InstallNtpServerAsync(device);
                await time.SetSyncSourceToNtpAsync(device);

                Assert.Equal(computerZone, Parameter(camera, "Time.POSIXTimeZone"));
                Assert.Equal("pool.ntp.org", Parameter(camera, "Time.NTP.Server"));
                Assert.Equal("no", Parameter(camera, "Time.ObtainFromDHCP"));
                Assert.Equal("NTP", Parameter(camera, "Time.SyncSource"));
                Assert.InRange(camera.UtcTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);

                // The zone is in the ACC form that HasCorrectId accepts, and the server is a real
                // address, so neither counts as missing.
                camera.SetParameters(new System.Collections.Generic.Dictionary<string, string> { { "Time.POSIXTimeZone", "ACC-05:00:00ACC" }, { "Time.NTP.Server", "10.0.0.1" }, { "Time.NTP.VolatileServer", "0.0.0.0" } });
                await time.InstallTimeZoneIfNotInstalledAsync(device);
                await time.InstallNtpServerAsync(device);
                Assert.Equal("ACC-05:00:00ACC", Parameter(camera, "Time.POSIXTimeZone"));
                Assert.Equal("10.0.0.1", Parameter(camera, "Time.NTP.Server"));
                // Unlike the install step, syncing with the computer overwrites even a zone
                // already in the ACC form.
                await time.SyncTimeZoneAndDstWithComputerAsync(device);
                Assert.Equal(computerZone, Parameter(camera, "Time.POSIXTimeZone"));
            }
        }

        /// <summary>
        /// Only port 9712 has a simulated camera. "Gone" on port 9713 cannot be reached, so the
        /// result must fail and name only it, while "Pier" is still synced.
        /// </summary>
        [Fact]
        public async Task SyncingSetsEveryCameraToTheComputersTimeAndNamesTheFailedOnes()
        {
            var camera = TestCameras.AddFactoryCamera(9712, "ACCC72");
            camera.UtcTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var credentials = new NetworkCredential("root", "pass");
            // Without settings the container starts with no stored sites, so the site is created
            // here and made current before cameras are added.
            using (var container = Container.BuildWithoutSettings())
            {
                var sites = container.Resolve<ISiteService>();
                sites.CurrentSite = sites.AddNewSite("Pier");
                container.Resolve<IAddCameraService>().AddCameras(new[]
                {
                    new AddableCamera(CameraId.NewId(), "Pier", "127.0.0.1", 9712, "ACCC72", credentials, 0, null),
                    new AddableCamera(CameraId.NewId(), "Gone", "127.0.0.1", 9713, "ACCC73", credentials, 0, null)
                });

                var result = await container.Resolve<ITimeSyncService>().SyncAllDevicesAsync(CancellationToken.None);

                Assert.False(result.IsSuccessful);
                Assert.Equal(new[] { "Gone" }, System.Linq.Enumerable.Select(result.FailedCameras, c => c.Name));
                Assert.InRange(camera.UtcTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
                Assert.Equal("NTP", Parameter(camera, "Time.SyncSource"));
            }
        }

        [Fact]
        public async Task TheNtpServerInUseIsToldAsDefaultOrCustomAndIsSet()
        {
            TestCameras.AddFactoryCamera(9714, "ACCC74");
            var device = new VapixDevice("127.0.0.1", 9714, new NetworkCredential("root", "pass"));
            using (var container = Container.Build())
            {
                var ntp = container.Resolve<IDeviceNtpService>();
                Assert.False((await ntp.GetNtpSettingsAsync(device, CancellationToken.None)).IsConfigured);

                Assert.True(await ntp.SetNtpServerAsync(device, "10.0.0.1", CancellationToken.None));
                var custom = await ntp.GetNtpSettingsAsync(device, CancellationToken.None);
                Assert.Equal(new object[] { false, true, "10.0.0.1" }, new object[] { custom.IsUsingDefaultNtp, custom.IsUsingCustomNtp, custom.CustomNtpAddress });

                Assert.True(await ntp.SetNtpServerAsync(device, "pool.ntp.org", CancellationToken.None));
                Assert.True((await ntp.GetNtpSettingsAsync(device, CancellationToken.None)).IsUsingDefaultNtp);
                Assert.False(await ntp.SetNtpServerAsync(new VapixDevice("127.0.0.1", 9715, device.Credentials), "10.0.0.1", CancellationToken.None));
            }
        }

        [Fact]
        public void APosixStringIsMadeFromARealZonesRulesAndOnlyOursAreRecognised()
        {
            using (var container = Container.Build())
            {
                var converter = container.Resolve<IPosixTimeConverter>();
                // POSIX offsets have the opposite sign, so Berlin at UTC+1 with summer UTC+2
                // becomes -01:00:00 and -02:00:00.
                var summer = new DateTime(2024, 6, 1);

                // Mono's tzdata gives one fixed-date rule per year (Windows gives "M3.5.0" rules).
                Assert.Equal("ACC-01:00:00ACC-02:00:00,90/02:00:00,300/02:59:59", converter.CreatePosixString(TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin"), summer));
                // UTC has no daylight saving, so the string holds only the standard part with no
                // rule.
                Assert.Equal("ACC00:00:00ACC", converter.CreatePosixString(TimeZoneInfo.Utc, summer));
                // The check accepts the ACC prefix in lower case and rejects an ordinary CET rule
                // string.
                Assert.True(converter.HasCorrectId("acc-01:00:00ACC"));
                Assert.False(converter.HasCorrectId("CET-1CEST,M3.5.0,M10.5.0/3"));
            }
        }

        /// <summary>
        /// Asks the simulated camera for just the one name and indexes the result by that name.
        /// </summary>
        private static string Parameter(SimulatedCamera camera, string name)
        {
            return camera.GetParameters(new[] { name })[name];
        }
    }
}
