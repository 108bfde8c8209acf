/*
 * Shows the shared notification list newest first, lets the user mark every notification read or
 * clear the list, and opens one either by returning its link to the caller or by showing it in a
 * dialog. Every change ends in DisplayNotifications, which rebuilds the adapter from
 * Globals.Notifications and reports the unread count through Globals.NotificationIconUpdate.
 * MarkRead stamps the local read time and tells the notification service, so the rows and the icon
 * count stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Norralor;
using Norralor.Services;
using folio_android.Adapters;

namespace folio_android.Activities
{
	[Activity (Label="Notifications", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class NotificationsActivity : BaseActivity
	{
		/// <summary>
		/// Replaced on each DisplayNotifications, so the item-click handler maps a position into
		/// the current sorted copy, not into the unsorted global list.
		/// </summary>
		RowAdapter<NotificationMessage> m_adapter;

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.Notifications, "Notifications", Resource.Drawable.noticon, false);

			FindViewById (Resource.Id.captionBar).Click += delegate 
			{
				Finish();
			};

			FindViewById<Button> (Resource.Id.btnDismissAll).Click += delegate 
			{
				foreach (NotificationMessage n in Notifications ())
					MarkRead (n);
				DisplayNotifications ();
			};

			FindViewById<Button> (Resource.Id.btnClearAll).Click += delegate 
			{
				foreach (NotificationMessage n in Notifications ())
					MarkRead (n);
				// Marking before clearing acknowledges each unread notification to the service
				// before the list is emptied.
				Globals.Notifications.Clear ();
				DisplayNotifications ();
			};

			FindViewById<ListView> (Resource.Id.lvNotifications).ItemClick += (sender, e) => OpenNotification (m_adapter[e.Position]);

			DisplayNotifications ();
		}

		/// <summary>
		/// Creates the global list on first use, so callers never get null; it returns the shared
		/// list itself, which is why Clear empties Globals.Notifications.
		/// </summary>
		List<NotificationMessage> Notifications()
		{
			if (Globals.Notifications == null)
				Globals.Notifications = new List<NotificationMessage> ();

			return Globals.Notifications;
		}

		void DisplayNotifications()
		{
			// A sorted copy: adapter positions refer to this order, not to the global list's
			// order.
			var items = Notifications ().OrderByDescending (n => n.DateSent).ToList ();

			m_adapter = new RowAdapter<NotificationMessage> (this, Resource.Layout.NotificationAdapterItem, items, (view, n, position) => {
				view.FindViewById<TextView> (Resource.Id.tvNotificationHeader).Text = n.Title;
				view.FindViewById<TextView> (Resource.Id.tvMessage).Text = n.Message;
				view.FindViewById<TextView> (Resource.Id.tvSendDate).Text = "Sent " + n.DateSent.ToString ("g");
				// A notification with no acknowledged date shows "New".
				view.FindViewById<TextView> (Resource.Id.tvSeenDate).Text = n.DateAcknowledged.HasValue ? "Read " + n.DateAcknowledged.Value.ToString ("g") : "New";
			});

			FindViewById<ListView> (Resource.Id.lvNotifications).Adapter = m_adapter;
			FindViewById (Resource.Id.tvNoItems).Visibility = items.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

			// The count comes from the sorted copy, e.g. 5 notifications with 2 acknowledged
			// reports 3.
			if (Globals.NotificationIconUpdate != null)
				Globals.NotificationIconUpdate (items.Count (n => !n.DateAcknowledged.HasValue));
		}

		void MarkRead(NotificationMessage n)
		{
			// An early return keeps the first read time and avoids sending a second
			// acknowledgement when Dismiss All runs again.
			if (n.DateAcknowledged.HasValue)
				return;

			n.DateAcknowledged = DateTime.Now;
			// The callback ignores its result, so the local read time stays set even if the
			// service call fails.
			Factory.CreateNotificationService ().AcknowledgeNotification (Globals.DeviceID, n.Id, (bOK) => {});
		}

		//a notification with an action hands it to Main (a folio://modules/ link or a web address)
		void OpenNotification(NotificationMessage n)
		{
			MarkRead (n);
			Norralor.Logging.LogAction (LoggingActionEnum.NotificationView, n.Id);

			// With a Url the screen closes with Result.Ok and an Intent whose action is that Url;
			// without one it stays open.
			if (!string.IsNullOrEmpty (n.Url))
			{
				SetResult (Result.Ok, new Intent (n.Url));
				Finish ();
				return;
			}

			// Redisplays first so the opened row already shows its read time behind the dialog.
			DisplayNotifications ();
			new AlertDialog.Builder (this).SetTitle (n.Title ?? "").SetMessage (n.Message ?? "").SetPositiveButton (Android.Resource.String.Ok, (s, e) => {}).Create ().Show ();
		}
	}
}
