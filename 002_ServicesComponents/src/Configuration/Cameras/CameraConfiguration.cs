/*
 * Bundles what is known about one camera's configuration into one object: the camera, its status
 * flags, device capabilities, record settings, storage choices, audio status and stream profiles.
 * Every value is set once in the constructor and the setters are private, so any change means
 * building a new instance, which the builder class does by copying the old values.
 */
using System;
using System.Collections.Generic;
using Telvonex.Core.Contracts;
using Services.Components.AudioConfiguration;
using Services.Components.Cameras;
using Services.Components.RecordConfiguration;
using Services.Components.StreamProfiles;

namespace Services.Components.Configuration.Cameras
{
	public class CameraConfiguration
	{
		/// <summary>
		/// Stores each argument as given, without checks or copying; collections are kept by
		/// reference, so changes made to a passed list through another reference show up here.
		/// </summary>
		public CameraConfiguration( Camera camera, ConfigurationStatus status, StorageStatus storageStatus, bool isMultiplePortDevice, bool hasPirSupport, IEnumerable<Resolution> resolutions, string modelName, string firmwareVersion, CameraRecordConfiguration continuousRecordConfiguration, CameraRecordConfiguration motionRecordConfiguration, IList<Services.Components.Storage.StorageConfiguration> storageConfigurations, Services.Components.Storage.StorageConfiguration selectedStorageConfiguration, DateTime? oldestRecording, bool hasApplicationSupport, CameraAudioStatus cameraAudioStatus, bool isRotationSupported, bool isMultipleViewDevice, IEnumerable<StreamProfile> streamProfiles )
		{
			this.Camera = camera;
			this.Status = status;
			this.StorageStatus = storageStatus;
			this.IsMultiplePortDevice = isMultiplePortDevice;
			this.HasPirSupport = hasPirSupport;
			this.Resolutions = resolutions;
			this.ModelName = modelName;
			this.FirmwareVersion = firmwareVersion;
			this.ContinuousRecordConfiguration = continuousRecordConfiguration;
			this.MotionRecordConfiguration = motionRecordConfiguration;
			this.StorageConfigurations = storageConfigurations;
			this.SelectedStorageConfiguration = selectedStorageConfiguration;
			this.OldestRecording = oldestRecording;
			this.HasApplicationSupport = hasApplicationSupport;
			this.CameraAudioStatus = cameraAudioStatus;
			this.IsRotationSupported = isRotationSupported;
			this.IsMultipleViewDevice = isMultipleViewDevice;
			this.StreamProfiles = streamProfiles;
		}

		public Camera Camera { get; private set; }
		public ConfigurationStatus Status { get; private set; }
		public StorageStatus StorageStatus { get; private set; }
		public bool IsMultiplePortDevice { get; private set; }
		public IEnumerable<Resolution> Resolutions { get; private set; }
		public string ModelName { get; private set; }
		/// <summary>
		/// A plain string as reported, unlike the Version values used for firmware thresholds;
		/// comparing it with them needs parsing first.
		/// </summary>
		public string FirmwareVersion { get; private set; }
		public CameraRecordConfiguration ContinuousRecordConfiguration { get; private set; }
		public CameraRecordConfiguration MotionRecordConfiguration { get; private set; }
		public IList<Services.Components.Storage.StorageConfiguration> StorageConfigurations { get; private set; }
		/// <summary>
		/// Set independently of StorageConfigurations; nothing here ensures it is one of those
		/// entries, and it may be null.
		/// </summary>
		public Services.Components.Storage.StorageConfiguration SelectedStorageConfiguration { get; private set; }
		public bool HasPirSupport { get; private set; }
		/// <summary>
		/// Null when no oldest recording is known, as in an empty configuration.
		/// </summary>
		public DateTime? OldestRecording { get; private set; }
		public bool HasApplicationSupport { get; private set; }
		public CameraAudioStatus CameraAudioStatus { get; private set; }
		public bool IsRotationSupported { get; private set; }
		public bool IsMultipleViewDevice { get; private set; }
		public IEnumerable<StreamProfile> StreamProfiles { get; private set; }
	}
}
