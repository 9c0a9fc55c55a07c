/*
 * Turns changes of a WPF dependency property on one object into calls to a handler, through the
 * property's descriptor. Repeated equal non-null values are filtered out. The subscription ends
 * either when the returned object is disposed or when a token is cancelled.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ValsaLix.NewRecordingStudio.View
{
    public static class BindingListener
    {
        public static void Listen<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, ObservableValue<T> sink)
        {
            Listen<T>(lifetime, obj, property, x => sink.Value = x);
        }

        public static void Listen<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, MemoryCell<T> sink)
        {
            Listen<T>(lifetime, obj, property, x => sink.Value = x);
        }

        /// <summary>
        /// Registering Dispose on the token removes the listener when lifetime is cancelled; a
        /// token that is already cancelled runs it at once.
        /// </summary>
        public static void Listen<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, Action<T> handler)
        {
            var subscription = Listen(obj, property, handler);
            lifetime.Register(subscription.Dispose);
        }

        public static IDisposable Listen<T>(DependencyObject obj, DependencyProperty property, Action<T> handler)
        {
            // Shared by every invocation of the closure: the first non-null value always passes,
            // and later ones pass only when they differ from the previous non-null value.
            bool firstTrigger = true;
            var lastValue = default(T);

            var internalHandler = new EventHandler((s, e) =>
            {
                var value = obj.GetValue(property);
                if (value == null)
                {
                    // Null bypasses the equality filter and does not update lastValue.
                    handler(default(T));
                }
                else
                {
                    // Throws InvalidCastException if the property value is not a T.
                    var typed = (T)value;
                    if (firstTrigger || !Object.Equals(typed, lastValue))
                    {
                        firstTrigger = false;
                        lastValue = typed;
                        handler(typed);
                    }
                }
            });

            // With no descriptor, no handler is attached and disposing does nothing.
            var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(property, obj.GetType());
            if (descriptor != null)
            {
                descriptor.AddValueChanged(obj, internalHandler);
            }

            return new AnonymousDisposable(() =>
            {
                if (descriptor != null)
                {
                    descriptor.RemoveValueChanged(obj, internalHandler);
                    descriptor = null;
                }
            });
        }


    }

}
