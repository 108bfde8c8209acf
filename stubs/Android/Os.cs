// Stand-in for Mono.Android's Android (framework Resource ids), Android.Graphics, Android.Util, Android.OS, Android.Net, Android.Text, Android.Telephony, Android.Preferences, Android.Provider and Android.Locations.
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidHost;
using Android.Content;
using Android.Content.Res;

namespace Android
{
	public sealed class Resource
	{
		public sealed class String
		{
			public const int Cancel = 17039360;
			public const int Ok = 17039370;
			public const int DialogAlertTitle = 17039380;
		}

		public sealed class Drawable
		{
			public const int IcDialogAlert = 17301543;
		}

		public sealed class Id
		{
			public const int Content = 16908290;
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color(int argb)
		{
			this.argb = argb;
		}

		public static implicit operator int(Color c)
		{
			return c.argb;
		}

		public static Color Argb(int a, int r, int g, int b)
		{
			return new Color((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255));
		}

		public static Color Rgb(int r, int g, int b)
		{
			return Argb(255, r, g, b);
		}

		public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
		public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
		public static Color Red { get { return new Color(unchecked((int)0xFFFF0000)); } }
		public static Color Blue { get { return new Color(unchecked((int)0xFF0000FF)); } }
		public static Color Gray { get { return new Color(unchecked((int)0xFF808080)); } }
		public static Color LightGray { get { return new Color(unchecked((int)0xFFD3D3D3)); } }
		public static Color Transparent { get { return new Color(0); } }

		public override string ToString()
		{
			return "#" + argb.ToString("X8");
		}
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		public int Width { get; internal set; }
		public int Height { get; internal set; }

		/// <summary>
		/// Ignores width, height and config, so Width and Height stay 0, while Android gives a
		/// bitmap of the asked size.
		/// </summary>
		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			return new Bitmap();
		}

		public void Recycle()
		{
		}

		public sealed class Config : Java.Lang.Object
		{
			public static Config Argb8888 { get { return new Config(); } }
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		/// <summary>
		/// Gives an empty bitmap of size 0 for any id, while Android decodes the resource or gives
		/// null.
		/// </summary>
		public static Bitmap DecodeResource(Resources res, int id)
		{
			return new Bitmap();
		}

		public static Bitmap DecodeFile(string pathName)
		{
			if (!System.IO.File.Exists(pathName))
				return null;
			// A PNG's size stands in its header (IHDR); other images decode with no size.
			var b = new Bitmap();
			var head = new byte[24];
			using (var f = System.IO.File.OpenRead(pathName))
				if (f.Read(head, 0, 24) == 24 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
				{
					b.Width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
					b.Height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
				}
			return b;
		}

		public static Bitmap DecodeStream(System.IO.Stream @is)
		{
			// Never reads the stream: any non-null one gives an empty bitmap of size 0.
			return @is == null ? null : new Bitmap();
		}
	}

	public class Canvas : Java.Lang.Object
	{
		public Canvas(Bitmap bitmap)
		{
		}

		/// <summary>
		/// Both draw calls do nothing here, unlike Android's Canvas, which paints into its bitmap.
		/// </summary>
		public virtual void DrawCircle(float cx, float cy, float radius, Paint paint) { }
		public virtual void DrawText(string text, float x, float y, Paint paint) { }
	}

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
		public bool AntiAlias { get; set; }
		public virtual void SetStyle(Style style) { }
		public float StrokeWidth { get; set; }
		public float TextSize { get; set; }

		public virtual float MeasureText(string text)
		{
			// An estimate of half of TextSize per character ("abcd" at TextSize 20 gives 40),
			// while Android measures the glyphs' widths.
			return text.Length * TextSize * 0.5f;
		}

		public sealed class Style : Java.Lang.Object
		{
			public static Style FillAndStroke { get { return new Style(); } }
		}
	}

	public class Point : Java.Lang.Object
	{
		public int X;
		public int Y;
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1
	}

	public class Typeface : Java.Lang.Object
	{
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
	}

	public class GradientDrawable : Drawable
	{
		public virtual void SetColor(int argb) { }
		public virtual void SetCornerRadius(float radius) { }
	}

	internal class ResourceDrawable : Drawable
	{
		internal readonly int Id;
		internal readonly string File;

		public ResourceDrawable(int id, string file)
		{
			Id = id;
			File = file;
		}
	}
}

namespace Android.Util
{
	public sealed class Log
	{
		public static int Debug(string tag, string msg)
		{
			return Host.WriteLog("D", tag, msg);
		}

		public static int Info(string tag, string msg)
		{
			return Host.WriteLog("I", tag, msg);
		}
	}

	public enum DisplayMetricsDensity
	{
		Xxhigh = 480
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int HeightPixels;
		public int WidthPixels;
		public float Density;
		public DisplayMetricsDensity DensityDpi;

		internal void CopyTo(DisplayMetrics m)
		{
			m.HeightPixels = HeightPixels;
			m.WidthPixels = WidthPixels;
			m.Density = Density;
			m.DensityDpi = DensityDpi;
		}
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2
	}

	public class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			// Sp is scaled by Density just like Dip, while Android scales Sp by ScaledDensity,
			// which follows the font size setting.
			return unit == ComplexUnitType.Px ? value : value * metrics.Density;
		}
	}

	public interface IAttributeSet : Android.Runtime.IJavaObject
	{
		string GetAttributeValue(string namespaceURI, string name);
	}
}

