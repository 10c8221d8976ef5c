/*
 * Uploads the Remote Access application package from an embedded resource to a device, and can
 * also remove it. Both upload methods get the package through GetRemoteAccessApplicationStream,
 * which picks the resource by the file name the given characteristics supply. UploadStartAsync
 * starts the application only after a successful upload and turns each failure into an AcapStatus.
 * UploadRemotelyAsync performs the same upload but returns nothing and logs failures only at debug
 * level. Exceptions other than the caught kinds, such as cancellation, propagate to the caller.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Applications;
using Core.Components.IO;

namespace Services.Components.RemoteAccess.Acap.Private
{
    internal class AcapUploadRemoveService : IAcapUploadRemoveService
    {
        #region Fields

        private readonly IApplicationClient applicationClient;
        private readonly IAssemblyResourceLoader assemblyResourceLoader;
        /// <summary>
        /// Used only by UploadStartAsync, and only after the upload reports success.
        /// </summary>
        private readonly IAcapStartStopService acapStartStopService;

        #endregion

        #region Initialization

        public AcapUploadRemoveService(IApplicationClient applicationClient, IAssemblyResourceLoader assemblyResourceLoader, 
                                       IAcapStartStopService acapStartStopService)
        {
            this.applicationClient = applicationClient;
            this.assemblyResourceLoader = assemblyResourceLoader;
            this.acapStartStopService = acapStartStopService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The returned status comes from the start call when the upload succeeds; a non-success
        /// upload result gives Error, and each caught exception kind maps to its own status.
        /// </summary>
        public async Task<AcapStatus> UploadStartAsync(VapixDevice device, AcapCharacteristics characteristics, CancellationToken ct)
        {
            try
            {
                // The using block encloses the start call as well, so the resource stream is
                // disposed only after StartAsync completes or throws.
                using (Stream stream = GetRemoteAccessApplicationStream(device, characteristics))
                {
                    var result = await applicationClient.UploadApplicationAsync(device, stream, ct);
                    if (result == ApplicationUploadResult.Success)
                    {
                        return await acapStartStopService.StartAsync(device, ct);
                    }

                    return AcapStatus.Error;
                }
            }
            catch (NoContactException e)
            {
                Log.Warn("Could not contact device. Uploading of the Remote Access ACAP failed: {0}", e);
                return AcapStatus.NoContact;
            }
            catch (InvalidCredentialsException e)
            {
                Log.Warn("Failed to upload the Remote Access ACAP: {0}", e);
                return AcapStatus.InvalidCredentials;
            }
            catch (VapixProtocolException e)
            {
                Log.Warn("Failed to upload the Remote Access ACAP: {0}", e);
                return AcapStatus.Error;
            }
            catch (AcapFileException e)
            {
                // AcapFileException comes from GetRemoteAccessApplicationStream when the resource
                // could not be resolved, so no upload was attempted.
                Log.Warn("Remote Access ACAP file not found: {0}, {1}", e, device);
                return AcapStatus.Error;
            }
        }

        /// <summary>
        /// Callers get no result, so success and each caught failure look the same to them; the
        /// upload result is not checked and the application is not started here.
        /// </summary>
        public async Task UploadRemotelyAsync(VapixDevice device, AcapCharacteristics characteristics, CancellationToken ct)
        {
            try
            {
                using (Stream stream = GetRemoteAccessApplicationStream(device, characteristics))
                {
                    await applicationClient.UploadApplicationAsync(device, stream, ct);
                }
            }
            catch (NoContactException e)
            {
                // Expected due to disconnection of the remote connection
                Log.Debug("Most likely expected exception due to disconnection of the remote connection {0}. {1}", e, device);
            }
            catch (InvalidCredentialsException e)
            {
                Log.Debug("Failed to upload the Remote Access ACAP: {0}. {1}", e, device);
            }
            catch (VapixProtocolException e)
            {
                Log.Debug("Failed to upload the Remote Access ACAP: {0}. {1}", e, device);
            }
            catch (AcapFileException e)
            {
                Log.Debug("Remote Access ACAP file not found: {0}, {1}", e, device);
            }
        }

        /// <summary>
        /// NotRunning means the removal succeeded; any other control result is reported as Error.
        /// </summary>
        public async Task<AcapStatus> RemoveAsync(VapixDevice device, CancellationToken ct)
        {
            try
            {
                // The application is removed by a fixed name, independent of the device's
                // characteristics.
                var result = await applicationClient.RemoveApplicationAsync(device, "RemoteAccess", ct);
                return result == ApplicationControlResult.Success ? AcapStatus.NotRunning : AcapStatus.Error;
            }
            catch (NoContactException e)
            {
                Log.Warn("Could not contact device. Removing the Remote Access ACAP failed: {0}", e);
                return AcapStatus.NoContact;
            }
            catch (InvalidCredentialsException e)
            {
                Log.Warn("Failed to remove the Remote Access ACAP: {0}", e);
                return AcapStatus.InvalidCredentials;
            }
            catch (VapixProtocolException e)
            {
                Log.Warn("Failed to remove the Remote Access ACAP: {0}", e);
                return AcapStatus.Error;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Turns an InvalidOperationException or NotSupportedException from resolving the file name
        /// or loading the resource into an AcapFileException, which the upload methods catch.
        /// </summary>
        private Stream GetRemoteAccessApplicationStream(VapixDevice device, AcapCharacteristics characteristics)
        {
            try
            {
                return assemblyResourceLoader.GetResourceStreamFromName(characteristics.GetRemoteAccessFileName());
            }
            catch (InvalidOperationException e)
            {
                Log.Warn("Remote Access ACAP file not found. {0}", e);
            }
            catch (NotSupportedException e)
            {
                Log.Warn("Remote access is not supported on this device. {0}, {1}", e, device);
            }

            // Reached only after one of the two catch blocks has logged, and the original
            // exception is not attached to the new one.
            throw new AcapFileException("Remote Access ACAP file not found", null);
        }

        #endregion
    }
}
