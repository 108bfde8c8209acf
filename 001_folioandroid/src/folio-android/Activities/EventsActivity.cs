/*
 * Lists the events of the module's calendars under a header per calendar, opens one event in a
 * dialog, and sets or removes a reminder alarm for it. OnLoadItems builds the row list and the
 * event-to-calendar map, and the row binder, ShowEvent and the dialog title all read that map, so
 * it must run before any row is shown or tapped. Reminder state lives only in the "events"
 * setting. SetReminder writes it and HasReminder reads it, both keyed by the id that ReminderID
 * derives from the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Cyvetix.Folio.Api;
using Norralor;
using Norralor.Models;
using folio_android.Adapters;

namespace folio_android.Activities
{
	[Activity (Label="Events", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class EventsActivity : BaseModuleViewController
	{
		RowAdapter<Event> m_adapter;
		/// <summary>
		/// Filled by OnLoadItems before the adapter exists. Every lookup by the row binder and by
		/// ShowEvent relies on the event being in it.
		/// </summary>
		Dictionary<Event, string> m_calendarOf = new Dictionary<Event, string> ();

		public EventsActivity() : base()
		{
		}

		public EventsActivity(Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.Events, null, Resource.Drawable.Calendar, false, true);

			FindViewById (Resource.Id.titleBar).Click += delegate 
			{
				Finish();
			};

			// m_adapter is assigned in OnLoadItems, so the handler reads whichever adapter is
			// current at the time of the tap.
			FindViewById<ListView> (Resource.Id.lvItems).ItemClick += (sender, e) => ShowEvent (m_adapter[e.Position]);

			Norralor.Logging.LogAction (LoggingActionEnum.EventsView, "");
		}

		//the events of every calendar of the current location, by calendar and date
		public override void OnLoadItems ()
		{
			var calendars = Module.GetTypedItems<Calendar> ();
			var events = new List<Event> ();

			// Cleared so that events of an earlier load do not linger in the map.
			m_calendarOf.Clear ();
			foreach (Calendar c in calendars)
			{
				// Events are sorted by time only within a calendar, and calendars keep the order
				// GetTypedItems returns. This keeps each calendar's rows together for the header
				// test below.
				foreach (Event e in c.Events.OrderBy (e => e.When))
				{
					m_calendarOf[e] = c.Name;
					events.Add (e);
				}
			}

			m_adapter = new RowAdapter<Event> (this, Resource.Layout.EventItemLayout, events, (view, e, position) => {
				// A row starts a new calendar block when it is row 0 or when its calendar name
				// differs from the row above. For example, names A, A, B give headers on rows 0
				// and 2.
				bool bFirst = position == 0 || m_calendarOf[events[position - 1]] != m_calendarOf[e];

				view.FindViewById<TextView> (Resource.Id.tvListHeader).Text = m_calendarOf[e];
				// With a single calendar, no header is shown on any row.
				view.FindViewById (Resource.Id.tvListHeader).Visibility = bFirst && calendars.Count > 1 ? ViewStates.Visible : ViewStates.Gone;
				view.FindViewById<TextView> (Resource.Id.tvDate).Text = e.When.ToString ("ddd, MMM d");
				view.FindViewById<TextView> (Resource.Id.tvTime).Text = e.When.ToString ("h:mm tt");
				view.FindViewById<TextView> (Resource.Id.tvTitle).Text = e.Title;
				view.FindViewById<TextView> (Resource.Id.tvDesc).Text = e.Description;
				// The icon reflects the stored setting, which is why SetReminder calls
				// NotifyDataSetChanged after changing it.
				view.FindViewById (Resource.Id.ivAddNotification).Visibility = HasReminder (e) ? ViewStates.Visible : ViewStates.Gone;
			});

			FindViewById<ListView> (Resource.Id.lvItems).Adapter = m_adapter;
			FindViewById (Resource.Id.tvNoItems).Visibility = events.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
		}

		void ShowEvent(Event e)
		{
			View view = LayoutInflater.Inflate (Resource.Layout.EventItemDetailLayout, null);
			view.FindViewById<TextView> (Resource.Id.tvTitle).Text = e.Title;
			view.FindViewById<TextView> (Resource.Id.tvDateTime).Text = e.When.ToString ("dddd, MMMM d, yyyy h:mm tt");
			// LongDescription is preferred, with Description as the fallback, and it is loaded as
			// HTML with no base URL.
			view.FindViewById<WebView> (Resource.Id.wvEventDescription).LoadDataWithBaseURL (null, string.IsNullOrEmpty (e.LongDescription) ? e.Description : e.LongDescription, "text/html", "utf-8", null);
			view.FindViewById<ImageView> (Resource.Id.ivAddNotification).SetImageResource (HasReminder (e) ? Resource.Drawable.calendarrem38 : Resource.Drawable.calendaradd38);

			var builder = new AlertDialog.Builder (this).SetTitle (m_calendarOf[e]).SetView (view).SetNegativeButton ("Close", (s, a) => {});

			// An existing reminder can always be removed, but a new one is offered only for an
			// event still in the future. A past event without a reminder gets just Close.
			if (HasReminder (e))
				builder.SetPositiveButton ("Remove Reminder", (s, a) => SetReminder (e, false));
			else if (e.When > DateTime.Now)
				builder.SetPositiveButton ("Remind Me", (s, a) => SetReminder (e, true));

			builder.Create ().Show ();
		}

		//the alarm that AlarmReceiver turns into a notification at the time of the event; the ids of the
		//pending reminders are kept in the "events" setting, which AlarmReceiver clears when one fires
		void SetReminder(Event e, bool bOn)
		{
			int iID = ReminderID (e);

			var intent = new Intent (this, typeof(AlarmReceiver));
			intent.PutExtra ("title", e.Title);
			intent.PutExtra ("description", string.IsNullOrEmpty (e.Description) ? e.When.ToString ("g") : e.Description);
			// DateTimeOffset treats When as local time unless its Kind is UTC, giving the same
			// epoch milliseconds that the alarm uses.
			intent.PutExtra ("time", new DateTimeOffset (e.When).ToUnixTimeMilliseconds ());
			intent.PutExtra ("id", iID + "");

			// The request code is the reminder id, so turning a reminder off builds a matching
			// PendingIntent and Cancel finds the alarm that Set made.
			PendingIntent pIntent = PendingIntent.GetBroadcast (ApplicationContext, iID, intent, PendingIntentFlags.Immutable);
			AlarmManager aManager = (AlarmManager)GetSystemService (Android.Content.Context.AlarmService);

			// The stored list is read without this id, so turning on adds it exactly once and
			// turning off drops it. Empty pieces from splitting "" are discarded.
			var lstEvents = Cymetra.Settings.GetString ("events", "").Split (',').Where (s => s.Length > 0 && s != iID + "").ToList ();

			if (bOn)
			{
				// RtcWakeup fires at wall-clock time and wakes the device.
				aManager.Set (AlarmType.RtcWakeup, new DateTimeOffset (e.When).ToUnixTimeMilliseconds (), pIntent);
				lstEvents.Add (iID + "");
				Toast.MakeText (this, "You will be reminded of " + e.Title, ToastLength.Short).Show ();
			}
			else
				aManager.Cancel (pIntent);

			Cymetra.Settings.SetString ("events", string.Join (",", lstEvents));
			m_adapter.NotifyDataSetChanged ();
		}

		bool HasReminder(Event e)
		{
			return Cymetra.Settings.GetString ("events", "").Split (',').Contains (ReminderID (e) + "");
		}

		//the same event gives the same id in every run
		static int ReminderID(Event e)
		{
			// This is a multiply-by-31 string hash of calendar id, title and minute-precision
			// time, and masking with 0x7fffffff keeps it non-negative. For the text "ab" alone,
			// the steps give 17*31+97 = 624, then 624*31+98 = 19442.
			int iID = 17;
			foreach (char c in e.CalendarId + e.Title + e.When.ToString ("yyyyMMddHHmm"))
				iID = (iID * 31 + c) & 0x7fffffff;
			return iID;
		}
	}
}
