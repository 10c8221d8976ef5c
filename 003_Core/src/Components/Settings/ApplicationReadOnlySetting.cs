namespace Core.Components.Settings
{
    using Core.Components.Settings.Private;

    /// <summary>
    ///     Application read only setting.
    ///     This setting is used when there should not exist means for users to store the setting value.
    /// </summary>
    /// <typeparam name="T">
    ///     The setting type. Any type
    /// </typeparam>
    public class ApplicationReadOnlySetting<T> : ReadSetting<T>, IApplicationSetting<T>
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationReadOnlySetting{T}" /> class.
        /// </summary>
        /// <param name="defaultValue">
        ///     The default value.
        /// </param>
        public ApplicationReadOnlySetting(T defaultValue)
            : base(defaultValue)
        {
        }
        #endregion
    }
}
