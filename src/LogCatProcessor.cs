/*
 * Runs the logcat command as a child process and keeps copying its output into a RotatingBuffer on
 * a long-running task, so GetRepresentation can return recent log text at any time.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Util;
using Java.IO;
using Xamarin.InsightsCore.Json;

namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Streams the device's logcat output into a RotatingBuffer; GetRepresentation returns the
	/// tail of it kept there.
	/// </summary>
	class LogCatProcessor
	{		
		Java.Lang.Process logcatProcess;
		System.IO.Stream output;
		Task readTask;
		readonly RotatingBuffer buffer = new RotatingBuffer();

		public LogCatProcessor()
		{
			logcatProcess = Java.Lang.Runtime.GetRuntime().Exec("logcat");
			output = logcatProcess.InputStream;
			StartReadLoop();
		}

		public string GetRepresentation()
		{
			return buffer.GetRepresentation();
		}

		async void ReadLoop()
		{
			var bytes = new byte[4096];
			int count;
			// Each read's count bytes are appended, and the loop ends when the stream returns 0
			// bytes.
			while ((count = await output.ReadAsync(bytes, 0, bytes.Length)) > 0) {
				buffer.AddToBuffer(bytes, count);
			}
		}

		void StartReadLoop()
		{
			readTask = new TaskFactory().StartNew(ReadLoop, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}
	}
}
