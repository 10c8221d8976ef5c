/*
 * Outcome of an SRV lookup. A successful result carries the endpoint, while a failed one has
 * IsSuccessful false and a null endpoint.
 */
using System.Net;
using Telvonex.Core.Contracts;

namespace Core.Components.Srv {
    public class SrvRecordResult {
        public SrvRecordResult(IPEndPoint ipEndPoint) {
            Parameter.RequiresNotNull(ipEndPoint, nameof(ipEndPoint));
            IpEndPoint = ipEndPoint;
            IsSuccessful = true;
        }

        private SrvRecordResult() { }
        /// <summary>
        /// Creates a new instance each time it is read.
        /// </summary>
        public static SrvRecordResult Failed { get { return new SrvRecordResult() { IsSuccessful = false }; } }
        public IPEndPoint IpEndPoint { get; private set; }
        public bool IsSuccessful { get; private set; }
    }
}
