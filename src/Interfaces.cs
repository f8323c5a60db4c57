/*
 * Declares the contracts the library codes against for timing, posting to the reporting server and
 * platform services. It also holds the single shared IPlatformServices instance, the Android one,
 * which callers reach through Device.PlatformServices.
 */
using System.Collections.Generic;
using System.IO;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore
{
	interface IStopwatch
	{
		void Start();
		void Stop();
		void Restart();
		long ElapsedMilliseconds { get; }
	}

	interface IWebPoster
	{
		void WebPostBlob(string host, string apiKey, ApiBlob blob);
		void WebPostString(string endpoint, string json, WebPosterCompression compressionType = WebPosterCompression.GZip);
		IDictionary<string, string> TestPing(string host);
	}

	interface IPlatformServices
	{
		Stream GetCompressedStream(Stream stream, CompressionMode mode);
		bool IsCompressedStreamSupported();
		void LogWarning(string message);
		void LogDebug(string message);
	}

	static class Device
	{
		public static IPlatformServices PlatformServices { get; } = new AndroidPlatformServices();
	}
}
