using System;

namespace ValsaLix.NewRecordingStudio
{
    public class AnonymousDisposable : IDisposable
    {
        bool disposed = false;
        Action disposeFunc;

        public AnonymousDisposable(Action disposeFunc)
        {
            this.disposeFunc = disposeFunc;
        }

        /// <summary>
        /// The action runs at most once; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                disposeFunc();
            }
        }

        static IDisposable nullDisposable;

        /// <summary>
        /// One shared instance, created on first use, whose disposal does nothing.
        /// </summary>
        public static IDisposable NullDisposable
        {
            get
            {
                if (nullDisposable == null)
                    nullDisposable = new AnonymousDisposable(() => { });
                return nullDisposable;
            }
        }
    }
}
