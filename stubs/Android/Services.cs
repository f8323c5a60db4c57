// Stand-in for the Android device and its C# bindings (Android.Net, Android.Telephony, Android.App): only what src/ calls.
using System.Collections.Generic;

namespace Android.Net
{
	/// <summary>
	/// Only the values used here are defined, out of the many that Android has.
	/// </summary>
	public enum ConnectivityType
	{
		Mobile = 0,
		Wifi = 1
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; set; }

		public bool IsRoaming { get; set; }

		public ConnectivityType Type { get; set; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public List<NetworkInfo> Networks { get; } = new List<NetworkInfo>();

		public NetworkInfo[] GetAllNetworkInfo()
		{
			return Networks.ToArray();
		}
	}
}

namespace Android.Telephony
{
	public enum NetworkType
	{
		Unknown = 0,
		Lte = 13
	}

	public class TelephonyManager : Java.Lang.Object
	{
		public NetworkType NetworkType { get; set; }

		public string NetworkOperatorName { get; set; }
	}
}

namespace Android.App
{
	public class ActivityManager : Java.Lang.Object
	{
		public long AvailMem { get; set; }

		public void GetMemoryInfo(MemoryInfo outInfo)
		{
			outInfo.AvailMem = AvailMem;
		}

		public class MemoryInfo : Java.Lang.Object
		{
			public long AvailMem { get; set; }
		}
	}
}
