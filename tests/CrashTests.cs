/*
 * Checks the crash-side pieces one at a time. An uncaught Java throwable must reach
 * NativeUnhandledException as an Exception with its message and a Java-style trace. The platform's
 * compressed streams must round-trip, BuildCrashInfo must gather drop box entries of the tags it
 * looks for and give binary ones as base64, and PlatformStopWatch must keep time through
 * IStopwatch. The crash-info tests start from Phone.Create and reach its drop box through
 * GetSystemService.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Content;
using Android.OS;
using Xamarin.InsightsCore.States;
using Xunit;

namespace Xamarin.InsightsCore.Tests
{
	public class CrashTests
	{
		[Fact]
		public void AnUncaughtThrowableRaisesAnExceptionCarryingItsMessageAndTrace()
		{
			var handler = new NativeUnhandledExceptionHandler();
			Exception raised = null;
			handler.NativeUnhandledException += (sender, args) => raised = args.Exception;

			handler.UncaughtException(new Java.Lang.Thread(), new Java.Lang.Exception("boom"));

			Assert.Equal("boom", raised.Message);
			// Throwable records its frames when it is constructed and skips its own constructors,
			// so the trace's first frame is this test method.
			Assert.StartsWith("java.lang.Exception: boom\n\tat " + typeof(CrashTests).FullName + "." + nameof(AnUncaughtThrowableRaisesAnExceptionCarryingItsMessageAndTrace), raised.StackTrace);
		}

		[Fact]
		public void CompressedStreamsRoundTrip()
		{
			var bytes = Encoding.UTF8.GetBytes("{\"crash\": \"report\"}");
			var compressed = new MemoryStream();
			// Disposing the compressing stream before compressed is read lets it write out
			// everything it holds.
			using (var stream = Device.PlatformServices.GetCompressedStream(compressed, CompressionMode.Compress)) {
				stream.Write(bytes, 0, bytes.Length);
			}
			var decompressed = new MemoryStream();
			// A fresh MemoryStream over the bytes starts at position 0, whereas compressed is left
			// positioned at its end.
			Device.PlatformServices.GetCompressedStream(new MemoryStream(compressed.ToArray()), CompressionMode.Decompress).CopyTo(decompressed);

			Assert.True(Device.PlatformServices.IsCompressedStreamSupported());
			Assert.Equal(bytes, decompressed.ToArray());
		}

		[Fact]
		public void CrashInfoHoldsTheRecentEntriesOfTheListedTags()
		{
			var context = Phone.Create();
			var dropbox = (DropBoxManager)context.GetSystemService(Context.DropboxService);
			dropbox.AddText("system_app_crash", "first crash");
			dropbox.AddText("my_own_tag", "not a crash");
			dropbox.AddText("system_app_crash", "second crash");
			dropbox.AddText("SYSTEM_TOMBSTONE", "tombstone");

			var logs = NativeCrashManager.BuildCrashInfo(context).ToList();

			// Entries come back in the order they were added; my_own_tag is left out and only the
			// contents are compared.
			Assert.Equal(new[] { "first crash", "second crash", "tombstone" }, logs.Select(l => l.Contents));
			// A bare Context has no drop box service, and in that case the result is null rather
			// than an empty sequence.
			Assert.Null(NativeCrashManager.BuildCrashInfo(new Context()));
		}

		[Fact]
		public void ABinaryEntryComesBackAsExactlyItsBytesInBase64()
		{
			// Flags of 0 lack the IsText bit, so the entry is stored as binary and its GetText
			// gives null.
			var context = Phone.Create();
			((DropBoxManager)context.GetSystemService(Context.DropboxService)).AddData("SYSTEM_TOMBSTONE", new byte[] { 1, 2, 3 }, 0);

			var log = NativeCrashManager.BuildCrashInfo(context).Single();

			Assert.True(log.IsBase64);
			Assert.Equal(new byte[] { 1, 2, 3 }, Convert.FromBase64String(log.Contents));
		}

		[Fact]
		public void PlatformStopWatchTimesThroughIStopwatch()
		{
			IStopwatch stopwatch = new PlatformStopWatch();
			stopwatch.Start();
			Thread.Sleep(50);
			stopwatch.Stop();
			var elapsed = stopwatch.ElapsedMilliseconds;
			Thread.Sleep(50);

			// The reading taken after Stop must not grow during the second sleep, and Restart must
			// bring the time back below it.
			Assert.InRange(elapsed, 50, 1000);
			Assert.Equal(elapsed, stopwatch.ElapsedMilliseconds);
			stopwatch.Restart();
			Assert.InRange(stopwatch.ElapsedMilliseconds, 0, elapsed - 1);
		}
	}
}
