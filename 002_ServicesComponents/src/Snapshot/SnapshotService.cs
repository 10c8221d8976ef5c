/*
 * Fetches a still image from a video source. The public call builds the source, falls back to a
 * 160x120 target when no resolution is given, and runs the work on the thread pool. It first
 * queries the resolutions the device offers. The best match for the target is sent as the snapshot
 * resolution, or none is sent when the list is empty. A VapixException during that query is logged
 * and treated as an empty list, so the snapshot is still requested. The returned bytes come back
 * wrapped in a MemoryStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Services.Components.CameraCapabilities;
using Services.Components.StreamProfiles;
using Telvonex.Vapix;
using Telvonex.Vapix.Image;
using System.IO;
using System.Net;
using Telvonex.Core.Logging;

namespace Services.Components.Snapshot
{
    public class SnapshotService : ISnapshotService
    {
        private readonly IImageClient imageClient;
        private readonly IDesiredResolutionService desiredResolutionService;
        private readonly IResolutionsService resolutionsService;
        /// <summary>
        /// This is the target used when a caller passes no desiredResolution.
        /// </summary>
        private readonly Resolution defaultSnapshotResolution = new Resolution(160, 120);

        public SnapshotService(IImageClient imageClient, IDesiredResolutionService desiredResolutionService, IResolutionsService resolutionsService)
        {
            this.imageClient = imageClient;
            this.desiredResolutionService = desiredResolutionService;
            this.resolutionsService = resolutionsService;
        }

        public async Task<Stream> GetSnapshotAsync(string address, int port, NetworkCredential credentials, int videoSourceIndex, bool isMultiplePortDevice, CancellationToken ct, Resolution desiredResolution = null, bool useOverview = false)
        {
            var device = new VapixVideoSource(address, port, credentials, videoSourceIndex, isMultiplePortDevice);
            // The token goes to both Task.Run and the inner call, so cancellation can stop the
            // work before it is scheduled or while it runs.
            return await Task.Run(
                async () =>
                {
                    return await GetSnapshotAsync(device, (desiredResolution ?? defaultSnapshotResolution), useOverview, ct);
                },
                ct);
        }

        private async Task<IEnumerable<Resolution>> GetResolutionsAsync(string address, int port, NetworkCredential credentials, int videoSourceIndex, CancellationToken ct)
        {
            // The resolution query uses a separate VapixDevice with Basic security, built from the
            // same address, port and credentials as the video source.
            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Basic);
            try
            {
                return await resolutionsService.GetResolutionsAsync(device, videoSourceIndex, ct);
            }
            catch (VapixException ex)
            {
                Log.Warn("Error when acquiring resolutions from {0}:{1} - {2}, {3}", address, port, videoSourceIndex, ex);
                // Returning an empty list instead of rethrowing sends the caller down the branch
                // that requests a snapshot with no resolution.
                return new List<Resolution>();
            }
        }

        private async Task<Stream> GetSnapshotAsync(VapixVideoSource device, Resolution desiredResolution, bool useOverview, CancellationToken ct)
        {
            var resolutions = await GetResolutionsAsync(device.Address,
                                                        device.Port,
                                                        device.Credentials,
                                                        device.VideoSourceIndex,
                                                        ct);

            SnapshotOptions snapshotOptions;
            if (resolutions.Any())
            {
                // The chosen resolution reaches SnapshotOptions only in its string form.
                var resolution = desiredResolutionService.CalculateBestResolution(resolutions, desiredResolution, AspectRatio.Unknown);
                snapshotOptions = new SnapshotOptions(resolution.ToString(), preview: false, includeRotated: false, picStreaming: false, btsCompression: false, useOverview: useOverview);
            }
            else
            {
                // With no known resolutions, null is passed as the resolution, while every other
                // option matches the branch above.
                snapshotOptions = new SnapshotOptions(null, preview: false, includeRotated: false, picStreaming: false, btsCompression: false, useOverview: useOverview);
            }

            var snapshotData = await imageClient.GetSnapshotAsync(device,
                                                                  snapshotOptions,
                                                                  ct);

            // The new stream's position starts at 0, so the caller can read the image from the
            // beginning.
            return new MemoryStream(snapshotData);
        }
    }
}
