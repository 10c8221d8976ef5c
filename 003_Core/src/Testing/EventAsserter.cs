/*
 * Records events raised on any thread and lets a test thread wait for them one at a time, or
 * assert that none arrive. The handler queues each event's arguments and sender under a lock and
 * releases a semaphore once. Each successful Wait takes one semaphore count and dequeues the
 * matching pair, exposing it through ReceivedEventArgs and ReceivedSender. Events are taken in
 * arrival order, and events raised before Wait is called are kept rather than lost.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Core.Testing
{
    public class EventAsserter<T> : IDisposable where T : EventArgs
    {
        private static readonly TimeSpan DefaultWarnTimeLimit = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Two parallel queues, filled and emptied together under syncRoot, so the n-th arguments
        /// always pair with the n-th sender.
        /// </summary>
        private readonly Queue<T> eventArgsQueue;
        private readonly Queue<object> senderQueue;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Released once per received event, starting from zero; Wait and NotExpected each take one
        /// count when their wait succeeds.
        /// </summary>
        private readonly Semaphore semaphore = new Semaphore(0, Int32.MaxValue);
        private T receivedEventArgs;
        private object receivedSender;

        private bool isDisposed;

        public EventAsserter()
        {
            eventArgsQueue = new Queue<T>();
            senderQueue = new Queue<object>();
            receivedEventArgs = default(T);
            // Events are accepted by default; setting IsExpectingEvent to false makes the handler
            // throw instead.
            IsExpectingEvent = true;
            receivedSender = null;
        }

        public bool IsExpectingEvent { get; set; }

        public T ReceivedEventArgs
        {
            get
            {
                lock (syncRoot)
                {
                    return receivedEventArgs;
                }
            }
        }

        public object ReceivedSender
        {
            get
            {
                lock (syncRoot)
                {
                    return receivedSender;
                }
            }
        }

        public EventHandler<T> Handler
        {
            get
            {
                return EventHandlerImplementation;
            }
        }

        public void Wait()
        {
            Wait(TimeSpan.FromMinutes(1));
        }

        public void Wait(TimeSpan timeLimit)
        {
            // The limit must exceed the 100 ms warn limit, because the second stage waits for the
            // difference.
            Parameter.Requires(timeLimit > DefaultWarnTimeLimit);
            Wait(timeLimit, DefaultWarnTimeLimit);
        }

        public void Wait(TimeSpan timeLimit, TimeSpan warnTimeLimit)
        {
            Log.Debug("Wait begin");
            // Two-stage wait in which the first stage only decides whether a warning is logged.
            // With a one-minute limit, an event after 100 ms logs a warning, and the remaining
            // 59.9 seconds are still waited.
            if (semaphore.WaitOne(warnTimeLimit, false))
            {
                lock (syncRoot)
                {
                    receivedEventArgs = eventArgsQueue.Dequeue();
                    receivedSender = senderQueue.Dequeue();
                }
            }
            else
            {
                Log.Warn("Wait operation exceeded warn time limit {0} ms.", warnTimeLimit.TotalMilliseconds);

                if (semaphore.WaitOne(timeLimit - warnTimeLimit, false))
                {
                    lock (syncRoot)
                    {
                        receivedEventArgs = eventArgsQueue.Dequeue();
                        receivedSender = senderQueue.Dequeue();
                    }
                    Log.Debug("Wait end");
                }
                else
                {
                    // Reached when no count arrived within timeLimit in total; the queues and the
                    // received values are left unchanged.
                    throw new EventAsserterException("Timeout while waiting for event.");
                }
            }
        }

        public void NotExpected(TimeSpan time)
        {
            Log.Debug("NotExpected begin");

            // Any count available within time fails the check, including events received earlier
            // that no Wait has consumed.
            if (semaphore.WaitOne(time, false))
            {
                throw new EventAsserterException("A non expected event revived.");
            }

            Log.Debug("NotExpected end");
        }

        public void Dispose()
        {
            Dispose(isExplicitCall: true);

            // this object is now disposed.
            // As dispose is already called, it is not necessary destruct it.
            // So call GC.SuppressFinalize to take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        
        protected void EventHandlerImplementation(object sender, T e)
        {
            // The exception is thrown on the thread raising the event, and that event is not
            // queued.
            if (IsExpectingEvent == false)
            {
                throw new EventAsserterException("Received event when not expecting one.");
            }
            
            Log.Debug("Event received");
            lock (syncRoot)
            {
                eventArgsQueue.Enqueue(e);
                senderQueue.Enqueue(sender);
            }

            // Released after the enqueue, so a waiter woken by it always finds an item to dequeue.
            semaphore.Release();
        }
        
        /// <summary>
        /// Runs at most once; the semaphore is closed only on an explicit Dispose call.
        /// </summary>
        private void Dispose(bool isExplicitCall)
        {
            if (isDisposed == false)
            {
                if (isExplicitCall)
                {
                    semaphore.Close();
                }

                isDisposed = true;
            }
        }

        [Serializable]
        private class EventAsserterException : Exception
        {
            public EventAsserterException(string message)
                : base(message)
            {
            }

            protected EventAsserterException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        }
    }
}
