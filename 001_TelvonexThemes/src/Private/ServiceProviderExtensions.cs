using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace Telvonex.Themes.Private
{
    /// <summary>
    /// Extension methods for <see cref="IServiceProvider"/>.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// Determines whether the target object of a markup extension is shown in a designer.
        /// </summary>
        /// <param name="serviceProvider">The service provider passed to the markup extension.</param>
        /// <returns><c>true</c> if the target is in design mode; otherwise, <c>false</c>.</returns>
        public static bool IsInDesignMode(this IServiceProvider serviceProvider)
        {
            var provideValueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            // Only UIElement targets can report design mode. Setters, styles and other non-visual
            // targets always give false here, even inside the designer.
            var element = provideValueTarget.TargetObject as UIElement;

            return element != null && DesignerProperties.GetIsInDesignMode(element);
        }
    }
}
