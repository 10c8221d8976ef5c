namespace Core.Threading
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Threading;

    /// <summary>
    ///     One awaitable lock per device key (a serial number): callers for the same device run one
    ///     at a time, callers for different devices do not wait for each other.
    /// </summary>
    public sealed class AsyncDeviceLock
    {
        private readonly Dictionary<string, Entry> locks = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        ///     Waits for the lock of the device; disposing the result releases it.
        /// </summary>
        public async Task<IDisposable> LockAsync(string key, CancellationToken ct)
        {
            Entry entry;
            lock (this.locks)
            {
                if (!this.locks.TryGetValue(key, out entry))
                {
                    entry = new Entry();
                    this.locks.Add(key, entry);
                }

                entry.Users++;
            }

            try
            {
                await entry.Semaphore.WaitAsync(ct).ConfigureAwait(false);
            }
            catch
            {
                this.Leave(key, entry);
                throw;
            }

            return new AsyncLock.Releaser(() =>
            {
                entry.Semaphore.Release();
                this.Leave(key, entry);
            });
        }

        private void Leave(string key, Entry entry)
        {
            lock (this.locks)
            {
                if (--entry.Users == 0)
                {
                    this.locks.Remove(key);
                }
            }
        }

        private sealed class Entry
        {
            public readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

            public int Users;
        }
    }
}
