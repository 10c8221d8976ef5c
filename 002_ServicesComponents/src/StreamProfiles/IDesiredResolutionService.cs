/*
 * Declares one calculation that chooses, from a camera's resolutions, the one to use for a target
 * resolution.
 */
namespace Services.Components.StreamProfiles
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;

    /// <summary>
    ///     The members of <see cref="DesiredResolutionService" />.
    /// </summary>
    public interface IDesiredResolutionService
    {
        /// <summary>
        /// The aspect ratio may be omitted, and it then stays Unknown.
        /// </summary>
        Resolution CalculateBestResolution(IEnumerable<Resolution> cameraResolutions, Resolution targetResolution, AspectRatio desiredAspectRatio = AspectRatio.Unknown);
    }
}
