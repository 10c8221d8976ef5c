namespace Core.Components.NetworkAttachedStorage
{
    /// <summary>
    ///     The NAS API of a QNAP (HTTP on port 8080).
    /// </summary>
    public interface IQnapNasApi : INasApi
    {
    }
}
