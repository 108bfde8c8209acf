// Stand-in for the Android system itself (ActivityManager, the main looper, NotificationManagerService, AlarmManagerService, PackageManagerService, GCM): the state the device drives and prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
	public static class Host
	{
		const string AndroidNs = "http://schemas.android.com/apk/res/android";

		public static Application Application { get; private set; }
		public static Assembly AppAssembly { get; private set; }
		public static Type MainLauncher { get; private set; }
		public static Type ResourceType { get; set; }
		public static string ManifestPath { get; set; }
		public static TextWriter LogWriter = TextWriter.Null;

		public static bool Online = true;
		public static bool NotificationsEnabled = true;
		public static bool Killed { get; private set; }
		public static string Clipboard;
		public static string AndroidId = "f0110a0d5e7ce001";
		public static string GcmRegistrationId = "APA91bF0110A0D5E7CE001";
		public static Android.Locations.Location Location;
		public static readonly List<Android.Locations.ILocationListener> LocationListeners = new List<Android.Locations.ILocationListener>();
		public static readonly HashSet<string> Features = new HashSet<string> { "android.hardware.camera", "android.hardware.camera.flash", "android.hardware.camera.front", "android.hardware.location", "android.hardware.telephony" };
		/// <summary>
		/// Fixed at a 1080 by 1920 screen at density 3 (xxhdpi, 480 dpi), whereas a real device
		/// reports its own display.
		/// </summary>
		public static readonly DisplayMetrics Metrics = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3f, DensityDpi = DisplayMetricsDensity.Xxhigh };

		public static readonly List<Activity> Activities = new List<Activity>();
		public static readonly List<Dialog> Dialogs = new List<Dialog>();
		public static readonly List<string> Toasts = new List<string>();
		public static readonly List<KeyValuePair<int, Notification>> Notifications = new List<KeyValuePair<int, Notification>>();
		public static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
		public static readonly List<KeyValuePair<long, PendingIntent>> Alarms = new List<KeyValuePair<long, PendingIntent>>();
		public static readonly List<Intent> Intents = new List<Intent>();
		public static readonly List<Exception> Errors = new List<Exception>();

		// FilesDir is the folder the app's own code finds as SpecialFolder.Personal (on .NET, $HOME/Documents); made on start, as the system would.
		public static string DataDirectory { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify); } }

		public static string AppDirectory
		{
			get { return AppAssembly != null && AppAssembly.Location != "" ? Path.GetDirectoryName(AppAssembly.Location) : AppContext.BaseDirectory; }
		}

		internal static IEnumerable<Type> AppTypes
		{
			get
			{
				if (AppAssembly == null)
					return new Type[0];
				try
				{
					return AppAssembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					return e.Types.Where(t => t != null);
				}
			}
		}

		public static Activity Current { get { lock (Activities) return Activities.LastOrDefault(); } }

		// Creates the app's [Application] through its (IntPtr, JniHandleOwnership) constructor, then starts the MainLauncher activity.
		public static void Start(Assembly app)
		{
			AppAssembly = app;
			Killed = false;
			Directory.CreateDirectory(DataDirectory);
			var appType = AppTypes.First(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
			MainLauncher = AppTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>() != null && t.GetCustomAttribute<ActivityAttribute>().MainLauncher);
			if (ResourceType == null)
				ResourceType = app.GetType(appType.Namespace.Split('.')[0] + ".Resource");
			ResourceIdManager.UpdateIdValues();
			Application = (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
			Act(() => Application.OnCreate());
			var intent = new Intent(Application, MainLauncher) { Action = "android.intent.action.MAIN" };
			Act(() => Launch(intent, false));
		}

		// ---- the UI loop

		static readonly Queue<Action> queue = new Queue<Action>();
		static int uiThread = -1;

		class LoopContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) { Host.Post(() => d(state)); }
			public override void Send(SendOrPostCallback d, object state) { d(state); }
		}

		static readonly LoopContext loopContext = new LoopContext();

		internal static void Post(Action action)
		{
			if (Killed)
				return;
			lock (queue)
				queue.Enqueue(action);
		}

		internal static void RunOnUiThread(Action action)
		{
			if (Environment.CurrentManagedThreadId == uiThread)
				action();
			else
				Post(action);
		}

		static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (ProcessKilled)
			{
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException is ProcessKilled)
					return;
				lock (Errors)
					Errors.Add(e);
				WriteLog("E", "AndroidRuntime", e.ToString());
				AndroidEnvironment.Raise(e);
			}
		}

		// Runs what is queued on the UI loop, including what that posts, until nothing is left; gives the number run.
		public static int Pump()
		{
			// Unlike Android's main looper, which waits for messages forever, this returns as soon
			// as the queue is empty, so callers move the app forward by calling Pump, Wait or Act.
			uiThread = Environment.CurrentManagedThreadId;
			SynchronizationContext.SetSynchronizationContext(loopContext);
			int n = 0;
			while (true)
			{
				Action a;
				lock (queue)
				{
					if (queue.Count == 0)
						return n;
					a = queue.Dequeue();
				}
				Run(a);
				n++;
			}
		}

		// Pumps for the given time, so that background work can post back.
		public static void Wait(int milliseconds)
		{
			var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
			do
			{
				if (Pump() == 0)
					Thread.Sleep(10);
			}
			while (DateTime.UtcNow < end);
		}

		// Does one thing on the UI thread as a person's action would, then pumps.
		public static void Act(Action action)
		{
			uiThread = Environment.CurrentManagedThreadId;
			SynchronizationContext.SetSynchronizationContext(loopContext);
			Run(action);
			Pump();
		}

		// ---- activities

		static readonly Dictionary<Activity, int> states = new Dictionary<Activity, int>();

		internal static void StartActivity(Context from, Intent intent, int requestCode)
		{
			// An intent without an activity class is only recorded in Intents; Android would
			// resolve it through installed apps' intent filters or throw
			// ActivityNotFoundException.
			if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
			{
				lock (Intents)
					Intents.Add(intent);
				return;
			}
			var caller = from as Activity;
			Post(() => Launch(intent, caller, requestCode, false));
		}

		internal static void Launch(Intent intent, bool clearTask)
		{
			Post(() => Launch(intent, null, -1, clearTask));
		}

		static void Launch(Intent intent, Activity caller, int requestCode, bool clearTask)
		{
			if (clearTask)
				foreach (var a in Activities.ToArray().Reverse())
					Teardown(a);
			var top = Current;
			if (top != null && State(top) == 2)
				Step(top, 1, () => top.LifePause());
			var act = (Activity)Activator.CreateInstance(intent.ComponentType);
			act.Intent = intent;
			act.caller = caller;
			act.requestCode = requestCode;
			lock (Activities)
				Activities.Add(act);
			states[act] = 0;
			act.LifeCreate();
			if (!act.finishing)
				Resume(act);
			if (top != null && State(top) == 1)
			{
				Step(top, 0, () => top.LifeStop());
				var attr = top.GetType().GetCustomAttribute<ActivityAttribute>();
				if (attr != null && attr.NoHistory)
					top.Finish();
			}
		}

		static int State(Activity a)
		{
			int s;
			return states.TryGetValue(a, out s) ? s : -1;
		}

		static void Step(Activity a, int state, Action call)
		{
			states[a] = state;
			call();
		}

		static void Resume(Activity a)
		{
			if (State(a) == 0)
				Step(a, 1, () => a.LifeStart());
			Step(a, 2, () => a.LifeResume());
			a.OnWindowFocusChanged(true);
		}

		internal static void Finish(Activity a)
		{
			if (a.finishing)
				return;
			a.finishing = true;
			Post(() => Teardown(a));
		}

		static void Teardown(Activity a)
		{
			if (!Activities.Contains(a))
				return;
			bool wasTop = a == Current;
			if (State(a) == 2)
				Step(a, 1, () => a.LifePause());
			lock (Activities)
				Activities.Remove(a);
			foreach (var d in Dialogs.ToArray())
				if (d.context == a)
					DismissDialog(d);
			var next = Current;
			if (a.caller != null && a.requestCode >= 0 && Activities.Contains(a.caller))
				a.caller.LifeResult(a.requestCode, a.resultCode, a.resultData);
			if (wasTop && next != null && State(next) < 2)
				Resume(next);
			if (State(a) == 1)
				Step(a, 0, () => a.LifeStop());
			states.Remove(a);
			a.LifeDestroy();
		}

		// ---- the device's actions

		public static void Back()
		{
			Act(() =>
			{
				var d = Dialogs.LastOrDefault(Showing);
				if (d != null)
				{
					if (d.cancelable)
						d.Dismiss();
				}
				else if (Current != null)
					Current.OnBackPressed();
			});
		}

		public static void Tap(View view)
		{
			Act(view.Tap);
		}

		public static void ClickItem(AdapterView view, int position)
		{
			Act(() => view.ClickItem(position));
		}

		public static void SelectItem(AdapterView view, int position)
		{
			Act(() => view.Select(position));
		}

		public static void TypeText(TextView view, string text)
		{
			Act(() => { view.RequestFocus(); view.Text = text; });
		}

		// The options menu as the activity builds it (empty when it declines).
		public static List<IMenuItem> OptionsMenu()
		{
			var menu = new HostMenu();
			bool shown = false;
			Act(() => shown = Current != null && Current.OnCreateOptionsMenu(menu));
			return shown ? menu.Items.OrderBy(i => i.Order).Cast<IMenuItem>().ToList() : new List<IMenuItem>();
		}

		public static string MenuTitle(IMenuItem item)
		{
			return ((HostMenuItem)item).Title;
		}

		public static void SelectOption(IMenuItem item)
		{
			Act(() => Current.OnOptionsItemSelected(item));
		}

		public static void PressDialog(Dialog dialog, int which)
		{
			Act(() => ((AlertDialog)dialog).Press(which));
		}

		public static void FollowLink(Android.Webkit.WebView view, string url)
		{
			Act(() => view.FollowLink(url));
		}

		public static void OpenNotification(int id)
		{
			Act(() =>
			{
				var n = Notifications.First(p => p.Key == id).Value;
				if (n.AutoCancel)
					lock (Notifications)
						Notifications.RemoveAll(p => p.Key == id);
				if (n.ContentIntent != null)
					n.ContentIntent.Send();
			});
		}

		// Fires the alarms due at the given time (milliseconds since 1970, UTC).
		public static int FireAlarms(long nowMillis)
		{
			// Alarms go off only when this is called with a time, not by the clock as with
			// AlarmManager; each due alarm is removed, and all their intents are sent in time
			// order within one Act.
			List<KeyValuePair<long, PendingIntent>> due;
			lock (Alarms)
			{
				due = Alarms.Where(a => a.Key <= nowMillis).OrderBy(a => a.Key).ToList();
				Alarms.RemoveAll(due.Contains);
			}
			Act(() => due.ForEach(a => a.Value.Send()));
			return due.Count;
		}

		// A GCM message arriving: com.google.android.c2dm.intent.RECEIVE with the data as string extras.
		public static void Push(IDictionary<string, string> data)
		{
			var intent = new Intent("com.google.android.c2dm.intent.RECEIVE");
			foreach (var kv in data)
				intent.PutExtra(kv.Key, kv.Value);
			Act(() => SendBroadcast(intent));
		}

		public static void Broadcast(string action)
		{
			Act(() => SendBroadcast(new Intent(action)));
		}

		public static void SetLocation(double latitude, double longitude)
		{
			Location = new Android.Locations.Location("gps") { Latitude = latitude, Longitude = longitude };
			foreach (var l in LocationListeners.ToArray())
				Act(() => l.OnLocationChanged(Location));
		}

		// ---- the scanner

		static TaskCompletionSource<ZXing.Result> scan;

		public static bool Scanning { get { return scan != null; } }

		internal static Task<ZXing.Result> StartScan()
		{
			scan = new TaskCompletionSource<ZXing.Result>();
			return scan.Task;
		}

		internal static void Scanned(ZXing.Result result)
		{
			var s = scan;
			scan = null;
			if (s != null)
				s.TrySetResult(result);
		}

		// What the camera sees (null: the person cancels the scan).
		public static void Scan(string text)
		{
			Act(() => Scanned(text == null ? null : new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE)));
		}

		// ---- system services, dialogs, notifications, services and receivers

		internal static Java.Lang.Object GetSystemService(Context context, string name)
		{
			// A new manager object is made on each call, whereas Android hands back the same
			// cached manager for a context.
			switch (name)
			{
				case Context.LayoutInflaterService: return new LayoutInflater(context);
				case Context.NotificationService: return new NotificationManager();
				case Context.ClipboardService: return new Android.Text.ClipboardManager();
				case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
				case Context.AlarmService: return new AlarmManager();
				case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
				case Context.TelephonyService: return new Android.Telephony.TelephonyManager();
				case Context.LocationService: return new Android.Locations.LocationManager();
				case "window": return new WindowManager();
			}
			return null;
		}

		// A dialog shows over its own activity (or over any, when made with the application context).
		public static bool Showing(Dialog d)
		{
			return !(d.context is Activity) || d.context == Current;
		}

		internal static void ShowDialog(Dialog d)
		{
			lock (Dialogs)
				if (!Dialogs.Contains(d))
					Dialogs.Add(d);
		}

		internal static void DismissDialog(Dialog d)
		{
			lock (Dialogs)
				Dialogs.Remove(d);
		}

		internal static void Notify(int id, Notification n)
		{
			lock (Notifications)
			{
				var i = Notifications.FindIndex(p => p.Key == id);
				var entry = new KeyValuePair<int, Notification>(id, n);
				if (i < 0)
					Notifications.Add(entry);
				else
					Notifications[i] = entry;
			}
		}

		static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		static int startId;

		// A service class is created once and told of each start; a GCM register request is answered with the registration id.
		// As on Android 5 and later, a service intent must name its component or package.
		internal static ComponentName StartService(Intent intent)
		{
			if (intent.ComponentType == null && intent.Package == null)
				throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);
			if (intent.ComponentType == null && intent.Action == "com.google.android.c2dm.intent.REGISTER")
			{
				var reply = new Intent("com.google.android.c2dm.intent.REGISTRATION").PutExtra("registration_id", GcmRegistrationId);
				Post(() => SendBroadcast(reply));
				return new ComponentName("com.google.android.gms.gcm.GcmService");
			}
			if (intent.ComponentType == null || !typeof(Service).IsAssignableFrom(intent.ComponentType))
			{
				lock (Intents)
					Intents.Add(intent);
				return null;
			}
			Post(() =>
			{
				Service s;
				if (!services.TryGetValue(intent.ComponentType, out s))
				{
					services[intent.ComponentType] = s = (Service)Activator.CreateInstance(intent.ComponentType);
					s.OnCreate();
				}
				// startId counts up across every service class, while Android numbers starts per
				// service; flags are always 0, and a service here is never stopped or destroyed.
				s.OnStartCommand(intent, 0, ++startId);
			});
			return intent.Component;
		}

		internal static void SendBroadcast(Intent intent)
		{
			var receivers = ReceiversFor(intent);
			// A broadcast that no receiver matches is kept in Intents, whereas Android simply
			// drops it.
			if (receivers.Count == 0)
				lock (Intents)
					Intents.Add(intent);
			foreach (var t in receivers)
				Post(() => ((BroadcastReceiver)Activator.CreateInstance(t)).OnReceive(Application, intent));
		}

		// An explicit intent names its receiver; an implicit one goes to the receivers whose manifest intent filter lists its action.
		internal static List<Type> ReceiversFor(Intent intent)
		{
			if (intent.ComponentType != null)
				return typeof(BroadcastReceiver).IsAssignableFrom(intent.ComponentType) ? new List<Type> { intent.ComponentType } : new List<Type>();
			var m = Manifest;
			if (m == null || intent.Action == null)
				return new List<Type>();
			// Only the action is matched, while Android's intent filters also test categories and
			// data; a manifest name maps to a type by full name or trailing class name, so two
			// receivers sharing a class name both resolve to the first type found.
			return m.Descendants("receiver")
				.Where(r => r.Descendants("action").Any(a => (string)a.Attribute(XName.Get("name", AndroidNs)) == intent.Action))
				.Select(r => (string)r.Attribute(XName.Get("name", AndroidNs)))
				.Select(n => AppTypes.FirstOrDefault(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && (t.FullName == n || n.EndsWith("." + t.Name))))
				.Where(t => t != null).Distinct().ToList();
		}

		static XDocument manifest;

		static XDocument Manifest
		{
			get
			{
				if (manifest == null)
				{
					var p = ManifestPath ?? new[] { Path.Combine(AppDirectory, "AndroidManifest.xml"), Path.Combine(AppDirectory, "Properties", "AndroidManifest.xml") }.FirstOrDefault(File.Exists);
					if (p != null && File.Exists(p))
						manifest = XDocument.Load(p);
				}
				return manifest;
			}
		}

		static string ManifestValue(string name)
		{
			return Manifest == null ? null : (string)Manifest.Root.Attribute(name) ?? (string)Manifest.Root.Attribute(XName.Get(name, AndroidNs));
		}

		public static string PackageName { get { return ManifestValue("package") ?? (AppAssembly != null ? AppAssembly.GetName().Name : "app"); } }
		public static int VersionCode { get { return int.Parse(ManifestValue("versionCode") ?? "1"); } }
		public static string VersionName { get { return ManifestValue("versionName") ?? "1.0"; } }

		// Ends the app: its activities, dialogs and loop; the host goes on.
		internal static void Kill()
		{
			Killed = true;
			lock (queue)
				queue.Clear();
			lock (Activities)
				Activities.Clear();
			lock (Dialogs)
				Dialogs.Clear();
			if (Environment.CurrentManagedThreadId == uiThread)
				throw new ProcessKilled();
		}

		class ProcessKilled : Exception
		{
		}

		internal static int WriteLog(string level, string tag, string msg)
		{
			lock (LogWriter)
				LogWriter.WriteLine(level + "/" + tag + ": " + msg);
			return msg == null ? 0 : msg.Length;
		}

		// ---- resources: names through the app's Resource class, files under its Resources/ folder

		static Dictionary<string, Dictionary<string, int>> ids;
		static Dictionary<string, string> strings;

		static Dictionary<string, Dictionary<string, int>> Ids
		{
			get
			{
				if (ids == null)
				{
					var all = new Dictionary<string, Dictionary<string, int>>();
					if (ResourceType != null)
						foreach (var kind in ResourceType.GetNestedTypes())
							all[kind.Name] = kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int))
								.GroupBy(f => f.Name).ToDictionary(g => g.Key, g => (int)g.First().GetValue(null));
					ids = all;
				}
				return ids;
			}
		}

		internal static int ResourceIdOrNone(string kind, string name)
		{
			Dictionary<string, int> map;
			int id;
			return Ids.TryGetValue(kind, out map) && map.TryGetValue(name, out id) ? id : View.NoId;
		}

		internal static int ResourceId(string kind, string name)
		{
			var id = ResourceIdOrNone(kind, name);
			if (id == View.NoId)
				throw new Resources.NotFoundException("No " + kind.ToLowerInvariant() + " resource named " + name);
			return id;
		}

		public static string ResourceName(string kind, int id)
		{
			Dictionary<string, int> map;
			return Ids.TryGetValue(kind, out map) ? map.Where(kv => kv.Value == id).Select(kv => kv.Key).FirstOrDefault() : null;
		}

		internal static string ResourceFile(string folder, int id)
		{
			var name = ResourceName(folder == "layout" ? "Layout" : "Drawable", id);
			if (name == null)
				throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			var res = Path.Combine(AppDirectory, "Resources");
			// Any folder whose name starts with the folder name counts, such as drawable-hdpi and
			// drawable-mdpi, and the first matching file wins, while Android picks the folder that
			// best fits the device's configuration.
			var files = Directory.Exists(res) ? Directory.GetDirectories(res, folder + "*").SelectMany(Directory.GetFiles).ToList() : new List<string>();
			var file = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
				?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
			if (file == null)
				throw new Resources.NotFoundException("File res/" + folder + "/" + name + " from resource ID #0x" + id.ToString("x"));
			return file;
		}

		internal static string GetString(int id)
		{
			switch (id)
			{
				case Android.Resource.String.Ok: return "OK";
				case Android.Resource.String.Cancel: return "Cancel";
				case Android.Resource.String.DialogAlertTitle: return "Alert";
			}
			if (strings == null)
			{
				// Only Resources/values is read, so qualified folders such as values-fr are
				// ignored, unlike Android, which chooses by locale; only the \n and \' escapes
				// become characters, and a duplicate name keeps the first one found.
				var values = Path.Combine(AppDirectory, "Resources", "values");
				strings = (Directory.Exists(values) ? Directory.GetFiles(values, "*.xml") : new string[0])
					.SelectMany(f => XDocument.Load(f).Root.Elements("string"))
					.GroupBy(e => (string)e.Attribute("name")).ToDictionary(g => g.Key, g => g.First().Value.Replace("\\n", "\n").Replace("\\'", "'"));
			}
			var name = ResourceName("String", id);
			string s;
			if (name == null || !strings.TryGetValue(name, out s))
				throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
			return s;
		}
	}
}
