/*
 * Reads a camera's external IP address and alternate port from a parameter collection, and reports
 * success only when both values parse. The public method hands each value to its own helper and
 * combines the two results.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using Telvonex.Vapix.Parameters.Network.UPnP;
using SystemParameters = Telvonex.Vapix.Parameters.System;
namespace Services.Components.InternetAccess.Monitoring.Private
{
    internal class CameraParametersParser : ICameraParametersParser
    {
        public bool TryParse(NameValueCollection cameraParameters, out IPAddress externalAddress, out int? externalPort)
        {
            if (cameraParameters == null)
            {
                externalAddress = null;
                externalPort = null;
                return false;
            }
            // Both helpers run before their results are combined, so one out value may be filled
            // even when the method returns false.
            bool hasValidExternalAddress = TryParseExternalAddress(cameraParameters, out externalAddress);
            bool hasValidExternalPort = TryParseExternalPort(cameraParameters, out externalPort);
            return hasValidExternalAddress && hasValidExternalPort;
        }
        private static bool TryParseExternalAddress(NameValueCollection parameters, out IPAddress externalAddress)
        {
            if (!parameters.AllKeys.Contains(NATTraversal.ExternalIPAddress))
            {
                externalAddress = null;
                return false;
            }
            // A key that is present but holds an unparsable value also yields false, and
            // IPAddress.TryParse then leaves externalAddress null.
            return IPAddress.TryParse(parameters[NATTraversal.ExternalIPAddress], out externalAddress);
        }
        private static bool TryParseExternalPort(NameValueCollection parameters, out int? externalPort)
        {
            if (!parameters.AllKeys.Contains(SystemParameters.AlternateBoaPort))
            {
                externalPort = null;
                return false;
            }
            int port;
            // For example, "8080" gives 8080 and true, while "abc" or an empty value gives null
            // and false.
            if (int.TryParse(parameters[SystemParameters.AlternateBoaPort], out port))
            {
                externalPort = port;
                return true;
            }
            externalPort = null;
            return false;
        }
    }
}
