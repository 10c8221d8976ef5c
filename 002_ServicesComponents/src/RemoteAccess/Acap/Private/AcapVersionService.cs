/*
 * Reads the installed add-on's version through the camera's v2 application list. A VapixException
 * while listing, a missing "RemoteAccess" entry and an unreadable version all surface as
 * RemoteAccessUpgradeException.
 */
namespace Services.Components.RemoteAccess.Acap.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Applications;

    using Services.Components.Cameras;

    /// <summary>
    ///     Reads the add-on's version from the camera's application list.
    /// </summary>
    internal class AcapVersionService : IAcapVersionService
    {
        #region Dependencies

        private readonly IApplicationClient applicationClient;

        #endregion

        public AcapVersionService(IApplicationClient applicationClient)
        {
            this.applicationClient = applicationClient;
        }

        public async Task<Version> GetVersionAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));

            IEnumerable<CameraApplicationV2> applications;
            try
            {
                // Only VapixException is wrapped. Any other exception from the client reaches the
                // caller unchanged.
                applications = await this.applicationClient.ListInstalledApplicationsV2Async(CameraConvert.ToVapixDevice(camera), ct);
            }
            catch (VapixException ex)
            {
                Log.Warn("Error listing the applications of {0}. {1}", camera, ex);
                throw new RemoteAccessUpgradeException("Failed to get Remote Access ACAP version for camera " + camera, ex);
            }

            // The name match is exact and case-sensitive. If several entries share the name, the
            // first one listed wins.
            var application = applications.FirstOrDefault(acap => acap.Name == "RemoteAccess");
            Version version;
            // Version.TryParse needs at least major and minor parts, so "2.1" parses while "2" or
            // an empty string throws below.
            if (application == null || !Version.TryParse(application.Version, out version))
            {
                throw new RemoteAccessUpgradeException("No Remote Access ACAP version on " + camera);
            }

            Log.Info("Remote Access ACAP version {0} on {1}", version, camera);
            return version;
        }
    }
}
