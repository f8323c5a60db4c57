/*
 * Collects recent system DropBox entries for a fixed set of tags into Log objects. BuildCrashInfo
 * walks, for each tag, every entry newer than three minutes ago. GetLogFromDropBoxEntry turns each
 * entry into a Log holding either its text or, when no text is available, the base64 of its raw
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.OS;
using Android.Text.Format;
using Xamarin.InsightsCore.Json;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore
{
	static class NativeCrashManager
	{
		static readonly List<string> DropBoxTags = new List<string> {
			"system_app_anr",
			"system_app_wtf",
			"system_app_crash",
			"system_server_anr",
			"system_server_wtf",
			"system_server_crash",
			"BATTERY_DISCHARGE_INFO",
			"SYSTEM_RECOVERY_LOG",
			"SYSTEM_BOOT",
			"SYSTEM_LAST_KMSG",
			"APANIC_CONSOLE",
			"APANIC_THREADS",
			"SYSTEM_RESTART",
			"SYSTEM_TOMBSTONE",
			"data_app_strictmode",
		};

		static Log GetLogFromDropBoxEntry(DropBoxManager.Entry entry)
		{
			// Text is capped at 4096 × 32 = 131072 characters. The last Log argument is false for
			// the text form and true for the base64 form.
			var text = entry.GetText(4096 * 32);

			if (text != null) {
				return new Log(entry.Tag, entry.TimeMillis, text, false);
			}

			Stream io = entry.InputStream;
			byte[] bytes = new byte[0];
			try {
				if (io != null) {
					var chunks = new List<byte[]>();
					int size = 0;
					// Reads in 10024-byte chunks until about 512 KB, keeping only the bytes each read returned.
					while (size < 512 * 1024) {
						var chunk = new byte[10024];
						var count = io.Read(chunk, 0, chunk.Length);
						size += count;
						if (count < 1) {
							break;
						}
						Array.Resize(ref chunk, count);
						chunks.Add(chunk);
					}

					if (chunks.Count > 0) {
						bytes = new byte[size];
						using (var ms = new MemoryStream(bytes)) {
							foreach (var chunk in chunks) {
								ms.Write(chunk, 0, chunk.Length);
							}
						}
					}
				}
			} catch (Java.Lang.Exception) {
			} finally {
				if (io != null) {
					io.Close();
				}
			}

			// An entry with no text and no readable bytes, including one whose read threw, yields
			// null.
			return bytes.Length > 0 ? new Log(entry.Tag, entry.TimeMillis, Convert.ToBase64String(bytes), true) : null;
		}

		public static IEnumerable<Log> BuildCrashInfo(Context context)
		{
			try {
				var dropbox = context.GetSystemService(Context.DropboxService) as DropBoxManager;
				// A missing DropBox service returns null, while any exception returns an empty
				// list.
				if (dropbox == null) {
					return null;
				}

				// Minute is decremented and then Normalize corrects the overflow, so 10:01 becomes
				// 09:58.
				var time = new Time();
				time.SetToNow();
				time.Minute -= 3;
				time.Normalize(false);
				long minusThreeMins = time.ToMillis(false);

				var ret = new List<Log>();
				foreach (string tag in DropBoxTags) {
					var startTime = minusThreeMins;
					DropBoxManager.Entry dbe;
					// GetNextEntry returns the first entry after startTime, so moving startTime to
					// each entry's timestamp walks the tag's entries in order until none remain.
					while ((dbe = dropbox.GetNextEntry(tag, startTime)) != null) {
						var log = GetLogFromDropBoxEntry(dbe);
						dbe.Close();
						if (log == null) {
							startTime = dbe.TimeMillis;
							continue;
						}
						if (log.Contents != null) {
							ret.Add(log);
						}
						startTime = log.Timestamp;
					}
				}

				return ret;
			} catch {
				// OS version might be too low, we only support recent versions
				return new List<Log>();
			}
		}
	}
}
