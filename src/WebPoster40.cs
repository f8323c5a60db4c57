/*
 * Sends JSON to an HTTP service through WebRequest and probes that service with a ping.
 * WebPostString and TestPing build a request and hand it to Submit, which writes the body on a
 * task and returns the response; both callers block until it finishes. Bodies are gzipped through
 * Device.PlatformServices unless the platform reports compressed streams as unsupported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore
{
	class WebPoster40 : IWebPoster
	{
		public void WebPostBlob(string host, string apiKey, ApiBlob blob)
		{
			// The URL is the host followed by the blob's API path for the key, and gzip is
			// requested.
			WebPostString(host + blob.GetApiPath(apiKey), blob.DataString, WebPosterCompression.GZip);
		}

		/// <summary>
		/// Writes the body, when the method carries one, before it blocks on the response; both
		/// run inside one task.
		/// </summary>
		static Task<WebResponse> Submit(WebRequest request, string json, WebPosterCompression compressionType = WebPosterCompression.None)
		{
			return Task.Factory.StartNew(
				() => {
					if (request.Method != "GET") {
						using (Stream writeStream = request.EndGetRequestStream(request.BeginGetRequestStream(null, null))) {
							WriteStringToStream(writeStream, json, compressionType);
						}
					}

					return request.EndGetResponse(request.BeginGetResponse(null, null));
				});
		}

		public void WebPostString(string endpoint, string json, WebPosterCompression compressionType = WebPosterCompression.GZip)
		{
			var request = WebRequest.Create(endpoint) as HttpWebRequest;
			request.Method = "POST";

			// Gzip is dropped when the platform lacks compressed streams, so the Content-Type
			// chosen below and the body encoding used by Submit match.
			if (Device.PlatformServices.IsCompressedStreamSupported() == false) {
				compressionType = WebPosterCompression.None;
			}

			switch (compressionType) {
				case WebPosterCompression.None:
					request.ContentType = "application/json";
					break;
				case WebPosterCompression.GZip:
					request.ContentType = "application/x-gzip";
					break;
			}

			var responseFuture = Submit(request, json, compressionType);

			// Wait rethrows a request failure wrapped in an AggregateException, so callers of
			// WebPostString see that type.
			responseFuture.Wait();

			using WebResponse response = responseFuture.Result;
			Device.PlatformServices.LogDebug("response headers: " + response.Headers);
		}

		public IDictionary<string,string> TestPing(string host)
		{
			Device.PlatformServices.LogDebug ("Trying ping: " + host + "/ping");
			try {
				var request = WebRequest.Create(host + "/ping") as HttpWebRequest;
				// A host that does not produce an HttpWebRequest yields an empty header map, as
				// does a WebException.
				if (request == null) {
					return new Dictionary<string, string>();
				}
				request.Method = "GET";

				var responseFuture = Submit(request, "");

				// GetResult throws the WebException itself, not wrapped in an AggregateException.
				using var response = responseFuture.GetAwaiter().GetResult();

				var dict = new Dictionary<string, string>();
				var headers = response.Headers;

				// Response headers are copied into a plain dictionary keyed by header name.
				foreach (var key in headers.AllKeys) {
					dict[key] = headers[key];
				}

				return dict;
			} catch (WebException) {
				return new Dictionary<string,string>();
			}
		}

		static void WriteStringToStream(Stream stream, string content, WebPosterCompression compressionType)
		{
			switch (compressionType) {
				case WebPosterCompression.None:
					// Uncompressed bodies are written as UTF-8 and flushed; an unrecognised
					// compression value throws.
					var bytes = new UTF8Encoding().GetBytes(content);
					stream.Write(bytes, 0, bytes.Length);
					stream.Flush();
					return;
				case WebPosterCompression.GZip:
					var buffer = Encoding.UTF8.GetBytes(content);

					Stream compressedStream = Device.PlatformServices.GetCompressedStream(stream, InsightsCore.States.CompressionMode.Compress);

					// Disposing the gzip stream writes the gzip trailer and closes the request
					// stream under it.
					using (compressedStream) {
						compressedStream.Write(buffer, 0, buffer.Length);
					}
					return;
				default:
					throw new Exception("Unknown compressionType: " + compressionType);
			}
		}
	}
}
