/*
 * Tests the email notification services against simulated cameras. One camera is installed, can
 * send mail and reports tampering support. The other lacks the mail action template and tampering
 * support. Tampering and storage disruption rules are added, listed and removed across the
 * registered cameras. Test mails go to a small SMTP responder on loopback, which records each
 * received line so the recipient and subject can be checked.
 */
namespace Tests.Services.EmailNotification
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.CameraCapabilities;
    using global::Services.Components.Cameras;
    using global::Services.Components.EmailNotification;
    using global::Services.Components.EmailNotification.EmailTest;
    using global::Services.Components.InstallCameras;

    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules.Actions.V2;

    using Xunit;

    public class EmailNotificationServiceTests
    {
        [Fact]
        public void TamperingAndDisruptionRulesAreAddedListedAndRemovedOnEveryCamera()
        {
            using (var container = Container.Build())
            {
                var cameras = AddCameras(container, 8861);
                var service = container.Resolve<IEmailNotificationService>();
                var configuration = Configuration("127.0.0.1", 25);

                var tampering = service.AddOrUpdateTamperingRulesAsync(true, configuration, CancellationToken.None).Result;
                var disruption = service.AddOrUpdateStorageDisruptionRulesAsync(true, configuration, CancellationToken.None).Result;
                var listed = service.ListNotificationConfigurationsAsync(CancellationToken.None).Result.ToList();
                var removed = service.RemoveTamperingRulesAsync(CancellationToken.None).Result.Concat(service.RemoveStorageDisruptionRulesAsync(CancellationToken.None).Result);

                // Every result from adding and removing rules must report success.
                Assert.True(tampering.Concat(disruption).Concat(removed).All(r => r.Successful));
                Assert.True(listed[0].IsTamperingEnabled && listed[0].IsStorageDisruptionEnabled);
                Assert.Equal("alarm@example.com", listed[0].EmailNotificationConfiguration.To);
                // The second camera reports no tampering support and no error, so a missing
                // feature is not treated as a failure.
                Assert.False(listed[1].IsTamperingSupported || listed[1].IsTamperingEnabled || listed[1].HasError);
                // After removal, only the recording rules from installation are left on the first
                // camera.
                Assert.Equal(new[] { "ACC_ContinuousRecording", "ACC_MotionRecording" }, SimulatedCameras.Find(ToDevice(cameras[0])).GetActionRules().Select(r => r.Name).Where(n => n.Contains("Recording")).OrderBy(n => n).ToArray());
                // Listed again after removal, the first camera has tampering turned off.
                Assert.False(service.ListNotificationConfigurationsAsync(CancellationToken.None).Result.First().IsTamperingEnabled);
            }
        }

        [Fact]
        public void TheCamerasThatCanMailSendATestMailToTheSmtpServer()
        {
            using (var container = Container.Build())
            using (var server = new SmtpResponder())
            {
                AddCameras(container, 8863);
                // A third camera is registered on a port where this test adds no simulated device,
                // so it cannot be reached.
                container.Resolve<ICameraService>().AddRange(new[] { new Camera(CameraId.NewId(), "Offline", "127.0.0.1", 8865, "ACCEC8865", new NetworkCredential("root", "pass"), 0) });

                // With true, every registered camera is tried. Only the mailing camera succeeds;
                // the one without the mail template and the unreachable one fail.
                var results = container.Resolve<IEmailTestService>().SendTestEmailAsync(true, Configuration("127.0.0.1", server.Port), CancellationToken.None).Result.ToList();
                // With false, a single result comes back, and it succeeds.
                var single = container.Resolve<IEmailTestService>().SendTestEmailAsync(false, Configuration("127.0.0.1", server.Port), CancellationToken.None).Result.Single();

                Assert.Equal(new[] { true, false, false }, results.Select(r => r.Successful).ToArray());
                Assert.True(single.Successful);
                // Distinct drops repeated lines, because both successful sends used the same
                // recipient and subject.
                Assert.Equal(new[] { "RCPT TO:<alarm@example.com>", "Subject: Camera alarm" }, server.Lines.Where(l => l.StartsWith("RCPT") || l.StartsWith("Subject")).Distinct().ToArray());
            }
        }

        /// <summary>An installed camera that mails and records, and one that cannot mail.</summary>
        private static IList<Camera> AddCameras(IContainer container, int port)
        {
            // Each serial number is a prefix plus the port, so different ports give different
            // serials.
            var mailing = TestCameras.AddFactoryCamera(port, "ACCEA" + port);
            mailing.SetParameters(new Dictionary<string, string> { { "Properties.Tampering.Tampering", "yes" } });
            var silent = TestCameras.AddFactoryCamera(port + 1, "ACCEB" + port);
            // Removing the mail action template leaves this camera unable to send mail.
            silent.ActionTemplateIds.Remove(SendImagesFixed.TemplateId);
            silent.SetParameters(new Dictionary<string, string> { { "Properties.Tampering.Tampering", "no" } });
            // The serial numbers are read back from the simulated devices by address and port.
            var cameras = new[] { port, port + 1 }.Select(p => new Camera(CameraId.NewId(), "Camera " + p, "127.0.0.1", p, SimulatedCameras.Find(new VapixDevice("127.0.0.1", p, null)).SerialNumber, new NetworkCredential("root", "pass"), 0)).ToList();
            // Only the first camera gets profiles and recording rules installed on its SD card.
            container.Resolve<IStreamProfileActionRuleInstallation>().InstallAsync(CameraConvert.ToVapixCamera(cameras[0], false, false), SimulatedCamera.SdCardDiskId).Wait();
            container.Resolve<ICameraService>().AddRange(cameras);
            container.Resolve<ICapabilitiesService>().AddCameras(cameras);
            return cameras;
        }

        private static VapixDevice ToDevice(Camera camera)
        {
            return new VapixDevice(camera.Address, camera.Port, camera.Credentials);
        }

        private static EmailNotificationConfiguration Configuration(string host, int port)
        {
            // Only the host and port change between calls. The sender, recipient, subject and
            // other fields stay fixed, so the responder's lines can be matched.
            return new EmailNotificationConfiguration("camera@example.com", "mailpw", "alarm@example.com", "Camera alarm", "Look at the camera", "camera", null, port, host, null, 0, null, "none", false);
        }

        /// <summary>An SMTP server on loopback that accepts every mail and keeps the lines it was sent.</summary>
        private sealed class SmtpResponder : System.IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which the Port property reads back after
            /// Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly List<string> lines = new List<string>();

            public SmtpResponder()
            {
                this.listener.Start();
                // Serving runs in the background and handles one client at a time until Dispose
                // stops the listener.
                Task.Run(() => this.ServeAsync());
            }

            public int Port
            {
                get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
            }

            public IList<string> Lines
            {
                // Returns a copy taken under the lock, because the serving task keeps adding
                // lines.
                get { lock (this.lines) { return this.lines.ToList(); } }
            }

            public void Dispose()
            {
                this.listener.Stop();
            }

            private async Task ServeAsync()
            {
                try
                {
                    while (true)
                    {
                        using (var client = await this.listener.AcceptTcpClientAsync())
                        using (var reader = new StreamReader(client.GetStream()))
                        using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
                        {
                            // The greeting is sent first, because SMTP clients wait for it before
                            // sending their first command.
                            writer.WriteLine("220 loopback");
                            string line;
                            var inData = false;
                            while ((line = reader.ReadLine()) != null)
                            {
                                lock (this.lines)
                                {
                                    this.lines.Add(line);
                                }

                                // In data mode every line belongs to the message body until a lone
                                // dot ends it; the mail is then accepted and command mode resumes.
                                if (inData)
                                {
                                    inData = line != ".";
                                    if (!inData)
                                    {
                                        writer.WriteLine("250 queued");
                                    }
                                }
                                else if (line == "DATA")
                                {
                                    inData = true;
                                    writer.WriteLine("354 go on");
                                }
                                else
                                {
                                    // Every other command is accepted. QUIT gets the closing
                                    // reply, and the loop ends when the client closes and ReadLine
                                    // returns null.
                                    writer.WriteLine(line == "QUIT" ? "221 bye" : "250 ok");
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e) when (e is SocketException || e is System.ObjectDisposedException || e is IOException)
                {
                }
            }
        }
    }
}
