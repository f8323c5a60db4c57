/*
 * Collects Android device facts and live device state for reporting, and reports network changes.
 * NetworkChangeReceiver registers for connectivity-change broadcasts and raises NetworkChanged.
 * HardwareDetector subscribes to it in its constructor and turns each broadcast into a
 * NetworkStateChanged event carrying GetFuzzyNetworkState. GetDeviceInfoData gathers mostly fixed
 * facts (storage, memory, model, screen), while GetDeviceState samples free space, network,
 * orientation, battery and memory each time it is called. Most lookups through the Context catch
 * failures, log a warning and fall back to a default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Xamarin.InsightsCore.Json;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Owns one registration for connectivity-change broadcasts on the given Context. syncRoot
	/// guards isRegistered, so repeated Register or UnRegister calls do nothing and concurrent
	/// Register calls do not register twice.
	/// </summary>
	class NetworkChangeReceiver : BroadcastReceiver
	{
		public event EventHandler<EventArgs> NetworkChanged;

		readonly Context context;
		bool isRegistered;		
		readonly object syncRoot = new object();

		public NetworkChangeReceiver(Context context)
		{
			this.context = context;
		}

		public void Register()
		{
			lock (syncRoot) {
				if (isRegistered) {
					return;
				}

				try {
					context.RegisterReceiver(
						this, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));

					isRegistered = true;
				} catch (Exception) {
					// Any registration failure is reported as InvalidAndroidContext, and
					// isRegistered stays false so a later Register can try again.
					throw new InvalidAndroidContext();
				}
			}
		}

		public void UnRegister()
		{
			lock (syncRoot) {
				if (!isRegistered) {
					return;
				}

				context.UnregisterReceiver(this);
				isRegistered = false;
			}
		}

		public override void OnReceive(Context context, Intent intent)
		{
			if (NetworkChanged == null) {
				return;
			}

			// The event is invoked with null args, and a NullReferenceException thrown during the
			// invocation is swallowed.
			try {
				NetworkChanged(this, null);
			} catch (System.NullReferenceException) { }
		}

	}

	class HardwareDetector
	{
		public event EventHandler<FuzzyNetworkState> NetworkStateChanged;

		string deviceID = "";
		readonly Context context;
		readonly TelephonyManager telephonyManager;
		readonly NetworkChangeReceiver networkChangeReceiver;

		public HardwareDetector(Context context)
		{
			this.context = context;
			try {
				telephonyManager = (TelephonyManager)context.GetSystemService(Context.TelephonyService);
			} catch (Exception) {
				Device.PlatformServices.LogWarning("Invalid Android context detected");
			}
			// The receiver is registered before the handler is attached, so a broadcast arriving
			// in between has no subscribers and is dropped by OnReceive's null check.
			networkChangeReceiver = new NetworkChangeReceiver(context);
			networkChangeReceiver.Register();
			networkChangeReceiver.NetworkChanged += (sender, args) => {
				if (NetworkStateChanged != null) {
					NetworkStateChanged(this, GetFuzzyNetworkState());
				}
			};
		}

		public void Teardown()
		{
			// Only unregisters the broadcast receiver. Create re-registers the same receiver, and
			// its handler stays attached throughout.
			networkChangeReceiver.UnRegister();
		}

		#region Used to create a new HardwareDetector after Teardown is called
		
		public void Create()
		{
			networkChangeReceiver.Register();
		}

		#endregion

		public string DeviceId 
		{
			get {
				// The id is read once and cached. A null setting caches "noDeviceId", while an
				// exception returns "noDeviceID" without caching it, so the next call retries.
				if (string.IsNullOrEmpty(deviceID)) {
					try {
						deviceID = Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId) ?? "noDeviceId";
					} catch (Exception) {
						Device.PlatformServices.LogWarning("Invalid Android context detected");
						return "noDeviceID";
					}
				}
				return deviceID;
			}
		}

		/// <summary>
		/// Pixel size of the default display. On Ice Cream Sandwich and later it comes from
		/// GetRectSize, on earlier versions from DisplayMetrics, and it is 0 by 0 when the window
		/// manager cannot be obtained.
		/// </summary>
		DeviceResolution Resolution
		{
			get {
				var metrics = new DisplayMetrics();
				IWindowManager windowManager;
				try {
					windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
				} catch (Exception) {
					Device.PlatformServices.LogWarning("Invalid Android context detected");
					return new DeviceResolution { Width = 0, Height = 0 };
				}
				windowManager.DefaultDisplay.GetMetrics (metrics);

				if (Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich) {
					var size = new Rect();
					windowManager.DefaultDisplay.GetRectSize (size);
					return new DeviceResolution { Width = size.Width (), Height = size.Height () };
				}

				return new DeviceResolution { Width =  metrics.WidthPixels, Height = metrics.HeightPixels };
			}
		}

		DeviceResolution PhysicalSize
		{
			get {
				var metrics = new DisplayMetrics();
				IWindowManager windowManager;
				try {
					windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
				} catch (Exception) {
					Device.PlatformServices.LogWarning("Invalid Android context detected");
					return new DeviceResolution { Width = 0, Height = 0 };
				}				
				windowManager.DefaultDisplay.GetMetrics (metrics);

				// Pixels divided by pixels-per-inch gives inches; for example, 1080 px / 420 dpi
				// is about 2.57 wide.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich) {
					var size = new Rect();
					windowManager.DefaultDisplay.GetRectSize (size);
					return new DeviceResolution {
						Width = size.Width () / metrics.Xdpi,
						Height = size.Height () / metrics.Ydpi
					};
				} else {
					return new DeviceResolution { 
						Width = metrics.WidthPixels / metrics.Xdpi, 
						Height = metrics.HeightPixels / metrics.Ydpi 
					};
				}
			}
		}

		void GetBatteryDeviceState(ref DeviceState state)
		{
			// Reads the sticky battery-changed broadcast by registering a null receiver; status
			// values 2 and 5 count as charging.
			var ifilter = new IntentFilter(Intent.ActionBatteryChanged);
			Intent batteryStatus;
			try {
				batteryStatus = context.RegisterReceiver(null, ifilter);
			} catch (Exception) {
				Device.PlatformServices.LogWarning("Invalid Android context detected");
				return;
			}

			int status = batteryStatus.GetIntExtra("status", -1);

			state.Charging = status == 2 || status == 5;

			var level = batteryStatus.GetIntExtra("level", -1);
			var scale = batteryStatus.GetIntExtra("scale", -1);

			// Level is divided by scale to give a fraction; for example, level 45 with scale 100
			// gives 0.45.
			state.BatteryLevel = level / (float)scale;
		}

		static long GetDeviceTotalMemory()
		{
			try {
				using (var reader = new Java.IO.FileReader("/proc/meminfo")) {

					using (var bufferedReader = new Java.IO.BufferedReader(reader, 8192)) {

						// Only the first line of /proc/meminfo is read and matched, and its number
						// is in kilobytes, so "MemTotal: 2048000 kB" becomes 2097152000 bytes. A
						// null or non-matching line makes the parse throw, and that failure, like
						// any other, returns -1.
						var line = bufferedReader.ReadLine();

						// Get the Number value from the string
						Match m = new Regex(@"MemTotal:\s+(\d+)").Match(line);
						return Convert.ToInt64(m.Groups[1].Value) * 1024;
					}
				}
			} catch (Exception) {
				return -1;
			}
		}

		void GetDeviceMemoryState(ref DeviceState state)
		{
			var totalMemory = GetDeviceTotalMemory();

			state.TotalMemory = totalMemory;

			var outInfo = new ActivityManager.MemoryInfo();

			ActivityManager activityManager;
			try {
				activityManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
			} catch (Exception) {
				Device.PlatformServices.LogWarning("Invalid Android context detected");
				return;
			}
			activityManager.GetMemoryInfo(outInfo);

			// Memory in use is the /proc/meminfo total minus the activity manager's available
			// memory.
			state.MemoryUse = totalMemory - outInfo.AvailMem;
		}

		static long GetDeviceFreeSpace(string path = null)
		{
			if (path == null) {
				path = Android.OS.Environment.DataDirectory.Path;
			}

			var stat = new StatFs(path);
			long blockSize = stat.BlockSize;
			long availableBlocks = stat.AvailableBlocks;

			// Free space is block size times available blocks; for example, 4096 × 1,000,000 =
			// 4,096,000,000 bytes. The path defaults to the internal data directory.
			return blockSize * availableBlocks;
		}

		string GetDeviceOrientation()
		{
			IWindowManager windowManager;
			try {
				windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
			} catch (Exception) {
				Device.PlatformServices.LogWarning("Invalid Android context detected");
				return "unknown";
			}

			// From Ice Cream Sandwich on, the display rotation is mapped to a name. Older versions
			// compare width and height, and a square display gives "unknown".
			if (Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich) {
				switch (windowManager.DefaultDisplay.Rotation) {
				case SurfaceOrientation.Rotation0:
					return "portrait";
				case SurfaceOrientation.Rotation90:
					return "landscape";
				case SurfaceOrientation.Rotation180:
					return "portraitFlipped";
				case SurfaceOrientation.Rotation270:
					return "landscapeFlipped";
				default:
					return "unknown";
				}
			}

			var width = windowManager.DefaultDisplay.Width;
			var height = windowManager.DefaultDisplay.Height;

			if (width > height) {
				return "landscape";
			}

			if (height > width) {
				return "portrait";
			}

			return "unknown";
		}

		string GetNetworkStateAsString()
		{
			var connected = false;
			try {
				var connManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
				var allInfo = connManager.GetAllNetworkInfo();

				var isRoaming = false;
				var isWifi = false;

				// The flags are ORed across all networks, and wifi counts only when that wifi
				// network is connected. Wifi wins over roaming, which wins over a plain
				// connection, reported as "cellular".
				foreach (var info in allInfo) {
					connected |= info.IsConnected;

					isRoaming |= info.IsRoaming;

					isWifi |= info.Type == ConnectivityType.Wifi && info.IsConnected;
				}

				if (isWifi) {
					return "wifi";
				}

				if (isRoaming) {
					return "roaming";
				}
			} catch {
				return "unknown";
			}
			// No connected network is reported as "unknown", the same as a failed lookup.
			if (!connected) {
				return "unknown";
			}

			return "cellular";
		}

		public FuzzyNetworkState GetFuzzyNetworkState()
		{
			try {
				var connManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
				var allInfo = connManager.GetAllNetworkInfo();

				var connected = false;
				var isRoaming = false;
				var isWifi = false;

				foreach (var info in allInfo) {
					connected |= info.IsConnected;

					isRoaming |= info.IsRoaming;

					isWifi |= info.Type == ConnectivityType.Wifi && info.IsConnected;
				}

				// Uses the same precedence as GetNetworkStateAsString: wifi is Unlimited, roaming
				// is Expensive and any other connection is Limited. No connection, or an
				// exception, falls through to Unlimited.
				if (isWifi) {
					return FuzzyNetworkState.Unlimited;
				}

				if (isRoaming) {
					return FuzzyNetworkState.Expensive;
				}

				if (connected) {
					return FuzzyNetworkState.Limited;
				}
			} catch {
			}

			return FuzzyNetworkState.Unlimited;
		}

		public string GetNetworkTypeName()
		{
			return telephonyManager.NetworkType.ToString();
		}

		public DeviceInfoData GetDeviceInfoData()
		{
			List<Drive> drives;

			// Drive sizes hold free space. Root is the internal data directory, and sdcard is
			// added when external storage is mounted, even read-only; any failure leaves the list
			// empty.
			try {
				drives = new List<Drive> {
					new Drive { Size = GetDeviceFreeSpace(), Name = "root"}
				};

				var state = Android.OS.Environment.ExternalStorageState;

				if (state == Android.OS.Environment.MediaMounted || state == Android.OS.Environment.MediaMountedReadOnly) {
					drives.Add(new Drive { Name = "sdcard", Size = GetDeviceFreeSpace(Android.OS.Environment.ExternalStorageDirectory.Path) });
				}
			} catch {
				drives = new List<Drive>();
			}

			// Stays "unknown" if reading the operator name throws.
			string carrierName = "unknown";

			try {
				carrierName = telephonyManager.NetworkOperatorName;
			} catch {}

			try {
				string packageName = context.ApplicationInfo.PackageName;
			} catch(Exception) {
				Device.PlatformServices.LogWarning("Invalid Android context detected");
			}

			return new DeviceInfoData {
				ApplicationID = context.ApplicationInfo.PackageName,
				PlatformID = "MonoAndroid10",
				Model = Build.Model,
				Manufacturer = Build.Manufacturer,
				MobileOperator = carrierName,
				Drives = drives.ToArray(),

				TotalMemory = GetDeviceTotalMemory(),
				OS = "Android",
				Version = Build.VERSION.SdkInt.ToString(),

				Resolution = Resolution,
				PhysicalSize = PhysicalSize,
				Jailbroken = false,
				CpuCount = System.Environment.ProcessorCount,
				Locale = CultureInfo.CurrentUICulture.Name
			};
		}

		public DeviceState GetDeviceState()
		{
			// DeviceState is filled in steps. The initializer sets free space, network and
			// orientation, and then the battery and memory helpers write into ret through ref. A
			// helper that cannot reach its system service leaves its remaining fields unset.
			var ret = new DeviceState {
				FreeSpace = GetDeviceFreeSpace(),
				NetworkState = GetNetworkStateAsString(),
				DeviceOrientation = GetDeviceOrientation()
			};

			GetBatteryDeviceState(ref ret);
			GetDeviceMemoryState(ref ret);

			return ret;
		}
	}
}
