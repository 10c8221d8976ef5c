/*
 * Converts certificate data to and from the JSON string kept in remote storage, passing the
 * version through unchanged in both directions. Loading deserializes an ExportedCertificateData,
 * rebuilds the application certificate from base64 PFX bytes and maps each device entry into a
 * concurrent dictionary. Saving does the reverse. The same password constant protects the export
 * and the first import attempt, and an empty-password import is the fallback. Cryptographic and
 * JSON failures are logged and reach callers as CertificateException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.RemoteAccess.Connection;
using Telvonex.Web.Data;
using Core.Components.Device;
using Newtonsoft.Json;

namespace Services.Components.RemoteAccess.Certificates.Private
{
    internal class CertificateDataConverter : ICertificateDataConverter
    {
        /// <summary>
        /// Export and the first import attempt must use the same value. If it changes, earlier
        /// stored data falls through to the empty-password attempt.
        /// </summary>
        private const string ExportedCertificatePassword = "EXPORT_PASSWORD_PLACEHOLDER";

        public CertificateData ConvertToCertificateData(RemoteData certificatesData)
        {
            Parameter.RequiresNotNull(certificatesData);
            // Empty or whitespace data gives a result with a null application certificate and no
            // devices, but the incoming version is kept.
            if (String.IsNullOrWhiteSpace(certificatesData.Data))
            {
                return new CertificateData(null, new ConcurrentDictionary<DeviceSerialNumber, DeviceCertificate>(), certificatesData.Version);
            }
            try
            {
                var certificate = JsonConvert.DeserializeObject<ExportedCertificateData>(certificatesData.Data);
                return CreateCertificateData(certificate, certificatesData.Version);
            }
            catch (CryptographicException ex)
            {
                // A CryptographicException arrives here when neither import attempt in
                // RestoreApplicationCertificate succeeds.
                Log.Warn("Could not convert remote storage data to certificate (maybe incorrect password). {0}", ex);
                throw new CertificateException("Could not convert remote storage data to certificate.", ex);
            }
            catch (JsonException ex)
            {
                Log.Warn("Could not convert remote storage data to certificate. {0}", ex);
                throw new CertificateException("Could not convert remote storage data to certificate.", ex);
            }
        }

        public RemoteData ConvertToRemoteData(CertificateData certificateData)
        {
            Parameter.RequiresNotNull(certificateData);
            try
            {
                // Serialize can throw CertificateConversionException from GetBytes, which is
                // caught below and rethrown as CertificateException.
                return new RemoteData(Serialize(certificateData), certificateData.Version);
            }
            catch (CertificateConversionException ex)
            {
                Log.Warn("Could not convert certificate to remote storage data. {0}", ex);
                throw new CertificateException("Could not convert certificate to remote storage data.", ex);
            }
            catch (JsonException ex)
            {
                Log.Warn("Could not convert certificate to remote storage data. {0}", ex);
                throw new CertificateException("Could not convert certificate to remote storage data.", ex);
            }
        }

        private static CertificateData CreateCertificateData(ExportedCertificateData certificate, long? version)
        {
            // This mirrors ExportCertificates. Each stored key string becomes a
            // DeviceSerialNumber, and each stored fingerprint string becomes a DeviceCertificate.
            return new CertificateData(RestoreApplicationCertificate(certificate),
                                       new ConcurrentDictionary<DeviceSerialNumber, DeviceCertificate>(
                                           certificate.DeviceCertificates.Select(pair =>
                                               new KeyValuePair<DeviceSerialNumber, DeviceCertificate>(
                                                   new DeviceSerialNumber(pair.Key),
                                                   new DeviceCertificate(pair.Value)))), version);
        }

        private static X509Certificate2 RestoreApplicationCertificate(ExportedCertificateData certificate)
        {
            try
            {
                // Exportable is set so that GetBytes can export this certificate again on the next
                // save.
                return new X509Certificate2(Convert.FromBase64String(certificate.ApplicationCertificate),
                                            ExportedCertificatePassword, X509KeyStorageFlags.Exportable);
            }
            catch (CryptographicException) // try old storage format
            {
                // If this attempt also throws CryptographicException, it propagates to the catch
                // in ConvertToCertificateData.
                return new X509Certificate2(Convert.FromBase64String(certificate.ApplicationCertificate),
                                            String.Empty,
                                            X509KeyStorageFlags.Exportable);
            }
        }

        private static string Serialize(CertificateData certificateData)
        {
            return JsonConvert.SerializeObject(ExportCertificates(certificateData));
        }

        private static ExportedCertificateData ExportCertificates(CertificateData certificateData)
        {
            // Only the fingerprint of each device certificate is persisted, keyed by the serial
            // number's ToString(). The application certificate is kept whole as password-protected
            // PFX.
            return new ExportedCertificateData(
                Convert.ToBase64String(GetBytes(certificateData.ApplicationCertificate)),
                certificateData.DeviceCertificates.ToDictionary(x => x.Key.ToString(), x => x.Value.Fingerprint));
        }

        private static byte[] GetBytes(X509Certificate certificate)
        {
            try
            {
                // Export failures are logged and rethrown as CertificateConversionException, the
                // type ConvertToRemoteData catches.
                return certificate.Export(X509ContentType.Pfx, ExportedCertificatePassword);
            }
            catch (CryptographicException ex)
            {
                Log.Warn("Unable to export certificate. {0}", ex);
                throw new CertificateConversionException("Could not export certificate", ex);
            }
        }
    }
}
