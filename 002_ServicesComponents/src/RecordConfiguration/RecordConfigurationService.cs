/*
 * Reads and writes a camera's recording configurations by combining the recording action rules on
 * the device, its default stream profiles, the weekly record schedules and a default motion
 * detection window. Reading fetches the default profiles first and, if the upgrade service says
 * the rules and profiles need upgrading, upgrades them and may re-read both from the device. The
 * action rules are then parsed into scheduled record configurations, and each one is matched to
 * its stream profile by name. Writing works the other way round: the profile is pushed to the
 * device, then a scheduled record configuration built from the same values is stored. Invalid or
 * missing profiles raise RepairableConfigurationException.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.ActionRules;
using Services.Components.Cameras;
using Services.Components.RecordSchedule;
using Services.Components.StreamProfiles;
using Services.Components.MotionDetection.Vmd;
using Services.Components.Configuration.Cameras;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Services.Components.RecordConfiguration
{
	/// <summary>
	/// Keeps no state of its own beyond the injected services, so calls share nothing except what
	/// those services hold.
	/// </summary>
	public class RecordConfigurationService : IRecordConfigurationService
	{
		private readonly IScheduledRecordingService scheduledRecordingService;
		private readonly IRecordScheduleService recordScheduleService;
		private readonly IStreamProfileService streamProfileService;
		private readonly IActionRuleStreamProfileUpgradeService actionRuleStreamProfileUpgradeService;
		private readonly IMotionDetectionService motionDetectionService;
		private readonly IActionRuleService actionRuleService;
		private readonly IStreamProfileSettingsService streamProfileSettingsService;
		private readonly IConfigurationErrorValidator configurationErrorValidator;

		public RecordConfigurationService(
			IScheduledRecordingService scheduledRecordingService,
			IRecordScheduleService recordScheduleService,
			IStreamProfileService streamProfileService, 
			IActionRuleStreamProfileUpgradeService actionRuleStreamProfileUpgradeService,
			IMotionDetectionService motionDetectionService, 
			IActionRuleService actionRuleService, 
			IStreamProfileSettingsService streamProfileSettingsService,
			IConfigurationErrorValidator configurationErrorValidator)
		{
			this.scheduledRecordingService = scheduledRecordingService;
			this.recordScheduleService = recordScheduleService;
			this.streamProfileService = streamProfileService;
			this.actionRuleStreamProfileUpgradeService = actionRuleStreamProfileUpgradeService;
			this.motionDetectionService = motionDetectionService;
			this.actionRuleService = actionRuleService;
			this.streamProfileSettingsService = streamProfileSettingsService;
			this.configurationErrorValidator = configurationErrorValidator;
		}

		/// <summary>
		/// Both branches parse the rules with the camera's video source index and multi-port and
		/// multi-view flags. ToList makes the parsed sequence concrete, so
		/// BuildCameraRecordConfigsAsync can call Any and then enumerate it without parsing a
		/// second time.
		/// </summary>
		public async Task<IEnumerable<CameraRecordConfiguration>> GetCameraRecordConfigurationAsync(VapixCamera camera, CancellationToken ct)
		{
			Parameter.RequiresNotNull(camera, "camera");

			IEnumerable<StreamProfile> streamProfiles = await RetrieveStreamProfilesAsync(camera, ct);

			if (actionRuleStreamProfileUpgradeService.IsUpgradeNeeded(camera, streamProfiles))
			{
				// The returned profiles and rules replace the ones fetched so far, because the
				// upgrade may have changed both on the device.
				var rulesAndProfiles = await UgradeProfilesAndRulesAsync(camera, streamProfiles, ct);
				streamProfiles = rulesAndProfiles.StreamProfiles;
				var actionRules = rulesAndProfiles.ActionRules;
				IEnumerable<ScheduledRecordConfiguration> recordConfigurations = scheduledRecordingService.ParseActionRulesToRecordConfigurations(actionRules, camera.VideoSourceIndex, camera.IsMultiplePortDevice, camera.IsMultipleViewDevice).ToList();
				return await BuildCameraRecordConfigsAsync(camera, actionRules, streamProfiles, recordConfigurations, ct);
			}
			else
			{
				// No upgrade is needed, so the stream profiles already fetched are used as they
				// are.
				IEnumerable<ActionRule> actionRules = await actionRuleService.ListAllRecordingActionRulesOnDeviceAsync(camera, ct);
				IEnumerable<ScheduledRecordConfiguration> recordConfigurations = scheduledRecordingService.ParseActionRulesToRecordConfigurations(actionRules, camera.VideoSourceIndex, camera.IsMultiplePortDevice, camera.IsMultipleViewDevice).ToList();
				return await BuildCameraRecordConfigsAsync(camera, actionRules, streamProfiles, recordConfigurations, ct);
			}
		}

		/// <summary>
		/// Each configuration is awaited in turn, so writes to the camera never overlap, and an
		/// exception stops the ones that follow.
		/// </summary>
		public async Task SetCameraRecordConfigurationsAsync(VapixCamera camera, IEnumerable<CameraRecordConfiguration> cameraRecordConfigurations)
		{
			foreach (var cameraRecordConfiguration in cameraRecordConfigurations)
			{
				await SetCameraRecordConfigurationAsync(camera, cameraRecordConfiguration, true);
			}
		}

		public async Task SetCameraRecordConfigurationAsync(VapixCamera camera, CameraRecordConfiguration cameraRecordConfiguration, bool isStorageUpdated)
		{
			Parameter.RequiresNotNull(camera, "camera");
			Parameter.RequiresNotNull(cameraRecordConfiguration, "cameraRecordConfiguration");
			// StorageId is required because the scheduled record configuration built below is
			// stored against it.
			Parameter.RequiresNotNull(cameraRecordConfiguration.StorageId, "cameraRecordConfiguration.StorageId");

			// The profile goes to the camera before the scheduled configuration is written, since
			// that configuration refers to the profile only by its Name. CancellationToken.None
			// means this update cannot be cancelled.
			await streamProfileService.UpdateStreamProfileAsync(camera, cameraRecordConfiguration.StreamProfile, CancellationToken.None);

			var scheduledRecordConfiguration = new ScheduledRecordConfiguration(
				cameraRecordConfiguration.RecordingType,
				cameraRecordConfiguration.StorageId,
				cameraRecordConfiguration.IsEnabled,
				cameraRecordConfiguration.StreamProfile.Name,
				cameraRecordConfiguration.ActiveScheduleIds,
				cameraRecordConfiguration.PreBuffer,
				cameraRecordConfiguration.PostBuffer,
				cameraRecordConfiguration.ConditionDescriptions);

			// The motion detection window and isStorageUpdated are not part of
			// ScheduledRecordConfiguration, so they are passed alongside it.
			await scheduledRecordingService.SetScheduledRecordConfigurationAsync(camera, scheduledRecordConfiguration, cameraRecordConfiguration.MotionDetectionWindow, isStorageUpdated);
		}

		/// <summary>
		/// Lets the upgrade path return action rules and stream profiles together as one result.
		/// </summary>
		private class RulesAndProfiles
		{
			public RulesAndProfiles(IEnumerable<ActionRule> actionRules, IEnumerable<StreamProfile> streamProfiles)
			{
				ActionRules = actionRules;
				StreamProfiles = streamProfiles;
			}
			public IEnumerable<StreamProfile> StreamProfiles { get; private set; }
			public IEnumerable<ActionRule> ActionRules { get; private set; }
		}
		/// <summary>
		/// Lists the recording rules and hands them, with the profiles, to the upgrade service. If
		/// it reports a change, low action rules are updated if present and both rules and profiles
		/// are read again from the device. Otherwise the rules just listed and the profiles passed
		/// in are returned. Only InvalidCredentialsException is wrapped; any other exception passes
		/// through unchanged.
		/// </summary>
		private async Task<RulesAndProfiles> UgradeProfilesAndRulesAsync(VapixCamera camera, IEnumerable<StreamProfile> streamProfiles, CancellationToken ct)
		{
			try
			{
				IEnumerable<ActionRule> actionRules = await actionRuleService.ListAllRecordingActionRulesOnDeviceAsync(camera, ct);
				bool update = await actionRuleStreamProfileUpgradeService.UpgradeAsync(camera, actionRules, streamProfiles, ct);
				if (update)
				{
					await actionRuleService.UpdateLowActionRulesIfPresentAsync(camera, ct);
					return await RetrieveUpdatedActionRulesAndStreamProfilesAsync(camera, ct);
				}

				return new RulesAndProfiles(actionRules, streamProfiles);
			}
			catch (InvalidCredentialsException e)
			{
				throw new UpgradeStreamProfilesAndActionRulesException("Could not upgrade action rules and stream profiles.", e);
			}
		}

		/// <summary>
		/// Reads both sets again so the caller sees the device state after the upgrade rather than
		/// the lists fetched before it.
		/// </summary>
		private async Task<RulesAndProfiles> RetrieveUpdatedActionRulesAndStreamProfilesAsync(VapixCamera camera, CancellationToken ct)
		{
			IEnumerable<ActionRule> actionRules = await actionRuleService.ListAllRecordingActionRulesOnDeviceAsync(camera, ct);
			IEnumerable<StreamProfile> streamProfiles = await RetrieveStreamProfilesAsync(camera, ct);
			return new RulesAndProfiles(actionRules, streamProfiles);
		}

		/// <summary>
		/// The weekly schedules and the enabled rule names are fetched once and shared by every
		/// configuration built. With no parsed configurations the result is an empty list, unless
		/// the default stream profiles are missing, in which case a
		/// RepairableConfigurationException is thrown instead.
		/// </summary>
		private async Task<IEnumerable<CameraRecordConfiguration>> BuildCameraRecordConfigsAsync(VapixCamera camera, IEnumerable<ActionRule> actionRules, IEnumerable<StreamProfile> streamProfiles, IEnumerable<ScheduledRecordConfiguration> recordConfigurations, CancellationToken ct)
		{
			var cameraRecordConfigurations = new List<CameraRecordConfiguration>();
			if (recordConfigurations.Any())
			{
				var weeklySchedules = await recordScheduleService.ListRecordSchedulesAsync(camera.Address, camera.Port, camera.Credentials, ct);
				// Disabled rules are left out, so a rule that exists but is switched off does not
				// appear in the names given to each configuration.
				var ruleNames = actionRules.Where(rule => rule.IsEnabled).Select(rule => rule.Name).ToList();

                foreach (var recordConfiguration in recordConfigurations)
				{
					// A bad profile on any one configuration throws, which discards the whole list
					// rather than skipping that entry.
					StreamProfile streamProfile = ExtractStreamProfile(camera, streamProfiles, recordConfiguration);
					MotionDetectionWindow defaultMotionDetectionWindow = await GetMotionDetectionWindowAsync(camera, recordConfiguration, ct);

					cameraRecordConfigurations.Add(
						new CameraRecordConfiguration(
							recordConfiguration.RecordingType, 
							streamProfile,
							recordConfiguration.StorageId,
							recordConfiguration.IsEnabled, 
							weeklySchedules,
							defaultMotionDetectionWindow, 
							recordConfiguration.ActiveScheduleIds,
							recordConfiguration.PreBuffer,
							recordConfiguration.PostBuffer,
							recordConfiguration.ConditionDescriptions,
							ruleNames));
				}
			}
			else if (configurationErrorValidator.IsDefaultStreamProfilesMissing(camera, streamProfiles))
			{
				Log.Warn("Stream profile missing on camera {0} video source {1}", camera, camera.VideoSourceIndex);
				throw new RepairableConfigurationException("Stream profile is missing");
			}

			return cameraRecordConfigurations;
		}

		/// <summary>
		/// The name is checked by the validator before the lookup, so a rule that refers to a
		/// non-default profile fails as "wrong stream profile" even when that profile exists on the
		/// camera.
		/// </summary>
		private StreamProfile ExtractStreamProfile(VapixCamera camera, IEnumerable<StreamProfile> streamProfiles, ScheduledRecordConfiguration configuration)
		{
			var profileName = configuration.StreamProfileName;
			if (!configurationErrorValidator.IsValidStreamProfile(camera, profileName))
			{
				Log.Warn("Action rule for {0} using non-ACC profile {1} on camera {2}:{3} - video source {4}", configuration.RecordingType, profileName, camera.Address, camera.Port, camera.VideoSourceIndex);
				throw new RepairableConfigurationException("Action rule using wrong stream profile");
			}

			// string.Equals compares exactly and is case-sensitive, so a profile whose name
			// differs only in letter case counts as missing.
			StreamProfile streamProfile = streamProfiles.FirstOrDefault(profile => profile.Name.Equals(profileName));

			if (streamProfile == null)
			{
				Log.Warn("Stream profile {0} missing on camera {1}:{2} video source {3}", profileName, camera.Address, camera.Port, camera.VideoSourceIndex);
				throw new RepairableConfigurationException("Stream profile is missing");
			}

			return streamProfile;
		}

		/// <summary>
		/// Only the four default names are requested, in the order high, low, motion and
		/// continuous, so a rule that uses any other profile cannot be matched later.
		/// </summary>
		private async Task<IEnumerable<StreamProfile>> RetrieveStreamProfilesAsync(VapixCamera camera, CancellationToken ct)
		{
			string[] names = 
			{
				streamProfileSettingsService.GetDefaultHighProfileName(camera),
				streamProfileSettingsService.GetDefaultLowProfileName(camera),
				streamProfileSettingsService.GetDefaultMotionProfileName(camera),
				streamProfileSettingsService.GetDefaultContinuousProfileName(camera)
			};

			return await streamProfileService.GetStreamProfilesAsync(camera, names, ct);
		}

		/// <summary>
		/// Only recording types other than Continuous and CustomTrigger get the camera's default
		/// window. For example, a Continuous configuration returns null, and that null is stored in
		/// the CameraRecordConfiguration. A null configuration also yields null.
		/// </summary>
		private async Task<MotionDetectionWindow> GetMotionDetectionWindowAsync(VapixVideoSource device, ScheduledRecordConfiguration recordConfiguration, CancellationToken ct)
		{
			if (recordConfiguration != null && recordConfiguration.RecordingType != RecordingType.Continuous && recordConfiguration.RecordingType != RecordingType.CustomTrigger)
			{
				return await motionDetectionService.GetDefaultMotionDetectionWindowAsync(device, ct);
			}

			return null;
		}
	}
}
