/*
 * Holds one device reply as a response code plus its raw bytes. The constructor rejects a null
 * byte array, and the code cannot be changed afterwards.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Telvonex.Core.Contracts;

    internal class SetupResponse
    {
        public SetupResponse(ResponseCode responseCode, byte[] message)
        {
            Parameter.RequiresNotNull(message);

            this.ResponseCode = responseCode;
            this.RawMessage = message;
        }

        #region Properties

        public ResponseCode ResponseCode { get; private set; }

        public IEnumerable<byte> RawMessage { get; set; }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Decodes the bytes as ASCII, so any byte above 127 appears as a question mark rather than
        /// its original value.
        /// </summary>
        public override string ToString()
        {
            return Encoding.ASCII.GetString(this.RawMessage.ToArray());
        }

        #endregion
    }
}
