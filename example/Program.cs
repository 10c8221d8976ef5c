namespace Example
{
    using System;
    using System.IO;

    using Autofac;

    using Core.Components.IO;
    using Core.Components.Settings;

    using Telvonex.Core.DependencyInjection;

    /// <summary>
    ///     The example: builds the client's container, makes the given name the current site,
    ///     reads it back through a new container, and reads the example's embedded resource.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var siteName = args.Length > 0 ? args[0] : "Example site";

            using (var container = CompositionRoot.Build())
            {
                var currentSite = container.Resolve<ICurrentSettingsGroupSetting>();
                Console.WriteLine("Current site before: '{0}'", currentSite.Value.Name);
                currentSite.Value = new SettingsGroupSerializable { Id = Guid.NewGuid(), Name = siteName };
            }

            using (var container = CompositionRoot.Build())
            {
                var currentSite = container.Resolve<ICurrentSettingsGroupSetting>().Value;
                Console.WriteLine("Current site read by a new container: '{0}' ({1})", currentSite.Name, currentSite.Id);

                using (var reader = new StreamReader(container.Resolve<IAssemblyResourceLoader>().GetResourceStreamFromName("ExampleResource.txt")))
                {
                    Console.WriteLine("Embedded resource: {0}", reader.ReadLine());
                }
            }
        }
    }
}
