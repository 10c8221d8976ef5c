using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Themes.Private;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.IO;

namespace Telvonex.Themes.ThemeImage
{
    /// <summary>
    /// Keeps a cache of ThemeImages in memory for the current theme. Building the cache is done when the current theme is set.
    /// </summary>
    [SingleInstance]
    public class ThemeImageCache : IThemeImageCache
    {
        /// <summary>
        /// String format for URI Theming images.
        /// </summary>
        private const string ImageUriFormat = "pack://application:,,,/{0};component/Themes/{1}/Resources/{2}";

        /// <summary>
        /// File names of the images declared by the subclasses of <see cref="ThemeImageExtension"/>.
        /// </summary>
        private readonly IEnumerable<string> imageFileNames;

        /// <summary>
        /// The current theme.
        /// </summary>
        private string currentTheme;

        /// <summary>
        /// Occurs when the cache has built cache of images.
        /// </summary>
        public event EventHandler CacheBuilt;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemeImageCache"/> class.
        /// </summary>
        public ThemeImageCache(string assembly)
        {
            this.assembly = assembly;
            this.imageCache = new Dictionary<Uri,ImageSource>();
            // The query is lazy, so the assembly scan actually runs on each BuildCache and sees
            // every assembly loaded by then.
            this.imageFileNames = GetImageFileNames();
        }

        /// <summary>
        /// Build a cache of <see cref="ImageSource"/>s for the provided theme.
        /// </summary>
        /// <param name="currentTheme">The current theme.</param>
        public void BuildCache(string currentTheme)
        {
            // Must be assigned before BuildUri runs, because the theme is a segment of every
            // cached URI.
            this.currentTheme = currentTheme;
            // A fresh dictionary drops the previous theme's images, so lookups only find images of
            // the theme just built.
            this.imageCache = new Dictionary<Uri, ImageSource>();

            foreach (string imageFileName in this.imageFileNames)
            {
                Uri uri = BuildUri(imageFileName);

                ImageSource imageSource = uri == null ? null : ConvertToImageSource(uri);
                if (imageSource != null)
                {
                    // Add throws if two extension types declare the same file name, since both map
                    // to the same URI.
                    this.imageCache.Add(uri, imageSource);
                }
            }

            // Raised only after every image is loaded, so handlers that re-query the cache get the
            // new theme's images.
            this.OnCacheBuilt();
        }

        /// <summary>
        /// Gets the cached image for the provided uri.
        /// </summary>
        /// <param name="uri">The uri.</param>
        /// <returns>The <see cref="ImageSource"/>.</returns>
        public ImageSource GetCachedImage(Uri uri)
        {
            Parameter.RequiresNotNull(uri);

            // A URI that is not in the cache gives null, so callers can fall back to the warning
            // image.
            return this.imageCache.TryGetValue(uri, out var image) ? image : null;
        }

        /// <summary>
        /// Gets the cached image.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The <see cref="ImageSource"/>.</returns>
        public ImageSource GetCachedImage(string name)
        {
            // Any dot counts as an extension. "Save" becomes Save.png, while "Save.ico" is used
            // unchanged.
            Uri uri = name.Contains(".") ? this.BuildUri(name) : this.BuildUri(name + ".png");

            return this.GetCachedImage(uri);
        }

        /// <summary>
        /// Gets the image for the provided resource name from the cached images.
        /// </summary>
        /// <param name="name">The name.</param>
        public static ImageSource GetImage(string name)
        {
            // Resolves the registered cache on every call, so it reads whatever theme was built
            // last.
            return ServiceResolver.Resolve<IThemeImageCache>().GetCachedImage(name);
        }

        /// <summary>
        /// Handles the CachedBuilt event.
        /// </summary>
        protected virtual void OnCacheBuilt()
        {
            if(this.CacheBuilt != null)
            {
                this.CacheBuilt(this, EventArgs.Empty);
            }
        }

        private static IEnumerable<string> GetImageFileNames()
        {
            // Each ThemeImageExtension subclass must expose its file name as its first public
            // field, and that field must be static because it is read with a null instance. A
            // subclass without public fields makes the index throw.
            return AppDomain.CurrentDomain.
                GetAssemblies().
                SelectMany(assembly => GetLoadableTypes(assembly), (assembly, type) => new { assembly, type }).
                Where(e => e.type.IsSubclassOf(typeof(ThemeImageExtension))).
                Select(e => e.type).
                Select(imageExtension => imageExtension.GetFields()[0].GetValue(null).ToString());
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Assemblies that load only partly still contribute the types that did load; the
                // null entries for failed types are dropped.
                return e.Types.Where(type => type != null);
            }
        }

        private static ImageSource ConvertToImageSource(Uri uri)
        {
            try
            {
                var image = new BitmapImage(uri);
                // Freezing makes the bitmap immutable, so the one cached instance can be shared
                // across elements and threads.
                image.Freeze();

                return image;
            }
            catch (IOException)
            {
                Log.Warn("Error while decoding icon: {0}", uri);

                // A missing or unreadable file is logged and skipped, so BuildCache still
                // completes and raises CacheBuilt.
                return null;
            }
            catch (UriFormatException)
            {
                Log.Warn("Error while decoding icon: {0}. The provided uri is not correct", uri);

                throw;
            }
            catch (NotSupportedException)
            {
                Log.Warn("Error while decoding icon: {0}", uri);

                throw;
            }
        }

        private Uri BuildUri(string name)
        {
            string uri = string.Format(CultureInfo.InvariantCulture, ImageUriFormat, this.assembly, this.currentTheme, name);

            try
            {
                return new Uri(uri);
            }
            catch (UriFormatException)
            {
                Log.Warn("Error while decoding icon: {0}. The provided uri is not correct", uri);
            }

            return null;
        }
        /// <summary>
        /// The constructor always overwrites this initial value.
        /// </summary>
        private readonly string assembly = "Telvonex.Themes";
        private Dictionary<Uri, ImageSource> imageCache;
    }
}
