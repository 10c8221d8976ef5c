/*
 * Exposes the queueing event handler as a plain method, usable with custom delegate types.
 */
using System;

namespace Core.Testing
{
    public class CustomEventAsserter<T> : EventAsserter<T> where T : EventArgs
    {
        public void Handler(object sender, T e)
        {
            EventHandlerImplementation(sender, e);
        }
    }
}
