// Stand-in for the Android device and its C# bindings (Android.OS, Android.Text.Format): only what src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		IceCreamSandwich = 14
	}

	public static class Build
	{
		public static string Model { get; set; }

		public static string Manufacturer { get; set; }

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.IceCreamSandwich;
		}
	}

	/// <summary>
	/// The stand-in device keeps its data in this machine's temporary folder, and its external
	/// storage is the user's home folder, mounted when it exists.
	/// </summary>
	public static class Environment
	{
		public const string MediaMounted = "mounted";
		public const string MediaMountedReadOnly = "mounted_ro";

		public static Java.IO.File DataDirectory
		{
			get { return new Java.IO.File(Path.GetTempPath()); }
		}

		public static Java.IO.File ExternalStorageDirectory
		{
			get { return new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile)); }
		}

		public static string ExternalStorageState
		{
			get { return Directory.Exists(ExternalStorageDirectory.Path) ? MediaMounted : "removed"; }
		}
	}

	/// <summary>
	/// Reads the real file system through statvfs, in its layout on 64-bit Linux.
	/// </summary>
	public class StatFs : Java.Lang.Object
	{
		// f_bsize is the first field of struct statvfs, f_bavail the fifth.
		readonly ulong[] stat = new ulong[14];

		[DllImport("libc")]
		static extern int statvfs(string path, ulong[] buf);

		public StatFs(string path)
		{
			if (statvfs(path, stat) != 0) {
				throw new Java.Lang.Exception("Invalid path: " + path);
			}
		}

		public int BlockSize
		{
			get { return (int)stat[0]; }
		}

		public int AvailableBlocks
		{
			get { return (int)stat[4]; }
		}
	}

	public class DropBoxManager : Java.Lang.Object
	{
		// Android's IS_TEXT flag of AddData.
		const int IsText = 2;

		readonly List<Entry> entries = new List<Entry>();

		public void AddText(string tag, string data)
		{
			Add(tag, Encoding.UTF8.GetBytes(data), true);
		}

		public void AddData(string tag, byte[] data, int flags)
		{
			Add(tag, data, (flags & IsText) != 0);
		}

		void Add(string tag, byte[] data, bool isText)
		{
			lock (entries) {
				// As on a device, each entry gets a millisecond of its own, so GetNextEntry steps past it.
				var time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				if (entries.Count > 0) {
					time = Math.Max(time, entries[entries.Count - 1].TimeMillis + 1);
				}
				entries.Add(new Entry(tag, time, data, isText));
			}
		}

		/// <summary>
		/// The first entry of the tag made after msec, or null.
		/// </summary>
		public Entry GetNextEntry(string tag, long msec)
		{
			lock (entries) {
				return entries.Find(e => e.Tag == tag && e.TimeMillis > msec);
			}
		}

		public class Entry : Java.Lang.Object
		{
			readonly byte[] data;
			readonly bool isText;

			internal Entry(string tag, long timeMillis, byte[] data, bool isText)
			{
				Tag = tag;
				TimeMillis = timeMillis;
				this.data = data;
				this.isText = isText;
			}

			public string Tag { get; }

			public long TimeMillis { get; }

			public Stream InputStream
			{
				get { return new MemoryStream(data); }
			}

			public string GetText(int maxBytes)
			{
				return isText ? Encoding.UTF8.GetString(data, 0, Math.Min(maxBytes, data.Length)) : null;
			}

			/// <summary>
			/// The stand-in's entries hold their data in memory, so there is no descriptor to release.
			/// </summary>
			public void Close()
			{
			}
		}
	}
}

namespace Android.Text.Format
{
	/// <summary>
	/// A moment on the machine's clock, in Unix milliseconds, with its minute (UTC) kept apart so
	/// that it can be moved and then carried into the hours by Normalize.
	/// </summary>
	public class Time : Java.Lang.Object
	{
		long millisBesideMinute;

		public int Minute;

		public void SetToNow()
		{
			millisBesideMinute = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			Minute = 0;
			Normalize(false);
		}

		public long Normalize(bool ignoreDst)
		{
			var millis = ToMillis(ignoreDst);
			Minute = (int)(millis / 60000 % 60);
			millisBesideMinute = millis - Minute * 60000L;
			return millis;
		}

		public long ToMillis(bool ignoreDst)
		{
			return millisBesideMinute + Minute * 60000L;
		}
	}
}
