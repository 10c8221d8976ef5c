namespace Services.Components.Configuration.Cameras.Private
{
    using System;
    using System.Collections.Generic;

    using Services.Components.Storage;

    /// <summary>
    /// A camera's storage as read: its state, the storages it offers, the one it records to and
    /// its oldest recording.
    /// </summary>
    internal class StorageConfigurationInfo
    {
        public StorageConfigurationInfo(StorageStatus storageStatus, IList<StorageConfiguration> storageConfigurations, StorageConfiguration selectedStorageConfiguration, DateTime? oldestRecording)
        {
            this.StorageStatus = storageStatus;
            this.StorageConfigurations = storageConfigurations;
            this.SelectedStorageConfiguration = selectedStorageConfiguration;
            this.OldestRecording = oldestRecording;
        }

        public StorageStatus StorageStatus { get; private set; }

        public IList<StorageConfiguration> StorageConfigurations { get; private set; }

        public StorageConfiguration SelectedStorageConfiguration { get; private set; }

        public DateTime? OldestRecording { get; private set; }
    }
}
