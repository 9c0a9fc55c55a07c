using System;

namespace ValsaLix.NewRecordingStudio
{
    public static class Option
    {
        public static Maybe<T> Some<T>(T value)
        {
            return new Maybe<T>(value);
        }

        public static Maybe<T> None<T>()
        {
            return Maybe<T>.Empty;
        }
    }

    /// <summary>
    /// An optional value. Empty is the one shared empty instance for each T.
    /// </summary>
    public class Maybe<T>
    {
        public static readonly Maybe<T> Empty = new Maybe<T>();

        readonly bool hasValue;
        readonly T value;

        public Maybe(T value)
        {
            this.value = value;
            this.hasValue = true;
        }

        Maybe()
        {
            this.value = default(T);
            this.hasValue = false;
        }

        public override string ToString()
        {
            return ToString(x => x.ToString());
        }

        public string ToString(Func<T, string> valueToString)
        {
            if (!hasValue)
                return "None<" + typeof(T).ToString() + ">";
            return "Some(" + valueToString(value) + ")";
        }

        public override int GetHashCode()
        {
            // All empty values hash alike, which matches Equals treating two empties as equal.
            if (!hasValue)
                return hasValue.GetHashCode();
            return hasValue.GetHashCode() ^ (value == null ? 0 : value.GetHashCode());
        }

        public override bool Equals(Object obj)
        {
            // A bare T is also accepted, so Some(5).Equals(5) is true and Empty never equals a T.
            // Null equals nothing.
            if (obj == null)
                return false;
            if (obj.GetType().Equals(typeof(T)))
            {
                if (this.hasValue)
                {
                    return Object.Equals(this.value, obj);
                }
                return false;
            }
            else
            {
                // Any other type is unequal.
                if (!obj.GetType().Equals(this.GetType()))
                    return false;

                var other = obj as Maybe<T>;
                if (!this.hasValue && !other.hasValue)
                    return true;

                if (this.hasValue && other.hasValue)
                {
                    return Object.Equals(this.value, other.value);
                }
            }

            return false;
        }

        public bool HasValue
        {
            get
            {
                return hasValue;
            }
        }

        public T Value
        {
            get
            {
                // Check HasValue first, because reading an empty Maybe throws.
                if (!hasValue)
                    throw new InvalidOperationException("Can't access value when maybe is empty");
                return value;
            }
        }
    }

    public static class MaybeExtensions
    {
        public static Maybe<TReturn> IfNotEmpty<TIn, TReturn>(this Maybe<TIn> input, Func<TIn, TReturn> func)
        {
            if (!input.HasValue)
                return Maybe<TReturn>.Empty;
            // The result is wrapped even when func returns null.
            return new Maybe<TReturn>(func(input.Value));
        }

        public static Maybe<T> ToMaybe<T>(this T value)
        {
            // Null becomes Empty, so a Some built here never holds null.
            if (value != null)
                return new Maybe<T>(value);
            return Maybe<T>.Empty;
        }
    }
}
