/*
 * Finds the client's profiles on a camera whose name matches the camera's default high or low
 * profile but whose video encoding differs, and rewrites each one with the default's encoding
 * while keeping its name, id, description, frame rate, resolution and extra parameters.
 * IsUpgradeNeeded and UpgradeAsync both go through GetOutdatedProfiles, so a check followed by an
 * upgrade uses the same comparison.
 */
namespace Services.Components.RecordConfiguration.Private
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;
    using Telvonex.Vapix.ActionRules;

    using Services.Components.Cameras;
    using Services.Components.StreamProfiles;

    /// <summary>
    /// A profile made by an older client records with another encoding than the current default
    /// of the same name; the upgrade gives it the default encoding and keeps the rest, so the rules
    /// that record it stay as they are.
    /// </summary>
    internal class ActionRuleStreamProfileUpgradeService : IActionRuleStreamProfileUpgradeService
    {
        #region Dependencies

        private readonly IStreamProfileService streamProfileService;
        private readonly IStreamProfileSettingsService streamProfileSettingsService;

        #endregion

        public ActionRuleStreamProfileUpgradeService(IStreamProfileService streamProfileService, IStreamProfileSettingsService streamProfileSettingsService)
        {
            this.streamProfileService = streamProfileService;
            this.streamProfileSettingsService = streamProfileSettingsService;
        }

        public bool IsUpgradeNeeded(VapixCamera camera, IEnumerable<StreamProfile> streamProfiles)
        {
            return this.GetOutdatedProfiles(camera, streamProfiles).Any();
        }

        public async Task<bool> UpgradeAsync(VapixCamera camera, IEnumerable<ActionRule> actionRules, IEnumerable<StreamProfile> streamProfiles, CancellationToken ct)
        {
            // The query is run once with ToList so that the profiles updated and the returned flag
            // come from the same evaluation. Without it, the defaults would be read again. Empty
            // input returns false without contacting the camera.
            var outdated = this.GetOutdatedProfiles(camera, streamProfiles).ToList();
            foreach (var profile in outdated)
            {
                Log.Info("Upgrading stream profile {0} on {1}", profile.Name, camera);
                // Updates are awaited one after another, so a failing update stops the remaining
                // ones and its exception propagates with no return value.
                await this.streamProfileService.UpdateStreamProfileAsync(camera, profile, ct);
            }

            return outdated.Any();
        }

        /// <summary>
        /// The defaults are read when this is called, but the join is deferred. Each profile is
        /// paired with both defaults, and a profile named like a default with another encoding
        /// yields one copy carrying that default's encoding. If both defaults share a name, a
        /// matching profile yields two copies.
        /// </summary>
        private IEnumerable<StreamProfile> GetOutdatedProfiles(VapixCamera camera, IEnumerable<StreamProfile> streamProfiles)
        {
            var defaults = new[] { this.streamProfileSettingsService.GetDefaultHighStreamProfile(camera), this.streamProfileSettingsService.GetDefaultLowStreamProfile(camera) };
            return from profile in streamProfiles
                   from defaultProfile in defaults
                   where profile.Name == defaultProfile.Name && profile.VideoEncoding != defaultProfile.VideoEncoding
                   select new StreamProfile(profile.Name, profile.Id, profile.Description, profile.FrameRate, profile.VideoResolution, defaultProfile.VideoEncoding, profile.AdditionalParameters);
        }
    }
}
