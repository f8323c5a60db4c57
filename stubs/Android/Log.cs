// Stand-in for the Android device and its C# bindings (Android.Util.Log and the device log): only what src/ calls.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipelines;
using System.Text;

namespace Android.Util
{
	public static class Log
	{
		static readonly List<string> lines = new List<string>();
		static readonly List<PipeWriter> logcats = new List<PipeWriter>();

		public static void Warn(string tag, string msg)
		{
			Write("W", tag, msg);
		}

		public static void Debug(string tag, string msg)
		{
			Write("D", tag, msg);
		}

		static void Write(string priority, string tag, string msg)
		{
			var line = priority + "/" + tag + ": " + msg + "\n";
			Console.Error.Write(line);
			lock (lines) {
				lines.Add(line);
				foreach (var logcat in logcats) {
					Send(logcat, line);
				}
			}
		}

		/// <summary>
		/// What a running logcat prints: every line logged so far, then each new one as it comes.
		/// </summary>
		internal static Stream Logcat()
		{
			var pipe = new Pipe(new PipeOptions(pauseWriterThreshold: 0));
			lock (lines) {
				foreach (var line in lines) {
					Send(pipe.Writer, line);
				}
				logcats.Add(pipe.Writer);
			}
			return pipe.Reader.AsStream();
		}

		static void Send(PipeWriter logcat, string line)
		{
			logcat.Write(Encoding.UTF8.GetBytes(line));
			logcat.FlushAsync();
		}
	}
}
