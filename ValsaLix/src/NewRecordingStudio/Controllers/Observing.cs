/*
 * Wraps Rx CombineLatest so a callback gets the latest value of two or three observables as
 * separate arguments instead of a tuple. The callback first runs once every input has emitted at
 * least once, then again whenever any input emits. One overload ties the subscription to a
 * CancellationToken instead of returning it.
 */
using System;
using System.Reactive.Linq;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public static class Observing
    {
        public static IDisposable Subscribe2<T1, T2>(IObservable<T1> input1, IObservable<T2> input2, Action<T1, T2> action)
        {
            return input1.CombineLatest(input2, Tuple.Create).Subscribe(combined => {
                action(combined.Item1, combined.Item2);
            });
        }

        public static void Subscribe2<T1, T2>(System.Threading.CancellationToken lifetime, IObservable<T1> input1, IObservable<T2> input2, Action<T1, T2> action)
        {
            var disp = input1.CombineLatest(input2, Tuple.Create).Subscribe(combined => {
                action(combined.Item1, combined.Item2);
            });
            // Cancelling the token disposes the combined subscription; an already cancelled token
            // runs this callback immediately during Register.
            lifetime.Register(() => disp.Dispose());
        }

        public static IDisposable Subscribe3<T1, T2, T3>(IObservable<T1> input1, IObservable<T2> input2, IObservable<T3> input3, Action<T1, T2, T3> action)
        {
            return input1.CombineLatest(input2, input3, Tuple.Create).Subscribe(combined => {
                action(combined.Item1, combined.Item2, combined.Item3);
            });
        }
    }
}
