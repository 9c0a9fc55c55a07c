/*
 * Gives the milliseconds since first use from a shared Stopwatch, wrapped by modulo into the range
 * 0 to int.MaxValue − 1.
 */
using System.Diagnostics;

namespace ValsaLix
{
	public static class TickCount
	{
		private static Stopwatch sw;
		static TickCount() {
			sw = new Stopwatch();
			sw.Start();
		}

		public static int AsNonNegative
		{
			get
			{
				return (int)(sw.Elapsed.TotalMilliseconds % int.MaxValue);
			}
		}
	}
}
