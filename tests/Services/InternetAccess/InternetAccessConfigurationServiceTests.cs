namespace Tests.Services.InternetAccess
{
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.InternetAccess;

    using Telvonex.Vapix;

    using Xunit;

    public class InternetAccessConfigurationServiceTests
    {
        /// <summary>
        ///     Enabling turns on the name service and NAT traversal and registers the camera; the
        ///     monitoring then finds it at its router's address in the dynamic DNS.
        /// </summary>
        [Fact]
        public async Task EnablingIsVerifiedThroughTheDynamicDnsAndDisablingAndTheCheckAreTold()
        {
            // The router gives the camera a public address and port, which the dynamic DNS is
            // expected to report.
            SimulatedCameras.Add("127.0.0.1", 8511, "ACCC52", "P1448", "pw").ConnectToRouter("203.0.113.52", 40052);
            var camera = new Camera(CameraId.NewId(), "Gate", "127.0.0.1", 8511, "ACCC52", new NetworkCredential("root", "pw"), 0);
            using (var container = Container.BuildWithoutSettings())
            {
                var token = Cloud.SignIn(container);
                var observer = new Observer();
                container.Resolve<IInternetCameraStatusService>().RegisterObserver(observer);
                var configuration = container.Resolve<IInternetAccessConfigurationService>();

                await configuration.EnableInternetCameraAccessAsync(camera, token, CancellationToken.None);
                var watch = Stopwatch.StartNew();
                // Verification arrives later from monitoring, not from the enable call. The loop
                // polls every 100 ms for up to 15 s, and if that runs out the final assertion
                // fails.
                while (!observer.States.Contains(SiteCameraState.Verified) && watch.Elapsed.TotalSeconds < 15)
                {
                    await Task.Delay(100);
                }

                // The trailing space means more states follow; their exact sequence is checked
                // only at the end.
                Assert.StartsWith("Enabling CameraParametersEnabled ", observer.Told);

                await configuration.DisableInternetCameraAccessAsync(camera, CancellationToken.None);
                await configuration.StartCameraEnabledCheckAsync(camera, CancellationToken.None);

                // After verification, disabling gives two states and the check gives two more,
                // ending at Disabled.
                Assert.EndsWith("Verified Disabling Disabled CheckingCameraParameters Disabled", observer.Told);
            }
        }

        [Fact]
        public async Task AnAbsentCameraIsToldAsNoContact()
        {
            // No simulated camera listens on port 8512.
            var camera = new Camera(CameraId.NewId(), "Gone", "127.0.0.1", 8512, "ACCC53", new NetworkCredential("root", "pw"), 0);
            using (var container = Container.BuildWithoutSettings())
            {
                var observer = new Observer();
                container.Resolve<IInternetCameraStatusService>().RegisterObserver(observer);

                await container.Resolve<IInternetAccessConfigurationService>().StartCameraEnabledCheckAsync(camera, CancellationToken.None);

                // The check reports exactly two states, the second being NoContact.
                Assert.Equal("CheckingCameraParameters NoContact", observer.Told);
            }
        }

        private class Observer : IInternetAccessStatusObserver
        {
            /// <summary>
            /// A concurrent queue keeps the arrival order and lets updates come from another thread
            /// while the test reads.
            /// </summary>
            private readonly ConcurrentQueue<SiteCameraState> states = new ConcurrentQueue<SiteCameraState>();

            public System.Collections.Generic.List<SiteCameraState> States
            {
                // Returns a copy, so polling never sees the queue change under it.
                get { return this.states.ToList(); }
            }

            public string Told
            {
                // Joins the state names with single spaces, in the form the assertions compare
                // against.
                get { return string.Join(" ", this.states); }
            }

            public void StatusUpdated(InternetAccessCameraState cameraState)
            {
                this.states.Enqueue(cameraState.State);
            }
        }
    }
}
