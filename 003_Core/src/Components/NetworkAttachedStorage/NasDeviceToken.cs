namespace Core.Components.NetworkAttachedStorage
{
    using Telvonex.Core.Contracts;

    /// <summary>
    /// Nas device token class.
    /// </summary>
    public class NasDeviceToken
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NasDeviceToken" /> class.
        /// </summary>
        /// <param name="host">
        /// The host.
        /// </param>
        /// <param name="apiPort">
        /// The API port.
        /// </param>
        /// <param name="token">
        /// The token.
        /// </param>
        public NasDeviceToken(string host, int apiPort, object token)
        {
            // Host must be non-null but may be empty. The port check accepts zero and has no upper
            // bound, so 0 and values above 65535 both pass. Token may be any non-null object.
            Parameter.RequiresNotNull(host, nameof(host));
            Parameter.Requires(apiPort >= 0, nameof(apiPort));
            Parameter.RequiresNotNull(token, nameof(token));

            this.Host = host;
            this.ApiPort = apiPort;
            this.Token = token;
        }

        /// <summary>
        /// Gets Host.
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// Gets API Port.
        /// </summary>
        public int ApiPort { get; private set; }

        /// <summary>
        /// Gets Nas Token.
        /// </summary>
        public object Token { get; private set; }
    }
}
