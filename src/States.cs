using System;

namespace Xamarin.InsightsCore.States
{
	enum CompressionMode
	{
		Compress,
		Decompress
	}

	enum FuzzyNetworkState
	{
		Unlimited,
		Limited,
		Expensive
	}

	enum WebPosterCompression
	{
		None,
		GZip
	}

	/// <summary>
	/// JSON to post to one path of the reporting server.
	/// </summary>
	class ApiBlob
	{
		readonly string apiPath;

		public ApiBlob(string apiPath, string dataString)
		{
			this.apiPath = apiPath;
			DataString = dataString;
		}

		public string DataString { get; }

		public string GetApiPath(string apiKey)
		{
			return apiPath + "?apikey=" + Uri.EscapeDataString(apiKey);
		}
	}
}
