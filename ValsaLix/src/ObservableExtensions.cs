/*
 * Ties each subscription's lifetime to a CancellationToken, whose registered callback disposes the
 * subscription on cancellation. A token that is already cancelled disposes it at once. Neither
 * overload returns the subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading;

namespace ValsaLix
{
	public static class ObservableExtensions
	{
		public static void Subscribe<T>(this IObservable<T> observable, CancellationToken lifetime, Action<T> handler) {
			var subscription = observable.Subscribe(handler);
			lifetime.Register(subscription.Dispose);
		}

		public static void Subscribe<T>(this IObservable<T> observable, CancellationToken lifetime, IObserver<T> handler) {
			var subscription = observable.Subscribe(handler);
			lifetime.Register(subscription.Dispose);
		}
	}
}
