using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Parameters.Network.UPnP;
using Services.Components.Cameras;
namespace Services.Components.InternetAccess.Private
{
    /// <summary>
    /// Reads and writes the camera's NAT traversal setting through its parameter interface, using
    /// the values "yes" and "no".
    /// </summary>
    internal class GatewayService : IGatewayService
    {
        private const string Yes = "yes";
        private const string No = "no";
        private readonly IParamClient paramClient;
        /// <summary>
        /// Built once and reused for every state query, since only the enabled flag is ever
        /// requested.
        /// </summary>
        private readonly List<string> requestParameters;
        public GatewayService(IParamClient paramClient)
        {
            this.paramClient = paramClient;
            requestParameters = new List<string>
            {
                NATTraversal.Enabled
            };
        }
        /// <summary>
        ///     Enables NAT traversal on the camera
        /// </summary>
        /// <param name="camera">
        ///     The camera
        /// </param>
        /// <param name="cancellationToken">
        ///     Used to cancel the task
        /// </param>
        public Task EnableNATTraversalAsync(Camera camera, CancellationToken cancellationToken = default(CancellationToken))
        {
            Parameter.RequiresNotNull(camera, nameof(camera));
            Log.Info("Enable NAT traversal for: {0}", camera);
            // Enable and disable differ only in the value written, so both go through
            // CreateNATTraversalRequest to keep the request shape identical.
            return paramClient.SetParametersAsync(new VapixDevice(camera.Address, camera.Port, camera.Credentials), CreateNATTraversalRequest(true), cancellationToken);
        }
        /// <summary>
        ///     Disables NAT traversal on the camera
        /// </summary>
        /// <param name="camera">
        ///     The camera
        /// </param>
        /// <param name="cancellationToken">
        ///     The cancellation token to stop a long-running task
        /// </param>
        public Task DisableNATTraversalAsync(Camera camera, CancellationToken cancellationToken = default(CancellationToken))
        {
            Parameter.RequiresNotNull(camera, nameof(camera));
            Log.Info("Disable NAT Traversal for: {0}", camera);
            return paramClient.SetParametersAsync(new VapixDevice(camera.Address, camera.Port, camera.Credentials), CreateNATTraversalRequest(false), cancellationToken);
        }
        /// <summary>
        ///     Check if NAT traversal is enabled on the camera
        /// </summary>
        /// <param name="camera">The camera</param>
        /// <param name="cancellationToken">Used to cancel the task</param>
        /// <returns>
        ///     A task of <type>bool</type> with true if NAT within the camera is enabled.
        /// </returns>
        public Task<bool> IsNATEnabledAsync(Camera camera, CancellationToken cancellationToken = default(CancellationToken))
        {
            Parameter.RequiresNotNull(camera, nameof(camera));
            return paramClient
                .GetParametersAsync(new VapixDevice(camera.Address, camera.Port, camera.Credentials), requestParameters, cancellationToken)
                .Then(result => IsNATEnabled(result));
        }
        /// <summary>
        /// The comparison is case-sensitive and exact: only "yes" counts as enabled, so a missing
        /// key, "no" or "Yes" all give false.
        /// </summary>
        private static bool IsNATEnabled(NameValueCollection nameValueCollection)
        {
            return nameValueCollection[NATTraversal.Enabled] == Yes;
        }
        private static NameValueCollection CreateNATTraversalRequest(bool enabled)
        {
            return new NameValueCollection() { { NATTraversal.Enabled, enabled ? Yes : No } };
        }
    }
}
