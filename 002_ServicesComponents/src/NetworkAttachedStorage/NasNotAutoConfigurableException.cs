/*
 * Signals a network attached storage device that cannot be configured automatically, as a kind of
 * NasException.
 */
namespace Services.Components.NetworkAttachedStorage
{
    using Core.Components.NetworkAttachedStorage;

    /// <summary>
    /// Exception for handling nas device non-auto-configuration.
    /// </summary>
    internal class NasNotAutoConfigurableException : NasException
    {
        /// <summary>
        /// Passes null for both base constructor arguments.
        /// </summary>
        public NasNotAutoConfigurableException()
            : base(null, null)
        {
        }

        public NasNotAutoConfigurableException(string message)
            : base(message, null)
        {
        }
    }
}
