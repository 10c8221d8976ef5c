/*
 * Gives tests a container from the client's composition root. BuildWithoutSettings first builds a
 * throwaway container only to learn the application-data and current-user application-data
 * folders, deletes both recursively where present, and disposes it. It then builds a fresh
 * container that finds no saved settings. Callers dispose what they get.
 */
namespace Tests
{
    using System.IO;

    using Autofac;

    using global::Core.Components.Settings;

    using Telvonex.Core.DependencyInjection;

    /// <summary>
    ///     Builds the client's container through its composition root, over settings folders that
    ///     each test starts empty.
    /// </summary>
    internal static class Container
    {
        public static IContainer Build()
        {
            return CompositionRoot.Build();
        }

        public static IContainer BuildWithoutSettings()
        {
            using (var container = Build())
            {
                DeleteFolder(container.Resolve<IApplicationDataPath>().Value);
                DeleteFolder(container.Resolve<ICurrentUserApplicationDataPath>().Value);
            }

            return Build();
        }

        private static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
