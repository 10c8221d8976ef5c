using Telvonex.Core.Contracts;

namespace Core.Components.NetworkAttachedStorage
{
    /// <summary>
    /// Reprecergent a NAS username/password combination
    /// </summary>
    public class NasCredential
    {
        /// <summary>
        /// Initialize a new instance of a NAS crendtials object
        /// </summary>
        /// <param name="userName">The NAS administrative username</param>
        /// <param name="password">The NAS administrative password</param>
        public NasCredential(string userName, string password)
        {
            // A null username is rejected, but an empty one is accepted here and only rejected
            // later by BuildJsonMethodPostData.
            Parameter.RequiresNotNull(userName);
            UserName = userName;
            // A null password is accepted and sent as JSON null.
            Password = password;
        }

        /// <summary>
        /// NAS administrative username
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// NAS administrative password
        /// </summary>
        public string Password { get; set; }
    }
}
