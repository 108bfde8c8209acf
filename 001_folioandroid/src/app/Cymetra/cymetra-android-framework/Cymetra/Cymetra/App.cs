/*
 * Static services for the Android app, all built around the context that App resolves. Settings
 * reads and writes the default shared preferences of App.Current; MessageBox builds dialogs on
 * App.CurrentActivity and shows them through Threading.InvokeOnMainThread. PushNotifications reads
 * the device token from Settings and starts registration with App.Current. Device reads network
 * interfaces and display metrics, and VersionInfo parses the package's version name. App.Current
 * and App.CurrentActivity should be set before these are used.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;

namespace Cymetra
{
	/// <summary>
	/// The running app: the context and activity the activities set on create/resume.
	/// </summary>
	public static class App
	{
		/// <summary>
		/// Null until some code assigns Current; assigning null brings back the fallback.
		/// </summary>
		private static Context _current;

		public static Context Current
		{
			// Returns the assigned context, or else the application context.
			get { return _current ?? Application.Context; }
			set { _current = value; }
		}

		/// <summary>
		/// May be null. MessageBox then builds on App.Current, and Threading runs the action
		/// inline.
		/// </summary>
		public static Activity CurrentActivity { get; set; }
	}

	/// <summary>
	/// Persistent key/value settings, kept in the app's default shared preferences (bools as "true"/"false").
	/// </summary>
	public static class Settings
	{
		private static ISharedPreferences Preferences
		{
			// Looked up again on every access, so it follows whatever App.Current is at that
			// moment.
			get { return PreferenceManager.GetDefaultSharedPreferences(App.Current); }
		}

		public static string GetString(string key, string defaultValue = null)
		{
			return Preferences.GetString(key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			// Commit writes synchronously before returning.
			Preferences.Edit().PutString(key, value).Commit();
		}

		public static bool GetBool(string key, bool defaultValue = false)
		{
			var value = Preferences.GetString(key, null);
			// Bools are kept as strings. bool.Parse accepts "true"/"false" in any case and throws
			// FormatException on anything else, such as "yes" written through SetString.
			return value == null ? defaultValue : bool.Parse(value);
		}

		public static void SetBool(string key, bool value)
		{
			Preferences.Edit().PutString(key, value ? "true" : "false").Commit();
		}

		public static int GetInt(string key, int defaultValue)
		{
			return Preferences.GetInt(key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			Preferences.Edit().PutInt(key, value).Commit();
		}
	}

	/// <summary>
	/// Alert and confirm dialogs on the current activity; the answer comes back through the callback.
	/// </summary>
	public static class MessageBox
	{
		public static void Alert(string title, string message, Action<int> dismissed = null)
		{
			Threading.InvokeOnMainThread(() =>
			{
				new AlertDialog.Builder(App.CurrentActivity ?? App.Current)
					.SetTitle(title)
					.SetMessage(message)
					.SetCancelable(false)
					.SetPositiveButton("OK", (s, e) => { if (dismissed != null) dismissed(0); })
					.Show();
			});
		}

		public static void Confirm(string title, string message, Action<bool> result)
		{
			Confirm(title, message, "No", "Yes", result);
		}

		public static void Confirm(string title, string message, string cancelText, string okText, Action<bool> result)
		{
			Threading.InvokeOnMainThread(() =>
			{
				new AlertDialog.Builder(App.CurrentActivity ?? App.Current)
					.SetTitle(title)
					.SetMessage(message)
					.SetCancelable(false)
					.SetNegativeButton(cancelText, (s, e) => { if (result != null) result(false); })
					.SetPositiveButton(okText, (s, e) => { if (result != null) result(true); })
					.Show();
			});
		}
	}

	/// <summary>
	/// Push notification registration; the token is stored as setting "DeviceToken" when GCM answers.
	/// </summary>
	public static class PushNotifications
	{
		public static string CurrentDeviceToken
		{
			// Null until a token has been stored under "DeviceToken".
			get { return Settings.GetString("DeviceToken", null); }
		}

		public static void Subscribe()
		{
			// Starts a registration request that carries a pending intent as extra "app" to
			// identify the app. It does not wait for a reply, and the token is not set here.
			App.Current.StartService(new Intent("com.google.android.c2dm.intent.REGISTER").SetPackage("com.google.android.gms").PutExtra("app", PendingIntent.GetBroadcast(App.Current, 0, new Intent(), PendingIntentFlags.Immutable)));
		}
	}

	/// <summary>
	/// Information about the device and its screen.
	/// </summary>
	public static class Device
	{
		public static IPAddress IP
		{
			get
			{
				// Takes the first IPv4 unicast address of any interface that is up and not
				// loopback, in enumeration order.
				var address = NetworkInterface.GetAllNetworkInterfaces()
					.Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
					.SelectMany(n => n.GetIPProperties().UnicastAddresses)
					.Select(a => a.Address)
					.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
				return address ?? IPAddress.Loopback;
			}
		}

		public static string SoftwareVersion
		{
			// Returns manufacturer and model, such as "Acme X1", and not an OS version.
			get { return Build.Manufacturer + " " + Build.Model; }
		}

		public static string Version
		{
			get { return "Android " + Build.VERSION.Release; }
		}

		public static UI.Rectangle Bounds
		{
			get
			{
				var metrics = App.Current.Resources.DisplayMetrics;
				return new UI.Rectangle(0, 0, metrics.WidthPixels, metrics.HeightPixels);
			}
		}

		/// <summary>
		/// Gives portrait or landscape bounds whatever the current orientation.
		/// </summary>
		public static UI.Rectangle BoundsForOrientation(UI.Orientation orientation)
		{
			var bounds = Bounds;
			// For example, bounds of 1920x1080 give portrait 1080x1920 and landscape 1920x1080.
			float small = Math.Min(bounds.Width, bounds.Height), large = Math.Max(bounds.Width, bounds.Height);
			return orientation == UI.Orientation.Portrait ? new UI.Rectangle(0, 0, small, large) : new UI.Rectangle(0, 0, large, small);
		}
	}

	/// <summary>
	/// The app's version, from the version name of its package.
	/// </summary>
	public class VersionInfo
	{
		public int Major { get; private set; }
		public int Minor { get; private set; }
		public int Build { get; private set; }

		public static VersionInfo FromAppBundle()
		{
			var context = App.Current;
			// A null version name becomes "", which leads to 0.0.0.
			var name = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName ?? "";
			// Each dot-separated part is parsed from its leading digits only. "2.10.3-beta" gives
			// [2,10,3] and "1.4rc2" gives [1,4]. A part with no leading digits, or one too large
			// for int, gives 0.
			var parts = name.Split('.').Select(p => { int n; int.TryParse(new string(p.TakeWhile(char.IsDigit).ToArray()), out n); return n; }).ToArray();
			// Missing parts default to 0, so "5" gives 5.0.0. Parts after the third are ignored.
			return new VersionInfo
			{
				Major = parts.Length > 0 ? parts[0] : 0,
				Minor = parts.Length > 1 ? parts[1] : 0,
				Build = parts.Length > 2 ? parts[2] : 0
			};
		}
	}
}
