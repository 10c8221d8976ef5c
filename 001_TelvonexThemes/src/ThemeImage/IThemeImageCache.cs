using System;
using System.Windows.Media;

namespace Telvonex.Themes.ThemeImage
{
    /// <summary>
    /// Service for building a cache of <see cref="ImageSource"/>s.
    /// </summary>
    public interface IThemeImageCache
    {
        /// <summary>
        /// Occurs when the cache has built cache of images.
        /// </summary>
        event EventHandler CacheBuilt;

        /// <summary>
        /// Build a cache of <see cref="ImageSource"/>s for the provided theme.
        /// </summary>
        /// <param name="currentTheme">The current theme.</param>
        void BuildCache(string currentTheme);

        /// <summary>
        /// Gets the cached image for the provided uri.
        /// </summary>
        /// <param name="uri">The uri.</param>
        /// <returns>The <see cref="ImageSource"/>.</returns>
        ImageSource GetCachedImage(Uri uri);

        /// <summary>
        /// Gets the cached image.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The <see cref="ImageSource"/>.</returns>
        ImageSource GetCachedImage(string name);
    }
}
