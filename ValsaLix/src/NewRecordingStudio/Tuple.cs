namespace ValsaLix.NewRecordingStudio
{
	/// <summary>
	/// Each arity derives from the smaller one, so a Tuple&lt;A,B&gt; can be used as a
	/// Tuple&lt;A&gt;. All items are settable.
	/// </summary>
	public class Tuple<T>
	{
		public Tuple(T first)
		{
            this.Item1 = first;
		}

        public T Item1 { get; set; }
	}
	
	public class Tuple<T, T2> : Tuple<T>
	{
		public Tuple(T first, T2 second)
            : base(first)
		{
			this.Item2 = second;
		}

		public T2 Item2 { get; set; }
	}
	
	public class Tuple<T, T2, T3> : Tuple<T, T2>
	{
		public Tuple(T first, T2 second, T3 third)
            : base(first, second)
		{
			this.Item3 = third;
		}

		public T3 Item3 { get; set; }
	}

    public class Tuple<T, T2, T3, T4> : Tuple<T, T2, T3>
    {
        public Tuple(T first, T2 second, T3 third, T4 fourth)
            : base(first, second, third)
        {
            this.Item4 = fourth;
        }

        public T4 Item4 { get; set; }
    }
}
