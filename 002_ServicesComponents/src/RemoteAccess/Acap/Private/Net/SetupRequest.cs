/*
 * Carries one request for the ACAP: a request type plus a string message, both fixed at
 * construction. The constructor rejects a null message.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net
{
    using System;

    using Telvonex.Core.Contracts;

    internal class SetupRequest : ISetupRequest
    {
        public SetupRequest(AcapRequestType requestType, String message)
        {
            Parameter.RequiresNotNull(message);
            
            this.RequestType = requestType;
            this.Message = message;
        }

        #region Implementation of ISetupRequest

        public AcapRequestType RequestType { get; private set; }

        public String Message { get; private set; }

        #endregion
    }
}
