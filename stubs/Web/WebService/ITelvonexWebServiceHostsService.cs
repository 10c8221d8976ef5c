// Stand-in for the cloud SDK's host lookup (Telvonex.Web.WebService): the SDK asks the application
// which hosts its cloud calls go to; the application answers from a setting.
namespace Telvonex.Web.WebService
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     The hosts of the cloud's web services.
    /// </summary>
    public interface ITelvonexWebServiceHostsService
    {
        /// <summary>Gives the hosts of the REST web services.</summary>
        IEnumerable<Uri> GetTelvonexWebServiceHosts();

        /// <summary>Gives the host of the SOAP web service.</summary>
        Uri GetTelvonexSoapWebServiceHost();
    }
}
