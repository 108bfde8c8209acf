// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents, preferences, receivers, assets and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AndroidHost;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string NotificationService = "notification";
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string AlarmService = "alarm";
		public const string TelephonyService = "phone";
		public const string InputMethodService = "input_method";
		public const string LocationService = "location";

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			return Host.GetSystemService(this, name);
		}

		public virtual Context ApplicationContext { get { return Host.Application; } }
		public virtual AssetManager Assets { get { return AssetManager.Instance; } }
		public virtual Resources Resources { get { return Resources.Instance; } }
		public virtual PackageManager PackageManager { get { return PackageManager.Instance; } }
		public virtual string PackageName { get { return Host.PackageName; } }
		public virtual ContentResolver ContentResolver { get { return ContentResolver.Instance; } }
		public virtual Java.IO.File FilesDir { get { return new Java.IO.File(Host.DataDirectory); } }

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return SharedPreferences.Get(name);
		}

		public virtual ComponentName StartService(Intent service)
		{
			return Host.StartService(service);
		}

		/// <summary>
		/// This behaves the same as StartService here; Android requires a service started this way
		/// to call StartForeground soon after, and treats it as an error when it does not.
		/// </summary>
		public virtual ComponentName StartForegroundService(Intent service)
		{
			return Host.StartService(service);
		}

		public virtual void SendBroadcast(Intent intent)
		{
			Host.SendBroadcast(intent);
		}

		public virtual void StartActivity(Intent intent)
		{
			Host.StartActivity(this, intent, -1);
		}

		public void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}
	}

	public class ContextWrapper : Context
	{
	}

	public enum FileCreationMode
	{
		Private = 0
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string className)
		{
			ClassName = className;
		}

		public string ClassName { get; set; }
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();
	}

	[Flags]
	public enum ActivityFlags
	{
		NewTask = 268435456
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionSendto = "android.intent.action.SENDTO";
		internal const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		internal const string ExtraTitle = "android.intent.extra.TITLE";

		internal Type ComponentType;
		internal string Package;
		internal Android.Net.Uri Data;
		internal string MimeType;
		internal ActivityFlags Flags;
		internal Bundle extras;
		internal Intent Target;

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			ComponentType = type;
		}

		public virtual string Action { get; set; }

		public virtual Bundle Extras { get { return extras == null ? null : new Bundle(extras); } }

		public virtual ComponentName Component { get { return ComponentType == null ? null : new ComponentName(ComponentType.FullName); } }

		Intent Put(string name, object value)
		{
			if (extras == null)
				extras = new Bundle();
			extras.map[name] = value;
			return this;
		}

		public virtual Intent PutExtra(string name, string value) { return Put(name, value); }
		public virtual Intent PutExtra(string name, string[] value) { return Put(name, value); }
		public virtual Intent PutExtra(string name, int value) { return Put(name, value); }
		public virtual Intent PutExtra(string name, long value) { return Put(name, value); }
		public virtual Intent PutExtra(string name, bool value) { return Put(name, value); }
		public virtual Intent PutExtra(string name, Android.OS.IParcelable value) { return Put(name, value); }

		T Get<T>(string name, T defaultValue)
		{
			object v;
			if (extras != null && extras.map.TryGetValue(name, out v) && v is T)
				return (T)v;
			return defaultValue;
		}

		public virtual string GetStringExtra(string name) { return Get<string>(name, null); }
		public virtual int GetIntExtra(string name, int defaultValue) { return Get(name, defaultValue); }
		public virtual long GetLongExtra(string name, long defaultValue) { return Get(name, defaultValue); }
		public virtual bool GetBooleanExtra(string name, bool defaultValue) { return Get(name, defaultValue); }

		public virtual Intent SetClass(Context packageContext, Type type)
		{
			ComponentType = type;
			return this;
		}

		public virtual Intent SetPackage(string packageName)
		{
			Package = packageName;
			return this;
		}

		public virtual Intent SetType(string type)
		{
			MimeType = type;
			return this;
		}

		public virtual Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			var i = new Intent(ActionChooser);
			i.Target = target;
			i.Put(ExtraTitle, title);
			return i;
		}

		internal bool FilterEquals(Intent o)
		{
			// This match compares only action, component, MIME type and data. Android's
			// filterEquals also compares the package, categories and identifier, so intents that
			// differ only in those count as equal here.
			return o != null && Action == o.Action && ComponentType == o.ComponentType && MimeType == o.MimeType && "" + Data == "" + o.Data;
		}

		public override string ToString()
		{
			var sb = new StringBuilder("Intent {");
			if (Action != null) sb.Append(" act=" + Action);
			if (Data != null) sb.Append(" dat=" + Data);
			if (MimeType != null) sb.Append(" typ=" + MimeType);
			if (ComponentType != null) sb.Append(" cmp=" + ComponentType.FullName);
			if (extras != null) sb.Append(" " + extras);
			if (Target != null) sb.Append(" " + Target);
			return sb.Append(" }").ToString();
		}
	}

	public interface ISharedPreferences : IJavaObject
	{
		ISharedPreferencesEditor Edit();
		int GetInt(string key, int defValue);
		string GetString(string key, string defValue);
	}

	public interface ISharedPreferencesEditor : IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutInt(string key, int value);
		bool Commit();
	}

	// One file per name in shared_prefs beside the files folder, in Android's XML form; a get of the wrong type throws as on Android.
	internal class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> all = new Dictionary<string, SharedPreferences>();
		readonly string file;
		readonly Dictionary<string, object> map = new Dictionary<string, object>();

		internal static SharedPreferences Get(string name)
		{
			var file = Path.Combine(Path.GetDirectoryName(Host.DataDirectory), "shared_prefs", name + ".xml");
			lock (all)
			{
				SharedPreferences p;
				if (!all.TryGetValue(file, out p))
					all[file] = p = new SharedPreferences(file);
				return p;
			}
		}

		SharedPreferences(string file)
		{
			this.file = file;
			if (!File.Exists(file))
				return;
			foreach (var e in System.Xml.Linq.XDocument.Load(file).Root.Elements())
			{
				var key = (string)e.Attribute("name");
				// Only <int> entries are parsed as numbers. Any other element, such as a <boolean>
				// or <long>, is kept as its element text, while Android keeps those types.
				if (e.Name.LocalName == "int")
					map[key] = int.Parse((string)e.Attribute("value"));
				else
					map[key] = e.Value;
			}
		}

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		public int GetInt(string key, int defValue)
		{
			lock (map)
			{
				object v;
				if (!map.TryGetValue(key, out v))
					return defValue;
				if (!(v is int))
					throw new Java.Lang.ClassCastException("java.lang.String cannot be cast to java.lang.Integer");
				return (int)v;
			}
		}

		public string GetString(string key, string defValue)
		{
			lock (map)
			{
				object v;
				if (!map.TryGetValue(key, out v))
					return defValue;
				if (!(v is string))
					throw new Java.Lang.ClassCastException("java.lang.Integer cannot be cast to java.lang.String");
				return (string)v;
			}
		}

		class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();

			public Editor(SharedPreferences prefs)
			{
				this.prefs = prefs;
			}

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutInt(string key, int value)
			{
				changes[key] = value;
				return this;
			}

			public bool Commit()
			{
				lock (prefs.map)
				{
					foreach (var c in changes)
					{
						if (c.Value == null)
							prefs.map.Remove(c.Key);
						else
							prefs.map[c.Key] = c.Value;
					}
					changes.Clear();
					var root = new System.Xml.Linq.XElement("map", prefs.map.Select(kv => kv.Value is int
						? new System.Xml.Linq.XElement("int", new System.Xml.Linq.XAttribute("name", kv.Key), new System.Xml.Linq.XAttribute("value", kv.Value))
						: new System.Xml.Linq.XElement("string", new System.Xml.Linq.XAttribute("name", kv.Key), kv.Value)));
					Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
					root.Save(prefs.file);
				}
				return true;
			}
		}
	}

	public interface IDialogInterface : IJavaObject
	{
		void Cancel();
		void Dismiss();
	}

	public interface IDialogInterfaceOnClickListener : IJavaObject
	{
		void OnClick(IDialogInterface dialog, int which);
	}

	public interface IDialogInterfaceOnCancelListener : IJavaObject
	{
		void OnCancel(IDialogInterface dialog);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; private set; }
	}

	public enum DialogButtonType
	{
		Negative = -2
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Portrait = 1,
		Nosensor = 5
	}

	[Flags]
	public enum PackageInfoFlags
	{
	}

	public class PackageInfo : Java.Lang.Object
	{
		public int VersionCode;
		public string VersionName;
	}

	public class ResolveInfo : Java.Lang.Object
	{
	}

	public abstract class PackageManager : Java.Lang.Object
	{
		public const string FeatureCamera = "android.hardware.camera";
		public const string FeatureCameraFlash = "android.hardware.camera.flash";
		public const string FeatureCameraFront = "android.hardware.camera.front";
		public const string FeatureLocation = "android.hardware.location";
		public const string FeatureTelephony = "android.hardware.telephony";

		internal static readonly PackageManager Instance = new HostPackageManager();

		public abstract bool HasSystemFeature(string name);
		public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);
		public abstract IList<ResolveInfo> QueryBroadcastReceivers(Intent intent, PackageInfoFlags flags);
		public abstract Intent GetLaunchIntentForPackage(string packageName);

		class HostPackageManager : PackageManager
		{
			public override bool HasSystemFeature(string name)
			{
				return Host.Features.Contains(name);
			}

			/// <summary>
			/// Any package name gives the host's version here; Android throws NameNotFoundException
			/// for a package that is not installed.
			/// </summary>
			public override PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
			{
				return new PackageInfo { VersionCode = Host.VersionCode, VersionName = Host.VersionName };
			}

			public override IList<ResolveInfo> QueryBroadcastReceivers(Intent intent, PackageInfoFlags flags)
			{
				// Each match becomes a ResolveInfo with no fields set, so only the count carries
				// meaning; Android fills in the receiver's details.
				return Host.ReceiversFor(intent).Select(t => new ResolveInfo()).ToList();
			}

			/// <summary>
			/// The package name is ignored, and the result is always an intent for the host's main
			/// launcher; Android returns null when the package is missing or has no launcher
			/// activity.
			/// </summary>
			public override Intent GetLaunchIntentForPackage(string packageName)
			{
				return new Intent(Host.Application, Host.MainLauncher);
			}
		}
	}
}

namespace Android.Content.Res
{
	// Reads the app's Assets/ folder.
	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		/// <summary>
		/// A missing asset throws System.IO.FileNotFoundException here, while Xamarin on Android
		/// throws Java.IO.FileNotFoundException; a catch for one type does not catch the other.
		/// </summary>
		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(Host.AppDirectory, "Assets", fileName));
		}

		public string[] List(string path)
		{
			var dir = Path.Combine(Host.AppDirectory, "Assets", path);
			if (!Directory.Exists(dir))
				return new string[0];
			return Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal).ToArray();
		}
	}

	// The app's Resources/ folder, names resolved through the app's Resource class.
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public class NotFoundException : System.Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}

		public virtual Android.Util.DisplayMetrics DisplayMetrics { get { return Host.Metrics; } }

		public virtual Android.Graphics.Drawables.Drawable GetDrawable(int id)
		{
			return new Android.Graphics.Drawables.ResourceDrawable(id, Host.ResourceFile("drawable", id));
		}
	}
}
