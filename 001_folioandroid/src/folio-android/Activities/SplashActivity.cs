/*
 * Launcher splash screen that prepares the app and then starts Main. OnCreate loads the SQLite
 * library with a throwaway in-memory table and records the splash label as the display name. It
 * also clears the punchcard cache and, on newer Android versions, creates the notification
 * channel. It then either jumps straight to Main when Globals is already initialised or runs
 * Globals.Init. Init's progress callback drives the progress bar and label through RunOnUiThread.
 */
using System;
using System.Text;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using Norralor;
using Xamarin.Android;
using Android.Content.PM;
using Android.Util;
using Newtonsoft.Json;
using Cymetra;
using Cyvetix.Folio;
using Norralor.Services;
using Android.Content;
using NotificationManager = Android.App.NotificationManager;

namespace folio_android.Activities
{
	[Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, ScreenOrientation= ScreenOrientation.Nosensor)]
	public class SplashActivity : BaseActivity
	{
		public static SplashActivity Current;
		private ProgressBar _progressBar;
		private TextView _textView;

		protected override void OnCreate(Bundle bundle) 
		{
			base.OnCreate(bundle, Resource.Layout.Splash, null, 0, false);

			// This will dynamically load Cymetra.SQLite
			var c = new Cymetra.SQLite.SQLiteConnection(":memory:");
			c.Execute("CREATE TABLE foo(x int);");
			c.Dispose();

			Log.Debug("Vanity", "SplashActivity:OnCreate() - called");
			((MyApp) Application).m_displayName = FindViewById<TextView>(Resource.Id.labelSplash).Text;

			_progressBar = FindViewById<ProgressBar>(Resource.Id.ProgressUpdate);
			_textView = FindViewById<TextView>(Resource.Id.labelLoading);

			// A static reference to the running splash screen, so code outside this activity can
			// reach it.
			Current = this;

			new PunchcardService().ClearCache();

			Settings.SetBool("IsInstalling", false);

			// Notification channels exist only from API level 26, so older devices skip this
			// block.
			if ((int) Build.VERSION.SdkInt >= 26) {

				Log.Debug("Vanity", "SplashActivity:OnCreate() - Creating notification channel");

				// notification channel 
				var name = "Notifications";
				var description = "Notification Channel";

				var channel = new NotificationChannel("notifications", name, Android.App.NotificationImportance.Default)
				{
					Description = description
				};

				var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
				notificationManager.CreateNotificationChannel(channel);

				Log.Debug("Vanity", "SplashActivity:OnCreate() - notification channel created");
			}

			// When initialisation already ran in this process, Main opens at once, and NoHistory
			// keeps the splash off the back stack.
			if (Globals.IsInitialized)
			{
				Log.Debug("Vanity", "IsInitialized, starting activity Main");

				StartActivity(typeof(Main));
				Globals.HandleUpdates();
				return;
			}

			Settings.SetBool("IsInstalling", false);

			// The Android ID is saved in settings and handed to Globals.Init as the device
			// identifier.
			string deviceID = Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId);
			Settings.SetString("DeviceID", deviceID);

			// Init gets three callbacks: one registers the three controller types, one handles
			// updates and opens Main on completion, and one reports progress.
			Globals.Init(deviceID, ApplicationContext, config => 
				{
					config.RegisterController (typeof(AppController), UIControllerType.AppController);
					config.RegisterController (typeof(StartupController), UIControllerType.StartupController);
					config.RegisterController (typeof(ShellController), UIControllerType.ShellController);
				},
				complete => 
				{
					Globals.HandleUpdates ();
					StartActivity (typeof(Main));
				}, (iTotal, iCurrent, sFile) => {

					string str = sFile;

					// With iTotal 4 and iCurrent 2 the label reads "file (2/5)" while the bar is
					// set to 2/4*100 = 50; if either value is 0 only the file name is shown.
					if (iTotal != 0 && iCurrent != 0)
						str += " (" + iCurrent + "/" + (iTotal + 1) + ")";

					RunOnUiThread(() => {
						// Both values at -1 mean no data files were found; the alert replaces the
						// progress update, and tapping OK kills the process.
						if (iCurrent == -1 && iTotal == -1) {
							MessageBox.Alert ("WARNING!", "Unable to find data files for this app! Make sure you have a valid network connection before trying again. Tap OK to exit the app"
								, responce => {
									Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
								});
							return;
						}

						_progressBar.Progress = (int)(((float) iCurrent / (float) iTotal) * 100.0f);
						_textView.Text = str;
					});
				});
		}

        /// <summary>
        /// Can be called from any thread; the bar and label change on the UI thread, where views
        /// may be touched.
        /// </summary>
        public void UpdateStatus(string text, int percent)
        {
            RunOnUiThread(() => {
                this._progressBar.Progress = percent;
                this._textView.Text = text;
            });
        }
    }
}
