using System;
using System.Windows;
using System.Windows.Markup;

namespace Telvonex.Themes
{
    /// <summary>
    /// Markup extension to easily apply the default style to the <see cref="ConfigurationDialog"/> window.
    /// </summary>
    [MarkupExtensionReturnType(typeof(Style))]
    public class ConfigDialogStyleExtension : MarkupExtension
    {
        /// <summary>
        /// When implemented in a derived class, returns an object that is set as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A dynamic reference is used instead of a one-time lookup, so the window takes the
            // style again whenever the theme dictionaries are replaced at runtime.
            DynamicResourceExtension dynamicResourceExtension = new DynamicResourceExtension(TelvonexStyles.ConfigDialogWindowStyleKey);
            // Passing the caller's provider on returns exactly what the dynamic reference yields
            // for this target.
            return dynamicResourceExtension.ProvideValue(serviceProvider);
        }
    }
}
