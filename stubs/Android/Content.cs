// Stand-in for the Android device and its C# bindings (Android.Content, Android.Provider): only what src/ calls.
using System.Collections.Generic;
using Android.Content.PM;

namespace Android.Content
{
	/// <summary>
	/// The stand-in device. Android's Context is abstract: here its members are virtual, so that
	/// a test can make one of them fail. Broadcasts reach the receivers on the caller's thread.
	/// </summary>
	public class Context : Java.Lang.Object
	{
		public const string TelephonyService = "phone";
		public const string WindowService = "window";
		public const string ActivityService = "activity";
		public const string ConnectivityService = "connectivity";
		public const string DropboxService = "dropbox";

		readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
		readonly Dictionary<string, Intent> stickyIntents = new Dictionary<string, Intent>();

		public Dictionary<string, Java.Lang.Object> SystemServices { get; } = new Dictionary<string, Java.Lang.Object>();

		public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

		public virtual ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			Java.Lang.Object service;
			SystemServices.TryGetValue(name, out service);
			return service;
		}

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (receivers) {
				if (receiver != null) {
					receivers.Add((receiver, filter));
				}
				Intent sticky;
				stickyIntents.TryGetValue(filter.Action, out sticky);
				return sticky;
			}
		}

		public virtual void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (receivers) {
				if (receivers.RemoveAll(r => r.receiver == receiver) == 0) {
					// This throws a plain Java.Lang.Exception, whereas Android throws
					// IllegalArgumentException for a receiver that was not registered.
					throw new Java.Lang.Exception("Receiver not registered: " + receiver);
				}
			}
		}

		public virtual void SendBroadcast(Intent intent)
		{
			List<(BroadcastReceiver receiver, IntentFilter filter)> matching;
			lock (receivers) {
				matching = receivers.FindAll(r => r.filter.Action == intent.Action);
			}
			foreach (var r in matching) {
				r.receiver.OnReceive(this, intent);
			}
		}

		public virtual void SendStickyBroadcast(Intent intent)
		{
			lock (receivers) {
				stickyIntents[intent.Action] = intent;
			}
			SendBroadcast(intent);
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";

		/// <summary>
		/// Extras hold only ints here, whereas Android's Intent takes values of many types.
		/// </summary>
		readonly Dictionary<string, int> extras = new Dictionary<string, int>();

		public Intent(string action)
		{
			Action = action;
		}

		public string Action { get; }

		public Intent PutExtra(string name, int value)
		{
			extras[name] = value;
			return this;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			int value;
			return extras.TryGetValue(name, out value) ? value : defaultValue;
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action)
		{
			Action = action;
		}

		/// <summary>
		/// A filter here matches a single action, whereas Android's IntentFilter can hold several.
		/// </summary>
		internal string Action { get; }
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal readonly Dictionary<string, string> secureSettings = new Dictionary<string, string>();
	}
}

namespace Android.Content.PM
{
	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				string value;
				resolver.secureSettings.TryGetValue(name, out value);
				return value;
			}

			public static bool PutString(Android.Content.ContentResolver resolver, string name, string value)
			{
				resolver.secureSettings[name] = value;
				return true;
			}
		}
	}
}
