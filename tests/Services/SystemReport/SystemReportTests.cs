/*
 * Writes diagnostic reports into a per-test temporary folder and checks the files and file names
 * that result. The camera server report covers a reachable camera, an absent one and a wrong
 * password. The command-line report checks a command's output and a failed start. The DxDiag
 * report and the event-log backup are also checked. Dispose removes the folder after each test.
 */
namespace Tests.Services.SystemReport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.SystemReport;

    using Telvonex.Vapix;

    using Xunit;

    public class SystemReportTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder name and
        /// Dispose cleans up after each one.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(this.folder))
            {
                // Recursive delete removes whatever the report wrote, including subfolders such as
                // the event backup.
                Directory.Delete(this.folder, true);
            }
        }

        [Fact]
        public void TheCameraServerReportIsWrittenUnderTheModelNameOrTheCause()
        {
            // Port 8272 has no camera, and the third camera reuses the first camera's address with
            // the password "nope".
            var simulated = SimulatedCameras.Add("127.0.0.1", 8271, "ACCC8E0271", "M3106", "pass");
            // The file name takes this short name, M3106-L, not the model M3106 given when the
            // camera was added.
            simulated.SetParameters(new Dictionary<string, string> { { "Brand.ProdShortName", "M3106-L" } });
            simulated.InstallApplication("Recorder");
            var camera = new Camera(CameraId.NewId(), "Gate", "127.0.0.1", 8271, "ACCC8E0271", new NetworkCredential("root", "pass"), 0);
            var absent = new Camera(CameraId.NewId(), "Yard", "127.0.0.1", 8272, "ACCC8E0272", new NetworkCredential("root", "pass"), 0);
            var wrong = new Camera(CameraId.NewId(), "Gate", "127.0.0.1", 8271, "ACCC8E0271", new NetworkCredential("root", "nope"), 0);
            using (var container = Container.Build())
            {
                var report = container.Resolve<ICameraServerReport>();
                report.CreateReportAsync(camera, this.folder, CancellationToken.None).Wait();
                report.CreateReportAsync(absent, this.folder, CancellationToken.None).Wait();
                report.CreateReportAsync(wrong, this.folder, CancellationToken.None).Wait();
            }

            // Report names are short product name, camera name and serial number, joined by
            // underscores.
            var text = File.ReadAllText(Path.Combine(this.folder, "M3106-L_Gate_ACCC8E0271.txt"));
            // Parameters are written with the "root." prefix.
            Assert.Contains("root.Brand.ProdShortName=M3106-L", text);
            Assert.Contains("root.Properties.System.SerialNumber=ACCC8E0271", text);
            Assert.Contains("Recorder", text);
            // When the camera cannot be reached, the cause takes the place of the product name,
            // and the file holds the exception name.
            Assert.Contains("NoContactException", File.ReadAllText(Path.Combine(this.folder, "NoContact_Yard_ACCC8E0272.txt")));
            // A wrong password gives an InvalidCredentials file in the same way.
            Assert.True(File.Exists(Path.Combine(this.folder, "InvalidCredentials_Gate_ACCC8E0271.txt")));
        }

        [Fact]
        public void ACommandsOutputIsTheReportAndAFailedStartAnErrorFile()
        {
            using (var container = Container.Build())
            {
                var report = container.Resolve<ICommandLineReport>();
                var path = Path.Combine(this.folder, "echo.txt");
                report.CreateReportAsync("Echo", "echo", "network cameras", path, CancellationToken.None).Wait();
                // The command's output is the whole report, ending in a single "\n".
                Assert.Equal("network cameras\n", File.ReadAllText(path));

                var missing = Path.Combine(this.folder, "missing.txt");
                // A command that cannot start produces no report but a file with the same base
                // name and an .error extension.
                report.CreateReportAsync("Missing", "no-such-command-here", string.Empty, missing, CancellationToken.None).Wait();
                Assert.False(File.Exists(missing));
                Assert.True(File.Exists(Path.Combine(this.folder, "missing.error")));
            }
        }

        [Fact]
        public void WithoutDxDiagTheReportIsAnErrorFile()
        {
            using (var container = Container.Build())
            {
                container.Resolve<IDxDiagReport>().CreateReportAsync(Path.Combine(this.folder, "dxdiag.txt"), CancellationToken.None).Wait();
                // The report folder ends up holding exactly one file, the .error file, and no .txt
                // report.
                Assert.Equal(new[] { "dxdiag.error" }, Directory.GetFiles(this.folder).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void WithoutAnEventLogTheBackupEndsWithoutFiles()
        {
            using (var container = Container.Build())
            {
                var backup = Path.Combine(this.folder, "events");
                container.Resolve<IEventLogs>().BackupEventLogsAsync(backup, CancellationToken.None).Wait();
                // GetFiles would throw if the folder were missing, so the backup folder is created
                // even though it stays empty.
                Assert.Empty(Directory.GetFiles(backup));
            }
        }
    }
}
