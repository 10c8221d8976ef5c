// Stand-in for the camera's server report: the text a camera gives about itself, made here from the
// simulated camera's parameters, users and applications.
namespace Telvonex.Vapix
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;

    using Telvonex.Vapix.Users;

    public partial class SimulatedCamera
    {
        /// <summary>Makes the server report; only an administrator may ask for it.</summary>
        public string CreateServerReport(NetworkCredential credentials)
        {
            if (this.Authenticate(credentials).Group != UserGroup.Admin)
            {
                throw new InvalidCredentialsException(this.SerialNumber, "Administrator rights needed");
            }

            lock (this.syncRoot)
            {
                var report = new StringBuilder();
                report.AppendFormat(CultureInfo.InvariantCulture, "----- Server Report: {0} {1} at {2}:{3}, {4:u} -----\n", this.Model, this.SerialNumber, this.Address, this.Port, DateTime.UtcNow);
                report.Append("----- Parameters -----\n");
                foreach (var parameter in this.parameters.OrderBy(p => p.Key, StringComparer.Ordinal))
                {
                    report.AppendFormat(CultureInfo.InvariantCulture, "root.{0}={1}\n", parameter.Key, parameter.Value);
                }

                report.Append("----- Users -----\n");
                foreach (var user in this.users)
                {
                    report.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}{2}\n", user.Name, user.Group, user.HasPtzPrivileges ? ", PTZ" : string.Empty);
                }

                report.Append("----- Applications -----\n");
                foreach (var application in this.applicationConfigurations.Keys)
                {
                    report.Append(application).Append('\n');
                }

                return report.ToString();
            }
        }
    }
}
