namespace Services.Components.Joystick.Private
{
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Hands the items added, in order, to whoever waits for them, until its token is canceled.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    internal class ItemWaiter<T> : IItemWaiter<T>
    {
        private readonly CancellationToken cancellationToken;
        private readonly ConcurrentQueue<T> items = new ConcurrentQueue<T>();
        private readonly SemaphoreSlim itemCount = new SemaphoreSlim(0);

        public ItemWaiter(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        public void Add(T item)
        {
            this.items.Enqueue(item);
            this.itemCount.Release();
        }

        /// <summary>
        /// Waits for the next item; throws an OperationCanceledException once the token is canceled.
        /// </summary>
        public async Task<T> TakeAsync()
        {
            await this.itemCount.WaitAsync(this.cancellationToken).ConfigureAwait(false);

            T item;
            this.items.TryDequeue(out item);
            return item;
        }
    }
}
