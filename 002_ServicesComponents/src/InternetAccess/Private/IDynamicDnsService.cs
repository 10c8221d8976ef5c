namespace Services.Components.InternetAccess.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.OAuth;

    /// <summary>
    ///     Registers cameras with the user's dynamic DNS in the cloud and resolves them.
    /// </summary>
    public interface IDynamicDnsService
    {
        /// <summary>Registers the camera under a new host name.</summary>
        Task RegisterCameraAsync(string serialNumber, TokenCredentials credentials, CancellationToken cancellationToken);

        /// <summary>Gives where the dynamic DNS finds the camera, or null when it is not registered.</summary>
        Task<DnsResolveResult> ResolveCameraAsync(string serialNumber, TokenCredentials credentials, CancellationToken cancellationToken = default(CancellationToken));
    }
}
