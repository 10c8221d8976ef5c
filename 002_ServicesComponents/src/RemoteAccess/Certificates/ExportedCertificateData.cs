/*
 * Carries an application certificate and a string-to-string map of device certificates, both as
 * strings. Both are required to be non-null.
 */
namespace Services.Components.RemoteAccess.Certificates
{
    #region Using Directives

    using System.Collections.Generic;

    using Telvonex.Core.Contracts;

    #endregion

    public class ExportedCertificateData
    {
        public ExportedCertificateData(string applicationCertificate, IDictionary<string, string> deviceCertificates)
        {
            Parameter.RequiresNotNull(applicationCertificate, nameof(applicationCertificate));
            // Only the map itself is checked; null keys or values inside it are not.
            Parameter.RequiresNotNull(deviceCertificates, nameof(deviceCertificates));

            this.ApplicationCertificate = applicationCertificate;
            // Stored as given, not copied, so later changes to the caller's dictionary show up
            // here.
            this.DeviceCertificates = deviceCertificates;
        }

        public string ApplicationCertificate { get; private set; }

        public IDictionary<string, string> DeviceCertificates { get; private set; }
    }
}
