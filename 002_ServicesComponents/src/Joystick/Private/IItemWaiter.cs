namespace Services.Components.Joystick.Private
{
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for service waiting for an item
    /// </summary>
    /// <typeparam name="T">Type for items to add to this interface using <see cref="Add"/></typeparam>
    internal interface IItemWaiter<T>
    {
        /// <summary>
        /// Method making this service aware of an item to await
        /// </summary>
        /// <param name="item">The item to treat</param>
        void Add(T item);

        /// <summary>
        /// Request the item the service sent to you, typically from an <see cref="Add"/> upstream
        /// </summary>
        /// <returns>The requested item</returns>
        Task<T> TakeAsync();
    }
}
