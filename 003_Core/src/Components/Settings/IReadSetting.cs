namespace Core.Components.Settings
{
    /// <summary>
    ///     A setting whose value is read through the <see cref="ISettingsService" /> it is given.
    /// </summary>
    public interface IReadSetting<T>
    {
        /// <summary>Gets the value, or the default when none is written.</summary>
        T Value { get; }

        /// <summary>Gets or sets the value used until one is written.</summary>
        T DefaultValue { get; set; }

        /// <summary>Writes the current value back.</summary>
        void WriteSetting();

        /// <summary>Gives the setting the service it reads and writes through.</summary>
        void SetSettingsService(ISettingsService settingsService);
    }

    /// <summary>
    ///     A setting whose value can be written.
    /// </summary>
    public interface IReadWriteSetting<T> : IReadSetting<T>
    {
        /// <summary>Gets or sets the value; setting it writes it.</summary>
        new T Value { get; set; }
    }

    /// <summary>
    ///     A setting kept in the application settings file, shared by all users.
    /// </summary>
    public interface IApplicationSetting<T> : IReadSetting<T>
    {
    }

    /// <summary>
    ///     A setting kept in the settings file of the current user.
    /// </summary>
    public interface IUserSetting<T> : IReadSetting<T>
    {
    }

    /// <summary>
    ///     A setting kept per site in the settings file of the current user.
    /// </summary>
    public interface IUserSiteSetting<T> : IReadSetting<T>
    {
    }

    /// <summary>
    ///     A setting kept per site in the application site settings file.
    /// </summary>
    public interface IApplicationSiteSetting<T> : IReadSetting<T>
    {
    }

    /// <summary>
    ///     A constant of the product.
    /// </summary>
    public interface IProductSetting<T>
    {
        /// <summary>Gets the value.</summary>
        T Value { get; }
    }
}
