/*
 * Holds an OAuth token and secret as XML elements; TokenCredentialsService stores protected
 * strings here and writes an instance with both left null to remove credentials.
 */
namespace Services.Components.InternetAccess.OAuth
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("OAuthCredentials")]
    public class OAuthCredentials
    {
        /// <summary>
        /// Parameterless constructor lets XmlSerializer create the object before filling its
        /// properties.
        /// </summary>
        public OAuthCredentials()
        {
        }

        public OAuthCredentials(string token, string tokenSecret)
        {
            this.Token = token;
            this.TokenSecret = tokenSecret;
        }

        [XmlElement("Token")]
        public string Token { get; set; }

        [XmlElement("TokenSecret")]
        public string TokenSecret { get; set; }
    }
}
