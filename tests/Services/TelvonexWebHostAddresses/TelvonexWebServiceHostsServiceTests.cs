/*
 * Checks that the web service hosts come from a stored application setting. A container built
 * without settings yields one loopback host, and that container then writes a WebServiceHosts
 * value under the setting name. A second container built afterwards must return those hosts and
 * the SOAP host as URIs.
 */
namespace Tests.Services.TelvonexWebHostAddresses
{
    using System;
    using System.Linq;
    using System.Net;

    using Autofac;

    using global::Core.Components.Settings;
    using global::Services.Components.TelvonexWebHostAddresses;

    using Telvonex.Web.WebService;

    using Xunit;

    public class TelvonexWebServiceHostsServiceTests
    {
        [Fact]
        public void TheHostsComeFromTheSettingWhoseDefaultIsThisMachine()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                // Single throws unless exactly one default host comes back, and IPAddress.Parse
                // throws if that host is a name rather than a literal address.
                Assert.True(IPAddress.IsLoopback(IPAddress.Parse(container.Resolve<ITelvonexWebServiceHostsService>().GetTelvonexWebServiceHosts().Single().Host)));
                container.Resolve<IApplicationSettingsRepository>().WriteSetting(
                    "TelvonexWebServicesSetting",
                    new WebServiceHosts { TelvonexWebServiceHosts = new SerializableList<string>(new[] { "https://127.0.0.2:8443/", "https://127.0.0.3/" }), TelvonexSoapWebServiceHost = "https://127.0.0.2/soap" });
            }

            using (var container = Container.Build())
            {
                var hosts = container.Resolve<ITelvonexWebServiceHostsService>();

                // Assert.Equal compares the sequences element by element, so the host with port
                // 8443 must come back first.
                Assert.Equal(new[] { new Uri("https://127.0.0.2:8443/"), new Uri("https://127.0.0.3/") }, hosts.GetTelvonexWebServiceHosts());
                Assert.Equal(new Uri("https://127.0.0.2/soap"), hosts.GetTelvonexSoapWebServiceHost());
            }
        }
    }
}
