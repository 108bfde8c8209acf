// Stand-in for Mono.Android's Android.App: application, activities, services, dialogs, notifications, pending intents and alarms.
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidHost;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	public class Application : ContextWrapper
	{
		public Application(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public static Context Context { get { return Host.Application; } }

		public virtual void OnCreate()
		{
		}
	}

	public class Activity : ContextThemeWrapper
	{
		internal Activity caller;
		internal int requestCode = -1;
		internal Result resultCode = Result.Canceled;
		internal Intent resultData;
		internal bool finishing;
		internal readonly HostWindow window;

		public Activity()
		{
			window = new HostWindow(this);
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		// The activity manager's calls into the lifecycle.
		internal void LifeCreate() { OnCreate(null); }
		internal void LifeStart() { OnStart(); }
		internal void LifeResume() { OnResume(); }
		internal void LifePause() { OnPause(); }
		internal void LifeStop() { OnStop(); }
		internal void LifeDestroy() { OnDestroy(); }
		internal void LifeResult(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); }

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void OnWindowFocusChanged(bool hasFocus) { }
		public virtual void OnContentChanged() { }

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		public virtual void SetContentView(int layoutResID)
		{
			var content = window.Content;
			content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, content);
			OnContentChanged();
		}

		public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
		{
			view.LayoutParameters = @params;
			window.Content.AddView(view);
			OnContentChanged();
		}

		public virtual View FindViewById(int id)
		{
			return window.DecorView.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public void RunOnUiThread(Action action)
		{
			Host.RunOnUiThread(action);
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			Host.StartActivity(this, intent, requestCode);
		}

		public void StartActivityForResult(Type activityType, int requestCode)
		{
			StartActivityForResult(new Intent(this, activityType), requestCode);
		}

		public virtual void Finish()
		{
			Host.Finish(this);
		}

		public void SetResult(Result resultCode)
		{
			this.resultCode = resultCode;
		}

		public void SetResult(Result resultCode, Intent data)
		{
			this.resultCode = resultCode;
			resultData = data;
		}

		public Application Application { get { return Host.Application; } }
		public virtual Window Window { get { return window; } }

		/// <summary>
		/// This stub returns true and records nothing for any feature; on Android the call returns
		/// whether the feature is supported, and it throws once content has been set.
		/// </summary>
		public bool RequestWindowFeature(WindowFeatures featureId)
		{
			return true;
		}

		public virtual Intent Intent { get; set; }
		public string Title { get; set; }
		public virtual LayoutInflater LayoutInflater { get { return new LayoutInflater(this); } }
	}

	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate() { }

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}

		public Application Application { get { return Host.Application; } }

		/// <summary>
		/// The empty body shows no notification and leaves the service as it was, unlike Android,
		/// which posts the notification and puts the service into the foreground state.
		/// </summary>
		public void StartForeground(int id, Notification notification)
		{
		}
	}

	// Runs each intent's work on the UI loop, one after another.
	public abstract class IntentService : Service
	{
		protected IntentService()
		{
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			// Android's IntentService calls OnHandleIntent on a single worker thread; this stub
			// posts the call to the host instead, so long work here holds up the loop it runs on.
			Host.Post(() => OnHandleIntent(intent));
			return StartCommandResult.NotSticky;
		}

		protected abstract void OnHandleIntent(Intent intent);
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1
	}

	[Flags]
	public enum StartCommandFlags
	{
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text, ChannelId;
		internal int Number, SmallIcon;
		internal long When;
		internal bool AutoCancel;
		internal PendingIntent ContentIntent;

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();

			public Builder(Context context) { }
			public Builder(Context context, string channelId) { n.ChannelId = channelId; }

			public virtual Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public virtual Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public virtual Builder SetContentTitle(string title) { n.Title = title; return this; }
			public virtual Builder SetContentText(string text) { n.Text = text; return this; }
			public virtual Builder SetNumber(int number) { n.Number = number; return this; }
			/// <summary>
			/// SetLargeIcon and SetVisibility ignore their arguments in this stub, while Android
			/// stores both in the notification.
			/// </summary>
			public virtual Builder SetLargeIcon(Bitmap b) { return this; }
			public virtual Builder SetVisibility(NotificationVisibility visibility) { return this; }
			public virtual Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
			public virtual Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
			internal Builder SetWhen(long when) { n.When = when; return this; }
			public virtual Notification Build() { return n; }
		}
	}

	public enum NotificationVisibility
	{
		Public = 1
	}

	public enum NotificationImportance
	{
		Default = 3
	}

	public sealed class NotificationChannel : Java.Lang.Object
	{
		/// <summary>
		/// The importance is ignored here; Android stores it on the channel and returns it from the
		/// channel's Importance.
		/// </summary>
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
		}

		internal string Id, Name;
		public string Description { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		public virtual void Notify(int id, Notification notification)
		{
			Host.Notify(id, notification);
		}

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			Host.Channels[channel.Id] = channel;
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 134217728,
		CancelCurrent = 268435456,
		Immutable = 67108864
	}

	public sealed class PendingIntent : Java.Lang.Object, Android.OS.IParcelable
	{
		internal bool broadcast, clearTask;
		internal int requestCode;
		internal Intent intent;

		static readonly List<PendingIntent> live = new List<PendingIntent>();

		// As on Android: an equal pending intent that exists already is returned, its extras kept, unless the flags say otherwise.
		internal static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags, bool clearTask)
		{
			lock (live)
			{
				var old = live.FirstOrDefault(p => p.broadcast == broadcast && p.requestCode == requestCode && p.intent.FilterEquals(intent));
				if (old != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
				{
					live.Remove(old);
					old = null;
				}
				if (old != null)
				{
					if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
						old.intent.extras = intent.extras;
					return old;
				}
				var p = new PendingIntent { broadcast = broadcast, requestCode = requestCode, intent = intent, clearTask = clearTask };
				live.Add(p);
				return p;
			}
		}

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return Get(false, requestCode, intent, flags, false);
		}

		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return Get(true, requestCode, intent, flags, false);
		}

		internal void Send()
		{
			if (broadcast)
				Host.SendBroadcast(intent);
			else
				Host.Launch(intent, clearTask);
		}
	}

	public class AlarmManager : Java.Lang.Object
	{
		public virtual void Cancel(PendingIntent operation)
		{
			lock (Host.Alarms)
				Host.Alarms.RemoveAll(a => a.Value == operation);
		}

		public virtual void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			lock (Host.Alarms)
			{
				Host.Alarms.RemoveAll(a => a.Value == operation);
				Host.Alarms.Add(new KeyValuePair<long, PendingIntent>(triggerAtMillis, operation));
			}
		}
	}

	public enum AlarmType
	{
		RtcWakeup = 0
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal string title;
		internal bool cancelable = true;
		internal View view;
		internal readonly Context context;

		public Dialog(Context context)
		{
			this.context = context;
		}

		public virtual void Show()
		{
			Host.ShowDialog(this);
		}

		public virtual void Dismiss()
		{
			Host.DismissDialog(this);
		}

		/// <summary>
		/// Cancel only dismisses in this stub; Android's Dialog.Cancel also notifies the dialog's
		/// cancel listener.
		/// </summary>
		public void Cancel()
		{
			Dismiss();
		}

		public virtual void SetCancelable(bool flag)
		{
			cancelable = flag;
		}

		public virtual void SetTitle(string title)
		{
			this.title = title;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return view == null ? null : (T)view.FindViewById(id);
		}
	}

	public class AlertDialog : Dialog
	{
		internal string message;
		internal int icon;
		internal readonly SortedDictionary<int, KeyValuePair<string, Action<AlertDialog>>> buttons = new SortedDictionary<int, KeyValuePair<string, Action<AlertDialog>>>();

		protected AlertDialog(Context context) : base(context)
		{
		}

		public virtual void SetMessage(string message)
		{
			this.message = message;
		}

		internal void Button(int which, string text, EventHandler<DialogClickEventArgs> handler)
		{
			buttons[which] = new KeyValuePair<string, Action<AlertDialog>>(text, d => { if (handler != null) handler(d, new DialogClickEventArgs(which)); });
		}

		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
		{
			Button(-1, text, handler);
		}

		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
		{
			Button(-2, text, handler);
		}

		public void SetButton(int whichButton, string text, IDialogInterfaceOnClickListener listener)
		{
			buttons[whichButton] = new KeyValuePair<string, Action<AlertDialog>>(text, d => listener.OnClick(d, whichButton));
		}

		// Pressing a button runs its handler and closes the dialog, as on Android.
		internal void Press(int which)
		{
			var b = buttons[which];
			Dismiss();
			b.Value(this);
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog d;

			public Builder(Context context)
			{
				d = new AlertDialog(context);
			}

			public virtual Builder SetTitle(string title) { d.title = title; return this; }
			public virtual Builder SetTitle(int titleId) { d.title = Host.GetString(titleId); return this; }
			public virtual Builder SetMessage(string message) { d.message = message; return this; }
			public virtual Builder SetCancelable(bool cancelable) { d.cancelable = cancelable; return this; }
			public virtual Builder SetIcon(int iconId) { d.icon = iconId; return this; }
			public virtual Builder SetView(View view) { d.view = view; return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { d.Button(-1, Host.GetString(textId), handler); return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.Button(-1, text, handler); return this; }
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { d.Button(-2, Host.GetString(textId), handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.Button(-2, text, handler); return this; }
			/// <summary>
			/// Create returns the same dialog on every call, and Show shows that same one;
			/// Android's builder makes a new AlertDialog on each Create.
			/// </summary>
			public virtual AlertDialog Create() { return d; }

			public virtual AlertDialog Show()
			{
				d.Show();
				return d;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context)
		{
		}

		public static ProgressDialog Show(Context context, string title, string message)
		{
			var d = new ProgressDialog(context);
			d.title = title;
			d.message = message;
			d.Show();
			return d;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label;
		public string Theme;
		public bool MainLauncher;
		public bool NoHistory;
		public ScreenOrientation ScreenOrientation;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Icon;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
	}
}
