namespace Services.Components.ConfigurationSheet
{
    using AudioConfiguration;
    using RemoteAccess.Acap;

    /// <summary>
    /// Class containing general camera information
    /// </summary>
    public class CameraGeneralData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraGeneralData"/> class.
        /// </summary>
        /// <param name="dhcpEnabled">if set to <c>true</c> [DHCP enabled].</param>
        /// <param name="modelName">Name of the model.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <param name="audioStatus">The audio status.</param>
        /// <param name="remoteAccessStatus">The remote access status.</param>
        /// <param name="isRemoteAddress">if set to <c>true</c> [is remote address].</param>
        public CameraGeneralData(
            bool dhcpEnabled,
            string modelName,
            string firmwareVersion,
            CameraAudioStatus audioStatus,
            AcapStatus remoteAccessStatus,
            bool isRemoteAddress)
        {
            // None of the arguments are checked. The model name and firmware version may be null
            // or empty and are passed through unchanged.
            this.DhcpEnabled = dhcpEnabled;
            this.ModelName = modelName;
            this.FirmwareVersion = firmwareVersion;
            this.AudioStatus = audioStatus;
            // The remote access status is taken as an AcapStatus value and stored exactly as
            // given.
            this.RemoteAccessStatus = remoteAccessStatus;
            // This flag is kept separate from DhcpEnabled. The two are supplied independently by
            // the caller, and nothing in this class relates one to the other.
            this.IsRemoteAddress = isRemoteAddress;
        }

        /// <summary>
        /// Gets a value indicating whether [DHCP enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [DHCP enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool DhcpEnabled { get; private set; }

        /// <summary>
        /// Gets the name of the model.
        /// </summary>
        /// <value>
        /// The name of the model.
        /// </value>
        public string ModelName { get; private set; }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <value>
        /// The firmware version.
        /// </value>
        public string FirmwareVersion { get; private set; }

        /// <summary>
        /// Gets the audio status.
        /// </summary>
        /// <value>
        /// The audio status.
        /// </value>
        public CameraAudioStatus AudioStatus { get; private set; }

        /// <summary>
        /// Gets the remote access status.
        /// </summary>
        /// <value>
        /// The remote access status.
        /// </value>
        public AcapStatus RemoteAccessStatus { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [is remote address].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is remote address]; otherwise, <c>false</c>.
        /// </value>
        public bool IsRemoteAddress { get; private set; }
    }
}
