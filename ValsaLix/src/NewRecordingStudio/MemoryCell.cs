using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ValsaLix.NewRecordingStudio
{
    // a memory cell that remembers its last value and starts observables at that last value
    public class MemoryCell<T>
    {
        private BehaviorSubject<T> fromNow;
        private T currentValue;

        public MemoryCell(T initialValue)
        {
            this.currentValue = initialValue;
            // BehaviorSubject replays its latest value to each new subscriber, so FromNow starts
            // at the current value.
            fromNow = new BehaviorSubject<T>(initialValue);
        }

        public IObservable<T> FromNow
        {
            get
            {
                return fromNow;
            }
        }

        /// <summary>
        /// Equal values are dropped, so subscribers only see changes. Object.Equals also handles
        /// null on either side.
        /// </summary>
        public void SetValue(T value)
        {
            if (!Object.Equals(value, this.currentValue))
            {
                this.currentValue = value;
                this.fromNow.OnNext(value);
            }
        }

        public T GetValue()
        {
            return currentValue;
        }

        public T Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                this.SetValue(value);
            }
        }
    }
}
