using System;

namespace ValsaLix.NewRecordingStudio
{
    public class CompositeDisposable : IDisposable
    {
        private IDisposable first, second;

        public static CompositeDisposable Empty
        {
            get
            {
                return new CompositeDisposable(null, null);
            }
        }

        /// <summary>
        /// Each + wraps the chain so far as first, so disposal runs in the order the items were
        /// added.
        /// </summary>
        public static CompositeDisposable operator + (CompositeDisposable first, IDisposable second)
        {
            return new CompositeDisposable(first, second);
        }

        public CompositeDisposable(IDisposable first, IDisposable second)
	    {
            this.first = first;
            this.second = second;
	    }

        public void Dispose()
        {
            // Null parts, as in Empty, are skipped.
            if (first != null)
                first.Dispose();
            if (second != null)
                second.Dispose();
        }
    }
}
