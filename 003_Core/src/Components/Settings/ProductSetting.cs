namespace Core.Components.Settings
{
    using Telvonex.Core.Components.Settings;

    /// <summary>
    ///     The product setting.
    /// </summary>
    /// <typeparam name="T">
    ///     The setting type
    /// </typeparam>
    public class ProductSetting<T> : IProductSetting<T>
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProductSetting{T}" /> class.
        /// </summary>
        /// <param name="defaultValue">
        ///     The constant value.
        /// </param>
        public ProductSetting(T defaultValue)
        {
            // The value is fixed at construction and cannot be written back. No file access
            // happens here.
            this.Value = defaultValue;
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the value.
        /// </summary>
        public T Value { get; private set; }

        #endregion
    }
}
