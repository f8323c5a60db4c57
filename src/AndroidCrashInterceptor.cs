/*
 * Bridges Java-side uncaught exceptions into .NET code. AndroidException wraps a Java Throwable so
 * it can travel as a System.Exception. NativeUnhandledExceptionHandler is installed as a Java
 * uncaught-exception handler; it wraps each throwable it receives and raises
 * NativeUnhandledException with it.
 */
using System;
using Android.Content;
using Android.Text.Format;
using Xamarin.InsightsCore.Json;
using System.IO;
using Java.Lang;

namespace Xamarin.InsightsCore
{
	class AndroidException : global::System.Exception
	{
		readonly Java.Lang.Throwable nativeThrowable;

		public AndroidException(Java.Lang.Throwable native)
		{
			nativeThrowable = native;	
		}

		public override string StackTrace
		{
			get {
				// Turns the Java stack trace into text by printing it into an in-memory writer and
				// then reading back the collected string.
				var writer = new Java.IO.StringWriter();
				var printWriter = new Java.IO.PrintWriter(writer);
				nativeThrowable.PrintStackTrace(printWriter);

				var str = writer.ToString();
				printWriter.Close();
				return str;
			}
		}

		public override string Message
		{
			get {
				return nativeThrowable.Message;
			}
		}
	}

	class NativeUnhandledExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
	{
		public event NativeUnhandledExceptionEvent NativeUnhandledException;

		public NativeUnhandledExceptionHandler()
		{
		}

		public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex)
		{
			var exception = new AndroidException(ex);
			NativeUnhandledException(this, new PortableUnhandledExceptionEventArgs(exception));
		}
	}
}
