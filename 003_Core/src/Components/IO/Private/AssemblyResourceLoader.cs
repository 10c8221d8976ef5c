/*
 * Opens an embedded resource of the entry assembly whose manifest name ends with the given name,
 * ignoring case; the first match wins, and no match makes First throw.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Telvonex.Core.Contracts;
using Core.Components.IO;

namespace Core.Components.IO.Private
{
    internal class AssemblyResourceLoader : IAssemblyResourceLoader
    {
        public Stream GetResourceStreamFromName(string resourceName)
        {
            Parameter.RequiresNotNull(resourceName, nameof(resourceName));

            var fullName = Assembly.GetEntryAssembly().GetManifestResourceNames()
                .First(resource => resource.EndsWith(resourceName, System.StringComparison.OrdinalIgnoreCase));

            return Assembly.GetEntryAssembly().GetManifestResourceStream(fullName);
        }
    }
}
