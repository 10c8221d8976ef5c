namespace Services.Components.Credentials
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    ///     Finds which of several credentials a camera accepts.
    /// </summary>
    public interface ICredentialsVerifier
    {
        /// <summary>
        ///     Gives the first credential the camera accepts; throws an InvalidCredentialsException
        ///     (a VapixException) when it accepts none.
        /// </summary>
        Task<NetworkCredential> GetCorrectCredentialsAsync(string address, int port, IEnumerable<NetworkCredential> credentials);
    }
}
