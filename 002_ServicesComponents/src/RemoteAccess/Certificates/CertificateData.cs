/*
 * Holds an application certificate, a concurrent map of device certificates keyed by device serial
 * number, and an optional version. The map must not be null, but the certificate and version may
 * be.
 */
namespace Services.Components.RemoteAccess.Certificates
{
    #region Using Directives

    using System.Collections.Concurrent;
    using System.Security.Cryptography.X509Certificates;

    using Telvonex.Core.Contracts;
    using Telvonex.RemoteAccess.Connection;

    using Core.Components.Device;

    #endregion

    public class CertificateData
    {
        public CertificateData(
            X509Certificate2 applicationCertificate,
            ConcurrentDictionary<DeviceSerialNumber, DeviceCertificate> deviceCertificates,
            long? version)
        {
            Parameter.RequiresNotNull(deviceCertificates, nameof(deviceCertificates));

            this.ApplicationCertificate = applicationCertificate;
            // The caller's dictionary is stored by reference, so entries added or removed
            // elsewhere show up here.
            this.DeviceCertificates = deviceCertificates;
            this.Version = version;
        }

        /// <summary>
        /// Unlike the other two properties, the version stays publicly settable after construction.
        /// </summary>
        public long? Version { get; set; }

        public X509Certificate2 ApplicationCertificate { get; private set; }

        public ConcurrentDictionary<DeviceSerialNumber, DeviceCertificate> DeviceCertificates
        {
            get;
            private set;
        }
    }
}
