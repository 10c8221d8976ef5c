namespace Services.Components.NetworkAttachedStorage
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for service handling controlling NAS storage on device
    /// </summary>
    public interface INasService
    {
        /// <summary>
        /// Determines whether host is an NAS and if it can be configured when connected to diskstation.
        /// </summary>
        /// <param name="host">The host (could be FQDM/IP)</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>True if NAS is found on network and configurable.</returns>
        Task<bool> IsAutoConfigurableNasAsync(string host, CancellationToken ct);

        /// <summary>
        /// Determines whether a host could be an NAS and if it can be configured when connected to diskstation.
        /// </summary>
        /// <param name="host">The host (could be FQDM/IP)</param>
        /// <returns>True if NAS is found on network and configurable.</returns>
        bool IsAutoConfigurableNasFromCash(string host);

        /// <summary>
        /// Builds the nas configuration which will be used to configure NAS on cameras.
        /// </summary>
        /// <param name="host">The host (could be FQDM/IP)</param>
        /// <param name="credentials">The credentials</param>
        /// <param name="shareName">The share name.</param>
        /// <param name="cameraNasInfoList">NAS information about cameras.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>NasConfiguration will all info needed for camera/NAS configuration.</returns>
        Task<NasConfiguration> BuildNasConfigurationAsync(string host, NetworkCredential credentials, string shareName, IEnumerable<CameraNasInfo> cameraNasInfoList, CancellationToken ct);

        /// <summary>
        /// Configures NAS with information in configuration.
        /// </summary>
        /// <param name="nasConfiguration">NasConfiguration with all needed info for camera/NAS configuration.</param>
        /// <param name="ct">The cancellation token</param>
        /// <returns>ConfigureNasResult with result of actions.</returns>
        Task<ConfigureNasResult> ConfigureNasAsync(NasConfiguration nasConfiguration, CancellationToken ct);

        /// <summary>
        /// Deletes the camera from NAS.
        /// </summary>
        /// <param name="cameraNasInfo">The camera NAS information.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>True if deletion to NAS was successful; otherwise false.</returns>
        Task<bool> DeleteCameraFromNasAsync(CameraNasInfo cameraNasInfo, CancellationToken ct);

        /// <summary>
        /// Checks if credentials are valid.
        /// </summary>
        /// <param name="networkCredentials">The network credentials.</param>
        /// <param name="host">The host.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>True if credentials are valid.</returns>
        Task<NasCommunicationResult> ValidateCredentialsAsync(NetworkCredential networkCredentials, string host, CancellationToken ct);
    }
}
