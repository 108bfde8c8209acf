using System;
using System.Linq;
using Android.Content;
using Android.Preferences;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using folio_android.Activities;
using folio_android.Controls;

namespace folio_android.GCM
{
	/// <summary>
	/// Registration with GCM and the notification service, and the push messages it delivers
	/// </summary>
	public class GCMUtility
	{
		MyApp m_app;

		public GCMUtility(MyApp app)
		{
			m_app = app;
		}

		// MyIntentService keeps the registration id GCM handed out under this key
		string RegistrationKey
		{
			// Spaces in the app name become underscores, so "My App" gives the key
			// "My_App_gcm_id".
			get { return AppManager.Config.Options.GetAsString("app-name", "").Replace(" ", "_") + "_gcm_id"; }
		}

		public bool IsGCMRegistered()
		{
			// An id is stored only once registration succeeds, so an empty default means not
			// registered.
			return !string.IsNullOrEmpty(m_app.GetSharedPreferences(m_app.PackageName, FileCreationMode.Private).GetString(RegistrationKey, ""));
		}

		public void RegisterGCM(string sSenderID)
		{
			// GCM answers with com.google.android.c2dm.intent.REGISTRATION: MyGCMBroadcastReceiver -> MyIntentService -> HandleGCMRegistered
			Intent intent = new Intent("com.google.android.c2dm.intent.REGISTER");
			intent.SetPackage("com.google.android.gms");
			intent.PutExtra("app", Android.App.PendingIntent.GetBroadcast(m_app, 0, new Intent(), Android.App.PendingIntentFlags.Immutable));
			intent.PutExtra("sender", sSenderID);
			m_app.StartService(intent);
		}

		public void HandleGCMRegistered(string sRegistrationID)
		{
			Norralor.Services.Factory.CreateNotificationService().RegisterDevice(sRegistrationID, (bOK) =>
			{
				if (bOK)
				{
					// The token is saved only when the notification service accepted the device;
					// on failure nothing is stored.
					Cymetra.Settings.SetString("gcmtoken", sRegistrationID);
				}
			});
		}

		/// <summary>
		/// A push message: received while a screen shows (bIsRunning), or the one that opened Main
		/// (its intent, or the one MyIntentService cached when the app was opened normally)
		/// </summary>
		public void HandleGCMMessage(Intent intent, bool bIsRunning)
		{
			if (intent == null)
			{
				return;
			}

			string sAlert = intent.GetStringExtra("alert");
			string sMessage = intent.GetStringExtra("message");
			string sMessageID = intent.GetStringExtra("u");

			if (!bIsRunning)
			{
				var prefs = PreferenceManager.GetDefaultSharedPreferences(m_app);

				if (string.IsNullOrEmpty(sAlert))
				{
					// The cached values hold quotes escaped as \", which are turned back into
					// plain quotes here.
					sAlert = prefs.GetString("alert", "").Replace("\\\"", "\"");
					sMessage = prefs.GetString("message", "").Replace("\\\"", "\"");
					sMessageID = prefs.GetString("u", "");
				}

				if (string.IsNullOrEmpty(sAlert))
				{
					return;
				}

				// handled once: Main passes the same intent on every resume
				var prefEditor = prefs.Edit();
				prefEditor.PutString("alert", "");
				prefEditor.PutString("message", "");
				prefEditor.PutString("u", "");
				prefEditor.Commit();
				// The intent's alert is cleared too, so a later resume finds both sources empty
				// and returns early.
				intent.PutExtra("alert", "");
			}
			else if (string.IsNullOrEmpty(sAlert))
			{
				return;
			}

			Norralor.Logging.LogAction(Norralor.LoggingActionEnum.NotificationView, sMessageID);

			// the new message counts in the unread badge
			Norralor.Globals.GetNotifications();

			NotificationData nd = new NotificationData();
			// A message without its own text shows the alert instead.
			nd.Message = string.IsNullOrEmpty(sMessage) ? sAlert : sMessage;
			nd.MessageID = sMessageID;

			// a message points at a module (folio://modules/<id or type>) or a page (http/https) by a link in its text
			// (or by the Url of the notification it was sent for)
			string sLink = (nd.Message + " " + sAlert).Split(' ', '\n').FirstOrDefault(s => s.StartsWith("folio://") || s.StartsWith("http://") || s.StartsWith("https://"));
			if (sLink != null)
			{
				nd.Message = nd.Message.Replace(sLink, "").Trim();
				// When the message held only the link, the alert text without the link is used
				// instead.
				if (nd.Message.Length == 0)
				{
					nd.Message = sAlert.Replace(sLink, "").Trim();
				}
			}
			else if (Norralor.Globals.Notifications != null)
			{
				sLink = Norralor.Globals.Notifications.Where(n => n.Id == sMessageID && !string.IsNullOrEmpty(n.Url)).Select(n => n.Url).FirstOrDefault();
			}

			if (sLink != null)
			{

				if (sLink.StartsWith("folio://"))
				{
					string[] arr = sLink.Substring(8).Split('/');
					if (arr.Length > 1 && arr[0].Equals("modules"))
					{
						string sModuleId = arr[1].ToLower();
						// Any id starting with "location" opens the one locations module.
						if (sModuleId.StartsWith("location"))
						{
							sModuleId = "va-locations1";
						}

						// The match is tried on module id first, then on module type; it may stay
						// null.
						nd.Module = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Id.Equals(sModuleId));
						if (nd.Module == null)
						{
							nd.Module = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Type.Equals(sModuleId));
						}
					}
				}
				else
				{
					nd.WebIntent = IntBrowser.CreateIntent(m_app, sLink);
				}
			}

			if (bIsRunning)
			{
				// the screen in front shows it (BaseActivity, BaseModuleViewController)
				if (m_app.NotificationReceived != null)
				{
					m_app.NotificationReceived(this, nd);
				}
				return;
			}

			// Without a Main activity the message is dropped, and its cached copy is already
			// cleared.
			Main main = m_app.m_MainActivity;
			if (main == null)
			{
				return;
			}

			if (nd.WebIntent != null)
			{
				main.StartActivityWithURL(nd.WebIntent);
			}
			else
			{
				main.DisplayModule(nd.Message, nd.Module, nd.MessageID);
			}
		}
	}
}
