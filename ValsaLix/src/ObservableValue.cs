/*
 * Holds a value and publishes its changes. CurrentAndFuture replays the latest value to each new
 * subscriber and then pushes later ones. The setter compares with Object.Equals, so assigning an
 * equal value notifies nobody.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace ValsaLix
{
	public class ObservableValue<T>
	{
		readonly BehaviorSubject<T> _currentAndFuture;
		T _currentValue;

		public ObservableValue(T initialValue) {
			_currentValue = initialValue;
			_currentAndFuture = new BehaviorSubject<T>(initialValue);
		}

		public IObservable<T> CurrentAndFuture {
			get { return _currentAndFuture; }
		}

		public T Value {
			get {
				return _currentValue;
			}
			set {
                if (!Object.Equals(value, _currentValue)) {
                    _currentValue = value;
                    _currentAndFuture.OnNext(value);
                }
            }
		}
	}
}
