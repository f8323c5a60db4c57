/*
 * Builds an Android Context whose system-service table holds window, connectivity, telephony,
 * activity and dropbox managers, and whose battery state arrives through a sticky broadcast.
 * Network builds the entries that Create adds to the connectivity manager in the order given. If
 * no entries are passed, that list stays empty.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Telephony;
using Android.Views;
using Xunit;

// The stand-in device and Console.Error are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xamarin.InsightsCore.Tests
{
	/// <summary>
	/// A stand-in device set up as an app would find it: 1080x1920 at 432x480 dpi, turned to landscape, charging at 45%.
	/// </summary>
	static class Phone
	{
		public static Context Create(params NetworkInfo[] networks)
		{
			var context = new Context();
			context.ApplicationInfo.PackageName = "com.example.app";
			var window = new WindowManager();
			window.DefaultDisplay.Width = 1080;
			window.DefaultDisplay.Height = 1920;
			window.DefaultDisplay.Xdpi = 432;
			window.DefaultDisplay.Ydpi = 480;
			// A quarter turn is what makes the 1080x1920 display read as landscape.
			window.DefaultDisplay.Rotation = SurfaceOrientation.Rotation90;
			var connectivity = new ConnectivityManager();
			connectivity.Networks.AddRange(networks);
			context.SystemServices[Context.WindowService] = window;
			context.SystemServices[Context.ConnectivityService] = connectivity;
			context.SystemServices[Context.TelephonyService] = new TelephonyManager { NetworkOperatorName = "Operator", NetworkType = NetworkType.Lte };
			context.SystemServices[Context.ActivityService] = new ActivityManager { AvailMem = 1024 };
			context.SystemServices[Context.DropboxService] = new DropBoxManager();
			// Sending it sticky lets code that later asks for ActionBatteryChanged still get it.
			// Status 2 is Android's charging value, and level 45 over scale 100 gives 45%.
			context.SendStickyBroadcast(new Intent(Intent.ActionBatteryChanged).PutExtra("status", 2).PutExtra("level", 45).PutExtra("scale", 100));
			return context;
		}

		/// <summary>
		/// With the defaults, Network(type) gives a connected entry that is not roaming.
		/// </summary>
		public static NetworkInfo Network(ConnectivityType type, bool connected = true, bool roaming = false)
		{
			return new NetworkInfo { Type = type, IsConnected = connected, IsRoaming = roaming };
		}
	}
}
