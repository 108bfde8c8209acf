/*
 * Maps the base controller's start-up stages onto status text and a percentage on the splash
 * screen, and reports errors in an alert that ends the process when they are fatal. Status updates
 * are dropped while SplashActivity.Current is null.
 */
using Cymetra;
using folio_android.Activities;

namespace folio_android
{
	/// <summary>
	/// The start-up steps of Cyvetix.Folio, shown on the splash screen
	/// </summary>
	internal class StartupController : Cyvetix.Folio.Controllers.StartupController
	{
		protected override void OnBeginLoadShell()
		{
			ShowStatus("Checking for updates...", 0);
		}

		protected override void OnBeginUpdateShell()
		{
			ShowStatus("Downloading content...", 0);
		}

		protected override void OnBeginLoadContent()
		{
			ShowStatus("Loading content...", 100);
		}

		protected override void OnError(string title, string description, bool fatal)
		{
			// Posts the alert to the main thread, where Android dialogs must be shown.
			Threading.InvokeOnMainThread(() =>
			{
				MessageBox.Alert(title, description, (i) =>
				{
					// A fatal error kills this app's process only after the user dismisses the
					// alert.
					if (fatal)
						Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
				});
			});
		}

		void ShowStatus(string sText, int iPercent)
		{
			// With no splash screen showing, the status is ignored.
			if (SplashActivity.Current != null)
				SplashActivity.Current.UpdateStatus(sText, iPercent);
		}
	}
}
