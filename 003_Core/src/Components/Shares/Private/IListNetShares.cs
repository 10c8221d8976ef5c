namespace Core.Components.Shares.Private
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    ///     Lists every disk share of a device through the Win32 Net API.
    /// </summary>
    internal interface IListNetShares
    {
        /// <summary>Gives the names of all disk shares, hidden ones too.</summary>
        Task<IEnumerable<string>> ListAllNetworkSharesAsync(string address, string userName, string password);
    }
}
