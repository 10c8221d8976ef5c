/*
 * Declares a single asynchronous repair call on a VapixCamera; callers wait on the returned Task
 * for it to finish.
 */
namespace Services.Components.Configuration.Cameras
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Services.Components.Cameras;
    using Services.Components.InstallCameras;
    using Services.Components.RecordConfiguration;
    using Services.Components.StreamProfiles;

    /// <summary>
    ///     The members of <see cref="ConfigurationErrorRepairer" />.
    /// </summary>
    public interface IConfigurationErrorRepairer
    {
        /// <summary>
        /// Takes no cancellation token.
        /// </summary>
        Task RepairConfigurationErrorAsync(VapixCamera camera);
    }
}
