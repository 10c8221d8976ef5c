namespace Telvonex.Themes
{
    /// <summary>
    /// Strings holding the keys for different style resources.
    /// </summary>
    public static class ConstantResources
    {
        /// <summary>
        /// x:Key for the default Margin resource.
        /// </summary>
        public static string DefaultMargin
        {
            // Each value must equal the x:Key used in the theme dictionaries. Renaming the
            // property is harmless, but changing the returned string breaks every lookup made
            // through it.
            get { return "DefaultMargin"; }
        }
        /// <summary>
        /// x:Key for the indented Margin resource.
        /// </summary>
        public static string IndentedMargin
        {
            get { return "IndentedMargin"; }
        }
        /// <summary>
        /// x:Key for the standard easing function resource.
        /// </summary>
        public static string StandardEasingFunction
        {
            get { return "StandardEasingFunction"; }
        }
        /// <summary>
        /// x:Key for the standard animation duration resource.
        /// </summary>
        public static string StandardAnimationDuration
        {
            get { return "StandardAnimationDuration"; }
        }
        /// <summary>
        /// x:Key for the quick animation duration resource.
        /// </summary>
        public static string QuickAnimationDuration
        {
            get { return "QuickAnimationDuration"; }
        }
        /// <summary>
        /// x:Key for the standard animation completed key time resource.
        /// </summary>
        public static string StandardAnimationCompletedKeyTime
        {
            // The KeyTime and Time variants are separate keys with separate resources, so a theme
            // that changes one duration has to keep both entries in step.
            get { return "StandardAnimationCompletedKeyTime"; }
        }
        /// <summary>
        /// x:Key for the quick animation completed key time resource.
        /// </summary>
        public static string QuickAnimationCompletedKeyTime
        {
            get { return "QuickAnimationCompletedKeyTime"; }
        }
        /// <summary>
        /// x:Key for the standard animation completed time resource.
        /// </summary>
        public static string StandardAnimationCompletedTime
        {
            get { return "StandardAnimationCompletedTime"; }
        }
        
    }
}
