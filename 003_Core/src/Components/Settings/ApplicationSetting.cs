namespace Core.Components.Settings
{
    using Core.Components.Settings.Private;

    /// <summary>
    ///     Application settings written to executable folder in application data directory.
    /// </summary>
    /// <typeparam name="T">
    ///     The settings type. Any type
    /// </typeparam>
    public class ApplicationSetting<T> : ReadWriteSetting<T>, IApplicationSetting<T>
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationSetting{T}" /> class.
        /// </summary>
        /// <param name="defaultValue">
        ///     The default value.
        /// </param>
        public ApplicationSetting(T defaultValue)
            : base(defaultValue)
        {
        }
        #endregion
    }
}
