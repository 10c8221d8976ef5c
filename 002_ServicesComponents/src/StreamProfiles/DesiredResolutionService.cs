/*
 * Chooses from a camera's supported resolutions the one nearest a target in pixel count,
 * preferring resolutions of the wanted aspect ratio. An explicit desiredAspectRatio wins over the
 * target's own ratio. If the chosen ratio is Unknown, all resolutions compete, and if no
 * resolution has that ratio, the search falls back to all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Contracts;

namespace Services.Components.StreamProfiles
{
    public class DesiredResolutionService : IDesiredResolutionService
    {
        public Resolution CalculateBestResolution(IEnumerable<Resolution> cameraResolutions,
                                                  Resolution targetResolution,
                                                  AspectRatio desiredAspectRatio = AspectRatio.Unknown)
        {
            Parameter.RequiresNotNull(cameraResolutions);
            Parameter.Requires(cameraResolutions.Any());

            // Entries that are the UnknownResolution instance itself are dropped by reference; if
            // nothing remains, TakeClosest's precondition rejects the empty set.
            IEnumerable<Resolution> resolutions = cameraResolutions.Where(resolution => !ReferenceEquals(resolution, Resolution.UnknownResolution));
            AspectRatio targetAspectRatio = desiredAspectRatio == AspectRatio.Unknown ? targetResolution.AspectRatio : desiredAspectRatio;
            if (targetAspectRatio == AspectRatio.Unknown)
            {
                return TakeClosest(resolutions, targetResolution.PixelCount);
            }

            IEnumerable<Resolution> resolutionsForThisAspectRatio = resolutions.Where(resolution => resolution.AspectRatio.Equals(targetAspectRatio));
            if (resolutionsForThisAspectRatio.Any())
            {
                return TakeClosest(resolutionsForThisAspectRatio, targetResolution.PixelCount);
            }

            return TakeClosest(resolutions, targetResolution.PixelCount);
        }

        private static Resolution TakeClosest(IEnumerable<Resolution> resolutions, int desiredPixelCount)
        {
            Parameter.Requires(resolutions.Any());
            return resolutions.Min((r1, r2) => CompareResolution(r1, r2, desiredPixelCount));
        }

        /// <summary>
        /// Returns whichever resolution is nearer the desired pixel count, and the second one on a
        /// tie. Example: with a target of 921600 pixels, 786432 is 135168 away and 1024000 is
        /// 102400 away, so the second wins.
        /// </summary>
        private static Resolution CompareResolution(Resolution resolution1, Resolution resolution2, int desiredPixelCount)
        {
            int resolutionDiffPixelCount1 = Math.Abs(resolution1.PixelCount - desiredPixelCount);
            int resolutionDiffPixelCount2 = Math.Abs(resolution2.PixelCount - desiredPixelCount);
            return resolutionDiffPixelCount1 >= resolutionDiffPixelCount2 ? resolution2 : resolution1;
        }
    }
}
