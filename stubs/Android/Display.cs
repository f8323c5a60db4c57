// Stand-in for the Android device and its C# bindings (Android.Views, Android.Graphics, Android.Util): only what src/ calls.
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
	public enum SurfaceOrientation
	{
		Rotation0,
		Rotation90,
		Rotation180,
		Rotation270
	}

	public interface IWindowManager : Android.Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	/// <summary>
	/// What the device's window service hands out.
	/// </summary>
	public class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	public class Display : Java.Lang.Object
	{
		public int Width { get; set; }

		public int Height { get; set; }

		public float Xdpi { get; set; }

		public float Ydpi { get; set; }

		public SurfaceOrientation Rotation { get; set; }

		public void GetMetrics(DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = Width;
			outMetrics.HeightPixels = Height;
			outMetrics.Xdpi = Xdpi;
			outMetrics.Ydpi = Ydpi;
		}

		/// <summary>
		/// This gives the full Width by Height from the origin, whereas Android's GetRectSize
		/// leaves out areas such as the system decorations.
		/// </summary>
		public void GetRectSize(Rect outSize)
		{
			outSize.Left = 0;
			outSize.Top = 0;
			outSize.Right = Width;
			outSize.Bottom = Height;
		}
	}
}

namespace Android.Graphics
{
	public class Rect : Java.Lang.Object
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public int Width()
		{
			return Right - Left;
		}

		public int Height()
		{
			return Bottom - Top;
		}
	}
}

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }

		public int HeightPixels { get; set; }

		public float Xdpi { get; set; }

		public float Ydpi { get; set; }
	}
}
