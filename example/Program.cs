namespace Example
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using Core.Components.IO;
    using Core.Components.Settings;

    using Services.Components.Cameras;
    using Services.Components.InternetAccess.OAuth;
    using Services.Components.LogInLogOut;
    using Services.Components.RecordingExport;
    using Services.Components.RemoteAccess.Acap;

    using Telvonex.Core.DependencyInjection;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Users;
    using Telvonex.Web;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     The example: builds the client's container, makes the given name the current site,
    ///     reads it back through a new container, reads the example's embedded resource and copies
    ///     its file player; then saves a simulated camera in that site, logs in with its password and
    ///     prints the cameras; last it installs and upgrades the remote-access add-on on simulated
    ///     cameras.
    /// </summary>
    internal static class Program
    {
        private const string LogInArgument = "--log-in";
        private const string RemoteAccessArgument = "--remote-access";

        private static void Main(string[] args)
        {
            if (args.Contains(LogInArgument))
            {
                LogIn();
                return;
            }

            if (args.Contains(RemoteAccessArgument))
            {
                InstallRemoteAccess();
                return;
            }

            var siteName = args.Length > 0 ? args[0] : "Example site";

            using (var container = CompositionRoot.Build())
            {
                var currentSite = container.Resolve<ICurrentSettingsGroupSetting>();
                Console.WriteLine("Current site before: '{0}'", currentSite.Value.Name);
                currentSite.Value = new SettingsGroupSerializable { Id = Guid.NewGuid(), Name = siteName };
            }

            using (var container = CompositionRoot.Build())
            {
                var currentSite = container.Resolve<ICurrentSettingsGroupSetting>().Value;
                Console.WriteLine("Current site read by a new container: '{0}' ({1})", currentSite.Name, currentSite.Id);

                using (var reader = new StreamReader(container.Resolve<IAssemblyResourceLoader>().GetResourceStreamFromName("ExampleResource.txt")))
                {
                    Console.WriteLine("Embedded resource: {0}", reader.ReadLine());
                }

                var playerFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(playerFolder);
                var playerExporter = container.Resolve<IFilePlayerExporter>();
                playerExporter.CopyFilePlayerAsync(playerFolder).Wait();
                Console.WriteLine("File player copied: {0}", File.ReadLines(Path.Combine(playerFolder, "TelvonexFilePlayer.exe")).First());
                playerExporter.CleanupDestinationFolder(playerFolder);
                Directory.Delete(playerFolder);
            }

            RunLogInWithoutNetwork();
            InstallRemoteAccess();
        }

        /// <summary>
        ///     Signs in to the cloud stand-in, installs the remote-access add-on (its package is this
        ///     program's embedded resource) on a new simulated camera, which answers the one-time setup
        ///     over TLS at its loopback address, and upgrades an older add-on on a second camera.
        /// </summary>
        private static void InstallRemoteAccess()
        {
            using (var container = CompositionRoot.Build())
            {
                var host = container.Resolve<ITelvonexWebServiceHostsService>().GetTelvonexWebServiceHosts().First();
                container.Resolve<ITokenCredentialsService>().StoreCredentials(SimulatedCloud.Add(host).AddAccount("ann@example.com", "Ann", "Lee").SignIn());

                var camera = AddArmCamera("127.0.0.12", "ACCC8E000012");
                var result = container.Resolve<IAcapInstallService>().InstallConfigureAcapAsync(camera, CancellationToken.None).Result;
                var status = container.Resolve<IAcapStatusService>().GetStatusAsync(camera, CancellationToken.None).Result;
                Console.WriteLine("Remote access on a new camera: {0}, status {1}", result, status);

                var older = AddArmCamera("127.0.0.13", "ACCC8E000013");
                var simulated = SimulatedCameras.Find(CameraConvert.ToVapixDevice(older));
                simulated.InstallApplication(SimulatedCamera.RemoteAccessApplication, "1.0");
                simulated.RunApplication(SimulatedCamera.RemoteAccessApplication, true);
                Console.WriteLine("Remote access 1.0 upgraded: {0}", container.Resolve<IAcapUpgradeService>().UpgradeAcapAsync(older, CancellationToken.None).Result);
            }
        }

        private static Camera AddArmCamera(string address, string serialNumber)
        {
            SimulatedCameras.Add(address, 8080, serialNumber, "TQ-1", "camera-pw").SetParameters(new Dictionary<string, string>
            {
                { Telvonex.Vapix.Parameters.Properties.System.Architecture, "armv7hf" },
                { Telvonex.Vapix.Parameters.Properties.EmbeddedDevelopment.Version, "2.10" }
            });
            return new Camera(CameraId.NewId(), serialNumber, address, 8080, serialNumber, new NetworkCredential("root", "camera-pw"), 0);
        }

        /// <summary>
        ///     A log-in also searches the LAN for cameras, so it runs again in a network namespace of
        ///     its own (unshare, with only loopback up), where the search reaches nothing outside this
        ///     program.
        /// </summary>
        private static void RunLogInWithoutNetwork()
        {
            var arguments = string.Format("--net sh -c 'ip link set lo up && exec \"{0}\" \"{1}\" {2}'", Process.GetCurrentProcess().MainModule.FileName, typeof(Program).Assembly.Location, LogInArgument);
            var start = new ProcessStartInfo("unshare", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            try
            {
                using (var process = Process.Start(start))
                {
                    Console.Write(process.StandardOutput.ReadToEnd());
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        Console.WriteLine("Log-in skipped: {0}", process.StandardError.ReadToEnd().Trim());
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Console.WriteLine("Log-in skipped: unshare: {0}", e.Message);
            }
        }

        private static void LogIn()
        {
            var camera = SimulatedCameras.Add("127.0.0.1", 8080, "ACCC8E000001", "TQ-1", "camera-pw");
            // As installed by the client: its administrator account beside the factory root.
            camera.SetUser(new User("admin", UserGroup.Admin, password: "camera-pw"), false);
            Console.WriteLine("Simulated camera {0} ({1}) at {2}:{3}", camera.SerialNumber, camera.Model, camera.Address, camera.Port);

            using (var container = CompositionRoot.Build())
            {
                container.Resolve<ICameraListSettingService>().AddRange(new[] { new StoredCamera(CameraId.NewId(), "Entrance", camera.Address, camera.Port, camera.SerialNumber, 0) });
                var result = container.Resolve<ILogInService>().LogInAsync("camera-pw", false, CancellationToken.None).Result;
                Console.WriteLine("Log-in with the camera's password: {0}", result);

                foreach (var loggedIn in container.Resolve<ICameraService>().Cameras)
                {
                    Console.WriteLine("Camera: {0} at {1}:{2} ({3}), user {4}", loggedIn.Name, loggedIn.Address, loggedIn.Port, loggedIn.SerialNumber, loggedIn.Credentials.UserName);
                }
            }
        }
    }
}
