namespace Core.Components.NetworkAttachedStorage
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Finds which NAS API a host answers, and remembers it per host.
    /// </summary>
    public interface INasApiSelector
    {
        /// <summary>Gives the API already found for the host, or null.</summary>
        INasApi GetNasApiFromCash(string host);

        /// <summary>Gives the API the host answers (QNAP tried first), or null.</summary>
        Task<INasApi> GetNasApiAsync(string host, CancellationToken ct);
    }
}
