namespace Services.Components.NetworkAttachedStorage
{
    using System.Net;

    using Telvonex.Core.Contracts;

    /// <summary>
    /// Class for Nas devices used by the cameras.
    /// </summary>
    public class CameraNasInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraNasInfo"/> class.
        /// </summary>
        /// <param name="cameraSerialNumber">
        /// The camera serial number.
        /// </param>
        /// <param name="credentials">
        /// The credentials.
        /// </param>
        /// <param name="shareName">
        /// Name of the share.
        /// </param>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="isActiveToConfigure">
        /// The is Active To Configure.
        /// </param>
        public CameraNasInfo(string cameraSerialNumber, NetworkCredential credentials, string shareName, string host, bool isActiveToConfigure)
        {
            // Only the serial number is validated; credentials, share name and host may be null
            // when passed to this constructor.
            Parameter.RequiresNotNullOrWhiteSpace(cameraSerialNumber);
            this.CameraSerialNumber = cameraSerialNumber;
            this.NasCredentials = credentials;
            this.ShareName = shareName;
            this.Host = host;
            this.IsActiveToConfigure = isActiveToConfigure;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraNasInfo"/> class, and sets IsActiveToConfigure to default "true".
        /// </summary>
        /// <param name="cameraSerialNumber">
        /// The camera serial number.
        /// </param>
        /// <param name="credentials">
        /// The credentials.
        /// </param>
        /// <param name="shareName">
        /// Name of the share.
        /// </param>
        /// <param name="host">
        /// The host.
        /// </param>
        public CameraNasInfo(string cameraSerialNumber, NetworkCredential credentials, string shareName, string host)
            : this(cameraSerialNumber, credentials, shareName, host, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraNasInfo"/> class to unconfigure the NAS configuration for cameras.
        /// </summary>
        /// <param name="cameraSerialNumber">
        /// The camera serial number.
        /// </param>
        /// <param name="isActiveToConfigure">
        /// The is Active To Configure.
        /// </param>
        public CameraNasInfo(string cameraSerialNumber, bool isActiveToConfigure)
            : this(cameraSerialNumber, new NetworkCredential(string.Empty, string.Empty), string.Empty, string.Empty, isActiveToConfigure)
        {
        }

        public string CameraSerialNumber { get; private set; }

        public NetworkCredential NasCredentials { get; private set; }

        public string ShareName { get; private set; }

        public string Host { get; private set; }

        /// <summary>
        /// False marks the camera for unconfiguration, as used by the serial-number-only
        /// constructor.
        /// </summary>
        public bool IsActiveToConfigure { get; private set; }
    }
}
