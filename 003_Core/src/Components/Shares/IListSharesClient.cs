namespace Core.Components.Shares
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    ///     Lists the SMB disk shares of a storage device.
    /// </summary>
    public interface IListSharesClient
    {
        /// <summary>
        ///     Gives the names of the disk shares, hidden ones (ending in $) left out; throws
        ///     <see cref="CredentialsException" />, <see cref="NoContactException" /> or
        ///     <see cref="ListSharesException" />.
        /// </summary>
        Task<IEnumerable<string>> ListSharesAsync(string address, string userName, string password);
    }
}
