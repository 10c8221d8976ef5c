namespace Tests.Services.Firmware
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Firmware;
    using global::Services.Components.SetupParameters;

    using Xunit;

    public class FirmwareListServiceTests
    {
        [Fact]
        public async Task OnlyCamerasOlderThanTheNewestReleaseOfTheirModelAreUpdateableAndNothingWithoutSignIn()
        {
            // Only the first camera is a P3265 older than 10.2.0. The second already runs 10.2.0,
            // the M1065 has no release in the cloud, and the last has a version text that is not a
            // number.
            var cameras = new[]
            {
                new WizardCamera("127.0.0.1", 9701, "P3265", "9.80.1"),
                new WizardCamera("127.0.0.1", 9702, "P3265", "10.2.0"),
                new WizardCamera("127.0.0.1", 9703, "M1065", "9.80.1"),
                new WizardCamera("127.0.0.1", 9704, "P3265", "custom build")
            };
            using (var container = Container.BuildWithoutSettings())
            {
                var service = container.Resolve<IFirmwareListService>();
                // No token is stored yet, so nothing is offered.
                Assert.Empty(await service.GetUpdateableProductsAsync(cameras, CancellationToken.None));
                FirmwareCloud.Start(container, "P3265", "10.2.0", "9.80.1");

                var products = (await service.GetUpdateableProductsAsync(cameras, CancellationToken.None)).ToList();

                Assert.Equal(new[] { "P3265" }, products.Select(p => p.Name));
                // The product carries both released versions, not only the newest one.
                Assert.Equal(new[] { "10.2.0", "9.80.1" }, products[0].FirmwareList.Select(f => f.Version.ToString()));
            }
        }
    }
}
