using Telvonex.Web.Net;

namespace Services.Components.InstallCameras
{
    #region Using Directives

    #endregion Using Directives

    /// <summary>
    /// Firmware Download progress per camera model-name 
    /// </summary>
    public class FirmwareDownloadCameraProgress
    {
        #region Constructors
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="modelName">The model name of the camera.</param>
        /// <param name="downloadTaskProgress">The download progress.</param>
        public FirmwareDownloadCameraProgress(string modelName, DownloadTaskProgress downloadTaskProgress)
        {
            // Both values are kept as given, with no null checks.
            ModelName = modelName;
            DownloadTaskProgress = downloadTaskProgress;
        }

        #endregion // Constructors


        #region Public Properties

        /// <summary>
        /// Gets the model name of the camera.
        /// </summary>
        /// <value>The model name of the camera.</value>
        public string ModelName { get; private set; }
        /// <summary>
        /// Gets the data for the firmware download progress of the camera.
        /// </summary>
        /// <value>The camera firmware download progress.</value>
        public DownloadTaskProgress DownloadTaskProgress { get; private set; }

        #endregion // Public Properties
    }
}
