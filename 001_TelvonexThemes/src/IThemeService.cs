using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Telvonex.Themes
{
    /// <summary>
    /// Service for managing <see cref="Theme"/>s.
    /// </summary>
    public interface IThemeService : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when the <see cref="CurrentTheme"/> has changed.
        /// </summary>
        event EventHandler ThemeChanged;

        /// <summary>
        /// Gets or sets the current theme.
        /// </summary>
        string CurrentTheme { get; set; }

        /// <summary>
        /// Initializes the <see cref="ThemeService"/>.
        /// </summary>
        /// <param name="themes">The themes.</param>
        void Init(IEnumerable<string> themes);

        /// <summary>
        /// Switches between the first and the last theme.
        /// </summary>
        void SwitchTheme();
    }
}
