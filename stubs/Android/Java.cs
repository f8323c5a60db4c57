// Stand-in for the Android device and its C# bindings (Java.Lang, Java.IO, Android.Runtime): only what src/ calls.
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Android.Runtime
{
	public interface IJavaObject
	{
	}

	public static class JavaObjectExtensions
	{
		public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject
		{
			// This is a plain C# cast, which throws InvalidCastException on a mismatch; Android's
			// JavaCast checks the type on the Java side instead.
			return (T)instance;
		}
	}
}

namespace Java.Lang
{
	public class Object : Android.Runtime.IJavaObject
	{
	}

	public class Throwable : System.Exception
	{
		readonly string message;
		// As in Java, the trace is taken where the throwable is made, its constructors left out.
		readonly StackFrame[] frames = new StackTrace(true).GetFrames()
			.SkipWhile(f => typeof(Throwable).IsAssignableFrom(f.GetMethod().DeclaringType)).ToArray();

		public Throwable(string message = null)
		{
			this.message = message;
		}

		public override string Message
		{
			get {
				return message;
			}
		}

		public void PrintStackTrace(Java.IO.PrintWriter s)
		{
			var type = GetType();
			s.Write(type.Namespace.ToLowerInvariant() + "." + type.Name + (message == null ? "" : ": " + message) + "\n");
			foreach (var frame in frames) {
				var method = frame.GetMethod();
				s.Write("\tat " + method.DeclaringType + "." + method.Name + "(" + Path.GetFileName(frame.GetFileName()) + ":" + frame.GetFileLineNumber() + ")\n");
			}
		}
	}

	public class Exception : Throwable
	{
		public Exception(string message = null) : base(message)
		{
		}
	}

	public class Thread : Object
	{
		public interface IUncaughtExceptionHandler : Android.Runtime.IJavaObject
		{
			void UncaughtException(Thread thread, Throwable ex);
		}
	}

	public class Process : Object
	{
		internal Process(Stream inputStream)
		{
			InputStream = inputStream;
		}

		public Stream InputStream { get; }
	}

	public class Runtime : Object
	{
		static readonly Runtime runtime = new Runtime();

		public static Runtime GetRuntime()
		{
			return runtime;
		}

		// The device's logcat is the one program this stand-in runs.
		public Process Exec(string command)
		{
			if (command.Split(' ')[0] != "logcat") {
				throw new Exception("Cannot run program \"" + command + "\"");
			}
			return new Process(Android.Util.Log.Logcat());
		}
	}
}

namespace Java.IO
{
	public abstract class Writer : Java.Lang.Object
	{
		internal abstract void Write(string text);
	}

	public class StringWriter : Writer
	{
		readonly System.Text.StringBuilder buffer = new System.Text.StringBuilder();

		internal override void Write(string text)
		{
			buffer.Append(text);
		}

		public override string ToString()
		{
			return buffer.ToString();
		}
	}

	public class PrintWriter : Writer
	{
		readonly Writer output;

		public PrintWriter(Writer output)
		{
			this.output = output;
		}

		internal override void Write(string text)
		{
			output.Write(text);
		}

		// Nothing is buffered here, and closing a StringWriter has no effect in Java.
		public void Close()
		{
		}
	}

	public abstract class Reader : Java.Lang.Object, System.IDisposable
	{
		internal TextReader text;

		public void Dispose()
		{
			text.Dispose();
		}
	}

	public class FileReader : Reader
	{
		public FileReader(string path)
		{
			text = new StreamReader(path);
		}
	}

	public class BufferedReader : Reader
	{
		/// <summary>
		/// The size argument is ignored, and lines come straight from the wrapped reader's text,
		/// whereas Java's BufferedReader uses the size for its own buffer.
		/// </summary>
		public BufferedReader(Reader reader, int size)
		{
			text = reader.text;
		}

		public string ReadLine()
		{
			return text.ReadLine();
		}
	}

	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			Path = path;
		}

		public string Path { get; }
	}
}
