/*
 * Turns host strings from the injected web services setting into Uri objects, a list of web
 * service hosts plus one SOAP host, reading the setting's Value on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telvonex.Web.WebService;

using Core.Components.Settings;
using Core.Extensions;

namespace Services.Components.TelvonexWebHostAddresses
{
    public class TelvonexWebServiceHostsService : ITelvonexWebServiceHostsService
    {
        private readonly ITelvonexWebServicesSetting telvonexWebServicesSetting;

        public TelvonexWebServiceHostsService(ITelvonexWebServicesSetting telvonexWebServicesSetting)
        {
            this.telvonexWebServicesSetting = telvonexWebServicesSetting;
        }

        public IEnumerable<Uri> GetTelvonexWebServiceHosts()
        {
            // ToList parses every host immediately, so a string that is not an absolute URI makes
            // the Uri constructor throw here rather than later.
            return telvonexWebServicesSetting.Value.TelvonexWebServiceHosts.List.Select(host => new Uri(host)).ToList();
        }

        public Uri GetTelvonexSoapWebServiceHost()
        {
            return new Uri(telvonexWebServicesSetting.Value.TelvonexSoapWebServiceHost);
        }
    }
}
