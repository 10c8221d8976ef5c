/*
 * Keeps the current theme name and lets callers toggle between the first and last entries of a
 * theme list. Setting CurrentTheme rebuilds the image cache for that theme, and the cache's
 * CacheBuilt event drives the notifications: PropertyChanged for CurrentTheme, then ThemeChanged.
 * Init must supply a non-empty list before SwitchTheme, since First and Last throw otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Telvonex.Themes.ThemeImage;
using Telvonex.Core.DependencyInjection;
using System;
using System.ComponentModel;

namespace Telvonex.Themes
{
    [SingleInstance]
    internal class ThemeService : IThemeService
    {
        private readonly IThemeImageCache themeImageCache;

        public ThemeService(IThemeImageCache themeImageCache)
        {
            this.themeImageCache = themeImageCache;
            this.themeImageCache.CacheBuilt += this.HandleCacheBuilt;
            // The empty handler keeps PropertyChanged non-null, so HandleCacheBuilt raises it
            // without a check.
            this.PropertyChanged += delegate { };
        }

        public event EventHandler ThemeChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<string> Themes { get; private set; }

        public string CurrentTheme
        {
            get
            {
                return this.currentTheme;
            }

            set
            {
                this.currentTheme = value;
                this.themeImageCache.BuildCache(this.currentTheme);
            }
        }

        public void Init(IEnumerable<string> themes)
        {
            this.Themes = themes;
        }

        public void SwitchTheme()
        {
            // With themes A, B, C: from C it goes to A, and from A or B it goes to C, so B is
            // never chosen.
            if (this.CurrentTheme == this.Themes.Last())
            {
                this.CurrentTheme = this.Themes.First();
            }
            else
            {
                this.CurrentTheme = this.Themes.Last();
            }
        }

        protected virtual void OnThemeChanged()
        {
            if (this.ThemeChanged != null)
            {
                this.ThemeChanged(this, EventArgs.Empty);
            }
        }

        private void HandleCacheBuilt(object sender, EventArgs e)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs("CurrentTheme"));
            this.OnThemeChanged();
        }

        private string currentTheme;
    }
}
