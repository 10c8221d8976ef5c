namespace Core.Components.IO
{
    using System.IO;

    /// <summary>
    ///     Reads the embedded resources of the program's entry assembly.
    /// </summary>
    public interface IAssemblyResourceLoader
    {
        /// <summary>
        ///     Opens the first resource whose name ends with the given name, ignoring case.
        /// </summary>
        Stream GetResourceStreamFromName(string resourceName);
    }
}
