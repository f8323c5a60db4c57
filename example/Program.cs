// Plays the app's part on the stand-in device: sets the device up, runs the library's jobs and
// prints what comes back. Its one argument is the URL of the reporting server.
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Views;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore.Example
{
	static class Program
	{
		/// <summary>
		/// Sets up one device context, then runs each library part in turn: HardwareDetector,
		/// NativeCrashManager, NativeUnhandledExceptionHandler, LogCatProcessor and WebPoster40.
		/// args[0] is read only at the post, so without an argument everything before it still
		/// prints and then IndexOutOfRangeException is thrown.
		/// </summary>
		static void Main(string[] args)
		{
			var context = new Context();
			context.ApplicationInfo.PackageName = "com.example.app";
			Build.Model = "Stand-in";
			Build.Manufacturer = "Example";
			var window = new WindowManager();
			window.DefaultDisplay.Width = 1080;
			window.DefaultDisplay.Height = 1920;
			window.DefaultDisplay.Xdpi = window.DefaultDisplay.Ydpi = 420;
			var wifi = new NetworkInfo { Type = ConnectivityType.Wifi, IsConnected = true };
			var connectivity = new ConnectivityManager();
			connectivity.Networks.Add(wifi);
			var dropbox = new DropBoxManager();
			// GetSystemService finds services by these names and gives null for any name not
			// stored here.
			context.SystemServices[Context.WindowService] = window;
			context.SystemServices[Context.ConnectivityService] = connectivity;
			context.SystemServices[Context.TelephonyService] = new TelephonyManager { NetworkOperatorName = "Example Mobile", NetworkType = NetworkType.Lte };
			context.SystemServices[Context.ActivityService] = new ActivityManager { AvailMem = 512L * 1024 * 1024 };
			context.SystemServices[Context.DropboxService] = dropbox;
			// A sticky broadcast is stored by its action, so a receiver registered later for the
			// battery action gets this intent back from RegisterReceiver; this is why it is sent
			// before the detector is made.
			context.SendStickyBroadcast(new Intent(Intent.ActionBatteryChanged).PutExtra("status", 2).PutExtra("level", 80).PutExtra("scale", 100));
			Settings.Secure.PutString(context.ContentResolver, Settings.Secure.AndroidId, "a1b2c3d4e5f60718");

			var detector = new HardwareDetector(context);
			Console.WriteLine("DeviceId: " + detector.DeviceId);
			Console.WriteLine("GetDeviceInfoData: " + JsonSerializer.Serialize(detector.GetDeviceInfoData()));
			var state = JsonSerializer.Serialize(detector.GetDeviceState());
			Console.WriteLine("GetDeviceState: " + state);
			// The handler must be attached before the broadcast below, since SendBroadcast runs
			// the matching receivers on this thread and any events they raise fire before it
			// returns.
			detector.NetworkStateChanged += (sender, fuzzy) => Console.WriteLine("NetworkStateChanged: " + fuzzy);
			// Wifi goes down and a roaming mobile network appears, so the following broadcast
			// reports a new state.
			wifi.IsConnected = false;
			connectivity.Networks.Add(new NetworkInfo { Type = ConnectivityType.Mobile, IsConnected = true, IsRoaming = true });
			context.SendBroadcast(new Intent("android.net.conn.CONNECTIVITY_CHANGE"));

			// The drop box gives each entry a time at least one millisecond after the one before
			// it.
			dropbox.AddText("system_app_crash", "java.lang.IllegalStateException: example crash\n\tat com.example.app.Main.onCreate(Main.java:12)");
			foreach (var log in NativeCrashManager.BuildCrashInfo(context)) {
				Console.WriteLine("BuildCrashInfo: " + log.Tag + " at " + log.Timestamp + ":\n" + log.Contents);
			}

			var handler = new NativeUnhandledExceptionHandler();
			handler.NativeUnhandledException += (sender, e) => Console.WriteLine("NativeUnhandledException: " + e.Exception.Message + "\n" + e.Exception.StackTrace);
			// The handler is called directly, as the runtime would call it for a throwable that
			// nothing caught.
			handler.UncaughtException(new Java.Lang.Thread(), new Java.Lang.Exception("example uncaught throwable"));

			var logcat = new LogCatProcessor();
			Device.PlatformServices.LogWarning("example warning");
			// Waits at most 50 × 20 ms, about one second, for the warning to reach the logcat
			// representation, then prints whatever is there either way.
			for (int i = 0; i < 50 && !logcat.GetRepresentation().Contains("example warning"); i++) {
				Thread.Sleep(20);
			}
			Console.WriteLine("LogCatProcessor: " + logcat.GetRepresentation());

			var poster = new WebPoster40();
			// The blob is posted under the path from ApiBlob.GetApiPath, here
			// "/api/state?apikey=example-key".
			poster.WebPostBlob(args[0], "example-key", new ApiBlob("/api/state", state));
			Console.WriteLine("WebPostBlob: posted the device state to " + args[0] + "/api/state");
			// TestPing's dictionary is printed as key=value pairs joined by commas.
			Console.WriteLine("TestPing: " + string.Join(", ", poster.TestPing(args[0]).Select(h => h.Key + "=" + h.Value)));
		}
	}
}
