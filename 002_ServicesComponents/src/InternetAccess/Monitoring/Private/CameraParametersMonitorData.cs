using System.Collections.Specialized;
using Telvonex.Core.Logging;

namespace Services.Components.InternetAccess.Monitoring.Private
{
    /// <summary>
    /// Camera data value
    /// </summary>
    internal class CameraParametersMonitorData
    {
        /// <summary>
        /// Parameters stay null unless they are given, so a status-only value carries no
        /// parameters.
        /// </summary>
        public CameraParametersMonitorData(SiteCameraState status, NameValueCollection parameters = null)
        {
            this.Status = status;
            this.Parameters = parameters;
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public SiteCameraState Status { get; private set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public NameValueCollection Parameters { get; private set; }
    }
}
