namespace Core.Components.NetworkAttachedStorage
{
    /// <summary>
    ///     The NAS API of a Buffalo (JSON-RPC over HTTP on port 80).
    /// </summary>
    public interface IBuffaloNasApi : INasApi
    {
    }
}
