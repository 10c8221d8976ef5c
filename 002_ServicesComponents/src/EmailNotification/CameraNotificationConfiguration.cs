namespace Services.Components.EmailNotification
{
    using Services.Components.Cameras;

    /// <summary>
    /// A camera's e-mail notifications: which it supports, which are on, and where they are sent.
    /// </summary>
    public class CameraNotificationConfiguration
    {
        public CameraNotificationConfiguration(Camera camera, bool isTamperingEnabled, bool isStorageDisruptionEnabled, bool isTamperingSupported, bool isStorageDisruptionSupported, bool hasError, EmailNotificationConfiguration emailNotificationConfiguration)
        {
            this.Camera = camera;
            this.IsTamperingEnabled = isTamperingEnabled;
            this.IsStorageDisruptionEnabled = isStorageDisruptionEnabled;
            this.IsTamperingSupported = isTamperingSupported;
            this.IsStorageDisruptionSupported = isStorageDisruptionSupported;
            this.HasError = hasError;
            this.EmailNotificationConfiguration = emailNotificationConfiguration;
        }

        public Camera Camera { get; private set; }

        public bool IsTamperingEnabled { get; private set; }

        public bool IsStorageDisruptionEnabled { get; private set; }

        public bool IsTamperingSupported { get; private set; }

        public bool IsStorageDisruptionSupported { get; private set; }

        /// <summary>
        /// True when the camera's configuration could not be read.
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// The recipient of the configured rules, or null when none is on.
        /// </summary>
        public EmailNotificationConfiguration EmailNotificationConfiguration { get; private set; }
    }
}
