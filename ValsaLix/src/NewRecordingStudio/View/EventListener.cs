/*
 * Subscribes a delegate to an event found by name through reflection and returns a disposable that
 * unsubscribes it. The token overload removes the handler when the token is cancelled.
 */
using System;
using System.Reflection;
using System.Threading;

namespace ValsaLix.NewRecordingStudio.View
{
    public static class EventListener
    {
        public static void Listen(CancellationToken lifetime, object target, string eventName, Delegate handler)
        {
            var disposable = Listen(target, eventName, handler);
            // If the token is already cancelled, Register runs the callback immediately, so the
            // handler is removed at once.
            lifetime.Register(disposable.Dispose);
        }

        public static IDisposable Listen(object target, string eventName, Delegate handler)
        {
            var evt = target.GetType().GetEvent(eventName);
            evt.AddEventHandler(target, handler);
            return new AnonymousDisposable(() => evt.RemoveEventHandler(target, handler));
        }
    }
}
