using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telvonex.Themes.Themes.Private.Telvonex.Blue
{
    /// <summary>
    /// Custom <see cref="StyleSelector" /> for applying ToolBar item styles.
    /// </summary>
    public class ToolBarItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// Gets or sets the <see cref="Style" /> to apply for <see cref="RepeatButton">Repeat buttons</see>.
        /// </summary>
        public Style RepeatButtonStyle { get; set; }

        /// <summary>
        /// When overridden in a derived class, returns a <see cref="Style" /> based on custom logic.
        /// </summary>
        /// <param name="item">The content.</param>
        /// <param name="container">The element to which the style will be applied.</param>
        /// <returns>
        /// Returns an application-specific <see cref="Style" />.
        /// </returns>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Only RepeatButton containers get a dedicated style. All other containers use the
            // base selector, which returns null and leaves their default style in place.
            if (container is RepeatButton)
            {
                // When RepeatButtonStyle is not set, repeat buttons are handled like any other
                // container.
                return this.RepeatButtonStyle ?? base.SelectStyle(item, container);
            }

            return base.SelectStyle(item, container);
        }
    }
}
