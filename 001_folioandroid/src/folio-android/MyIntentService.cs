/*
 * Processes push-messaging broadcasts in a background service kept running under a shared partial
 * wake lock. Receivers call RunIntentInService, which acquires the lock and starts this service.
 * OnHandleIntent then dispatches registration and message intents and releases the lock once per
 * intent. A registration stores the device token and passes it to the GCM helper. A message goes
 * to the GCM helper when the app is visible; otherwise it becomes a system notification built
 * here, with an optional launcher badge broadcast.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Gms.Gcm;
using Android.Preferences;
using System;
using Cymetra;

namespace folio_android
{
    [Service]
    public class MyIntentService : IntentService
    {
        /// <summary>
        /// Created lazily under LOCK by the first caller and shared by every intent; each Acquire
        /// in RunIntentInService is paired with one Release in OnHandleIntent.
        /// </summary>
        static PowerManager.WakeLock sWakeLock;
        static object LOCK = new object();

        /// <summary>
        /// Runs in the receiver's context, so the lock is taken before the service starts and keeps
        /// the device awake until OnHandleIntent finishes.
        /// </summary>
        public static void RunIntentInService(Context context, Intent intent)
        {
            lock (LOCK)
            {
                if (sWakeLock == null)
                {
                    // This is called from BroadcastReceiver, there is no init.
                    sWakeLock = PowerManager.FromContext(context).NewWakeLock(WakeLockFlags.Partial, "My WakeLock Tag");
                }
            }

            if (sWakeLock != null)
                sWakeLock.Acquire();

            // Retargets the received broadcast intent at this service, keeping its action and
            // extras for OnHandleIntent.
            intent.SetClass(context, typeof(MyIntentService));

            // From API 26 the service is started in the foreground, and OnCreate then calls
            // StartForeground as that mode requires.
            if ((int)Build.VERSION.SdkInt >= 26)
                context.StartForegroundService(intent);
            else
                context.StartService(intent);
        }

        /// <summary>
        /// Intents with a null or unrecognised action are ignored, but the finally block still
        /// releases the wake lock.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                Context context = ApplicationContext;
                if (intent != null)
                {
                    string action = intent.Action;

                    if (!string.IsNullOrEmpty(action))
                    {
                        // Check the action set in the intent.
                        // Options are: "com.google.android.c2dm.intent.REGISTRATION" and "com.google.android.c2dm.intent.RECEIVE"
                        if (action.Equals("com.google.android.c2dm.intent.REGISTRATION"))
                            HandleRegistration(context, intent);
                        else if (action.Equals("com.google.android.c2dm.intent.RECEIVE"))
                            HandleMessage(context, intent);
                    }
                }
            }
            finally
            {
                // Release the power lock, so phone can get back to sleep.
                // The lock is reference counted by default, so multiple 
                // messages are ok.
                lock (LOCK)
                {
                    //Sanity check for null as this is a WakeLock
                    try
                    {
                        // Release errors, such as releasing more often than acquired, are
                        // swallowed so cleanup does not throw out of OnHandleIntent.
                        if (sWakeLock != null)
                            sWakeLock.Release();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void HandleMessage(Context context, Intent intent)
        {
            // The Application context is cast to MyApp; its ActivityVisible flag decides whether
            // the GCM helper or a system notification handles the message.
            folio_android.MyApp oApp = (folio_android.MyApp)Android.App.Application.Context;

            if(oApp.ActivityVisible)
                oApp.m_gcmUtility.HandleGCMMessage(intent, true);
            else
            {
                // Extract the payload from the message
                string sAlert = intent.GetStringExtra("alert");
                string sMessage = intent.GetStringExtra("message");
                string sMessageID = intent.GetStringExtra("u");
                string sBadge = intent.GetStringExtra("badge");

                // A message with no alert text produces no notification at all.
                if (!string.IsNullOrEmpty(sAlert))
                {
                    Android.Util.Log.Debug("Norralor", "sAlert is not null or empty, calling SetNotificationItem()");
                    SetNotificationItem(false, context, sAlert, sMessage, sMessageID, sBadge);
                }
            }
        }

        private void SetNotificationItem(bool bIsRunning, Context context, string sAlert, string sMessage, string sMessageID, string sBadge)
        {
            Intent activityIntent = new Intent(context, typeof(folio_android.Activities.Main));

            if (activityIntent == null)
                return;

            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            var prefEditor = prefs.Edit();

            // The only caller passes false, so this branch runs each time; quotes are escaped with
            // a backslash, e.g. say "hi" is stored as say \"hi\".
            if (!bIsRunning)
            {
                // cache this notification in preferences in case they open the app normally
                if (!string.IsNullOrEmpty(sAlert))
                    prefEditor.PutString("alert", sAlert.Replace("\"", @"\"""));

                if (!string.IsNullOrEmpty(sMessage))
                    prefEditor.PutString("message", sMessage.Replace("\"", @"\"""));

                if (!string.IsNullOrEmpty(sMessageID))
                    prefEditor.PutString("u", sMessageID);

                if (!string.IsNullOrEmpty(sBadge))
                    prefEditor.PutString("badge", sBadge);

                prefEditor.Commit();
            }

            // The alert is always added, but the other extras only when non-empty, so the Main
            // activity must treat them as optional.
            activityIntent.PutExtra("alert", sAlert);

            if (!string.IsNullOrEmpty(sMessage))
                activityIntent.PutExtra("message", sMessage);

            if (!string.IsNullOrEmpty(sMessageID))
                activityIntent.PutExtra("u", sMessageID);

            if (!string.IsNullOrEmpty(sBadge))
                activityIntent.PutExtra("badge", sBadge);

            // A running counter stored in preferences gives each notification a fresh number,
            // starting at 1001, then 1002. It serves as both the request code and the notification
            // id, so earlier notifications stay visible and keep their own extras.
            int iIntentCount = prefs.GetInt("intentcount", 1000);
            iIntentCount += 1;

            prefEditor.PutInt("intentcount", iIntentCount);
            prefEditor.Commit();

            PendingIntent contentIntent = PendingIntent.GetActivity(context, iIntentCount, activityIntent, PendingIntentFlags.Immutable);

            if (contentIntent == null)
                return;

            System.IO.Stream stream = null;

            try
            {
                // The notification title is the app-name option, read from the bundled Config.xml
                // by plain text search rather than an XML parser.
                stream = context.Assets.Open("Config.xml");

                using (System.IO.StreamReader oReader = new System.IO.StreamReader(stream))
                {
                    var sXml = oReader.ReadToEnd();

                    if (!string.IsNullOrEmpty(sXml))
                    {
                        int iStart = sXml.IndexOf("<option key=\"app-name\">");

                        if (iStart > -1)
                        {
                            // 23 is the length of the opening tag searched for above, so iStart
                            // now points at the first character of the name.
                            iStart = iStart + 23;

                            int iEnd = sXml.IndexOf("</option>", iStart);

                            // An empty name makes iEnd equal iStart, and a missing closing tag
                            // gives -1; in both cases no notification is posted.
                            if (iEnd > iStart)
                            {
                                var sMsg = sXml.Substring(iStart, iEnd - iStart);
                                // Only the &amp; entity is decoded; other XML escapes stay as
                                // written.
                                sMsg = sMsg.Replace("&amp;", "&");

                                int iBadge = 0;

                                // A badge that is absent or not a number leaves iBadge at 0.
                                if (!string.IsNullOrEmpty(sBadge))
                                    int.TryParse(sBadge, out iBadge);

                                Android.Graphics.Bitmap bmpLogo = Android.Graphics.BitmapFactory.DecodeResource(base.Resources, Resource.Drawable.ic_notification);

                                Notification.Builder builder = new Notification.Builder(this)
                                    .SetAutoCancel(true)
                                    .SetContentIntent(contentIntent)
                                    .SetContentTitle(sMsg)
                                    .SetContentText(sMessage)
                                    .SetNumber(iBadge)
                                    .SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(base.Resources, Resource.Drawable.ic_notification));

                                // Public visibility lets the notification content show on the lock
                                // screen from API 21.
                                if ((int)Build.VERSION.SdkInt >= 21)
                                    builder.SetVisibility(NotificationVisibility.Public);

                                // From API 26 a channel id is required; this uses "notifications",
                                // the same channel as the foreground notification in OnCreate.
                                if ((int)Build.VERSION.SdkInt >= 26)
                                {
                                    builder.SetChannelId("notifications");
                                    builder.SetSmallIcon(Resource.Drawable.icon);
                                }
                                else
                                    builder.SetSmallIcon(Resource.Drawable.ic_notification);

                                NotificationManager notificationManager = GetSystemService(NotificationService) as NotificationManager;
                                notificationManager.Notify(iIntentCount, builder.Build());

                                // The badge broadcast is sent only when some receiver on the
                                // device handles the badge-count action.
                                if (IsBadgeSupported(context))
                                    SetBadge(context, iBadge);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Disposing the reader also closes the stream; this close covers the case where
                // opening succeeded but the reader was never created.
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// True when at least one installed broadcast receiver answers the badge-count action.
        /// </summary>
        public static bool IsBadgeSupported(Context context)
        {
            Intent intent = new Intent("android.intent.action.BADGE_COUNT_UPDATE");
            var list = context.PackageManager.QueryBroadcastReceivers(intent, 0);
            return ((list != null) && (list.Count > 0));
        }

        /// <summary>
        /// Sends the package name and launcher activity class with the count; any exception, such
        /// as having no launch intent, is swallowed and the badge stays unchanged.
        /// </summary>
        public static void SetBadge(Context context, int badgeNumber)
        {
            try
            {
                Intent intent = new Intent("android.intent.action.BADGE_COUNT_UPDATE");
                intent.PutExtra("badge_count_package_name", context.PackageName);
                intent.PutExtra("badge_count_class_name", context.PackageManager.GetLaunchIntentForPackage(context.PackageName).Component.ClassName);
                intent.PutExtra("badge_count", badgeNumber);
                context.SendBroadcast(intent);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// A non-empty registration_id is saved twice: under the app name with spaces turned into
        /// underscores plus "_gcm_id" (e.g. "My App" becomes My_App_gcm_id), and as the DeviceToken
        /// setting.
        /// </summary>
        void HandleRegistration(Context context, Intent intent)
        {
            var extras = intent.Extras;
            var registration_id = intent.GetStringExtra("registration_id");

            if (registration_id != null)
            {
                if (registration_id.Length > 0)
                {
                    var prefEditor = context.GetSharedPreferences(this.PackageName, FileCreationMode.Private).Edit();
                    prefEditor.PutString(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", "").Replace(" ", "_") + "_gcm_id", registration_id);
                    prefEditor.Commit();
                    Settings.SetString("DeviceToken", registration_id);
                    folio_android.MyApp oApp = (folio_android.MyApp)Android.App.Application.Context;
                    // The GCM helper is told only once the main activity exists; before that, the
                    // token is kept only in the stored settings.
                    if (oApp.m_MainActivity != null)
                    {
                        ((folio_android.MyApp)Application).m_gcmUtility.HandleGCMRegistered(registration_id);
                    }
                }
            }
            else
            {
                // With no registration_id, only the error extra is logged; an empty id is ignored
                // entirely.
                string error = intent.GetStringExtra("error");
                // Registration failed
                if (!string.IsNullOrEmpty(error))
                {
                    Android.Util.Log.Debug("Vanity", "GCM Registration error: " + error);
                }
            }
        }

        /// <summary>
        /// Sticky asks the system to recreate the service if it is killed.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            base.OnStartCommand(intent, flags, startId);
            return StartCommandResult.Sticky;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Pairs with StartForegroundService in RunIntentInService: on API 26 and later the
            // service enters the foreground right after creation, with an empty notification on
            // the "notifications" channel under id 1.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                Notification notification = new Notification.Builder(this, "notifications")
                                                            .Build();

                this.StartForeground(1, notification);
            }
        }
    }
}
