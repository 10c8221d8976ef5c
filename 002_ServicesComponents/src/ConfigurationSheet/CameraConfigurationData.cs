namespace Services.Components.ConfigurationSheet
{
    using System.IO;
    using Telvonex.Core.Contracts;
    using Cameras;
    using Configuration.Cameras;
    using RecordConfiguration;
    using Storage;

    /// <summary>
    /// Class containing the camera configuration sheet printing report contents
    /// </summary>
    public class CameraConfigurationData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraConfigurationData"/> class.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="generalData">The general data.</param>
        /// <param name="continuousConfiguration">The continuous configuration.</param>
        /// <param name="motionConfiguration">The motion configuration.</param>
        /// <param name="status">The status.</param>
        /// <param name="storageConfiguration">The storage configuration.</param>
        /// <param name="storageStatus">The storage status.</param>
        /// <param name="snapshotStream">The snapshot stream.</param>
        public CameraConfigurationData(
            Camera camera,
            CameraGeneralData generalData,
            CameraRecordConfiguration continuousConfiguration,
            CameraRecordConfiguration motionConfiguration,
            ConfigurationStatus status,
            StorageConfiguration storageConfiguration,
            StorageStatus storageStatus,
            Stream snapshotStream)
        {
            // Only the camera and the general data are required. Every other argument, including
            // the snapshot stream, may be null.
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNull(generalData, "generalData");

            this.Camera = camera;
            this.GeneralData = generalData;
            // The continuous and motion configurations share one type. Which one is which depends
            // only on the order of the constructor arguments.
            this.ContinuousConfiguration = continuousConfiguration;
            this.MotionConfiguration = motionConfiguration;
            this.Status = status;
            this.StorageConfiguration = storageConfiguration;
            this.StorageStatus = storageStatus;
            // The stream is stored as it is and is never disposed here. Whoever creates this
            // object keeps ownership of the stream and decides when it is read and disposed.
            this.SnapshotStream = snapshotStream;
        }

        /// <summary>
        /// Gets the camera.
        /// </summary>
        /// <value>
        /// The camera.
        /// </value>
        public Camera Camera { get; private set; }

        /// <summary>
        /// Gets the general data.
        /// </summary>
        /// <value>
        /// The general data.
        /// </value>
        public CameraGeneralData GeneralData { get; private set; }

        /// <summary>
        /// Gets the continuous configuration.
        /// </summary>
        /// <value>
        /// The continuous configuration.
        /// </value>
        public CameraRecordConfiguration ContinuousConfiguration { get; private set; }

        /// <summary>
        /// Gets the motion configuration.
        /// </summary>
        /// <value>
        /// The motion configuration.
        /// </value>
        public CameraRecordConfiguration MotionConfiguration { get; private set; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public ConfigurationStatus Status { get; private set; }

        /// <summary>
        /// Gets the storage configuration.
        /// </summary>
        /// <value>
        /// The storage configuration.
        /// </value>
        public StorageConfiguration StorageConfiguration { get; private set; }

        /// <summary>
        /// Gets the storage status.
        /// </summary>
        /// <value>
        /// The storage status.
        /// </value>
        public StorageStatus StorageStatus { get; private set; }

        /// <summary>
        /// Gets the snapshot stream.
        /// </summary>
        /// <value>
        /// The snapshot stream.
        /// </value>
        public Stream SnapshotStream { get; private set; }
    }
}
