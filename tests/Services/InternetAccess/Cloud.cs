namespace Tests.Services.InternetAccess
{
    using System.Linq;

    using Autofac;

    using global::Services.Components.InternetAccess.OAuth;

    using Telvonex.Web;
    using Telvonex.Web.OAuth;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     Starts the cloud stand-in at the host the container's setting names (this machine).
    /// </summary>
    internal static class Cloud
    {
        public static CloudAccount Start(IContainer container)
        {
            var host = container.Resolve<ITelvonexWebServiceHostsService>().GetTelvonexWebServiceHosts().First();
            return SimulatedCloud.Add(host).AddAccount("ann@example.com", "Ann", "Lee");
        }

        /// <summary>Starts the cloud and stores a new user's token, as the client's sign-in does.</summary>
        public static TokenCredentials SignIn(IContainer container)
        {
            var token = Start(container).SignIn();
            container.Resolve<ITokenCredentialsService>().StoreCredentials(token);
            return token;
        }
    }
}
