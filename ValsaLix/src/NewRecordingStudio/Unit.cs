using System;

namespace ValsaLix.NewRecordingStudio
{
    /// <summary>
    /// Stands for "no value". Every Unit equals every other, == is always true, and the hash is
    /// always 0.
    /// </summary>
    public struct Unit : IEquatable<Unit>
    {
        static readonly Unit value = new Unit();

        public static Unit Value
        {
            get
            {
                return value;
            }
        }

        public override string ToString()
        {
            return "unit";
        }

        public bool Equals(Unit other)
        {
            return true;
        }

        public override bool Equals(Object obj)
        {
            return obj is Unit;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public static bool operator ==(Unit first, Unit second)
        {
            return true;
        }

        public static bool operator !=(Unit first, Unit second)
        {
            return false;
        }
    }
}
