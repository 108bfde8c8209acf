using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Java.Lang;
using MData;
using Cyvetix.Folio;
using Cyvetix.Folio.Stores;
using Cymetra.And;
using Cymetra.And.Controls;
using Cymetra.And.Viewer;
using Cymetra.And.Packaging;
using Cymetra.Network;
using Android.Runtime;
using System.IO;
using Cyvetix.Folio.Api;
using folio_android;
using folio_android.Controls;
using Cyvetix.Folio.Models;

using Norralor.And;
using Norralor.Models;

namespace folio_android.Activities
{
	public class PunchcardWebViewClient : WebViewClient
	{
		Android.App.Activity m_activity;
		/// <summary>
		/// Card whose data is pushed into the page; when null, OnPageFinished does nothing beyond
		/// the base call.
		/// </summary>
		Punchcard m_card;

		public PunchcardWebViewClient(Android.App.Activity activity, Punchcard card)
		{
			m_activity = activity;
			m_card = card;
		}

		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			base.ShouldOverrideUrlLoading(view, url);

			if (url.Contains("folio://"))
			{
				string sAddress = url;

				if (sAddress.StartsWith("newtab:"))
					sAddress = sAddress.Substring(7);

				string[] asTokens = sAddress.Substring(8).Split('/');

				if (asTokens.Length > 1 && asTokens[0].Equals("modules"))
				{
					string sModuleId = asTokens[1];

					// Any module id starting with 'location' is redirected to the single fixed
					// locations module id.
					if (sModuleId.StartsWith("location"))
						sModuleId = "va-locations1";

					// Looks up by Id first, then falls back to matching the token against module
					// Type; if neither matches, the link is swallowed and nothing opens.
					Module module = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Id.Equals(sModuleId));

					if (module == null)
					{
						module = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Type.Equals(sModuleId));
					}

					if (module != null)
						WidgetAndMenuCreator.StartModule(m_activity, module);
				}

