using System;

namespace Core.Components.Srv.Private
{
    /// <summary>
    /// An Authority Record
    /// </summary>
    internal class Authority
    {
        /// <summary>
        /// Assigns the Domain, Authority Type, Authority Class,
        /// Time To Live, Response Length, and Target Domain
        /// Variables to their corresponding properties.
        /// </summary>
        /// <param name="domain">Domain.</param>
        /// <param name="authorityType">Authority type.</param>
        /// <param name="authorityClass">Authority class.</param>
        /// <param name="ttl">Ttl.</param>
        /// <param name="responseLength">Response length.</param>
        /// <param name="targetDomain">Target domain.</param>
        public Authority(string domain, int authorityType, int authorityClass, uint ttl, int responseLength, string targetDomain)
        {
            Domain = domain;
            AuthorityType = authorityType;
            AuthorityClass = authorityClass;
            TTL = ttl;
            ResponseLength = responseLength;
            TargetDomain = targetDomain;
        }

        /// <summary>
        /// Gets the Domain.
        /// </summary>
        /// <value>The Domain.</value>
        public String Domain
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
        /// Gets the Allocated Target Domain.
        /// </summary>
        public string TargetDomain
        {
            get;
            private set;
        }
    }
}
