// Stand-in for the host's part of an Android device (its screen, touch, keys, notification shade, camera, GPS and radio): starts the app and gives the screen after each step as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace AndroidHost
{
	public class Device
	{
		int toasts, intents, errors;

		public string DataDirectory { get; private set; }
		public bool Quit { get; private set; }

		// The data folder is the device's home ($HOME, the app's files in its Documents folder, as .NET's SpecialFolder.Personal gives): an empty one is a fresh device, none a new one in the temp folder.
		public string Start(string dataDir)
		{
			DataDirectory = Path.GetFullPath(dataDir ?? Path.Combine(Path.GetTempPath(), "folio-device-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
			Directory.CreateDirectory(DataDirectory);
			// Each device (its data folder) has its own Android id, the same at each start.
			using (var sha = System.Security.Cryptography.SHA1.Create())
				Host.AndroidId = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(DataDirectory)), 0, 8).Replace("-", "").ToLowerInvariant();
			Environment.SetEnvironmentVariable("HOME", DataDirectory);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
			Host.LogWriter = TextWriter.Synchronized(new StreamWriter(Path.Combine(DataDirectory, "logcat.txt"), true) { AutoFlush = true });
			// A device started before in this process leaves nothing on this one's screen.
			Host.Pump();
			foreach (var l in new System.Collections.IList[] { Host.Activities, Host.Dialogs, Host.Toasts, Host.Notifications, Host.Alarms, Host.Intents, Host.Errors })
				lock (l)
					l.Clear();
			Host.Start(Assembly.Load("folio-android"));
			return Screen();
		}

		// Does one command and gives the screen after it (the list asked for, for menu and notifications; a line starting "?" when the command cannot be done).
		public string Run(string command)
		{
			var parts = (command ?? "").Trim().Split(new[] { ' ' }, 2);
			var rest = parts.Length > 1 ? parts[1].Trim() : "";
			string[] args = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch (parts[0].ToLowerInvariant())
				{
					case "":
						Host.Pump();
						break;
					case "tap":
						Tap(Find(Unquote(rest), typeof(View)));
						break;
					case "item":
						Item((AdapterView)Find(args[0], typeof(AdapterView)), int.Parse(args[1]));
						break;
					case "type":
						Host.TypeText((TextView)Find(args[0], typeof(EditText)), args.Length > 1 ? Unquote(args[1]) : "");
						break;
					case "back":
						Host.Back();
						break;
					case "menu":
						var items = Host.OptionsMenu();
						if (rest == "")
							return items.Count == 0 ? "(no options menu)" : string.Join("\n", items.Select((m, i) => "menu [" + i + "] " + Host.MenuTitle(m)));
						int n;
						var item = items.FirstOrDefault(m => string.Equals(Host.MenuTitle(m), Unquote(rest), StringComparison.OrdinalIgnoreCase))
							?? (int.TryParse(rest, out n) && n >= 0 && n < items.Count ? items[n] : null);
						if (item == null)
							throw new ArgumentException("no menu item " + rest);
						Host.SelectOption(item);
						break;
					case "dialog":
						Press(Unquote(rest));
						break;
					case "link":
						Link((WebView)Find(args[0], typeof(WebView)), args[1]);
						break;
					case "notifications":
						var shade = Notifications();
						return shade == "" ? "(no notifications)" : shade.TrimEnd('\n');
					case "open":
						KeyValuePair<int, Notification>[] all;
						lock (Host.Notifications)
							all = Host.Notifications.ToArray();
						Host.OpenNotification(all[int.Parse(rest)].Key);
						break;
					case "fire":
						Host.FireAlarms(rest == "all" ? long.MaxValue : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
						break;
					case "push":
						Host.Push(Regex.Matches(rest, "([^\\s=]+)=(\"[^\"]*\"|\\S*)").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => Unquote(m.Groups[2].Value)));
						break;
					case "scan":
						Host.Scan(rest == "" ? null : Unquote(rest));
						break;
					case "gps":
						Host.SetLocation(double.Parse(args[0], CultureInfo.InvariantCulture), double.Parse(args[1], CultureInfo.InvariantCulture));
						break;
					case "offline":
						Host.Online = false;
						break;
					case "online":
						Host.Online = true;
						break;
					case "wait":
						Host.Wait((int)(double.Parse(rest == "" ? "2" : rest, CultureInfo.InvariantCulture) * 1000));
						break;
					case "start":
						if (Host.Killed)
							Host.Start(Host.AppAssembly);
						else if (Host.Current == null)
							Host.Act(() => Host.Launch(new Intent(Host.Application, Host.MainLauncher) { Action = "android.intent.action.MAIN" }, false));
						break;
					case "quit":
						Quit = true;
						return "";
					default:
						return "? commands: tap <id|text>, item <id> <n>, type <id> <text>, back, menu [title], dialog <button>, link <webview id> <n|url>, notifications, open <n>, fire [all], push k=v ..., scan [text], gps <lat> <lng>, offline, online, wait [seconds], start, quit";
				}
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is InvalidCastException || e is NullReferenceException)
			{
				return "? " + (e is ArgumentException ? e.Message : "usage: " + command);
			}
			return Screen();
		}

		static string Unquote(string s)
		{
			return s.Length > 1 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;
		}

		// ---- what a touch reaches

		// A touch goes to the view, else to the nearest one around it that takes clicks; a row's touch is the list's item click.
		void Tap(View view)
		{
			for (var v = view; v != null; v = v.Parent as View)
			{
				if (v.HasClick || v is CompoundButton)
				{
					Host.Tap(v);
					return;
				}
				var list = v.Parent as AdapterView;
				if (list != null)
				{
					Item(list, list.children.IndexOf(v));
					return;
				}
			}
			Host.Tap(view);
		}

		// A gallery is swiped to the item; a list's item is clicked.
		static void Item(AdapterView list, int position)
		{
			if (position < 0 || position >= list.Count)
				throw new ArgumentException("no item " + position + " in " + IdName(list));
			if (list is AbsSpinner)
				Host.SelectItem(list, position);
			else
				Host.ClickItem(list, position);
		}

		static void Press(string button)
		{
			var d = TopDialog() as AlertDialog;
			if (d == null)
				throw new ArgumentException("no dialog with buttons");
			int which;
			var b = d.buttons.Where(kv => string.Equals(kv.Value.Key, button, StringComparison.OrdinalIgnoreCase)).Select(kv => (int?)kv.Key).FirstOrDefault();
			if (b == null && button == "" && d.buttons.Count == 1)
				b = d.buttons.Keys.First();
			if (b == null && int.TryParse(button, out which) && d.buttons.ContainsKey(which))
				b = which;
			if (b == null)
				throw new ArgumentException("no button " + button);
			Host.PressDialog(d, b.Value);
		}

		// A link by its number on the screen (relative ones against the page) or any url.
		static void Link(WebView view, string link)
		{
			int n;
			var links = view.Links();
			Uri page, url;
			if (int.TryParse(link, out n))
			{
				if (n < 0 || n >= links.Count)
					throw new ArgumentException("no link " + n + " in " + IdName(view));
				link = links[n];
				if (!Uri.TryCreate(link, UriKind.Absolute, out url) && Uri.TryCreate(view.Url, UriKind.Absolute, out page) && Uri.TryCreate(page, link, out url))
					link = url.ToString();
			}
			Host.FollowLink(view, link);
		}

		static Dialog TopDialog()
		{
			lock (Host.Dialogs)
				return Host.Dialogs.LastOrDefault(Host.Showing);
		}

		// A showing dialog takes every touch; else the activity's window does.
		static IEnumerable<View> Touchable()
		{
			var d = TopDialog();
			var root = d != null ? d.view : Host.Current != null ? Host.Current.Window.DecorView : null;
			return Shown(root);
		}

		static IEnumerable<View> Shown(View v)
		{
			if (v == null || v.Visibility != ViewStates.Visible)
				yield break;
			yield return v;
			foreach (var c in Children(v))
				foreach (var s in Shown(c))
					yield return s;
		}

		// A drawer shows only while open.
		static IEnumerable<View> Children(View v)
		{
			var g = v as ViewGroup;
			if (g == null)
				return new View[0];
			var drawer = g as DrawerLayout;
			return g.children.ToArray().Where((c, i) => drawer == null || i == 0 || drawer.IsDrawerOpen(c));
		}

		// The view a name gives: an id name, else a text, else a type name; "name#2" for the second of them.
		public View Find(string name, Type type)
		{
			int k = 1;
			var m = Regex.Match(name, "^(.+)#([0-9]+)$");
			if (m.Success)
			{
				name = m.Groups[1].Value;
				k = int.Parse(m.Groups[2].Value);
			}
			var shown = Touchable().Where(type.IsInstanceOfType).ToList();
			var found = shown.Where(v => IdName(v) == name).ToList();
			if (found.Count == 0)
				found = shown.Where(v => v is TextView && string.Equals(Escape(((TextView)v).Text).Trim(), name, StringComparison.OrdinalIgnoreCase)).ToList();
			if (found.Count == 0)
				found = shown.Where(v => v.GetType().Name == name).ToList();
			if (found.Count < k)
				throw new ArgumentException("no " + type.Name + " '" + name + "' on the screen");
			return found[k - 1];
		}

		static string Escape(string text)
		{
			return (text ?? "").Replace("\n", "\\n");
		}

		static string IdName(View v)
		{
			return (v.Id != View.NoId ? Host.ResourceName("Id", v.Id) : null) ?? v.idName;
		}

		// ---- the screen

		// The current activity's shown views (id name, type, text or state; list rows; WebView url, page and the scripts run in it), its dialogs, then what happened since the last screen: toasts, intents to other apps, errors; the notifications, alarms, camera and radio.
		public string Screen()
		{
			var sb = new StringBuilder();
			var a = Host.Current;
			if (Host.Killed)
				sb.AppendLine("(the app has ended)");
			else if (a == null)
				sb.AppendLine("(no activity: the home screen)");
			else
			{
				sb.AppendLine("== " + a.GetType().Name + (string.IsNullOrEmpty(a.Title) ? "" : " \"" + a.Title + "\""));
				Print(sb, a.Window.DecorView, 1);
			}
			Dialog[] dialogs;
			lock (Host.Dialogs)
				dialogs = Host.Dialogs.Where(Host.Showing).ToArray();
			foreach (var d in dialogs)
			{
				var ad = d as AlertDialog;
				sb.AppendLine("dialog " + d.GetType().Name + (d.title != null ? " \"" + d.title + "\"" : ""));
				if (ad != null && ad.message != null)
					foreach (var l in ad.message.Split('\n'))
						sb.AppendLine("  | " + l);
				if (d.view != null)
					Print(sb, d.view, 1);
				if (ad != null && ad.buttons.Count > 0)
					sb.AppendLine("  buttons: " + string.Join(" ", ad.buttons.Values.Select(b => "[" + b.Key + "]")));
			}
			lock (Host.Toasts)
				for (; toasts < Host.Toasts.Count; toasts++)
					sb.AppendLine("toast \"" + Host.Toasts[toasts] + "\"");
			lock (Host.Intents)
				for (; intents < Host.Intents.Count; intents++)
					sb.AppendLine(Host.Intents[intents].ToString());
			lock (Host.Errors)
				for (; errors < Host.Errors.Count; errors++)
				{
					var e = Host.Errors[errors];
					var x = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
					sb.AppendLine("error " + x.GetType().FullName + ": " + x.Message);
					var at = (x.StackTrace ?? "").Split('\n').FirstOrDefault();
					if (!string.IsNullOrWhiteSpace(at))
						sb.AppendLine("  " + at.Trim());
				}
			sb.Append(Notifications());
			lock (Host.Alarms)
				foreach (var al in Host.Alarms.OrderBy(p => p.Key))
					sb.AppendLine("alarm " + DateTimeOffset.FromUnixTimeMilliseconds(Math.Min(al.Key, 253402300799000)).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + " " + al.Value.intent);
			if (Host.Scanning)
				sb.AppendLine("camera: scanning");
			if (!Host.Online)
				sb.AppendLine("radio: offline");
			return sb.ToString().TrimEnd('\n', '\r');
		}

		static string Notifications()
		{
			var sb = new StringBuilder();
			lock (Host.Notifications)
				for (int i = 0; i < Host.Notifications.Count; i++)
				{
					var n = Host.Notifications[i].Value;
					sb.AppendLine("notification [" + i + "] \"" + n.Title + "\" " + n.Text + (n.Number > 0 ? " (" + n.Number + ")" : ""));
				}
			return sb.ToString();
		}

		static void Print(StringBuilder sb, View v, int depth)
		{
			if (v.Visibility != ViewStates.Visible)
				return;
			var line = Describe(v);
			if (line != null)
				sb.Append(' ', depth * 2).AppendLine(line);
			if (line != null)
				depth++;
			var web = v as WebView;
			if (web != null)
			{
				foreach (var l in PageText(web.Html))
					sb.Append(' ', depth * 2).AppendLine("| " + l);
				var links = web.Links();
				for (int i = 0; i < links.Count; i++)
					sb.Append(' ', depth * 2).AppendLine("link [" + i + "] " + links[i]);
				lock (web.Scripts)
					foreach (var js in web.Scripts)
						sb.Append(' ', depth * 2).AppendLine("js " + js);
				return;
			}
			var list = v as AdapterView;
			int row = 0;
			foreach (var c in Children(v))
			{
				if (list == null)
				{
					Print(sb, c, depth);
					continue;
				}
				// A row's views go on the line of its number, unless it shows a page.
				var r = new StringBuilder();
				Print(r, c, depth + 1);
				sb.Append(' ', depth * 2).Append("[" + row++ + "]");
				if (Shown(c).Any(x => x is WebView))
					sb.AppendLine().Append(r);
				else
					sb.AppendLine(" " + string.Join(" ; ", r.ToString().Split('\n').Select(l => l.Trim()).Where(l => l != "")));
			}
		}

		static string Describe(View v)
		{
			var name = IdName(v);
			var text = v is TextView ? ((TextView)v).Text : null;
			if (name == null && string.IsNullOrEmpty(text) && !v.HasClick && !(v is WebView) && !(v is AdapterView) && !(v is EditText) && !(v is CompoundButton))
				return null;
			var s = new StringBuilder(name ?? "-").Append(' ').Append(v.GetType().Name);
			if (text != null && (text != "" || v is EditText))
				s.Append(" \"" + Escape(text) + "\"");
			var check = v as CompoundButton;
			if (check != null)
				s.Append(check.Checked ? " [x]" : " [ ]");
			var progress = v as ProgressBar;
			if (progress != null)
				s.Append(" " + progress.Progress + "%");
			var list = v as AdapterView;
			if (list != null)
				s.Append(" " + list.Count + " rows" + (list is AbsSpinner ? ", at " + list.SelectedItemPosition : ""));
			var web = v as WebView;
			if (web != null)
				s.Append(" " + (web.Url ?? "(blank)"));
			if (v.imageResource != 0)
				s.Append(" @drawable/" + Host.ResourceName("Drawable", v.imageResource));
			if (!v.Enabled)
				s.Append(" disabled");
			if (v.HasClick)
				s.Append(" (tap)");
			if (v.BackgroundColor != null)
				s.Append(" bg " + v.BackgroundColor);
			return s.ToString();
		}

		// What a person reads of a page: its text by blocks, images by their source.
		static IEnumerable<string> PageText(string html)
		{
			if (html == null)
				return new string[0];
			var s = Regex.Replace(html, "<(script|style|head)\\b.*?</\\1\\s*>|<!--.*?-->", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			s = Regex.Replace(s, "<img\\b[^>]*?src\\s*=\\s*[\"']([^\"']*)[\"'][^>]*>", m => " [img " + (m.Groups[1].Value.Length > 80 ? m.Groups[1].Value.Substring(0, 80) + "..." : m.Groups[1].Value) + "] ", RegexOptions.IgnoreCase);
			s = Regex.Replace(s, "<(br|/?p|/?div|/?li|/?tr|/?h[1-6]|/?table|/?ul|/?ol|/?section)\\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
			return s.Split('\n').Select(l => Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l != "");
		}
	}
}
