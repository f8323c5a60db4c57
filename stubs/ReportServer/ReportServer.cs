// Stand-in for the reporting server, which can't be had here: an HTTP server on the loopback URL
// given as its first argument. It prints each report it receives and answers the ping.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;

static class ReportServer
{
	static void Main(string[] args)
	{
		Run(args[0], Console.Out);
	}

	/// <summary>
	/// Serves url until the process ends, printing to log the method, the path with the key and
	/// the JSON of each POST: a body sent as application/x-gzip is decompressed first.
	/// </summary>
	internal static void Run(string url, TextWriter log)
	{
		var listener = new HttpListener();
		listener.Prefixes.Add(url.TrimEnd('/') + "/");
		listener.Start();
		log.WriteLine("listening on " + url);
		while (true) {
			var context = listener.GetContext();
			var request = context.Request;
			var response = context.Response;
			if (request.HttpMethod == "POST") {
				var body = request.ContentType == "application/x-gzip" ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream;
				try {
					var json = new StreamReader(body).ReadToEnd();
					log.WriteLine("POST " + request.Url.PathAndQuery + " " + request.ContentType + "\n" + json);
				} catch (InvalidDataException e) {
					log.WriteLine("POST " + request.Url.PathAndQuery + ": " + e.Message);
					response.StatusCode = 400;
				}
			} else if (request.Url.AbsolutePath != "/ping") {
				response.StatusCode = 404;
			}
			log.Flush();
			response.Close();
		}
	}
}
