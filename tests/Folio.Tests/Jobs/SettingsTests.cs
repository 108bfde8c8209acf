/*
 * Covers Settings, the Notifications list, push messages, a scheduled event and the logging
 * database, each test starting from AtMainOptedIn. That helper accepts the push opt-in, closes the
 * welcome dialog and then polls the device log until the notification count is set to 2, so the
 * server's two notifications are present before a test reads them. Tests pick drawer rows by index
 * (15 for Notifications, 17 for Settings, 3 for a logged action), so a change in the drawer's
 * order changes which screen opens. Some checks read files straight from the device's data folder.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace Folio.Tests.Jobs
{
	public class SettingsTests
	{
		// Main with the notification opt-in accepted (GCM registration), the welcome dialog closed and the server's two notifications read.
		internal static AppRun AtMainOptedIn()
		{
			var app = AppRun.AtMain();
			app.WaitFor("[Ok!]");
			app.Do("dialog Ok!");
			app.Do("tap btnOK");
			// The log is polled rather than the screen, because this call shows up only in
			// logcat.txt.
			app.WaitForLog("Calling setNotificationNumber(2)");
			return app;
		}

		[Fact]
		public void Settings_from_the_drawer_show_the_location_and_versions_toggle_the_update_delay_and_send_diagnostics()
		{
			var app = AtMainOptedIn();
			app.Do("tap imageButton1");
			app.Do("item lvMenu 17");

			Assert.Contains("textCurrentModel TextView \"Currently Main Street\"", app.Screen);
			Assert.Contains("textAppVersion TextView \"Version: 1.0.0\"", app.Screen);
			// A single tap on the update delay sets the check to every minute, as the toast says.
			Assert.Contains("toast \"Update check will occur every 1 minute\"", app.Do("tap btnUpdateDelay"));
			var mail = app.Do("tap Send Diagnostic Information");
			Assert.Contains("EMAIL=[support@company.example]", mail);
			Assert.Contains("Token: APA91b", mail);
			Assert.Contains("folio-menu: 1.0.0", mail);
		}

		[Fact]
		public void Notifications_list_the_servers_messages_and_opening_one_acknowledges_it_and_shows_its_link()
		{
			var app = AtMainOptedIn();
			app.Do("tap imageButton1");
			app.Do("item lvMenu 15");
			app.WaitFor("\"Holiday hours\"");
			// New marks an unread notification, and opening it acknowledges it on the server.
			Assert.Contains("tvSeenDate TextView \"New\"", app.Screen);

			Assert.Contains("webView1 WebView http://www.folio.example/holidays", app.Do("item lvNotifications 0"));
			app.Do("back");
			app.Do("tap imageButton1");
			app.Do("item lvMenu 15");
			// Only the Holiday hours row is checked, since another row may still read New.
			var row = System.Array.Find(app.WaitFor("\"Holiday hours\"").Split('\n'), l => l.Contains("\"Holiday hours\""));
			Assert.DoesNotContain("\"New\"", row);
		}

		[Fact]
		public void A_push_shows_a_dialog_while_the_app_is_open_and_a_tray_notification_that_opens_its_module_when_not()
		{
			var app = AtMainOptedIn();
			app.Do("push alert=Sale message=\"Half price folio://modules/va-menu1\"");
			Assert.Contains("| Half price", app.WaitFor("buttons: [No] [Yes]"));
			app.Do("dialog No");

			// leave the app (the help screens first), then a push goes to the tray
			for (int i = 0; i < 10 && app.Screen.Contains("helpoverlay RelativeLayout"); i++)
				app.Do("tap helpoverlay");
			Assert.Contains("(no activity", app.Do("back"));
			// With no activity open, the same kind of push goes to the tray as notification 0.
			// Opening it shows its dialog, and Yes opens the menu module named in the message.
			Assert.Contains("notification [0] \"Folio Cafe\" Coffee", app.Do("push alert=Later message=\"Coffee folio://modules/va-menu1\" u=9"));
			Assert.Contains("| Coffee", app.Do("open 0"));
			Assert.Contains("== MenusActivity", app.Do("dialog Yes"));

			// the device registered with GCM; the vendor's https registration host is out of reach, so no gcmtoken is kept
			var prefs = File.ReadAllText(Path.Combine(app.DataDirectory, "shared_prefs/folio_android.folio_android_preferences.xml"));
			Assert.Contains("\"DeviceToken\">APA91b", prefs);
			Assert.DoesNotContain("gcmtoken", prefs);
		}

		[Fact]
		public void A_scheduled_event_from_the_server_fires_as_a_notification_that_opens_Main()
		{
			var app = AtMainOptedIn();
			// Waits until the scheduled event's bundle shows, so that fire all has an alarm to
			// deliver.
			app.WaitFor("Bundle[{title=Live Jazz");

			// The fired event becomes tray notification 0. Opening it lands on Main with no dialog
			// repeating the event text.
			Assert.Contains("notification [0] \"Live Jazz\" Jazz trio on the patio", app.Do("fire all"));
			var screen = app.Do("open 0");
			Assert.Contains("== Main", screen);
			Assert.DoesNotContain("\"Live Jazz\" Jazz trio", screen);
		}

		[Fact]
		public void Logged_actions_go_into_the_logging_database_which_is_zipped_and_uploaded()
		{
			var app = AtMainOptedIn();
			var docs = Path.Combine(app.DataDirectory, "Documents");
			// The logging database already exists once Main is reached.
			Assert.True(File.Exists(Path.Combine(docs, "dtoLogging.db")));

			// This sleep on the test thread lets time pass before the next logged action, and
			// after that action the zip must exist.
			Thread.Sleep(10000);
			app.Do("tap imageButton1");
			app.Do("item lvMenu 3");
			Assert.True(File.Exists(Path.Combine(docs, "dtoLogging.db.zip")));
			// Polls for up to 60 × 0.5 s = 30 s for the zip to go away, which marks a finished
			// upload.
			for (int i = 0; i < 60 && File.Exists(Path.Combine(docs, "dtoLogging.db.zip")); i++)
				app.Do("wait 0.5");
			Assert.False(File.Exists(Path.Combine(docs, "dtoLogging.db.zip")), "the upload of the zipped log never succeeded");

			// the next action starts a new database, which takes the device's push token
			app.Do("back");
			app.Do("tap imageButton1");
			app.Do("item lvMenu 3");
			Assert.DoesNotContain("Error saving logging event", app.Log());
		}
	}
}
