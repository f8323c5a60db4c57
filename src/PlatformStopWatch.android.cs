/*
 * Implements IStopwatch by forwarding Start, Stop, Restart and ElapsedMilliseconds to a
 * System.Diagnostics.Stopwatch it owns.
 */
using System.Diagnostics;

namespace Xamarin.InsightsCore
{
	class PlatformStopWatch : IStopwatch
	{
		readonly Stopwatch stopwatch;

		public PlatformStopWatch()
		{
			stopwatch = new Stopwatch();
		}

		public void Start()
		{
			stopwatch.Start();
		}

		public void Stop()
		{
			stopwatch.Stop();
		}

		public void Restart()
		{
			stopwatch.Restart();
		}

		public long ElapsedMilliseconds
		{
			get {
				return stopwatch.ElapsedMilliseconds;
			}
		}
	}
}
