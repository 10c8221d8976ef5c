namespace Services.Components.Firmware
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Web;
    using Telvonex.Web.Firmware;
    using Services.Components.InternetAccess.OAuth;
    using Services.Components.SetupParameters;

    /// <summary>
    ///     Tells which of the chosen cameras run older firmware than the cloud catalogue offers.
    /// </summary>
    public interface IFirmwareListService
    {
        /// <summary>
        /// Returns only cameras whose installed firmware parses and is older than the newest
        /// catalogue release. A product can appear once per matching camera, so duplicates are
        /// possible. Without credentials, or on an TelvonexWebException, the result is empty rather than
        /// an error.
        /// </summary>
        Task<IEnumerable<Product>> GetUpdateableProductsAsync(IList<WizardCamera> camerasForUpdate, CancellationToken ct);
    }
}
