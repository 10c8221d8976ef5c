/*
 * Keeps a lock-guarded list of internet access status observers and passes each camera state to
 * every registered observer. Registering, unregistering and notifying all take the same lock, so
 * the list cannot change while a notification is running.
 */
using System.Collections.Generic;

using Telvonex.Core.Contracts;

namespace Services.Components.InternetAccess.Private
{
    internal class InternetCameraStatusService : IInternetCameraStatusService
    {
        private readonly object syncRoot = new object();
        private readonly List<IInternetAccessStatusObserver> observers;

        public InternetCameraStatusService()
        {
            this.observers = new List<IInternetAccessStatusObserver>();
        }

        public void RegisterObserver(IInternetAccessStatusObserver observer)
        {
            Parameter.RequiresNotNull(observer);

            lock (syncRoot)
            {
                observers.Add(observer);
            }
        }

        public void UnregisterObserver(IInternetAccessStatusObserver observer)
        {
            Parameter.RequiresNotNull(observer);

            lock (syncRoot)
            {
                // Add does not check for duplicates, so one observer can be registered twice;
                // Remove takes out only the first matching entry.
                observers.Remove(observer);
            }
        }

        public void NotifyStatus(InternetAccessCameraState cameraState)
        {
            Parameter.RequiresNotNull(cameraState);

            lock (syncRoot)
            {
                // Callbacks run synchronously in registration order while the lock is held, and an
                // exception from one observer stops the rest from being notified.
                observers.ForEach((observer) => observer.StatusUpdated(cameraState));
            }
        }
    }
}
