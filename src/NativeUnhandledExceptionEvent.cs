using System;

namespace Xamarin.InsightsCore
{
	delegate void NativeUnhandledExceptionEvent(object sender, PortableUnhandledExceptionEventArgs args);

	class PortableUnhandledExceptionEventArgs : EventArgs
	{
		public PortableUnhandledExceptionEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; }
	}

	/// <summary>
	/// The Android context given cannot serve the library.
	/// </summary>
	class InvalidAndroidContext : Exception
	{
	}
}
