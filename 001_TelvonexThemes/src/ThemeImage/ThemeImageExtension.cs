using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.DependencyInjection;
using Telvonex.Themes.Private;

namespace Telvonex.Themes.ThemeImage
{
    /// <summary>
    /// Markup extension to specify an image uri to enforce from the current theme.
    /// </summary>
    [MarkupExtensionReturnType(typeof(ImageSource))]
    public class ThemeImageExtension : MarkupExtension, IWeakEventListener
    {
        /// <summary>
        /// The name of the assembly.
        /// </summary>
        public const string DefaultAssembly = "Telvonex.Themes";

        /// <summary>
        /// String format for URI Theming images.
        /// </summary>
        private const string ImageUriFormat = "pack://application:,,,/{0};component/Themes/{1}/Resources/{2}";

        /// <summary>
        /// Fallback icon if the requested image couldn't be retrieved.
        /// </summary>
        private const string ExceptionImage = "pack://application:,,,/Telvonex.Themes;component/Themes/Warning.png";

        /// <summary>
        /// Property name constant used for (un)registering changes.
        /// </summary>
        private const string CurrentTheme = "CurrentTheme";
        private readonly IThemeImageCache imageCache;
        private readonly IThemeService themeService;
        /// <summary>
        /// One property per extension. Every tracked element is updated on the property recorded
        /// from the most recent target.
        /// </summary>
        private DependencyProperty imageSourceProperty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemeImageExtension" /> class.
        /// </summary>
        public ThemeImageExtension(IThemeService themeService)
        {
            this.themeService = themeService;
            // The theme is captured at construction. Later changes arrive only through
            // ReceiveWeakEvent.
            this.Theme = this.themeService.CurrentTheme;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemeImageExtension"/> class.
        /// </summary>
        /// <param name="themeService">The theme service.</param>
        /// <param name="image">The image.</param>
        public ThemeImageExtension(IThemeService themeService, string image)
            : this(themeService)
        {
            this.Image = image;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemeImageExtension" /> class.
        /// </summary>
        /// <param name="themeService">The theme service.</param>
        /// <param name="imageCache">The image cache.</param>
        /// <param name="image">The image.</param>
        /// <param name="assembly">The assembly.</param>
        public ThemeImageExtension(IThemeService themeService, IThemeImageCache imageCache, string image, string assembly)
            : this(themeService, image)
        {
            this.imageCache = imageCache;

            // A blank or whitespace assembly keeps the default "Telvonex.Themes".
            if (!string.IsNullOrWhiteSpace(assembly))
            {
                this.Assembly = assembly;
            }
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        [ConstructorArgument("image")]
        public string Image { get; set; }

        /// <summary>
        /// Gets or sets the assembly.
        /// </summary>
        [ConstructorArgument("assembly")]
        public string Assembly
        {
            get { return this.assembly; }
            set { this.assembly = value; }
        }

        /// <summary>
        /// Gets or sets the theme.
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        /// Receives events from the centralized event manager.
        /// </summary>
        /// <param name="managerType">The type of the <see cref="T:System.Windows.WeakEventManager" /> calling this method.</param>
        /// <param name="sender">Object that originated the event.</param>
        /// <param name="e">Event data.</param>
        /// <returns>
        /// true if the listener handled the event; otherwise, false.
        /// </returns>
        public bool ReceiveWeakEvent (Type managerType, object sender, EventArgs e)
        {
            // The theme must be re-read before rebuilding, because it is a segment of every image
            // URI.
            this.Theme = this.themeService.CurrentTheme;

            // All tracked elements are taken to share the first element's dispatcher. SetValue has
            // to run on that thread, so events raised elsewhere are marshalled with a blocking
            // Invoke.
            if (this.images.First().CheckAccess())
            {
                this.UpdateImages();
            }
            else
            {
                this.images.First().Dispatcher.Invoke(new Action(this.UpdateImages));
            }

            // Returning true tells the weak event manager that the event was handled.
            return true;
        }

        /// <summary>
        /// When implemented in a derived class, returns an object that is set as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        /// <returns>The object value to set on the property where the extension is applied.</returns>
        public override object ProvideValue (IServiceProvider serviceProvider)
        {
            var provideValueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            // A Setter can be shared by many elements, so it gets a plain image with no tracking,
            // and that image is not refreshed when the theme changes. So does any other dependency
            // object that is no FrameworkElement, such as a brush.
            if (provideValueTarget.TargetObject is Setter || (provideValueTarget.TargetObject is DependencyObject && !(provideValueTarget.TargetObject is FrameworkElement)))
            {
                return this.CreateImageSource();
            }

            if (provideValueTarget.TargetObject is DependencyObject)
            {
                // The weak registration keeps the service from holding this extension or its
                // elements alive. Only "CurrentTheme" changes are delivered.
                PropertyChangedEventManager.AddListener(this.themeService, this, CurrentTheme);

                // Every DependencyObject target that reaches here is a FrameworkElement.
                var frameworkElement = (FrameworkElement)provideValueTarget.TargetObject;
                this.imageSourceProperty = (DependencyProperty)provideValueTarget.TargetProperty;

                // The attached value gives the element a strong reference to this extension, so
                // the extension lives as long as the element despite the weak registration.
                this.ConnectToPreventGarbageCollection(frameworkElement);
                this.images.Add(frameworkElement);

                return this.CreateImageSource();
            }

            // Any other target, such as a template being parsed, gets the extension itself so the
            // value can be provided again later for each real target.
            return this;
        }

        /// <summary>
        /// Sets the <see cref="ThemeImageExtension"/>.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="themeImageExtension">The theme image extension.</param>
        private static void SetThemeImageExtension (DependencyObject dependencyObject, ThemeImageExtension themeImageExtension)
        {
            dependencyObject.SetValue(ThemeImageExtensionProperty, themeImageExtension);
        }

        /// <summary>
        /// Connects to the target object to prevent garbage collection.
        /// </summary>
        /// <param name="target">The target.</param>
        private void ConnectToPreventGarbageCollection(FrameworkElement target)
        {
            SetThemeImageExtension(target, this);
        }

        /// <summary>
        /// Create a <see cref="ImageSource" /> based on the Theme, Assembly and Image.
        /// </summary>
        /// <returns>
        /// The resulting <see cref="ImageSource" />.
        /// </returns>
        private ImageSource CreateImageSource()
        {
            ImageSource result;
            try
            {
                string uri = string.Format(CultureInfo.InvariantCulture, ImageUriFormat, this.Assembly, this.Theme, this.Image);
                var imageUri = new Uri(uri);

                result = (this.imageCache ?? ServiceResolver.Resolve<IThemeImageCache>()).GetCachedImage(imageUri);
            }
            catch (UriFormatException)
            {
                // A URI that cannot be built gives the fallback warning image instead of an
                // exception.
                return CreateExceptionImageSource();
            }

            return result ?? CreateExceptionImageSource();
        }

        /// <summary>
        /// Creates the exception <see cref="ImageSource" />.
        /// </summary>
        /// <returns>The exception <see cref="ImageSource" />.</returns>
        private static ImageSource CreateExceptionImageSource ()
        {
            var imageUri = new Uri(ExceptionImage);

            // The fallback image is built anew on each call through the shared converter and is
            // never cached.
            return (ImageSource)Converter.ConvertFrom(imageUri);
        }

        /// <summary>
        /// Updates the images.
        /// </summary>
        private void UpdateImages()
        {
            // Iterates over a copy so that SetValue callbacks that change the images list cannot
            // disturb the loop.
            var reflectionImagesToUpdate = new System.Collections.Generic.List<FrameworkElement>(this.images);

            for (int i = 0; i < reflectionImagesToUpdate.Count; i++)
            {
                FrameworkElement reflectionImage = reflectionImagesToUpdate[i];

                // Each element gets a fresh lookup, so all of them show the same cached instance
                // for the new theme.
                reflectionImage.SetValue(this.imageSourceProperty, this.CreateImageSource());
            }
        }

        /// <summary>
        /// Converter to create a image source for a uri.
        /// </summary>
        private static readonly ImageSourceConverter Converter = new ImageSourceConverter();

        /// <summary>
        /// <see cref="DependencyProperty"/> for attaching an <see cref="ThemeImageExtension"/> to a property of a <see cref="DependencyObject"/>.
        /// </summary>
        private static readonly DependencyProperty ThemeImageExtensionProperty = DependencyProperty.RegisterAttached(
            "ThemeImageExtension",
            typeof(ThemeImageExtension),
            typeof(System.Windows.Controls.Image));

        /// <summary>
        /// List of reflection images where the <see cref="ImageSource"/> are bound to.
        /// </summary>
        private readonly System.Collections.Generic.List<FrameworkElement> images = new System.Collections.Generic.List<FrameworkElement>();
        /// <summary>
        /// Holds the same value as DefaultAssembly but is a separate literal, so changing one does
        /// not change the other.
        /// </summary>
        private string assembly = "Telvonex.Themes";
    }
}
