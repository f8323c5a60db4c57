using System.Threading;
using System.Threading.Tasks;
using Android.Util;
using Java.IO;
using Xamarin.InsightsCore.Json;

namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Shell for a logcat reader; GetRepresentation always returns an empty string.
	/// </summary>
	class LogCatProcessor
	{		
		Java.Lang.Process logcatProcess;
		System.IO.Stream output;
		Task readTask;

		public LogCatProcessor()
		{
		}

		public string GetRepresentation()
		{
			return "";
		}

		async void ReadLoop()
		{
		}

		void StartReadLoop()
		{
			readTask = new TaskFactory().StartNew(ReadLoop, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}
	}
}
