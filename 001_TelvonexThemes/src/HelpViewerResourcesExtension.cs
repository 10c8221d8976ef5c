using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Markup;
using Telvonex.Themes.Private;

namespace Telvonex.Themes
{
    /// <summary>
    /// Markup extension to return a <see cref="ResourceDictionary"/> with the resources for the HelpViewer.
    /// </summary>
    [MarkupExtensionReturnType(typeof(ResourceDictionary))]
    public class HelpViewerResourcesExtension : MarkupExtension
    {
        /// <summary>
        /// Gets a value indicating whether the <see cref="HelpViewerResourceDictionary"/> has been set.
        /// </summary>
        /// <value><c>true</c> if the <see cref="HelpViewerResourceDictionary"/> has been set; otherwise, <c>false</c>.</value>
        public static bool IsHelpViewerResourceDictionarySet { get { return HelpViewerResourceDictionary != null; } }

        /// <summary>
        /// Gets or sets the current theme being edited by the designer.
        /// </summary>
        /// <value>The designer theme.</value>
        public string DesignerTheme { get; set; }

        /// <summary>
        /// Gets or sets the assembly containing the theme being edited by the designer.
        /// </summary>
        /// <value>The designer assembly.</value>
        public string DesignerAssembly { get; set; }

        /// <summary>
        /// The current <see cref="ResourceDictionary"/> for the HelpViewer.
        /// </summary>
        private static ResourceDictionary HelpViewerResourceDictionary { get; set; }

        /// <summary>
        /// Sets the HelpViewer theme <see cref="Uri"/>.
        /// </summary>
        /// <param name="themeUri">The <see cref="Uri"/> to the theme.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="themeUri"/> is null.</exception>
        public static void SetTheme(Uri themeUri)
        {
            // Replaces the shared dictionary for every later ProvideValue call. Dictionaries
            // already handed out keep the old theme. A null Uri makes the Source setter throw
            // ArgumentNullException.
            HelpViewerResourceDictionary = new ResourceDictionary { Source = themeUri };
        }

        /// <summary>
        /// When implemented in a derived class, returns an object that is set as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // In the designer the dictionary is rebuilt on every call from DesignerAssembly and
            // DesignerTheme. This overwrites anything set through SetTheme in that process.
            if (serviceProvider.IsInDesignMode())
            {
                HelpViewerResourceDictionary = new ResourceDictionary { Source = GetDesignerResources() };
            }

            // The dictionary is static and created lazily. The first call with nothing set falls
            // back to Generic.xaml, and all later callers share that one instance until SetTheme
            // replaces it.
            return HelpViewerResourceDictionary ?? (HelpViewerResourceDictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/Telvonex.Themes;component/Themes/Generic.xaml") });
        }

        /// <summary>
        /// Constructs the <see cref="Uri"/> to where the theme currently being edited by the designer is located.
        /// </summary>
        /// <returns>The <see cref="Uri"/> to the current theme.</returns>
        private Uri GetDesignerResources()
        {
            string theme = string.Format("pack://application:,,,/{0};component/Themes/{1}.xaml", DesignerAssembly, DesignerTheme);

            return new Uri(theme);
        }
    }
}
