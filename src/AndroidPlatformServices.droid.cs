/*
 * Routes the library's platform needs on Android: compression goes to CompressionHandler, and
 * warnings and debug messages go to the Android log under the CrashReporting tag.
 */
using System.IO;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore
{
	class AndroidPlatformServices : IPlatformServices
	{
		const string Tag = "CrashReporting";

		public Stream GetCompressedStream(Stream stream, CompressionMode mode)
		{
			return CompressionHandler.GetCompressedStream(stream, mode);
		}

		public bool IsCompressedStreamSupported()
		{
			return CompressionHandler.PerformCompressionCheck();
		}

		public void LogWarning(string message)
		{
			Android.Util.Log.Warn(Tag, message);
		}

		public void LogDebug(string message)
		{
			Android.Util.Log.Debug(Tag, message);
		}
	}
}
