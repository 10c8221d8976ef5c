/*
 * Produces CameraConfiguration instances, either from a ConfigurationInfo read from a device or by
 * copying an existing configuration with one part replaced: the status plus a record
 * configuration, an audio status, a storage status or a set of stream profiles. Since
 * CameraConfiguration has no setters outside its constructor, each change is made by building a
 * new object that carries every other value over. The instance methods and
 * BuildEmptyCameraConfiguration ask the camera service for the current Camera by id and fall back
 * to the camera already held, while the two static overloads keep the held camera without a
 * lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Contracts;
using Services.Components.AudioConfiguration;
using Services.Components.Cameras;
using Services.Components.Configuration.Cameras;
using Services.Components.RecordConfiguration;
using Services.Components.StreamProfiles;

namespace Services.Components.Configuration.Cameras.Private
{
	internal class CameraConfigurationBuilder : ICameraConfigurationBuilder
	{
		/// <summary>
		/// Source of current Camera objects; each use here pairs TryGetCamera with a ?? fallback to
		/// the camera already known.
		/// </summary>
		private readonly ICameraService cameraService;

		public CameraConfigurationBuilder( ICameraService cameraService )
		{
			this.cameraService = cameraService;
		}

		public IEnumerable<CameraConfiguration> BuildCameraConfigurations( IList<ConfigurationInfo> configurations )
		{
			Parameter.RequiresNotNull( configurations );

			// ToList forces every conversion, and so every camera lookup, to run now instead of
			// each time the result is enumerated; an empty input gives an empty list.
			return configurations.Select( BuildCameraConfiguration ).ToList();
		}

		public CameraConfiguration BuildCameraConfiguration( ConfigurationInfo configuration )
		{
			Parameter.RequiresNotNull( configuration );

			// Prefers the camera the service currently holds for this id, so the result carries
			// the latest camera object; if the lookup yields null, the camera from the
			// ConfigurationInfo is used. Everything else is read from the CameraInfo, StorageInfo
			// and RecordInfo parts, so each of them must be non-null.
			return new CameraConfiguration( this.cameraService.TryGetCamera( configuration.Camera.Id ) ?? configuration.Camera,
											configuration.Status,
											configuration.StorageInfo.StorageStatus,
											configuration.CameraInfo.IsMultiplePortDevice,
											configuration.CameraInfo.HasPirSupport,
											configuration.CameraInfo.Resolutions,
											configuration.CameraInfo.ModelName,
											configuration.CameraInfo.FirmwareVersion,
											configuration.RecordInfo.ContinuousRecordConfiguration,
											configuration.RecordInfo.MotionRecordConfiguration,
											configuration.StorageInfo.StorageConfigurations,
											configuration.StorageInfo.SelectedStorageConfiguration,
											configuration.StorageInfo.OldestRecording,
											configuration.CameraInfo.HasApplicationSupport,
											configuration.CameraAudioStatus,
											configuration.CameraInfo.IsRotationSupported,
											configuration.CameraInfo.IsMultipleViewDevice,
											configuration.StreamProfiles );
		}

		/// <summary>
		/// Replaces one of the two record configurations and sets the status; every other value,
		/// including the other record configuration, is taken from currentConfiguration.
		/// </summary>
		public CameraConfiguration BuildCameraConfiguration( ConfigurationStatus status, CameraRecordConfiguration recordConfiguration, CameraConfiguration currentConfiguration )
		{
			Parameter.RequiresNotNull( recordConfiguration, "recordConfiguration" );
			Parameter.RequiresNotNull( currentConfiguration, "currentConfiguration" );

			CameraRecordConfiguration motionRecordConfiguration;
			CameraRecordConfiguration continuousRecordConfiguration;

			// Only RecordingType.Continuous goes to the continuous slot and any other recording
			// type is stored as motion. For example, passing a Continuous configuration replaces
			// ContinuousRecordConfiguration and keeps the current MotionRecordConfiguration.
			if( recordConfiguration.RecordingType == RecordingType.Continuous )
			{
				continuousRecordConfiguration = recordConfiguration;
				motionRecordConfiguration = currentConfiguration.MotionRecordConfiguration;
			}
			else
			{
				continuousRecordConfiguration = currentConfiguration.ContinuousRecordConfiguration;
				motionRecordConfiguration = recordConfiguration;
			}

			return new CameraConfiguration( this.cameraService.TryGetCamera( currentConfiguration.Camera.Id ) ?? currentConfiguration.Camera,
											status,
											currentConfiguration.StorageStatus,
											currentConfiguration.IsMultiplePortDevice,
											currentConfiguration.HasPirSupport,
											currentConfiguration.Resolutions,
											currentConfiguration.ModelName,
											currentConfiguration.FirmwareVersion,
											continuousRecordConfiguration,
											motionRecordConfiguration,
											currentConfiguration.StorageConfigurations,
											currentConfiguration.SelectedStorageConfiguration,
											currentConfiguration.OldestRecording,
											currentConfiguration.HasApplicationSupport,
											currentConfiguration.CameraAudioStatus,
											currentConfiguration.IsRotationSupported,
											currentConfiguration.IsMultipleViewDevice,
											currentConfiguration.StreamProfiles );
		}

		/// <summary>
		/// Copies currentConfiguration with a new status and audio status, refreshing the camera
		/// the same way as the other instance overloads.
		/// </summary>
		public CameraConfiguration BuildCameraConfiguration( ConfigurationStatus status, CameraAudioStatus audioStatus, CameraConfiguration currentConfiguration )
		{
			Parameter.RequiresNotNull( currentConfiguration, "currentConfiguration" );

			return new CameraConfiguration( this.cameraService.TryGetCamera( currentConfiguration.Camera.Id ) ?? currentConfiguration.Camera,
											status,
											currentConfiguration.StorageStatus,
											currentConfiguration.IsMultiplePortDevice,
											currentConfiguration.HasPirSupport,
											currentConfiguration.Resolutions,
											currentConfiguration.ModelName,
											currentConfiguration.FirmwareVersion,
											currentConfiguration.ContinuousRecordConfiguration,
											currentConfiguration.MotionRecordConfiguration,
											currentConfiguration.StorageConfigurations,
											currentConfiguration.SelectedStorageConfiguration,
											currentConfiguration.OldestRecording,
											currentConfiguration.HasApplicationSupport,
											audioStatus,
											currentConfiguration.IsRotationSupported,
											currentConfiguration.IsMultipleViewDevice,
											currentConfiguration.StreamProfiles );
		}

		/// <summary>
		/// Static copy that swaps in a new configuration status and storage status; it reuses the
		/// held Camera without asking the camera service, so it needs no builder instance.
		/// </summary>
		public static CameraConfiguration BuildCameraConfiguration( CameraConfiguration cameraConfiguration, ConfigurationStatus configurationStatus, StorageStatus storageStatus )
		{
			return new CameraConfiguration( cameraConfiguration.Camera,
											configurationStatus,
											storageStatus,
											cameraConfiguration.IsMultiplePortDevice,
											cameraConfiguration.HasPirSupport,
											cameraConfiguration.Resolutions,
											cameraConfiguration.ModelName,
											cameraConfiguration.FirmwareVersion,
											cameraConfiguration.ContinuousRecordConfiguration,
											cameraConfiguration.MotionRecordConfiguration,
											cameraConfiguration.StorageConfigurations,
											cameraConfiguration.SelectedStorageConfiguration,
											cameraConfiguration.OldestRecording,
											cameraConfiguration.HasApplicationSupport,
											cameraConfiguration.CameraAudioStatus,
											cameraConfiguration.IsRotationSupported,
											cameraConfiguration.IsMultipleViewDevice,
											cameraConfiguration.StreamProfiles );
		}

		/// <summary>
		/// Swaps in a new set of stream profiles and relinks each non-null record configuration to
		/// the profile in that set with the same name, so record settings and StreamProfiles refer
		/// to the same profile objects.
		/// </summary>
		public static CameraConfiguration BuildCameraConfiguration( CameraConfiguration cameraConfiguration, ConfigurationStatus configurationStatus, IEnumerable<StreamProfile> streamProfiles )
		{
			var motionConfiguration = cameraConfiguration.MotionRecordConfiguration;
			var continuousConfiguration = cameraConfiguration.ContinuousRecordConfiguration;

			if( motionConfiguration != null )
			{
				// Matching is by Name only. Example: if motion recording uses a profile named P
				// and the new set holds a profile named P, the rebuilt configuration references
				// that new object; if no profile is named P, FirstOrDefault gives null and the
				// record configuration carries a null stream profile.
				var motionStreamProfile = streamProfiles.FirstOrDefault( profile => profile.Name == motionConfiguration.StreamProfile.Name );
				// Every setting except the stream profile is copied unchanged from the old motion
				// configuration.
				motionConfiguration = new CameraRecordConfiguration( motionConfiguration.RecordingType,
																	 motionStreamProfile,
																	 motionConfiguration.StorageId,
																	 motionConfiguration.IsEnabled,
																	 motionConfiguration.Schedules,
																	 motionConfiguration.MotionDetectionWindow,
																	 motionConfiguration.ActiveScheduleIds,
																	 motionConfiguration.PreBuffer,
																	 motionConfiguration.PostBuffer,
																	 motionConfiguration.ConditionDescriptions,
																	 motionConfiguration.EnabledActionRuleNames );
			}

			// Same relinking for the continuous configuration; a null configuration stays null.
			if( continuousConfiguration != null )
			{
				var continuousStreamProfile = streamProfiles.FirstOrDefault( profile => profile.Name == continuousConfiguration.StreamProfile.Name );
				continuousConfiguration = new CameraRecordConfiguration( continuousConfiguration.RecordingType,
																		 continuousStreamProfile,
																		 continuousConfiguration.StorageId,
																		 continuousConfiguration.IsEnabled,
																		 continuousConfiguration.Schedules,
																		 continuousConfiguration.MotionDetectionWindow,
																		 continuousConfiguration.ActiveScheduleIds,
																		 continuousConfiguration.PreBuffer,
																		 continuousConfiguration.PostBuffer,
																		 continuousConfiguration.ConditionDescriptions,
																		 continuousConfiguration.EnabledActionRuleNames );
			}

			// The passed streamProfiles becomes the StreamProfiles of the result, matching the set
			// the record configurations were just relinked against.
			return new CameraConfiguration( cameraConfiguration.Camera,
											configurationStatus,
											cameraConfiguration.StorageStatus,
											cameraConfiguration.IsMultiplePortDevice,
											cameraConfiguration.HasPirSupport,
											cameraConfiguration.Resolutions,
											cameraConfiguration.ModelName,
											cameraConfiguration.FirmwareVersion,
											continuousConfiguration,
											motionConfiguration,
											cameraConfiguration.StorageConfigurations,
											cameraConfiguration.SelectedStorageConfiguration,
											cameraConfiguration.OldestRecording,
											cameraConfiguration.HasApplicationSupport,
											cameraConfiguration.CameraAudioStatus,
											cameraConfiguration.IsRotationSupported,
											cameraConfiguration.IsMultipleViewDevice,
											streamProfiles );
		}

		/// <summary>
		/// Builds a placeholder holding no device data: status Loading, storage and audio Unknown,
		/// every flag false, empty lists and strings, and null record configurations, selected
		/// storage and oldest recording. Only the camera is filled in, refreshed from the camera
		/// service when it knows this id.
		/// </summary>
		public CameraConfiguration BuildEmptyCameraConfiguration( Camera camera )
		{
			return new CameraConfiguration( this.cameraService.TryGetCamera( camera.Id ) ?? camera,
											ConfigurationStatus.Loading,
											StorageStatus.Unknown,
											false,
											false,
											new List<Resolution>(),
											string.Empty,
											string.Empty,
											null,
											null,
											new List<Services.Components.Storage.StorageConfiguration>(),
											null,
											null,
											false,
											CameraAudioStatus.Unknown,
											false,
											false,
											Enumerable.Empty<StreamProfile>() );
		}
	}
}
