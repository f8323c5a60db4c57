/*
 * Drives HardwareDetector against devices built by Phone.Create and checks what it reports. This
 * covers network state from connectivity broadcasts and from the list of networks, device info and
 * state, the path for SDK levels below 14, and failing contexts. Static Build values are shared by
 * every test in the process, so a test that lowers SdkInt puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Xamarin.InsightsCore.States;
using Xunit;

namespace Xamarin.InsightsCore.Tests
{
	public class HardwareDetectorTests
	{
		[Fact]
		public void ConnectivityChangeRaisesTheFuzzyStateUntilTeardownAndAgainAfterCreate()
		{
			var context = Phone.Create(Phone.Network(ConnectivityType.Mobile));
			var detector = new HardwareDetector(context);
			var states = new List<FuzzyNetworkState>();
			detector.NetworkStateChanged += (sender, state) => states.Add(state);
			var change = new Intent("android.net.conn.CONNECTIVITY_CHANGE");

			// A mobile network that is not roaming gives Limited. Teardown stops delivery, so the
			// second broadcast adds nothing, and Create registers again so the third adds a second
			// Limited.
			context.SendBroadcast(change);
			detector.Teardown();
			context.SendBroadcast(change);
			detector.Create();
			context.SendBroadcast(change);

			Assert.Equal(new[] { FuzzyNetworkState.Limited, FuzzyNetworkState.Limited }, states);
		}

		[Fact]
		public void DeviceInfoComesFromTheDevice()
		{
			Build.Model = "Model";
			var info = new HardwareDetector(Phone.Create()).GetDeviceInfoData();

			Assert.Equal("com.example.app", info.ApplicationID);
			Assert.Equal("Model", info.Model);
			Assert.Equal("Operator", info.MobileOperator);
			Assert.Equal(new[] { 1080f, 1920f }, new[] { info.Resolution.Width, info.Resolution.Height });
			Assert.Equal(new[] { 2.5f, 4f }, new[] { info.PhysicalSize.Width, info.PhysicalSize.Height });
			Assert.Equal("root", info.Drives[0].Name);
			Assert.InRange(info.Drives[0].Size, 1, long.MaxValue);
			Assert.InRange(info.TotalMemory, 1, long.MaxValue);
		}

		[Fact]
		public void DeviceStateComesFromTheDevice()
		{
			var state = new HardwareDetector(Phone.Create(Phone.Network(ConnectivityType.Wifi))).GetDeviceState();

			Assert.True(state.Charging);
			Assert.Equal(0.45f, state.BatteryLevel);
			Assert.Equal("landscape", state.DeviceOrientation);
			Assert.Equal("wifi", state.NetworkState);
			Assert.Equal(state.TotalMemory - 1024, state.MemoryUse);
			Assert.InRange(state.FreeSpace, 1, long.MaxValue);
		}

		/// <summary>
		/// Each case gives the expected state name, the fuzzy state and the device's networks. A
		/// connected wifi wins even when a roaming network is listed first, and roaming beats plain
		/// cellular. The last case passes false as the second argument and expects "unknown" with
		/// Unlimited.
		/// </summary>
		public static IEnumerable<object[]> Networks()
		{
			yield return new object[] { "wifi", FuzzyNetworkState.Unlimited, new[] { Phone.Network(ConnectivityType.Mobile, roaming: true), Phone.Network(ConnectivityType.Wifi) } };
			yield return new object[] { "roaming", FuzzyNetworkState.Expensive, new[] { Phone.Network(ConnectivityType.Wifi, false), Phone.Network(ConnectivityType.Mobile, roaming: true) } };
			yield return new object[] { "cellular", FuzzyNetworkState.Limited, new[] { Phone.Network(ConnectivityType.Wifi, false), Phone.Network(ConnectivityType.Mobile) } };
			yield return new object[] { "unknown", FuzzyNetworkState.Unlimited, new[] { Phone.Network(ConnectivityType.Mobile, false) } };
		}

		[Theory]
		[MemberData(nameof(Networks))]
		public void NetworksRankWifiThenRoamingThenCellular(string name, object fuzzy, NetworkInfo[] networks)
		{
			var detector = new HardwareDetector(Phone.Create(networks));

			Assert.Equal(name, detector.GetDeviceState().NetworkState);
			Assert.Equal(fuzzy, (object)detector.GetFuzzyNetworkState());
		}

		[Fact]
		public void BelowApi14OrientationAndResolutionComeFromTheDisplaySize()
		{
			var context = Phone.Create();
			((WindowManager)context.GetSystemService(Context.WindowService)).DefaultDisplay.Width = 2000;
			// Lowering SdkInt to 13 sends the detector down its path for older API levels, and the
			// finally block restores 14 for the other tests.
			Build.VERSION.SdkInt = (BuildVersionCodes)13;
			try {
				var detector = new HardwareDetector(context);

				Assert.Equal("landscape", detector.GetDeviceState().DeviceOrientation);
				Assert.Equal(2000, detector.GetDeviceInfoData().Resolution.Width);
			} finally {
				Build.VERSION.SdkInt = BuildVersionCodes.IceCreamSandwich;
			}
		}

		/// <summary>
		/// Every GetSystemService call throws, while registering receivers throws only when
		/// CanRegister is false.
		/// </summary>
		class FailingContext : Context
		{
			public bool CanRegister = true;

			public override Java.Lang.Object GetSystemService(string name)
			{
				throw new Java.Lang.Exception("no services");
			}

			public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
			{
				return CanRegister ? base.RegisterReceiver(receiver, filter) : throw new Java.Lang.Exception("no receivers");
			}
		}

		[Fact]
		public void AContextThatCannotRegisterReceiversIsInvalid()
		{
			// The failure comes from the constructor, because that is where the detector registers
			// its receivers.
			Assert.Throws<InvalidAndroidContext>(() => new HardwareDetector(new FailingContext { CanRegister = false }));
		}

		[Fact]
		public void AContextWithoutServicesGivesTheLoggedFallbacks()
		{
			var context = new FailingContext();
			// A battery intent with no extras is stored as sticky before the detector is made, so
			// the detector's registration for that action gets it back.
			context.SendStickyBroadcast(new Intent(Intent.ActionBatteryChanged));
			var error = new StringWriter();
			var standardError = Console.Error;
			// Log.Warn writes each line to Console.Error as well, so redirecting it captures the
			// warning; the finally block puts the original writer back.
			Console.SetError(error);
			try {
				var detector = new HardwareDetector(context);

				var resolution = detector.GetDeviceInfoData().Resolution;
				// When services throw, the resolution falls back to 0 by 0 and the orientation to
				// "unknown".
				Assert.Equal(new[] { 0f, 0f }, new[] { resolution.Width, resolution.Height });
				Assert.Equal("unknown", detector.GetDeviceState().DeviceOrientation);
				Assert.Contains("W/CrashReporting: Invalid Android context detected", error.ToString());
			} finally {
				Console.SetError(standardError);
			}
		}
	}
}
