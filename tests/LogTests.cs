/*
 * Checks that the rotating buffer keeps only a tail of the written text that starts on a line
 * boundary, and that a warning logged through the platform services shows up in the logcat
 * processor's text.
 */
using System;
using System.Text;
using System.Threading;
using Xunit;

namespace Xamarin.InsightsCore.Tests
{
	public class LogTests
	{
		[Fact]
		public void RotatingBufferKeepsATailOfWholeLines()
		{
			var buffer = new RotatingBuffer();
			var written = new StringBuilder();
			// The fixed seed makes the random line lengths the same on every run.
			var random = new Random(7);
			for (int i = 0; i < 20000; i++) {
				var line = Encoding.UTF8.GetBytes(i + new string('x', random.Next(200)) + "\n");
				buffer.AddToBuffer(line, line.Length);
				written.Append(Encoding.UTF8.GetString(line));

				if (i % 100 == 0) {
					var kept = buffer.GetRepresentation();
					Assert.EndsWith(kept, written.ToString());
					// The kept text is either everything written or is preceded by a newline. For
					// example, if "0x\n1xx\n" is written and "1xx\n" is kept, the index is
					// 7-4-1=2, which is '\n'.
					Assert.True(kept.Length == written.Length || written[written.Length - kept.Length - 1] == '\n');
				}
			}
		}

		[Fact]
		public void AWarningReachesTheLogCatRepresentation()
		{
			var processor = new LogCatProcessor();
			Device.PlatformServices.LogWarning("seen in logcat");

			// Polls up to 100 times at 50 ms, about five seconds, because the line may not appear
			// at once.
			for (int i = 0; i < 100 && !processor.GetRepresentation().Contains("W/CrashReporting: seen in logcat\n"); i++) {
				Thread.Sleep(50);
			}
			Assert.Contains("W/CrashReporting: seen in logcat\n", processor.GetRepresentation());
		}
	}
}