				return true;
			}

			// Links rewritten by the script in OnPageFinished arrive here; the prefix is stripped
			// and the real URL goes to an ACTION_VIEW intent, so the system picks the app that
			// opens it.
			if (url.StartsWith("newtab:"))
			{
				string sAddress = url.Substring(7);

				var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(sAddress));
				m_activity.StartActivity(intent);
				return true;
			}

			// Any other URL opens in the in-app browser rather than in this card view.
			IntBrowser.CreateInternalBrowser(m_activity, url);
			return true;

		}
		public override void OnPageFinished(WebView view, string url)
		{
			base.OnPageFinished(view, url);

			if (m_card == null)
				return;

			// Record punch count on page load
			m_card.Options.Set("punches", m_card.LastPunchCount.ToString());

			// Only open or redeemable cards get initCard and link rewriting; the punch count above
			// is stored for every card first, so Options already includes it when serialized here.
			if (m_card.IsOpen || m_card.IsRedeemable)
			{
				// Send HTML parameters
				string sMetadataJS = string.Format("initCard(\"{0}\",\"{1}\");",
					m_card.Metadata.ToJSON(Norralor.Resources.ColorCaption).Replace("\"", "\\\""),
					m_card.Options.ToJSON(Norralor.Resources.ColorCaption).Replace("\"", "\\\""));

				// Both JSON strings sit inside double-quoted JavaScript arguments, which is why
				// their quotes were escaped; unescaped quotes would end the string early and break
				// the call.
				view.LoadUrl("javascript:" + sMetadataJS);

				// Every anchor with target _blank is switched to open in place and its href gets a
				// 'newtab:' prefix, so a tap reaches the newtab branch of ShouldOverrideUrlLoading
				// and opens externally.
				string js = "javascript: var allLinks = document.getElementsByTagName('a'); if (allLinks) {var i;for (i=0; i<allLinks.length; i++) {var link = allLinks[i];var target = link.getAttribute('target'); if (target && target == '_blank') {link.setAttribute('target','_self');link.href = 'newtab:'+link.href;}}}";
    			// EvaluateJavascript exists from API level 19; older versions run the same script
    			// by loading it as a javascript: URL.
    			if ((int)Build.VERSION.SdkInt >= 19)
    			{
					view.EvaluateJavascript(js, null);
				}
				else
				{
					view.LoadUrl(js);
				}
			}
		}

		/// <summary>
		/// Cancelling the handler stops loading any page whose certificate check fails; no message
		/// is shown to the user.
		/// </summary>
		public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
		{
			handler.Cancel();
		}
	}

	/// <summary>
	/// Row 0 is styled as a gray prompt and rows 1 to 3 as blue choices; item ids equal positions,
	/// so a tap handler can act on the position directly.
	/// </summary>
	public class PunchcardMenuAdapter : BaseAdapter<string>
	{
		Android.App.Activity m_context;
		string[] m_items =
		{
			"~How would you like to punch this card?",
			"Enter PIN",
			"Scan Code",
			"Cancel"
		};

		public PunchcardMenuAdapter(Android.App.Activity context)
		{
			m_context = context;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override int Count
		{
			get
			{
				return m_items.Length;
			}
		}

		public override string this[int position]
		{
			get { return m_items[position]; }
		}

		/// <summary>
		/// Reuses convertView when given and casts it to TextView, since this adapter only creates
		/// TextViews. Sizes are 16 for the prompt and 22 for choices, both scaled by the
		/// application's layout multiplier; with a multiplier of 1.5, choices get 33.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (view == null)
			{
				view = new TextView(m_context);
				((TextView)view).Gravity = Android.Views.GravityFlags.Center;
			}

			((TextView)view).Text = m_items[position];

			if (position == 0)
			{
				((TextView)view).SetTextColor(Android.Graphics.Color.Gray);
				((TextView)view).TextSize = 16 * ((MyApp)Android.App.Application.Context).m_fLayoutMultiplier;
			}
			else
			{
				((TextView)view).SetTextColor(Android.Graphics.Color.Blue);
				((TextView)view).TextSize = 22 * ((MyApp)Android.App.Application.Context).m_fLayoutMultiplier;
			}
			return view;
		}
	}

	[Activity(Label = "Settings", Theme = "@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class SettingsActivity : BaseActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			// Uses BaseActivity's overload with the settings layout, title and root view id; every
			// FindViewById below depends on that layout, so this call must come first.
			OnCreate(bundle, folio_android.Resource.Layout.settings, "Settings", Resource.Id.settings_root, false);

			RelativeLayout layout = (RelativeLayout) FindViewById(Resource.Id.settings_root);
			layout.SetBackgroundColor(Norralor.Resources.ColorBackground);

			((Button)FindViewById(Resource.Id.btnBack)).Click += (sender, e) =>
			{
				// Prevent during a check
				if (m_bCheckingForUpdate)
					return;

				// A result of 0 equals Result.Canceled; the caller gets Ok only if an email was
				// added or removed during this visit.
				if (m_bSignedIn)
					SetResult(Android.App.Result.Ok);
				else
					SetResult(0);

				Finish();
			};

			DisplayEmailInfo();

			FindViewById<Button>(Resource.Id.btnEmail).Click += EmailButton_Click;
			FindViewById<Button>(Resource.Id.btnCheckUpdate).Click += CheckUpdateButton_Click;
			FindViewById<TextView>(Resource.Id.textCurrentModel).Text = "Currently " + Norralor.Globals.Locations.Current.Title;

			string sBD = Cyvetix.Folio.AppManager.Config.Options.GetAsString("code-version");
			string sDataOverride = Cyvetix.Folio.AppManager.Config.Options.GetAsString("dataoverride");
			// Suffix for the version label: 'O' when no data override is set or it matches neither
			// known host, 'S' or 'A' when it contains one of the two service hosts; if both match,
			// 'A' wins because it is checked last.
			string sDataOverrideID = "O";

			if (!string.IsNullOrEmpty(sDataOverride))
            {
				if (sDataOverride.Contains("://stagingservices.company.example"))
					sDataOverrideID = "S";
                if (sDataOverride.Contains("://services.company.example"))
                    sDataOverrideID = "A";
            }
			

			// When code-version is set the label reads like 'App Version: 1.2-S'; otherwise the
			// template version is shown instead.
			if (!string.IsNullOrEmpty(sBD))
				FindViewById<TextView>(Resource.Id.textDataVersion).Text = "App Version: " + sBD + "-" + sDataOverrideID;
			else
				FindViewById<TextView>(Resource.Id.textDataVersion).Text = "Template Version: " + Cyvetix.Folio.AppManager.Config.Options.GetAsString("template-version");

			FindViewById<TextView>(Resource.Id.textBuildVersion).Text = "Build Version: " + Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-version");

			string s = Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-build");
			if (!string.IsNullOrEmpty(s))
			{
				if (s.Equals("dev"))
					FindViewById<TextView>(Resource.Id.textTypeVersion).Text = "Standard Build";
				else
					FindViewById<TextView>(Resource.Id.textTypeVersion).Text = "Standard Build";
			}
			else
			{
				FindViewById<TextView>(Resource.Id.textTypeVersion).Text = "Standard Build";
			}

			if (!string.IsNullOrEmpty(((MyApp)Application).m_displayName))
				FindViewById<TextView>(Resource.Id.textOriginalLayout).Text = "Layout: " + ((MyApp)Application).m_displayName;
			else
				FindViewById<TextView>(Resource.Id.textOriginalLayout).Text = "Layout: Unknown";

			// Shown as width, height and dpi, e.g. 'Screen: 1080,1920,420'.
			FindViewById<TextView>(Resource.Id.textScreen).Text = "Screen: " + ((MyApp)Application).m_metrics.WidthPixels.ToString() + "," + ((MyApp)Application).m_metrics.HeightPixels.ToString() + "," + ((MyApp)Application).m_metrics.DensityDpi.ToString();

			// The version shown belongs to the installed package whose ID equals the shell package
			// key; 'Version: 0.0' means no such package is installed. Packages_UpdatesChanged
			// repeats this lookup.
			PackageInfo package = MPackages.GetInstalledPackages(this).Where(p => p.ID == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault();

			if (package != null)
				FindViewById<TextView>(Resource.Id.textAppVersion).Text = "Version: " + package.Version;
			else
				FindViewById<TextView>(Resource.Id.textAppVersion).Text = "Version: 0.0";


			// Defaults to checked when the setting has never been stored; each click writes the
			// box's new state straight back.
			FindViewById<CheckBox>(Resource.Id.chkShowCloser).Checked = Cymetra.Settings.GetBool("showCloser", true);

			FindViewById<CheckBox>(Resource.Id.chkShowCloser).Click += (sender, e) =>
			{
				Cymetra.Settings.SetBool("showCloser", FindViewById<CheckBox>(Resource.Id.chkShowCloser).Checked);
			};

			FindViewById<Button>(Resource.Id.buttonReset).Click += (a, c) =>
			{
				// Both reset buttons silently do nothing without an internet connection.
				if (!Availability.HasInternet)
					return;
					
				FindViewById<EditText>(Resource.Id.editResetPIN).Text = "";
				FindViewById(Resource.Id.viewReset).Visibility = ViewStates.Visible;
				FindViewById<EditText>(Resource.Id.editResetPIN).RequestFocus();
			};

			FindViewById<Button>(Resource.Id.btnResetOk).Click += (a, c) =>
			{
				if (!Availability.HasInternet)
					return;

				FindViewById(Resource.Id.viewReset).Visibility = ViewStates.Gone;
				string sCode = FindViewById<EditText>(Resource.Id.editResetPIN).Text;

				// An empty PIN just closes the panel. The reset runs on a worker thread because
				// InvalidatePunchcardsAndCoupons blocks for up to 30 seconds per card.
				if (!string.IsNullOrEmpty(sCode))
				{
					Cymetra.Threading.InvokeOnWorkerThread(() => InvalidatePunchcardsAndCoupons(sCode));
				}
			};

			FindViewById<Button>(Resource.Id.buttonCopyDeviceToken).Click += (a, c) =>
			{
				string sToken = Cymetra.Settings.GetString("DeviceToken");

				if (!string.IsNullOrEmpty(sToken))
				{
					// The device token is required; the FCM token is added on a second line only
					// when one is stored, so the clipboard gets one or two lines.
					string sTokens = Cymetra.Settings.GetString("gcmtoken");

					string sTotalMessage = "Token: " + sToken;

					if (!string.IsNullOrEmpty(sTokens))
                    {
						sTotalMessage += "\r\nFCM Token: " + sTokens;

					}

					Android.Text.ClipboardManager clipboard = (Android.Text.ClipboardManager)GetSystemService(Context.ClipboardService);
					clipboard.Text = sTotalMessage;

					Android.Widget.Toast.MakeText(this, "Token was copied to the clipboard", Android.Widget.ToastLength.Short).Show();
				}
				else
				{
					Android.Widget.Toast.MakeText(this, "There is no token available", Android.Widget.ToastLength.Short).Show();
				}
			};

			FindViewById<Button>(Resource.Id.btnUpdateDelay).Click += (a, c) =>
			{
				// Toggles the check interval between 1 and 5 minutes. An unset value reads as 5,
				// so the first tap gives 1; a stored 1 becomes 5, and any other stored value, 5 or
				// otherwise, becomes 1.
				int iDelay = Cymetra.Settings.GetInt("UpdateDelay", 5);

				if (iDelay == 1)
					iDelay = 5;
				else
					iDelay = 1;

				Cymetra.Settings.SetInt("UpdateDelay", iDelay);

				Android.Widget.Toast.MakeText(this, "Update check will occur every " + iDelay + " minute" + (iDelay == 1 ? "" : "s"), Android.Widget.ToastLength.Short).Show();
			};

			// Shows the stored last-update text verbatim, or 'No Updates' when none is stored;
			// Packages_UpdatesChanged refreshes the same label.
			string sLastCheck = Cymetra.Settings.GetString("LastUpdateDate");

			if (string.IsNullOrEmpty(sLastCheck))
				FindViewById<TextView>(Resource.Id.txtLastModified).Text = "No Updates";
			else
				FindViewById<TextView>(Resource.Id.txtLastModified).Text = sLastCheck;

			var button2 = new Android.Widget.Button(this);
			// 32 dp and 60 dp converted to pixels for the current density; at density 2.0 the
			// button is 64 px tall and 120 px narrower than the screen.
			int dpValue = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 32, this.ApplicationContext.Resources.DisplayMetrics);
			int dpValue2 = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 60, this.ApplicationContext.Resources.DisplayMetrics);

			var lpView2 = new Android.Widget.RelativeLayout.LayoutParams(this.ApplicationContext.Resources.DisplayMetrics.WidthPixels - dpValue2, dpValue);
			lpView2.AddRule(LayoutRules.AlignParentBottom);
			lpView2.AddRule(LayoutRules.CenterHorizontal);
			button2.LayoutParameters = lpView2;
			button2.SetBackgroundColor(Android.Graphics.Color.LightGray);
			button2.Text = "Send Diagnostic Information";
			button2.SetTextColor(Android.Graphics.Color.Black);
			button2.Id = 98;
			button2.SetAllCaps(false);
			button2.SetPadding(0, 0, 0, 0);
			button2.Click += (sender, e) =>
			{
				MPackages.SaveLogData(this, false, "Speed test");

				Intent emailIntent = new Intent(Android.Content.Intent.ActionSend);
				emailIntent.PutExtra(Intent.ExtraEmail, new[] { "support@company.example" });
				emailIntent.PutExtra(Intent.ExtraSubject, "Support Log File for Mobile App: " + Norralor.Globals.m_config.ShellPackageKey);

				// The body is debuglog.txt followed by exceptions.txt from the documents folder,
				// each under its own banner; a missing file just leaves its section empty.
				string sAllInformation = "************************************************\r\n";
				sAllInformation += "*                Diagnostic                *\r\n";
				sAllInformation += "************************************************\r\n\r\n";

				string docFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "debuglog.txt");
				if (System.IO.File.Exists(docFile))
					sAllInformation += System.IO.File.ReadAllText(docFile);

				sAllInformation += "\r\n\r\n************************************************\r\n";
				sAllInformation += "*                History                *\r\n";
				sAllInformation += "************************************************\r\n\r\n";

				docFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "exceptions.txt");
				if (System.IO.File.Exists(docFile))
					sAllInformation += System.IO.File.ReadAllText(docFile);


				emailIntent.PutExtra(Intent.ExtraText, sAllInformation);
				// The message/rfc822 type steers the chooser toward email apps.
				emailIntent.SetType("message/rfc822");
				StartActivity(emailIntent);

				// Set as soon as the send intent is started, not when a message is actually sent.
				Cymetra.Settings.SetBool("DebugLogSent", true);
			};

			FindViewById<RelativeLayout>(Resource.Id.settings_root).AddView(button2);

			// notification
			FindViewById<Button>(Resource.Id.buttonNotification).Click += SettingsActivity_Click;

			// Colors the button by current notification permission, dark green when enabled and
			// dark red with a prompt when disabled; the label is set only here in OnCreate.
			if (Android.Support.V4.App.NotificationManagerCompat.From(this).AreNotificationsEnabled())
			{
				FindViewById<Button>(Resource.Id.buttonNotification).SetBackgroundColor(Android.Graphics.Color.Rgb(0,64,0));
				FindViewById<Button>(Resource.Id.buttonNotification).Text = "Notifications are ON";
			}
			else
			{
				FindViewById<Button>(Resource.Id.buttonNotification).SetBackgroundColor(Android.Graphics.Color.Rgb(64, 0, 0));
				FindViewById<Button>(Resource.Id.buttonNotification).Text = "Notifications are OFF, tap to enable";
			}
		}

		/// <summary>
		/// When notifications are off, opens this app's details settings page so the user can
		/// enable them; if that throws, falls back to the general settings screen, and a second
		/// failure is ignored. Does nothing when notifications are already on.
		/// </summary>
		void SettingsActivity_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (!Android.Support.V4.App.NotificationManagerCompat.From(this).AreNotificationsEnabled())
				{
					Intent intent = new Intent() 
					{ 
						Action = Android.Provider.Settings.ActionApplicationDetailsSettings.ToString()
					};
					StartActivityForResult(intent, 0);
				}
			}
			catch (System.Exception)
			{ 
				try
				{
					if (!Android.Support.V4.App.NotificationManagerCompat.From(this).AreNotificationsEnabled())
					{
						StartActivityForResult(new Intent(Android.Provider.Settings.ActionSettings), 0);
					}
				}
				catch (System.Exception)
				{ 
				}
			}
		}
		/// <summary>
		/// Refreshes the version and last-update labels with the same logic OnCreate uses.
		/// </summary>
		public override void Packages_UpdatesChanged(object sender, EventArgs e)
		{
			PackageInfo package = MPackages.GetInstalledPackages(this).Where(p => p.ID == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault();

			if (package != null)
				FindViewById<TextView>(Resource.Id.textAppVersion).Text = "Version: " + package.Version;
			else
				FindViewById<TextView>(Resource.Id.textAppVersion).Text = "Version: 0.0";

			string sLastCheck = Cymetra.Settings.GetString("LastUpdateDate");

			if (string.IsNullOrEmpty(sLastCheck))
				FindViewById<TextView>(Resource.Id.txtLastModified).Text = "No Updates";
			else
				FindViewById<TextView>(Resource.Id.txtLastModified).Text = sLastCheck;

		}

		/// <summary>
		/// Returns at once when no email is stored. Every punchcard item in modules of sections
		/// with id 'va-punchcards' is invalidated one at a time, waiting up to 30 s per callback;
		/// the loop stops at the first timeout or failed result after posting an alert to the UI
		/// thread.
		/// </summary>
		public void InvalidatePunchcardsAndCoupons(string sCode)
		{
			if (!Cyvetix.Folio.AppManager.Users.CurrentUser.HasValue("email"))
				return;

			List<Module> lstModules = new List<Module>();

			// Get all the modules of the punchcard sections
			foreach (Section section in AppManager.Content.Shell.Sections.Where(o => o.Id.Equals("va-punchcards")).ToList())
			{
				lstModules.AddRange(section.Modules);
			}

			// Get the info needed to submit the punch request
			string sEmail;
			sEmail = AppManager.Users.CurrentUser.GetValue("email");

			System.Threading.AutoResetEvent stopEvent = new System.Threading.AutoResetEvent(false);
			ProcessPunchResult punchResult = null;

			foreach (Module m in lstModules)
			{
				foreach (Punchcard p in m.GetTypedItems<Punchcard>().ToList())
				{


					// Cleared before each request so the wait below only ends on this card's
					// callback.
					stopEvent.Reset();
					// The callback logs any error text, stores the result in the shared
					// punchResult, then signals the waiting loop.
					p.InvalidatePunchcard(sEmail, sCode, p.Id, (result, sError) =>
					{
						if (!string.IsNullOrEmpty(sError))
						{
							MPackages.SaveLogData(this, true, "Exception resetting punch cards: " + sError);
						}

						punchResult = result;

						stopEvent.Set();

						return;
					});

					// WaitOne returns false after 30000 ms with no signal; the remaining cards are
					// then skipped.
					if (!stopEvent.WaitOne(30000))
					{
		                RunOnUiThread(() =>
						{
	                        AlertDialog.Builder dialog = new AlertDialog.Builder(this);
	                        dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
	                        dialog.SetTitle("Reset Error");
	                        dialog.SetMessage("The attempt to reset a punchcard timed out. Check your network connection and try again.");
	                        dialog.SetPositiveButton("OK", (a, c) =>
                            {
                                return;
                            });
							dialog.Show();
						});
						return;
					}
								
					// A null result also counts as failure, and the message blames an incorrect
					// code.
					if (punchResult == null || !punchResult.Succeeded) 
					{
		                RunOnUiThread(() =>
						{
	                        AlertDialog.Builder dialog = new AlertDialog.Builder(this);
	                        dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
	                        dialog.SetTitle("Reset Error");
	                        dialog.SetMessage("An incorrect code for this merchant was specified");
	                        dialog.SetPositiveButton("OK", (a, c) =>
                            {
                                return;
                            });
							dialog.Show();
						});
						return;
					}

				}
			}
		}

		public override void OnBackPressed()
		{
			// Back first closes the reset PIN panel if it is open; otherwise it behaves like the
			// Back button, ignored during an update check and then finishing with Ok or 0.
			if (FindViewById(Resource.Id.viewReset).Visibility == ViewStates.Visible)
			{
				FindViewById(Resource.Id.viewReset).Visibility = ViewStates.Gone;
			}
			else
			{
				// Prevent during a check
				if (m_bCheckingForUpdate)
					return;

				if (m_bSignedIn)
					SetResult(Android.App.Result.Ok);
				else
					SetResult(0);

				Finish();
			}
		}
		/// <summary>
		/// True while an update check runs; it blocks leaving the screen and starting a second
		/// check.
		/// </summary>
		bool m_bCheckingForUpdate;
		/// <summary>
		/// Set after an email is added or removed; decides whether the activity returns Ok.
		/// </summary>
		bool m_bSignedIn;

		#region Settings Account

		/// <summary>
		/// Three states: an email with both loyalty flags set gives 'Change', an email otherwise
		/// gives 'Clear', and no email gives 'Add'. EmailButton_Click branches on the same email
		/// check.
		/// </summary>
		public void DisplayEmailInfo()
		{
			// Fill in the email field
			if (Cyvetix.Folio.AppManager.Users.CurrentUser.HasValue("email"))
			{
				if (((MyApp)ApplicationContext)._bIsLoyalTree && ((MyApp)ApplicationContext)._bShowLoyalTreeButtons)
				{
					string sEmail;
					sEmail = AppManager.Users.CurrentUser.GetValue("email");

					FindViewById<TextView>(Resource.Id.textEmail).Text = "Email: " + sEmail;
					FindViewById<Button>(Resource.Id.btnEmail).Text = "Change";
				}
				else
				{
					string sEmail;
					sEmail = AppManager.Users.CurrentUser.GetValue("email");

					FindViewById<TextView>(Resource.Id.textEmail).Text = "Email: " + sEmail;
					FindViewById<Button>(Resource.Id.btnEmail).Text = "Clear";
				}
			}
			else
			{
				FindViewById<TextView>(Resource.Id.textEmail).Text = "Email:";
				FindViewById<Button>(Resource.Id.btnEmail).Text = "Add";
			}
		}

		void EmailButton_Click(object sender, EventArgs e)
		{
			// If already has email address, then need to confirm they want to remove it
			if (Cyvetix.Folio.AppManager.Users.CurrentUser.HasValue("email"))
			{
				// See if an external loyalty account is used, in which case 
				// the email is changed through a module
				string sLTEmail = null;

				// The change is handed to an HTML module only when both loyalty flags are set, an
				// LTEmail value is stored and a module whose Id starts with 'va-htmllt' exists;
				// then the 'changeemail' parameter is stored and this screen closes. Otherwise it
				// falls through to the remove dialog, even when the button reads 'Change'.
				var user = Cyvetix.Folio.AppManager.Users.CurrentUser;

				if (user != null)
					sLTEmail = user.GetValue("LTEmail");

				if (((MyApp)ApplicationContext)._bIsLoyalTree && ((MyApp)ApplicationContext)._bShowLoyalTreeButtons && !string.IsNullOrEmpty(sLTEmail))
				{
					// Update the email address by loading up the html module that calls it.
					Module module = AppManager.Content.Shell.Modules.Where(o => o.Id.StartsWith("va-htmllt")).FirstOrDefault();

					if (module != null)
					{
						module.Options.Set("chooser", "yes");
						Cymetra.Settings.SetString("htmlmodparam", "changeemail");						
						WidgetAndMenuCreator.StartModule(this, module);
						Finish();
						return;
					}
				}

				var dialog = new AlertDialog.Builder(this).Create();

				dialog.SetTitle(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", ""));
				dialog.SetMessage("Remove this email address?");
				// Removal stores an empty email, saves the user through Users, redraws the labels
				// and marks the result as Ok.
				dialog.SetButton("Yes", (s, ev) =>
				{
					var currentUser = Cyvetix.Folio.AppManager.Users.CurrentUser;
					currentUser.SetValue("email", "");

					new Users().Update(currentUser);

					DisplayEmailInfo();

					m_bSignedIn = true;
				});

				dialog.SetButton2("No", (s, ev) =>
				{
				});

				dialog.Show();
			}
			else
			{
				// The first callback marks sign-in and redraws the labels; the second flips the
				// stored 'mgpush' flag on each call and shows a notice.
				new EmailDialog(this).ShowDialog("ENTER EMAIL ADDRESS", "Your email address will be\r\nused to save your settings",
					(bSuccess) => 
					{
						m_bSignedIn = true;
						DisplayEmailInfo();
					},
					(bChangePush) =>
					{
						bool bCurrentValue = Cymetra.Settings.GetBool("mgpush");	
						bCurrentValue = !bCurrentValue;
						Cymetra.Settings.SetBool("mgpush", bCurrentValue);

						var dialog = new AlertDialog.Builder(this);
						dialog.SetMessage("Registration will be sent to the alt server");
						dialog.SetPositiveButton("OK", (s, ei) =>
						{
						});
						dialog.Show();
					}
				);
			}
		}

		/// <summary>
		/// Ignores taps while a check is running. Both delegates share the captured update count:
		/// the first fills it from CheckForUpdates on a worker thread, and the second clears the
		/// busy flag and, for a nonzero count, fires the module-items-changed event on another
		/// worker thread.
		/// </summary>
		void CheckUpdateButton_Click(object sender, EventArgs e)
		{
			if (m_bCheckingForUpdate)
				return;

			m_bCheckingForUpdate = true;

			// Shows that button is pushed
			Android.Widget.Toast.MakeText(this, "Shazam!", Android.Widget.ToastLength.Short).Show();

			try
			{
				int iUpdateCount = 0;
				Cymetra.Threading.InvokeOnWorkerThread(()=> 
				{
					iUpdateCount = ((Cyvetix.Ios.PackageManager)Cyvetix.Folio.AppManager.Packages).CheckForUpdates();
				}, ()=>
				{
					m_bCheckingForUpdate = false;

					if (iUpdateCount != 0)
					{
						Cymetra.Threading.InvokeOnWorkerThread(()=>{Cyvetix.Folio.AppManager.Events.FireModuleItemsChanged();}, null);						
					}
				});
			}
			catch(System.Exception)
			{
			}
		}

		#endregion
	}
}
