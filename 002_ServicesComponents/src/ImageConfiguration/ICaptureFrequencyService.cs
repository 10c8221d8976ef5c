/*
 * Declares a single asynchronous operation that applies a capture frequency to a VAPIX device. The
 * region is given as a numeric geo id, the same kind of key that IPowerLineFrequency maps to a
 * RegionFrequency.
 */
namespace Services.Components.ImageConfiguration
{
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;
    using Telvonex.Vapix.Parameters;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Threading.Tasks;
    using Services.Components.ImageConfiguration.Private;

    /// <summary>
    ///     The members of <see cref="CaptureFrequencyService" />.
    /// </summary>
    public interface ICaptureFrequencyService
    {
        /// <summary>
        /// Takes a region id rather than a frequency, so choosing between 50 and 60 Hz is left to
        /// the implementation.
        /// </summary>
        Task SetCaptureFrequencyAsync(VapixDevice device, int geoId);
    }
}
