namespace Core.Components.Srv.Private
{
    using System.Collections.Generic;
    using System.Linq;

    using Telvonex.Core.Contracts;

    /// <summary>
    /// Class representing a request to a DNS server
    /// </summary>
    internal class Request
    {
        #region Constants and Fields

        /// <summary>
        /// Header of the question request
        /// </summary>
        private readonly IEnumerable<byte> header;

        /// <summary>
        /// Question in the request
        /// </summary>
        private readonly IEnumerable<byte> question;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Request"/> class.
        /// </summary>
        /// <param name="header">Gets the header of the request</param>
        /// <param name="question">Gets the question of the request</param>
        public Request(IEnumerable<byte> header, IEnumerable<byte> question)
        {
            // Both parts are required because the packet is always the header followed by the
            // question.
            Parameter.RequiresNotNull(header, "header");
            Parameter.RequiresNotNull(question, "question");
            this.header = header;
            this.question = question;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets request data for the request
        /// </summary>
        public IEnumerable<byte> RequestData
        {
            get
            {
                // Concat is lazy, so the header bytes and question bytes are joined each time this
                // is enumerated, header first as the wire format requires.
                return this.header.Concat(this.question);
            }
        }

        #endregion
    }
}
