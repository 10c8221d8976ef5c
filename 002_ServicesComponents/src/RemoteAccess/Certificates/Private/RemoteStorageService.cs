/*
 * Reads and writes certificate data in a remote store, checking token credentials before every
 * remote call. A save uploads the data and returns it stamped with the version the store returns.
 * On a StaleDataException it re-reads the upstream data, applies the local device certificates
 * over it and tries again. This repeats until an upload succeeds, the caller cancels or the upload
 * timeout expires. Remote web failures are wrapped in CertificateException.
 */
namespace Services.Components.RemoteAccess.Certificates.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Services;
    using Telvonex.Web;

    using Core.Components.Device;

    using Services.Components.InternetAccess.OAuth;
    using Services.Components.RemoteAccess.Private;
    using Services.Extensions;

    internal class RemoteStorageService : IRemoteStorageService
    {
        private readonly ICertificateDataConverter dataConverter;
        private readonly Telvonex.Web.Data.IRemoteStorageService remoteStorageService;
        private readonly ITokenCredentialsService tokenCredentialsService;
        /// <summary>
        /// Supplies the time limit for the whole save, including all conflict retries, not for each
        /// single upload.
        /// </summary>
        private readonly IRemoteStorageDataUploadTimeoutProvider remoteStorageDataUploadTimeoutProvider;

        public RemoteStorageService(
            ICertificateDataConverter dataConverter,
            Telvonex.Web.Data.IRemoteStorageService remoteStorageService,
            ITokenCredentialsService tokenCredentialsService,
            IRemoteStorageDataUploadTimeoutProvider remoteStorageDataUploadTimeoutProvider)
        {
            this.dataConverter = dataConverter;
            this.remoteStorageService = remoteStorageService;
            this.tokenCredentialsService = tokenCredentialsService;
            this.remoteStorageDataUploadTimeoutProvider = remoteStorageDataUploadTimeoutProvider;
        }

        /// <summary>
        /// Throws MissingCredentialsException when no credentials are present and
        /// CertificateException when the remote read fails.
        /// </summary>
        public async Task<CertificateData> GetStoredCertificatesAsync(CancellationToken ct)
        {
            return await this.GetCertificateDataAsync(ct);
        }

        public async Task<CertificateData> SaveCertificatesAsync(CertificateData certificateData, CancellationToken ct)
        {
            Parameter.RequiresNotNull(certificateData);

            Log.Info("Store certificate data in remote storage.");

            // The timeout source and the caller's token are linked, so either one cancels the
            // upload, the merge read and the loop.
            using (var cancellationTokenSource = new CancellationTokenSource(this.remoteStorageDataUploadTimeoutProvider.Timeout))
            using (var combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationTokenSource.Token, ct))
            {
                try
                {
                    var upstreamCertificateData = certificateData;
                    // Each pass uploads the current candidate. After a conflict the candidate
                    // becomes the merged upstream data, so the next attempt uses the version just
                    // read.
                    while (!combinedCancellationTokenSource.IsCancellationRequested)
                    {
                        try
                        {
                            return await this.SaveCertificateDataAsync(upstreamCertificateData, combinedCancellationTokenSource.Token);
                        }
                        catch (StaleDataException e)
                        {
                            // CertificateData has changed in remote storage since we last read it, merging and trying again
                            Log.Info("Remote storage data identification conflict.", e);
                        }
                        catch (TelvonexWebException e)
                        {
                            // Web failures are not retried; only version conflicts lead to another
                            // pass.
                            Log.Warn("Could not save certificates to internet storage.", e);
                            throw new CertificateException("Could not save certificates to internet storage.", e);
                        }

                        // A missing-credentials failure here is not caught by the loop and ends
                        // the save.
                        upstreamCertificateData = await this.MergeDeviceCertificatesAsync(upstreamCertificateData, combinedCancellationTokenSource.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Separates the two cancellation sources. If the caller's token fired, the
                    // cancellation propagates unchanged; otherwise the linked timeout caused it
                    // and it is reported as a timeout.
                    if (ct.IsCancellationRequested)
                    {
                        throw;
                    }

                    throw new CertificateException("Could not save certificate data. Request timed out.");
                }
            }

            // Reached when the loop condition sees cancellation between passes without any
            // operation having thrown.
            throw new CertificateException("Could not save certificate data");
        }

        /// <summary>
        /// Only the device certificates of the local data survive the merge. The application
        /// certificate and version come from the freshly read upstream data.
        /// </summary>
        private async Task<CertificateData> MergeDeviceCertificatesAsync(CertificateData localCertificateData, CancellationToken ct)
        {
            Parameter.RequiresNotNull(localCertificateData);
            try
            {
                var upstreamCertificateData = await this.GetCertificateDataAsync(ct);

                foreach (var localCertificate in localCertificateData.DeviceCertificates)
                {
                    // Each local device certificate is applied to the upstream set under the same
                    // key.
                    upstreamCertificateData.DeviceCertificates.AddOrUpdate(localCertificate.Key, localCertificate.Value);
                }

                return upstreamCertificateData;
            }
            catch (MissingCredentialsException e)
            {
                // The exception is logged and rethrown unchanged, so the caller sees the original
                // type.
                Log.Warn("Could not merge certificates. {0}", e);
                throw;
            }
        }

        private async Task<CertificateData> GetCertificateDataAsync(CancellationToken ct)
        {
            try
            {
                if (!this.tokenCredentialsService.HasCredentials)
                {
                    throw new MissingCredentialsException("Credentials could not be found");
                }

                // The read is cancellable through the token the caller passes in, which during a
                // save is the linked timeout token.
                var data = await this.remoteStorageService.GetDataAsync(
                    this.tokenCredentialsService.GetCredentials(),
                    ct);
                return this.dataConverter.ConvertToCertificateData(data);
            }
            catch (TelvonexWebException e)
            {
                Log.Warn("Could not get certificates from internet storage. {0}", e);
                throw new CertificateException("Could not get certificates from internet storage.", e);
            }
        }

        private async Task<CertificateData> SaveCertificateDataAsync(CertificateData certificateData, CancellationToken ct)
        {
            // The data is converted before the credential check, so a conversion failure is raised
            // even when credentials are missing.
            var data = this.dataConverter.ConvertToRemoteData(certificateData);
            if (!this.tokenCredentialsService.HasCredentials)
            {
                Log.Warn("Credentials could not be found");
                throw new MissingCredentialsException("Credentials could not be found");
            }

            // Any StaleDataException from this upload passes straight up to the retry loop in
            // SaveCertificatesAsync.
            var newVersion = await this.remoteStorageService.SaveDataAsync(
                data,
                this.tokenCredentialsService.GetCredentials(),
                ct);

            // The certificates are kept as given and only the version is replaced, so a later save
            // sends the version the store just assigned.
            return new CertificateData(certificateData.ApplicationCertificate, certificateData.DeviceCertificates, newVersion);
        }
    }
}
