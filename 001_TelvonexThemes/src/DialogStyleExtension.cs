using System;
using System.Windows;
using System.Windows.Markup;

namespace Telvonex.Themes
{
    /// <summary>
    /// Markup extension to easily apply the default style to the <see cref="Dialog{TViewModel}"/> windows.
    /// </summary>
    [MarkupExtensionReturnType(typeof(Style))]
    public class DialogStyleExtension : MarkupExtension
    {
        /// <summary>
        /// When implemented in a derived class, returns an object that is set as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue (IServiceProvider serviceProvider)
        {
            DynamicResourceExtension dynamicResourceExtension = new DynamicResourceExtension(TelvonexStyles.DialogWindowStyleKey);
            return dynamicResourceExtension.ProvideValue(serviceProvider);
        }
    }
}
