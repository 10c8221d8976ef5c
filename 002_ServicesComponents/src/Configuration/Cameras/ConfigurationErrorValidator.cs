/*
 * Checks stream profiles and recording rules against the per-camera default high and low profile
 * names from the settings service. A profile name counts as valid only if it exactly equals one of
 * those two names. A rule's profile name is obtained through the record action rule parser.
 */
using System.Collections.Generic;
using System.Linq;
using Services.Components.Cameras;
using Services.Components.RecordConfiguration;
using Services.Components.StreamProfiles;

namespace Services.Components.Configuration.Cameras
{
    public class ConfigurationErrorValidator : IConfigurationErrorValidator
    {
        private readonly IStreamProfileSettingsService streamProfileSettingsService;
        private readonly IRecordActionRuleParser recordActionRuleParser;

        public ConfigurationErrorValidator(IStreamProfileSettingsService streamProfileSettingsService,
                                           IRecordActionRuleParser recordActionRuleParser)
        {
            this.streamProfileSettingsService = streamProfileSettingsService;
            this.recordActionRuleParser = recordActionRuleParser;
        }

        public bool IsValidStreamProfile(VapixCamera vapixCamera, string profileName)
        {
            // Uses exact, case-sensitive string equality, so a default profile name in a different
            // letter case is rejected.
            return profileName == streamProfileSettingsService.GetDefaultHighProfileName(vapixCamera) || profileName == streamProfileSettingsService.GetDefaultLowProfileName(vapixCamera);
        }

        /// <summary>
        /// Returns true when either default name is absent, and so also for an empty list. For
        /// example, a list containing only the high profile returns true.
        /// </summary>
        public bool IsDefaultStreamProfilesMissing(VapixCamera camera, IEnumerable<StreamProfile> streamProfiles)
        {
            var highProfileName = streamProfileSettingsService.GetDefaultHighProfileName(camera);
            var lowProfileName = streamProfileSettingsService.GetDefaultLowProfileName(camera);

            var streamProfileExists = streamProfiles.Any(profile => profile.Name.Equals(highProfileName)) && streamProfiles.Any(profile => profile.Name.Equals(lowProfileName));
            return !streamProfileExists;
        }

        public bool IsUsingValidStreamProfile(VapixCamera camera, Telvonex.Vapix.ActionRules.ActionRule actionRule)
        {
            // A null rule is reported as valid, so there is nothing for a caller to repair.
            if (actionRule == null) return true;

            var actionRuleStreamProfile = recordActionRuleParser.ParseActionRuleStreamProfileName(actionRule);
            return IsValidStreamProfile(camera, actionRuleStreamProfile);
        }
    }
}