namespace Android.OS
{
	public interface IParcelable
	{
	}

	public sealed class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> map = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public Bundle(Bundle b)
		{
			foreach (var kv in b.map)
				map[kv.Key] = kv.Value;
		}

		public int GetInt(string key)
		{
			object v;
			return map.TryGetValue(key, out v) && v is int ? (int)v : 0;
		}

		public override string ToString()
		{
			return "Bundle[{" + string.Join(", ", map.Select(kv => kv.Key + "=" + (kv.Value is string[] ? "[" + string.Join(", ", (string[])kv.Value) + "]" : kv.Value))) + "}]";
		}
	}

	public enum BuildVersionCodes
	{
		P = 28
	}

	public class Build : Java.Lang.Object
	{
		/// <summary>
		/// Fixed values, whatever machine runs the code.
		/// </summary>
		public static readonly string Manufacturer = "Google";
		public static readonly string Model = "sdk_gphone_x86";

		public class VERSION : Java.Lang.Object
		{
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.P; } }
			public static string Release { get { return "9"; } }
			public static string Sdk { get { return "28"; } }
		}
	}

	[Flags]
	public enum WakeLockFlags
	{
		Partial = 1
	}

	public sealed class PowerManager : Java.Lang.Object
	{
		public static PowerManager FromContext(Context context)
		{
			return new PowerManager();
		}

		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
		{
			return new WakeLock();
		}

		public sealed class WakeLock : Java.Lang.Object
		{
			/// <summary>
			/// Acquire and Release do nothing, so a Release with no Acquire does not throw, as
			/// Android's reference-counted wake lock does.
			/// </summary>
			public void Acquire() { }
			public void Release() { }
		}
	}

	public class Process : Java.Lang.Object
	{
		// Ends the app (its activities, loop and the calling code), not the host.
		public static void KillProcess(int pid)
		{
			// The pid is ignored, so even another process's id ends this app.
			Host.Kill();
		}

		public static int MyPid()
		{
			return Environment.ProcessId;
		}
	}
}

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object
	{
		public static Uri Parse(string uriString)
		{
			return new StringUri(uriString);
		}

		class StringUri : Uri
		{
			readonly string s;

			public StringUri(string s)
			{
				this.s = s;
			}

			public override string ToString()
			{
				return s;
			}
		}
	}

	public enum ConnectivityType
	{
		Wifi = 1
	}

	// Connected (over Wi-Fi) until the device switches it off.
	public class ConnectivityManager : Java.Lang.Object
	{
		public virtual NetworkInfo ActiveNetworkInfo { get { return Host.Online ? new NetworkInfo(ConnectivityType.Wifi) : null; } }

		public virtual NetworkInfo GetNetworkInfo(ConnectivityType networkType)
		{
			return new NetworkInfo(networkType);
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		readonly ConnectivityType type;

		internal NetworkInfo(ConnectivityType type)
		{
			this.type = type;
		}

		public virtual bool IsConnected { get { return Host.Online && type == ConnectivityType.Wifi; } }
		public virtual ConnectivityType Type { get { return type; } }

		public virtual State GetState()
		{
			return IsConnected ? State.Connected : State.Disconnected;
		}

		public sealed class State : Java.Lang.Enum
		{
			readonly string name;

			State(string name)
			{
				this.name = name;
			}

			public static readonly State Connected = new State("CONNECTED");
			public static readonly State Disconnected = new State("DISCONNECTED");

			public override string Name()
			{
				return name;
			}
		}
	}
}

namespace Android.Net.Http
{
	public class SslError : Java.Lang.Object
	{
	}
}

namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
	}
}

namespace Android.Text
{
	public class ClipboardManager : Java.Lang.Object
	{
		public virtual string Text { get { return Host.Clipboard; } set { Host.Clipboard = value; } }
	}
}

namespace Android.Text.Method
{
	public class LinkMovementMethod : Java.Lang.Object
	{
	}
}

namespace Android.Telephony
{
	public class TelephonyManager : Java.Lang.Object
	{
		public virtual string SimOperatorName { get { return "Android"; } }
	}
}

namespace Android.Preferences
{
	public class PreferenceManager : Java.Lang.Object
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
		}
	}
}

namespace Android.Provider
{
	public sealed class Settings : Java.Lang.Object
	{
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
		public const string ActionSettings = "android.settings.SETTINGS";

		public class Secure : Java.Lang.Object
		{
			public const string AndroidId = "android_id";

			public static string GetString(ContentResolver resolver, string name)
			{
				// The resolver is ignored, and every setting but android_id gives null.
				return name == AndroidId ? Host.AndroidId : null;
			}
		}
	}
}

namespace Android.Locations
{
	// Position as the device sets it (gps <lat> <lng>); none until then.
	public class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
		}
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
	}

	public enum Availability
	{
		OutOfService = 0,
		TemporarilyUnavailable = 1,
		Available = 2
	}

	public interface ILocationListener : Android.Runtime.IJavaObject
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";

		public virtual Location GetLastKnownLocation(string provider)
		{
			// The provider is ignored.
			return Host.Location;
		}

		// Listeners hear each position the device sets.
		public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
		{
			// The provider, minTime and minDistance are ignored, unlike in Android.
			if (!Host.LocationListeners.Contains(listener))
				Host.LocationListeners.Add(listener);
		}

		public virtual void RemoveUpdates(ILocationListener listener)
		{
			Host.LocationListeners.Remove(listener);
		}
	}
}
