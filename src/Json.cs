/*
 * Plain data shapes that the library fills and serializes. Log carries one crash-log entry and
 * cannot be changed once made; DeviceInfoData holds the device's fixed traits and DeviceState its
 * changing readings. DeviceState is a struct, so it is copied wherever it is passed or returned.
 * The other types have settable properties that System.Text.Json writes out by name, as the
 * example program does.
 */
namespace Xamarin.InsightsCore.Json
{
	class Log
	{
		public Log(string tag, long timestamp, string contents, bool isBase64)
		{
			Tag = tag;
			Timestamp = timestamp;
			Contents = contents;
			IsBase64 = isBase64;
		}

		public string Tag { get; }

		public long Timestamp { get; }

		public string Contents { get; }

		/// <summary>
		/// True when Contents holds the base64 of binary data rather than text.
		/// </summary>
		public bool IsBase64 { get; }
	}

	class DeviceInfoData
	{
		public string ApplicationID { get; set; }
		public string PlatformID { get; set; }
		public string Model { get; set; }
		public string Manufacturer { get; set; }
		public string MobileOperator { get; set; }
		public Drive[] Drives { get; set; }
		public long TotalMemory { get; set; }
		public string OS { get; set; }
		public string Version { get; set; }
		public DeviceResolution Resolution { get; set; }
		public DeviceResolution PhysicalSize { get; set; }
		public bool Jailbroken { get; set; }
		public int CpuCount { get; set; }
		public string Locale { get; set; }
	}

	struct DeviceState
	{
		public long FreeSpace { get; set; }
		public string NetworkState { get; set; }
		public string DeviceOrientation { get; set; }
		public bool Charging { get; set; }
		public float BatteryLevel { get; set; }
		public long TotalMemory { get; set; }
		public long MemoryUse { get; set; }
	}

	class DeviceResolution
	{
		public float Width { get; set; }
		public float Height { get; set; }
	}

	class Drive
	{
		public string Name { get; set; }
		public long Size { get; set; }
	}
}
