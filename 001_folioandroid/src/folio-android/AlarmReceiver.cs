/*
 * Turns a scheduled alarm broadcast into a tap-to-open notification for an event, then removes
 * that event's ID from the comma-separated "events" setting. The intent carries a title,
 * description, time and event id. The same numeric id is used as the pending-intent request code,
 * as the notification id and as the "eventid" extra handed to the Main activity.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Support.V4.App;
using Android.Preferences;

namespace folio_android
{
    [BroadcastReceiver]
	public class AlarmReceiver : BroadcastReceiver
	{
		public override void OnReceive (Context context, Intent intent)
		{				
			var title = intent.GetStringExtra("title");
			var description = intent.GetStringExtra("description");
			var time = intent.GetLongExtra("time", 0);
            var sId = intent.GetStringExtra("id");

            // A missing id falls back to "1", so such alarms share one notification slot and
            // replace each other.
            if (string.IsNullOrEmpty(sId))
                sId = "1";
            
            uint iID = uint.Parse(sId);


            // Unless both title and description are present, nothing is shown and the events
            // setting is left untouched.
            if (title != null && description != null)
            {
                Intent mapActivityResult = new Intent(context, typeof(folio_android.Activities.Main));
                mapActivityResult.PutExtra("eventid", iID);

                Android.Support.V4.App.TaskStackBuilder builder = Android.Support.V4.App.TaskStackBuilder.Create(context);				
                builder.AddParentStack(Java.Lang.Class.FromType(typeof(folio_android.Activities.Main)));
                builder.AddNextIntent(mapActivityResult);

                // CancelCurrent replaces any earlier pending intent with the same event id, so
                // tapping opens Main with the latest extras.
                Android.App.PendingIntent rsvpPendingIntent = builder.GetPendingIntent((int)iID, (int)(PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable));

                NotificationCompat.Builder builder2 = new NotificationCompat.Builder(context);
                builder2.SetAutoCancel(true);
                builder2.SetContentIntent(rsvpPendingIntent);
                builder2.SetContentTitle(title);
                builder2.SetSmallIcon(Resource.Drawable.ic_notification);
                builder2.SetContentText(description);
                builder2.SetWhen(time);

                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                notificationManager.Notify((int)iID, builder2.Build());

                string sEvents = Cymetra.Settings.GetString("events", "");

                if (!string.IsNullOrEmpty(sEvents))
                {
                    string[] sarEvents = sEvents.Split(',');

                    // Example: "3,7,,9" with id 7 becomes "3","","9" after this filter and "3,9"
                    // after the empty-entry filter below.
                    sarEvents = (from val in sarEvents
                                 where !val.Equals(iID.ToString())
                                 select val).ToArray();

                    sEvents = string.Join(",", (from val in sarEvents
                                                where val.Length > 0
                                                select val).ToArray());

                    Cymetra.Settings.SetString("events", sEvents);
                }
            }
		}
	}
}
