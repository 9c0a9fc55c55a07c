using System;

namespace ValsaLix.NewRecordingStudio
{
    public static class RefCountExtensions
    {
        public static RefCounted<T> RefCount<T>(this T value) where T : IDisposable
        {
            return new RefCounted<T>(value);
        }
    }

    /// <summary>
    /// The creator holds the first reference. The value is disposed when the last reference is
    /// released, and any later AddRef or Release throws.
    /// </summary>
    public class RefCounted<T> where T : IDisposable
    {
        /// <summary>
        /// This field is static, so every instance for the same T shares one lock.
        /// </summary>
        static object sentinel = new object();

        public readonly T Value;
        int refCount = 1;

        public RefCounted(T value)
        {
            this.Value = value;
        }

        public void AddRef()
        {
            lock (sentinel)
            {
                if (this.refCount == 0)
                    throw new ObjectDisposedException("refcounted value");

                this.refCount += 1;
            }
        }

        public void Release()
        {
            lock (sentinel)
            {
                if (this.refCount == 0)
                    throw new ObjectDisposedException("refcounted value");

                this.refCount -= 1;
                if (this.refCount == 0)
                {
                    Value.Dispose();
                }
            }
        }
    }
}
