/*
 * Exercises the cloud's dynamic DNS and the camera's name service and NAT traversal against
 * simulated cameras behind simulated UPnP routers. ConnectToRouter leaves both switches off, so a
 * camera resolves without an external address until both are turned on through ITelvonexNSService
 * and IGatewayService. The first test walks a camera through registration, switching on, resolving
 * to its router and switching off, and then tries an unknown token. The second checks which
 * account switches the name service when the stored user is an administrator or is missing on the
 * camera.
 */
namespace Tests.Services.InternetAccess
{
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.InternetAccess;
    using global::Services.Components.InternetAccess.Private;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Users;
    using Telvonex.Web;
    using Telvonex.Web.OAuth;

    using Xunit;

    public class DynamicDnsServiceTests
    {
        /// <summary>
        ///     The camera's own user is no administrator, so its name service is switched with the
        ///     root user and the same password.
        /// </summary>
        [Fact]
        public async Task ARegisteredCameraResolvesToItsRouterOnceItsNameServiceAndNatTraversalAreOn()
        {
            var simulated = SimulatedCameras.Add("127.0.0.1", 8501, "ACCC51", "P1448", "pw");
            simulated.SetUser(new User("operator", UserGroup.Viewer, password: "pw"), false);
            simulated.ConnectToRouter("203.0.113.51", 40051);
            var camera = new Camera(CameraId.NewId(), "Gate", "127.0.0.1", 8501, "ACCC51", new NetworkCredential("operator", "pw"), 0);
            using (var container = Container.BuildWithoutSettings())
            {
                var token = Cloud.SignIn(container);
                var dns = container.Resolve<IDynamicDnsService>();
                var nameService = container.Resolve<ITelvonexNSService>();
                var gateway = container.Resolve<IGatewayService>();

                // An unregistered serial resolves to null; once registered, it resolves to an
                // entry whose external address stays null while the name service is off.
                Assert.Null(await dns.ResolveCameraAsync("ACCC51", token));
                await dns.RegisterCameraAsync("ACCC51", token, CancellationToken.None);
                Assert.Null((await dns.ResolveCameraAsync("ACCC51", token)).ExternalIp);

                await nameService.EnableTelvonexNSAsync(camera);
                await gateway.EnableNATTraversalAsync(camera);
                var resolved = await dns.ResolveCameraAsync("ACCC51", token);

                Assert.True(await nameService.IsTelvonexNSEnabledAsync(camera) && await gateway.IsNATEnabledAsync(camera));
                // The external address and port come from the router, while the local port is
                // still the camera's own 8501.
                Assert.Equal(IPAddress.Parse("203.0.113.51"), resolved.ExternalIp);
                Assert.Equal(40051, resolved.ExternalPort);
                Assert.Equal(8501, resolved.LocalPort);

                await nameService.DisableTelvonexNSAsync(camera);
                await gateway.DisableNATTraversalAsync(camera);

                Assert.False(await nameService.IsTelvonexNSEnabledAsync(camera) || await gateway.IsNATEnabledAsync(camera));
                Assert.Null((await dns.ResolveCameraAsync("ACCC51", token)).ExternalIp);
                // A token whose identifier is "unknown" but whose secret and client are valid is
                // refused with InvalidCredentialsWebException rather than giving null.
                await Assert.ThrowsAsync<InvalidCredentialsWebException>(() => dns.ResolveCameraAsync("ACCC51", new TokenCredentials("unknown", token.Secret, token.Client)));
            }
        }

        /// <summary>
        ///     The camera's own administrator switches its name service directly; a stored user the
        ///     camera no longer has gives way to root, which then also marks it on.
        /// </summary>
        [Fact]
        public async Task TheNameServiceIsMarkedOnWhicheverAccountRegistersIt()
        {
            var own = SimulatedCameras.Add("127.0.0.1", 8502, "ACCC52", "P1448", "pw");
            own.SetUser(new User("admin", UserGroup.Admin, password: "pw"), false);
            own.ConnectToRouter("203.0.113.52", 40052);
            // No SetUser call here, so ACCC53 has no admin account matching the stored credentials
            // of goneCamera below.
            SimulatedCameras.Add("127.0.0.1", 8503, "ACCC53", "P1448", "pw").ConnectToRouter("203.0.113.53", 40053);
            using (var container = Container.BuildWithoutSettings())
            {
                var nameService = container.Resolve<ITelvonexNSService>();
                var ownCamera = new Camera(CameraId.NewId(), "Own", "127.0.0.1", 8502, "ACCC52", new NetworkCredential("admin", "pw"), 0);
                var goneCamera = new Camera(CameraId.NewId(), "Gone", "127.0.0.1", 8503, "ACCC53", new NetworkCredential("admin", "pw"), 0);
                // Reads the same camera as root, so the checks see what the fallback wrote,
                // independent of the stored admin account.
                var asRoot = new Camera(CameraId.NewId(), "Gone", "127.0.0.1", 8503, "ACCC53", new NetworkCredential("root", "pw"), 0);
                await nameService.EnableTelvonexNSAsync(ownCamera);
                await nameService.EnableTelvonexNSAsync(goneCamera);

                Assert.True(await nameService.IsTelvonexNSEnabledAsync(ownCamera) && await nameService.IsTelvonexNSEnabledAsync(asRoot));
                await nameService.DisableTelvonexNSAsync(goneCamera);
                // Switching off through goneCamera also goes through root, as the root view reads
                // off afterwards.
                Assert.False(await nameService.IsTelvonexNSEnabledAsync(asRoot));
            }
        }
    }
}
