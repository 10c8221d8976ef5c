/*
 * Checks IRemoveCameraService on simulated cameras: removal together with the recordings folder on
 * a fake NAS, removal that leaves only unrelated action rules enabled, and false results when the
 * share is missing or the camera cannot be reached. Each case checks both the boolean result and
 * what is left in the camera list, on the NAS and on the simulated device.
 */
namespace Tests.Services.Cameras
{
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.Cameras.Remove;
    using global::Services.Components.NetworkAttachedStorage;
    using global::Services.Components.RecordConfiguration;
    using global::Services.Components.CameraCapabilities;
    using global::Services.Components.Storage;

    using Tests.Core.NetworkAttachedStorage;

    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V1;

    using Xunit;

    public class RemoveCameraServiceTests
    {
        /// <summary>
        /// The credentials every simulated camera in these tests is reached with.
        /// </summary>
        private static readonly NetworkCredential Root = new NetworkCredential("root", "pass");

        [Fact]
        public void ACameraIsRemovedWithItsRecordingsOnTheNas()
        {
            var simulated = TestCameras.AddFactoryCamera(8941, "ACCC41");
            var camera = new Camera(CameraId.NewId(), "Dock", "127.0.0.1", 8941, "ACCC41", Root, 0);
            using (var qnap = new FakeQnap())
            using (var container = Container.BuildWithoutSettings())
            {
                // Preparing the share gives the camera a bound network share, which the removal is
                // expected to unbind.
                container.Resolve<IPrepareStorageService>().PrepareNewNetworkShareAsync("127.0.0.1", 8941, Root, new NetworkShareInfo("NAS", "127.0.0.1", "recordings", "accaccc41", "pw")).Wait();
                container.Resolve<ICameraService>().AddRange(new[] { camera });
                // The recordings folder is named after the serial number, which is the folder the
                // removal must delete.
                qnap.Folders.Add("/recordings/ACCC41");
                // The NAS information carries the admin credentials, the share name and the NAS
                // address that the removal uses to reach the folder.
                var options = new RemoveCameraOptions(false, true, new CameraNasInfo("ACCC41", new NetworkCredential("admin", "secret"), "recordings", "127.0.0.1"));

                Assert.True(container.Resolve<IRemoveCameraService>().RemoveCameraAsync(camera, options, CancellationToken.None).Result);

                Assert.Empty(container.Resolve<ICameraService>().Cameras);
                Assert.DoesNotContain("/recordings/ACCC41", qnap.Folders);
                Assert.False(simulated.GetShares().Single().IsBound);
            }
        }

        [Fact]
        public void ACameraIsRemovedWithItsRecordingsStoppedOrAloneWithoutAShareOrContact()
        {
            var simulated = TestCameras.AddFactoryCamera(8942, "ACCC42");
            var camera = new Camera(CameraId.NewId(), "Pier", "127.0.0.1", 8942, "ACCC42", Root, 0);
            using (var container = Container.BuildWithoutSettings())
            {
                var names = container.Resolve<IRecordActionRuleNameBuilder>();
                // Two rules carry the names the service builds for continuous and motion recording
                // on source 0, while Other has a name it does not build and must stay enabled.
                foreach (var name in new[] { names.GetContinuousActionRuleName(0, false, false), names.GetMotionActionRuleName(0, false, false), "Other" })
                {
                    simulated.AddActionRule(new ActionRule(name, true, new RecordToLocalStorage("record", "resolution=1920x1080", 0, 0, true, "SD_DISK")));
                }

                container.Resolve<ICameraService>().AddRange(new[] { camera });
                // The camera is also registered with the capabilities service, and it is removed
                // from it again at the end.
                container.Resolve<ICapabilitiesService>().AddCameras(new[] { camera });
                var remove = container.Resolve<IRemoveCameraService>();

                // No share was prepared on this device, so this removal fails and the camera stays
                // in the list.
                Assert.False(remove.RemoveCameraAsync(camera, new RemoveCameraOptions(true, true, new CameraNasInfo("ACCC42", true)), CancellationToken.None).Result);
                Assert.Single(container.Resolve<ICameraService>().Cameras);
                var unreachable = new Camera(CameraId.NewId(), "Gone", "127.0.0.1", 8943, "ACCC43", Root, 0);
                // Only port 8942 has a simulated device, so this camera on 8943 cannot be reached
                // and the removal returns false.
                Assert.False(remove.RemoveCameraAsync(unreachable, new RemoveCameraOptions(false, true, new CameraNasInfo("ACCC43", true)), CancellationToken.None).Result);
                // Without NAS information the removal succeeds, and afterwards only the Other rule
                // is still enabled.
                Assert.True(remove.RemoveCameraAsync(camera, new RemoveCameraOptions(true, false, null), CancellationToken.None).Result);

                Assert.Empty(container.Resolve<ICameraService>().Cameras);
                Assert.Equal(new[] { "Other" }, simulated.GetActionRules().Where(r => r.IsEnabled).Select(r => r.Name));
                // The camera is also removed from the capabilities service before the container is
                // disposed.
                container.Resolve<ICapabilitiesService>().RemoveCameras(new[] { camera });
            }
        }
    }
}
