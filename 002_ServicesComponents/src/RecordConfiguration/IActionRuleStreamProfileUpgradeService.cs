namespace Services.Components.RecordConfiguration
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix.ActionRules;

    using Services.Components.Cameras;
    using Services.Components.StreamProfiles;

    /// <summary>
    ///     Brings the client's stream profiles on a camera up to the current defaults.
    /// </summary>
    public interface IActionRuleStreamProfileUpgradeService
    {
        /// <summary>Gets whether one of the client's profiles differs from its current default.</summary>
        bool IsUpgradeNeeded(VapixCamera camera, IEnumerable<StreamProfile> streamProfiles);

        /// <summary>Updates the profiles that differ; true when one was changed on the camera.</summary>
        Task<bool> UpgradeAsync(VapixCamera camera, IEnumerable<ActionRule> actionRules, IEnumerable<StreamProfile> streamProfiles, CancellationToken ct);
    }
}
