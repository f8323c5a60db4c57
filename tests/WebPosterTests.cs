/*
 * Starts one report server for the class on a free loopback port in a background thread. Each test
 * posts through WebPoster40 and then searches the text the server has written to a shared
 * synchronized log. The log keeps growing across tests, so the checks use Contains rather than
 * equality.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xamarin.InsightsCore.States;
using Xunit;

namespace Xamarin.InsightsCore.Tests
{
	public class WebPosterTests
	{
		/// <summary>
		/// Declared before host because static initializers run in textual order, and host's
		/// initializer uses this writer.
		/// </summary>
		static readonly StringWriter received = new StringWriter();
		static readonly string host = Start(TextWriter.Synchronized(received));

		/// <summary>
		/// Binding port 0 lets the OS choose a free port. Stopping the listener releases it for the
		/// server or leaves it with no listener.
		/// </summary>
		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string Start(TextWriter log)
		{
			var url = "http://127.0.0.1:" + FreePort();
			new Thread(() => ReportServer.Run(url, log)) { IsBackground = true }.Start();
			// Treats the server's first write to the log as the sign that it is up, and loops for
			// as long as nothing is written.
			while (log.ToString() == "") {
				Thread.Sleep(10);
			}
			return url;
		}

		[Fact]
		public void ABlobArrivesGzippedAtItsPathWithTheKey()
		{
			new WebPoster40().WebPostBlob(host, "key 1", new ApiBlob("/api/crash", "{\"crash\": 1}"));

			// The blob's path is added to host, and the space in the key is sent as %20.
			Assert.Contains("POST /api/crash?apikey=key%201 application/x-gzip\n{\"crash\": 1}\n", received.ToString());
		}

		[Fact]
		public void AStringArrivesAsPlainJson()
		{
			new WebPoster40().WebPostString(host + "/api/state", "{\"state\": 2}", WebPosterCompression.None);

			Assert.Contains("POST /api/state application/json\n{\"state\": 2}\n", received.ToString());
		}

		[Fact]
		public void PingReturnsTheServersHeadersOrNoneWhenClosed()
		{
			Assert.Contains("Server", new WebPoster40().TestPing(host).Keys);
			// Nothing listens on a newly freed port, so the ping gets no headers.
			Assert.Empty(new WebPoster40().TestPing("http://127.0.0.1:" + FreePort()));
		}
	}
}
