using System.Net;

namespace Core.Components.Srv.Private
{
    /// <summary>
    /// An Additional Record
    /// </summary>
    internal class Additional
    {
        /// <summary>
        /// Assigns the Domain, Authority Type, Authority Class, 
        /// Time To Live, Reponse Length, and Resource Data (Address) to their
        /// corresponding property.
        /// </summary>
        public Additional(string domain, int authorityType, int authorityClass, uint ttl, int responseLength, IPAddress address)
        {
            Domain = domain;
            AuthorityType = authorityType;
            AuthorityClass = authorityClass;
            TTL = ttl;
            ResponseLength = responseLength;
            Address = address;
        }

        /// <summary>
        /// Gets the Domain.
        /// </summary>
        /// <value>The Domain.</value>
        public string Domain
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Authority Type.
        /// </summary>
        public int AuthorityType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Authority Class.
        /// </summary>
        public int AuthorityClass
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Time To Live.
        /// </summary>
        public uint TTL
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Response Length.
        /// </summary>
        public int ResponseLength
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Resource Data (Address).
        /// </summary>
        public IPAddress Address
        {
            get;
            private set;
        }
    }
}
