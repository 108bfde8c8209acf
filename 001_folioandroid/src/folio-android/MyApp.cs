/*
 * Holds process-wide state for the Android app: display size and metrics, the analytics tracker,
 * the GCM helper, the main activity reference and flags that receivers and services read. OnCreate
 * fills these at startup and routes unhandled exceptions to the log writer. Whenever the package
 * set changes, DoLocationCheck checks the saved location against the current location list; if it
 * is gone, it prompts through the main activity for a new choice.
 */
using System;
using Android.Runtime;
using Android.App;
using System.Linq;
using Android.Content;
using Android.Preferences;
using Android.Util;
using Android.Graphics;
using Android.Views;
using Android.OS;
using Norralor.Models;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Controllers;
using Cymetra;

namespace folio_android
{
    [Application(Icon = "@drawable/icon")]
    public class MyApp : Android.App.Application
    {
        public Display m_display;
        public DisplayMetrics m_metrics;
        /// <summary>
        /// Filled by GetRealMetrics, which measures the full display, while m_metrics holds the
        /// GetMetrics result.
        /// </summary>
        public DisplayMetrics m_realMetrics;
        /// <summary>
        /// Must be set before DoLocationCheck reaches its missing-location branch, which posts the
        /// alert through this activity's UI thread; HandleRegistration also checks it before
        /// notifying the GCM helper.
        /// </summary>
        public Activities.Main m_MainActivity;
        public bool m_MainIsActive = false;
        public folio_android.GCM.GCMUtility m_gcmUtility;
        public int ScreenWidth;
        public int ScreenHeight;
        public float m_fLayoutMultiplier = 1.0F;
        public enum LayoutType
        {
            Small = 0,
            Normal = 1,
            Large = 2,
            XLarge = 3
        }
        public LayoutType m_layoutType = LayoutType.Normal;
        public string m_displayName = "";
        public int iLastNotificationCount = 0;
        public bool _bIsLoyalTree = false;
        public bool _bShowLoyalTreeButtons = false;
        public object notificationLock = new object();

        public Com.Google.Analytics.Tracking.Android.GoogleAnalytics m_ga;
        public Com.Google.Analytics.Tracking.Android.Tracker m_tracker;

        /// <summary>
        /// A plain public delegate field rather than an event, so any holder can invoke or
        /// overwrite it.
        /// </summary>
        public EventHandler<folio_android.GCM.NotificationData> NotificationReceived;

        public MyApp(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            m_ga = Com.Google.Analytics.Tracking.Android.GoogleAnalytics.GetInstance(this);
            m_tracker = m_ga.GetTracker("UA-00000000-0");

            // Subscribed here and removed in Dispose; each unhandled exception raised through the
            // Android runtime is saved to the log with its message, inner message and stack trace.
            AndroidEnvironment.UnhandledExceptionRaiser += App_UnhandledExceptionHandler;

            Android.Views.IWindowManager windowManager = this.GetSystemService("window").JavaCast<Android.Views.IWindowManager>();
            m_display = windowManager.DefaultDisplay;

            m_metrics = new Android.Util.DisplayMetrics();
            m_realMetrics = new Android.Util.DisplayMetrics();
            m_display.GetMetrics(m_metrics);
            m_display.GetRealMetrics(m_realMetrics);

            m_gcmUtility = new folio_android.GCM.GCMUtility(this);

            // GetSize is tried first; if it throws, Display.Width and Height are used instead, so
            // both screen fields are set either way.
            try
            {
                Android.Graphics.Point p = new Android.Graphics.Point();
                m_display.GetSize(p);

                this.ScreenWidth = p.X;
                this.ScreenHeight = p.Y;
            }
            catch (Exception ex)
            {
                this.ScreenWidth = m_display.Width;
                this.ScreenHeight = m_display.Height;
            }

            // Rechecks the saved location every time the package set changes, since the location
            // list may have changed with it.
            Cyvetix.Folio.AppManager.Events.PackagesChanged += (a, c) =>
            {
                this.DoLocationCheck();
            };
        }

        public void App_UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            MData.MPackages.SaveLogData(this.ApplicationContext, true, "General exception: " + e.Exception.Message + (e.Exception.InnerException != null ? e.Exception.InnerException.Message : "") + "\r\n" + e.Exception.StackTrace);
        }

        protected override void Dispose(bool disposing)
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= App_UnhandledExceptionHandler;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Read by MyIntentService: when true, incoming push messages go to the GCM helper instead
        /// of becoming system notifications.
        /// </summary>
        public bool ActivityVisible; // checks when app is in front

        public bool NotificationsAreEnabled;

        public string DeviceID;

        public void DoLocationCheck()
        {
            // With zero or one location there is nothing to choose, so the check ends here.
            if (Norralor.Globals.Locations.All.Count > 1)
            {

                System.Console.WriteLine("BaseViewController:ViewDidAppear()...there is more than one location, keep going");


                if (Settings.GetBool("FirstLocationPicked", false))
                {
                    System.Console.WriteLine("An initial location has been selected, keep going");

                    int iSavedLocationID = Settings.GetInt("SavedLocationID", 0);

                    // Location ids are strings, so the saved int is compared as text; the default
                    // 0 matches only a location whose id is "0".
                    Norralor.Models.Location oTestSavedLocation = Norralor.Globals.Locations.All.Where(o => (o.Id).Equals(iSavedLocationID.ToString())).FirstOrDefault();

                    if (oTestSavedLocation == null)
                    {
                        m_MainActivity.RunOnUiThread(() =>
                        {
                            Cymetra.MessageBox.Alert("Location", "Your selected location is no longer available, please select another.", (action) =>
                            {
                                // The module with id "va-locations1" is preferred, then the first
                                // of type "va-locations"; if neither exists, the alert just
                                // closes.
                                Module oLocationModule = AppManager.Content.Shell.Modules.Where(o => o.Id.Equals("va-locations1")).FirstOrDefault();

                                if (oLocationModule == null)
                                    oLocationModule = AppManager.Content.Shell.Modules.Where(o => o.Type.Equals("va-locations")).FirstOrDefault();

                                if (oLocationModule != null)
                                {
                                    // Clearing FirstLocationPicked makes later checks skip
                                    // validation until a location is picked again.
                                    Settings.SetBool("FirstLocationPicked", false);
                                    Settings.SetBool("CanExitSet", true);
                                    Settings.SetBool("CanExit", false);

                                    var oViewController = ModuleViewController.CreateFromModule(this, oLocationModule);
                                    oViewController.PushActivity(true);
                                }
                            });

                        });

                        return;
                    }

                    // The saved location still exists, so it becomes current only if it differs;
                    // Current.Id must parse as an int here.
                    if (iSavedLocationID != int.Parse(Norralor.Globals.Locations.Current.Id))
                    {
                        Norralor.Globals.Locations.SetIndexByID(iSavedLocationID);
                    }
                }
            }
        }
    }
}
