namespace Tests.Services.Firmware
{
    using System.Linq;
    using System.Text;

    using Autofac;

    using global::Services.Components.InternetAccess.OAuth;

    using Telvonex.Web;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     Starts the cloud stand-in with released firmware of one model and stores a signed-in
    ///     user's token, as the client's sign-in does.
    /// </summary>
    internal static class FirmwareCloud
    {
        public static void Start(IContainer container, string model, params string[] versions)
        {
            var cloud = SimulatedCloud.Add(container.Resolve<ITelvonexWebServiceHostsService>().GetTelvonexWebServiceHosts().First());
            foreach (var version in versions)
            {
                cloud.AddFirmware(model, version, Encoding.ASCII.GetBytes("FIRMWARE " + version + "\n"));
            }

            container.Resolve<ITokenCredentialsService>().StoreCredentials(cloud.AddAccount("ann@example.com", "Ann", "Lee").SignIn());
        }
    }
}
