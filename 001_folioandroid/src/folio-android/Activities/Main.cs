/*
 * Runs the app's home screen. OnCreate restores the saved location and wires up the drawer, the
 * scroll fade, the help tour and the notification badge callback, and it may push the location
 * picker. OnResume refreshes scheduled alarms and the notification count. With several locations
 * it may offer a closer one, then rebuilds widgets and the flyout adapter and hands the current
 * intent to the push-message handler. Menu items, flyout taps and push messages all end in
 * WidgetAndMenuCreator.StartModule or StartActivityForResult, and OnActivityResult uses the
 * request codes given there to decide what to rebuild. Shared state lives in the activity's flags,
 * in Cymetra.Settings keys such as help, FirstLocationPicked, showCloser and SchedDate, and in
 * fields of the MyApp object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.Widget;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;
using folio_android.Adapters;
using folio_android.Controls;
using folio_android.Utility;
using Cyvetix.Folio;
using Cymetra;
using Newtonsoft.Json;
using Norralor;
using Norralor.Data;
using Norralor.Services;
using Cymetra.Caching;
using MData;
using Cyvetix.Folio.Api;
using folio_android;
using Cyvetix.Ios;
using Cymetra.And.Packaging;

namespace folio_android.Activities
{
	[Activity (Label = "Main", 
		Theme = "@style/Theme.Splash",
		ScreenOrientation = ScreenOrientation.Portrait)]			
	public class Main : BaseActivity, ISectionController
	{
		/// <summary>
		/// Set when the location picker or the closer-location dialog is shown. While it is true,
		/// OnResume skips the GPS comparison and only rebuilds the flyout and widgets.
		/// </summary>
		bool m_bLocationPopupDisplayed = false;
		/// <summary>
		/// Set on the first OnResume that reaches the closer-location branch, so the GPS distance
		/// check runs at most once per activity instance.
		/// </summary>
		bool m_bCloserLocationWarningDisplayed = false;

		/// <summary>
		/// Guards DisplayModule so only one push-message dialog is open at a time. Messages that
		/// arrive while a dialog is showing are not displayed.
		/// </summary>
		bool m_bDisplayingGCMMessage = false;
		
		/// <summary>
		/// Drawer that hosts the flyout menu list; it is opened, closed and queried in
		/// OnCaptionClicked, OnBackPressed and MenuItemClicked.
		/// </summary>
		DrawerLayout m_drawerLayout;
		/// <summary>
		/// Flyout list. Its adapter is replaced by a new FlyoutAdapter whenever locations or
		/// packages change, and SetNotificationIcon walks its items to find the Notifications
		/// entry.
		/// </summary>
		ListView m_drawerList;

		/// <summary>
		/// False until the first OnResume, which sets it and fetches notifications, so
		/// Norralor.Globals.GetNotifications runs once per instance.
		/// </summary>
		bool bFirstRun = false;
		/// <summary>
		/// Read before any call to setNotificationNumber in the title web view, so the script is
		/// only called once the page has loaded; this class reads the flag but never sets it.
		/// </summary>
		public bool m_bMainScreenHTMLLoaded = false;
		/// <summary>
		/// Set while a notification-permission check is in progress or its prompt has been shown;
		/// CheckNotificationSetting returns at once while it is true.
		/// </summary>
		bool bIsInNotificationCheck = false;
		
		/// <summary>
		/// Title web view, faded by the scroll listener and clicked when the scroll view is
		/// clicked.
		/// </summary>
		WebView m_title;
		
		DateTime? TimeLoaded;
		
		/// <summary>
		/// True between OnStart and OnStop.
		/// </summary>
		public bool m_bIsActive = false;
		
		protected override void OnCreate(Bundle bundle)
		{
			// The base overload receives the layout, the shell title with backslashes removed, and
			// the options menu resource.
			OnCreate(bundle, Resource.Layout.Main, AppManager.Content.Shell.Title.Replace("\\", ""), Resource.Menu.mainmenu, false);

			// Without installed content packages the rest of the setup would read shell and
			// dashboard data, so the activity stops here with only the base layout set up.
			if (MPackages.GetInstalledPackages(this).Count == 0)
            {
                return;
            }

			Android.Util.Log.Debug("TLS", "OnCreate line 82");

			ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);

			string sLocationID = "";

			try
			{
                Android.Util.Log.Debug("TLS", "Retrieving Location ID");

                // The ID is stored as an int with 0 as the default, so after ToString the string
                // is empty only when reading throws and the catch clears it.
                sLocationID = prefs.GetInt("LocationID", 0).ToString();

                Android.Util.Log.Debug("TLS", "Location ID is " + sLocationID);
            }
			catch(Exception e)
			{
                Android.Util.Log.Debug("TLS", "Exception at line 94");

                sLocationID = "";
			}

			if (!string.IsNullOrEmpty(sLocationID))
			{
                Android.Util.Log.Debug("TLS", "sLocationID is not empty");

                if (Norralor.Globals.Locations.Current != null)
				{
                    Android.Util.Log.Debug("TLS", "Globals.Locations.Current is not null");

                    // Searches All for the stored ID and passes its position, not the ID, to
                    // SetCurrentLocation. If nothing matches, the current location is left
                    // unchanged.
                    if (!sLocationID.Equals(Norralor.Globals.Locations.Current.Id))
					{
                        Android.Util.Log.Debug("TLS", "Retrieved location ID does not equal Current locationID");

                        int iIndex = 0;

						foreach (Norralor.Models.Location location in Norralor.Globals.Locations.All)
						{
							if (location.Id.Equals(sLocationID))
							{
                                Android.Util.Log.Debug("TLS", "Found location " + sLocationID + ", setting to current and quitting loop");

                                Norralor.Globals.Locations.SetCurrentLocation(iIndex, this);
								break;
							}

                            Android.Util.Log.Debug("TLS", "Moving to next location in list");

                            iIndex++;
						}
					}
				}
				else
				{
                    Android.Util.Log.Debug("TLS", "Globals.Locations.Current is null, setting to first location");

                    // With no current location yet, the first entry in the list becomes current.
                    Norralor.Globals.Locations.SetCurrentLocation(0, this);
				}
			}

            Android.Util.Log.Debug("TLS", "OnCreate line 129");

            // Resets the gcmSent flag each time the home screen is created.
            Cymetra.Settings.SetString("gcmSent", "0");

            Android.Util.Log.Debug("TLS", "OnCreate line 146");

            // Missing config means the app was not initialised, for example after the process was
            // restarted. Control goes back to the splash activity, which sets things up again, and
            // this instance finishes.
            if (AppManager.Config == null)
			{
				Norralor.Globals.IsInitialized = false;
				StartActivity(typeof(SplashActivity));
				this.Finish();
				return;
			}

            Android.Util.Log.Debug("TLS", "OnCreate line 155");

            ((MyApp)Android.App.Application.Context).m_MainActivity = this;

			m_title = FindViewById<WebView>(Resource.Id.navigation_title_webview);
			
			// Must run after the layout is inflated, because it reads the tag of linearTitle to
			// pick the layout multiplier.
			GetLayoutType();
			
			m_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);	
			m_drawerList = FindViewById<ListView>(Resource.Id.lvMenu);

			float fFlyoutWidth = Norralor.Globals.Dashboard.Metadata.GetAsFloat("flyout-width", 0.82f);
				
			RelativeLayout.LayoutParams paramsList = new RelativeLayout.LayoutParams((int)(((MyApp)(this.Application)).m_metrics.WidthPixels * fFlyoutWidth), RelativeLayout.LayoutParams.FillParent);
			
            Android.Util.Log.Debug("TLS", "OnCreate line 149");

            // Flyout taps are routed to MenuItemClicked; the adapter itself is assigned later, in
            // OnResume or in the location callbacks.
            m_drawerList.ItemClick += MenuItemClicked;

			// Path of the dashboard background image file, decoded into the overview image view;
			// decode failures are ignored and the default background stays.
			string sap = Norralor.Globals.Dashboard.Options.GetAsFile("background-image", "");
			
			if (sap!= null)
			{
				try
				{
					Bitmap bmScreen = BitmapFactory.DecodeFile(sap);
					FindViewById<ImageView>(Resource.Id.imageViewOverview).SetImageBitmap(bmScreen);
                    bmScreen.Dispose();
				}
				catch (Exception e)
				{
				}		
			}

            Android.Util.Log.Debug("TLS", "OnCreate line 164");

			#region Delete 'tablet config' cache file (.2.4.14+)
			
			// Deletes a leftover pccache.json from the personal folder if it exists; any IO error
			// is ignored.
			var file = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "pccache.json");
			
			try
			{
				if (System.IO.File.Exists(file))
					System.IO.File.Delete(file);
			}
			catch (Exception e)
			{
			}
			#endregion
			
			// When a direct-log URL is configured, an empty-body POST is sent to it
			// asynchronously; the response is not read and errors are swallowed.
			string sUrl = Factory.TLSDirectLogURL(this.ApplicationContext);
			
			if (!string.IsNullOrEmpty(sUrl))
			{
				Log.Debug("Vanity", "Main.OnCreate: Sending " + sUrl);
			
				try
				{
                    WebClient c = new WebClient ();
					c.UploadStringAsync(new Uri(sUrl), "");
				}
				catch (Exception e)
				{
				}				
			}
			else
			{
				Log.Debug("Vanity", "Main.OnCreate: No TLSDirectLog available");
			}

            Android.Util.Log.Debug("TLS", "OnCreate line 186");

            FindViewById(Resource.Id.viewScreenOverlay).SetBackgroundColor(Norralor.Resources.ColorHomeOverlay);
			// The picker is needed only when there is a choice: more than one location and
			// FirstLocationPicked still unset.
			bool bShowLocationPopup = false; // initialize
			
			if (Norralor.Globals.Locations.All.Count > 1)
			{
				if (!Cymetra.Settings.GetBool("FirstLocationPicked", false))
                {
                    bShowLocationPopup = true;
				}
            }
			else
			{
				// With zero or one location there is nothing to pick, so the flag is set right
				// away and the picker never appears on later launches.
				Cymetra.Settings.SetBool("FirstLocationPicked", true);

				prefs = PreferenceManager.GetDefaultSharedPreferences(Cymetra.App.Current);
				sLocationID = prefs.GetString("LocationID", "0") + "";

				if (string.IsNullOrEmpty(sLocationID))
                {
					Norralor.Globals.Locations.SetCurrentLocation(0, this.ApplicationContext);
				}
				bShowLocationPopup = false;
            }

            Android.Util.Log.Debug("TLS", "OnCreate line 223");

            FindViewById<LinearLayout>(Resource.Id.linearTitle).Click += OnCaptionClicked;
			FindViewById<RelativeLayout>(Resource.Id.helpoverlay).Click += HelpScreen_Click;

			if (bShowLocationPopup)
			{				
				m_bLocationPopupDisplayed = true;
				
				// Finds the locations module by its ID first, then by its type. It is pushed with
				// request code 991, which OnActivityResult handles by rebuilding widgets and the
				// flyout and then showing the help tour if it is not done.
				Module md = AppManager.Content.Shell.Modules.FirstOrDefault(o => o.Id.Equals("va-locations1"));

				if (md == null) 
                {
                    md = AppManager.Content.Shell.Modules.FirstOrDefault(o => o.Type.Equals("va-locations"));
                }

				if (md != null)
				{
					var screenDetail = ModuleViewController.CreateFromModule(this, md);
                    screenDetail.PushActivityForResult(this, 991);
				}
			}
			else
			{
                // The help overlay is shown here only when no picker is pushed. Otherwise it
                // appears after the picker returns, in OnActivityResult.
                if (!Cymetra.Settings.GetBool("help", false))
                {
                    FindViewById(Resource.Id.helpoverlay).Visibility = Android.Views.ViewStates.Visible;
                }
			}

            Android.Util.Log.Debug("TLS", "OnCreate line 244");

            // Once the tour is finished, each launch also checks whether a new-features image
            // should be shown for this app version.
            if (Cymetra.Settings.GetBool("help", false))
			{
                CheckForNewFeaturesImage();
            }
			
			FindViewById<OBScrollView>(Resource.Id.mainscrollview).ScrollListener = new Action<OBScrollView, int, int, int, int> ((OBScrollView view, int l, int t, int oldl, int oldt) =>
            {
				// Maps scroll offset to alpha: f = (1 - ScrollY/120) * 255, clamped to 0..255. For
				// example, ScrollY 60 gives 127.5, so the title text and button use alpha 127 and
				// the web view fades to 0.5; from ScrollY 120 down, all three are fully
				// transparent.
				float f = view.ScrollY / 120f;
				f = (1 - f)* 255f;

				if (f < 0)
				{
					f = 0;
				}
				if (f > 255)
				{
					f = 255;
				}

				MData.Utils.DebugOut("ScrollY=" + view.ScrollY + ", f=" + f);
				
				FindViewById<TextView>(Resource.Id.txtDashboardTitle).SetTextColor(Android.Graphics.Color.Argb((int)f, 255, 255, 255));
				FindViewById<ImageView>(Resource.Id.imageButton1).SetAlpha((int)f);
					
				f = f / 255;
				
				// A zero-length AlphaAnimation with FillAfter holds the web view at alpha f,
				// because the title is faded through an animation instead of a direct alpha
				// setting.
				AlphaAnimation animation1 = new AlphaAnimation(f, f);
		        animation1.Duration = 0;
		        animation1.FillAfter = true;
		        m_title.StartAnimation(animation1);
			});
			
			FindViewById<OBScrollView>(Resource.Id.mainscrollview).Click += delegate(object o, EventArgs e)
            {
				// Taps on the scroll view are forwarded to the title web view.
				m_title.PerformClick();
			};
            Android.Util.Log.Debug("TLS", "OnCreate line 274");

            // Global callback for new notification counts. It stores the count on the application
            // object and redraws the flyout badge.
            Norralor.Globals.NotificationIconUpdate = new Action<int>((iCount) =>
           {
               ((MyApp)this.Application).iLastNotificationCount = iCount;

               SetNotificationIcon(iCount);
           });
			
			// Shows the welcome or release-notes dialog if the shell version changed since it was
			// last acknowledged.
			DisplayReleaseNotes();
		}
		
		/// <summary>
		/// Called when the window gains focus. It asks the user to enable push notifications when
		/// either stored token is missing and the device is not registered, at most once every 21
		/// days.
		/// </summary>
		public void CheckNotificationSetting()
		{
			if (bIsInNotificationCheck)
			{
				return;
			}
			
			var sDeviceToken = Cymetra.Settings.GetString("DeviceToken", "");
			var sGCMToken = Cymetra.Settings.GetString("gcmtoken", "");

			// Both tokens present means registration already happened, so there is nothing to ask.
			if(!string.IsNullOrEmpty(sDeviceToken) && !string.IsNullOrEmpty(sGCMToken))
			{
				return;
			}
			
			bIsInNotificationCheck = true;
			
			if(!((MyApp)Application).m_gcmUtility.IsGCMRegistered())
			{
				bool bAlert = false;
				
				var sAlertDate = Cymetra.Settings.GetString("NotEnable", "");
				
				if (!string.IsNullOrEmpty(sAlertDate))
				{
					DateTime date;
					
					// A prompt date more than 21 days old, an unparseable date or no date at all
					// each allow the prompt. Example: last prompt 22 days ago gives 22 > 21, so it
					// is shown again.
					if(DateTime.TryParse(sAlertDate, out date))
					{
						TimeSpan span = DateTime.Now.Subtract(date);
						
						if (span.TotalDays > 21)
						{
							bAlert = true;
						}
					}
					else
					{
						bAlert = true;
					}
				}
				else
				{
					bAlert = true;
				}
				
				if(bAlert)
				{
					// The prompt time is saved before showing, so declining still starts the
					// 21-day wait.
					Cymetra.Settings.SetString("NotEnable", DateTime.Now.ToString());

					RunOnUiThread(() =>
                    {
						// Registration runs only when the user picks the positive button.
						// bIsInNotificationCheck stays true after the prompt, so this instance
						// does not check again.
						MessageBox.Confirm("Notifications", Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", "") + " will send you alerts special offers and promotions. Change your preference any time in the app settings", "Not Now", "Ok!", new Action<bool>((ok) =>
                        {
							if (ok)
							{
								((MyApp)this.Application).m_gcmUtility.RegisterGCM(AppManager.Config.Options.GetAsString("app-senderid", ""));
							}
						}));
					});
				}
				else
				{
					// No prompt was due, so the guard is cleared and a later focus change can
					// check again.
					bIsInNotificationCheck = false;
				}
			}
		}
		
		/// <summary>
		/// Draws the red count badge for the Notifications entry of the flyout and updates the
		/// number in the title web view. The work is posted to the main thread because the count
		/// can arrive from other threads.
		/// </summary>
		public void SetNotificationIcon(int iCount)
		{
			if(m_drawerList == null)
			{
				Log.Debug("Vanity", "Main:SetNotificationIcon() - m_drawerlist is NULL, leaving now");

                return;
			}

			Action RunOnUI = () =>
            {
				var wvTitle = FindViewById<WebView>(Resource.Id.navigation_title_webview);
				
				if (wvTitle != null)
				{
					if (m_bMainScreenHTMLLoaded)
					{
						Log.Debug("Vanity", "Calling setNotificationNumber(" + iCount + ")");
						wvTitle.LoadUrl("javascript:setNotificationNumber(" + iCount + ")");
					}
				}
				
				int icCount = m_drawerList.Count;
				Log.Debug("Vanity", "Main:SetNotificationIcon() - " + icCount + " items in m_drawerList");

                for (int i = 0; i < icCount; i++)
				{
					MyMenuItem mItem = ((FlyoutAdapter)m_drawerList.Adapter)[i];
					
					if(mItem.Title != null)
					{
						if(mItem.Title.Equals("Notifications"))
						{
							Log.Debug("Vanity", "Main:SetNotificationIcon() - Found Notifications item in m_drawerList");

                            // The badge is 24dp square. At density 2 that is 48 px, with a 32 px
                            // font and the baseline at 36 px.
                            int iSize = (int)(24 * ((MyApp)Application).m_metrics.Density);
						
							// A new bitmap is created even for a zero count; it stays transparent,
							// so an empty count clears the badge.
							Bitmap bitmap = Bitmap.CreateBitmap(iSize, iSize, Bitmap.Config.Argb8888);
						
							if (iCount > 0)
							{
								Log.Debug("Vanity", "Main:SetNotificationIcon() - There are some items...drawing icon");

                                Canvas canvas = new Canvas(bitmap);
								
								Paint paint = new Paint();
								paint.Color = Android.Graphics.Color.Red;
								canvas.DrawCircle(iSize / 2, iSize / 2, iSize / 2, paint);
								
								paint.Color = Android.Graphics.Color.White;
								paint.AntiAlias = true;
								paint.SetStyle(Paint.Style.FillAndStroke);
								paint.StrokeWidth = 1;
								paint.TextSize = (int)(16 * ((MyApp)Application).m_metrics.Density);

                                // Counts of 100 or more are shown as 99 so the text fits inside
                                // the circle.
                                string sNotify = "99";

                                if (iCount < 100)
                                {
                                    sNotify = iCount.ToString();
                                }
								
								float fWidth = paint.MeasureText(sNotify);
							
								// Centres the text horizontally by taking half of the space left
								// after the measured text width.
								canvas.DrawText(sNotify, (iSize - (int)fWidth) / 2, 18 * ((MyApp)Application).m_metrics.Density, paint);
								
							}

                            Log.Debug("Vanity", "Main:SetNotificationIcon() - Applying icon to drawer item");

                            // The bitmap already on the item is recycled before it is replaced, so
                            // each redraw keeps only one badge bitmap alive.
                            if (mItem.bmp != null)
							{
								mItem.bmp.Recycle();
								mItem.bmp.Dispose();
							}

                            mItem.bmp = bitmap;
							
							Log.Debug("Vanity", "Main:SetNotificationIcon() - Invalidating menu items");

                            ((FlyoutAdapter)m_drawerList.Adapter).NotifyDataSetChanged();
                            m_drawerList.InvalidateViews();

                            Log.Debug("Vanity", "Main:SetNotificationIcon() - Disposing bitmap and setting object to null");

                            bitmap = null;

                            break;
						}

                    }
				}
			};

			Cymetra.Threading.InvokeOnMainThread(RunOnUI);
		}
		
		/// <summary>
		/// Steps the three-screen help tour on each tap of the overlay. Screen 1 cross-fades to 2,
		/// screen 2 cross-fades to 3, and a tap on screen 3 closes the tour.
		/// </summary>
		private void HelpScreen_Click(object sender, EventArgs e)
		{
			if (FindViewById(Resource.Id.helpscreen1).Visibility == ViewStates.Visible)
			{
				AlphaAnimation animhide = new AlphaAnimation(1.0f, 0.0f);
				animhide.Duration = 1000;
				animhide.Interpolator = new AccelerateInterpolator();
				
				AlphaAnimation animshow = new AlphaAnimation(0.0f, 1.0f);
				animshow.Duration = 1000;
				animshow.Interpolator = new DecelerateInterpolator();
				
				animshow.AnimationStart += delegate(object a, Animation.AnimationStartEventArgs args)
	            {	
					// The tap handler is removed when the fade-in starts and added back when the
					// fade-out ends. Taps during the one-second cross-fade are therefore ignored
					// and cannot skip a screen.
					FindViewById<RelativeLayout>(Resource.Id.helpoverlay).Click -= HelpScreen_Click;
	            	FindViewById(Resource.Id.helpscreen2).Visibility = ViewStates.Visible;
				};
				
				animhide.AnimationEnd += delegate(object a, Animation.AnimationEndEventArgs args)
	            {
					FindViewById(Resource.Id.helpscreen1).Visibility = ViewStates.Gone;
					FindViewById<RelativeLayout>(Resource.Id.helpoverlay).Click += HelpScreen_Click;
				};
				
				FindViewById(Resource.Id.helpscreen1).Animation = animhide;
				FindViewById(Resource.Id.helpscreen2).Animation = animshow;

                FindViewById(Resource.Id.helpscreen2).StartAnimation(animshow);

				FindViewById(Resource.Id.helpscreen1).StartAnimation(animhide);
			}
			else if (FindViewById(Resource.Id.helpscreen2).Visibility == ViewStates.Visible)
			{
				AlphaAnimation animhide = new AlphaAnimation(1.0f, 0.0f);
				animhide.Duration = 1000;
				animhide.Interpolator = new AccelerateInterpolator();
				
				AlphaAnimation animshow = new AlphaAnimation(0.0f, 1.0f);
				animshow.Duration = 1000;
				animshow.Interpolator = new DecelerateInterpolator();
				
				animhide.AnimationEnd += delegate(object a, Animation.AnimationEndEventArgs args)
                {
	            	FindViewById(Resource.Id.helpscreen2).Visibility = ViewStates.Gone;
					FindViewById<RelativeLayout>(Resource.Id.helpoverlay).Click += HelpScreen_Click;
				};

                FindViewById(Resource.Id.helpscreen2).Animation = animhide;

				animshow.AnimationStart += delegate(object a, Animation.AnimationStartEventArgs args)
                {
					FindViewById(Resource.Id.helpscreen3).Visibility = ViewStates.Visible;
					FindViewById<RelativeLayout>(Resource.Id.helpoverlay).Click -= HelpScreen_Click;
				};

                FindViewById(Resource.Id.helpscreen3).Animation = animshow;
				
				FindViewById(Resource.Id.helpscreen3).StartAnimation(animshow);
				
				FindViewById(Resource.Id.helpscreen2).StartAnimation(animhide);
			}
			else if (FindViewById(Resource.Id.helpscreen3).Visibility == ViewStates.Visible)
			{
				// Closing the tour stores help = true, so the overlay is not shown on later
				// launches and back can dismiss it.
				FindViewById(Resource.Id.helpoverlay).Visibility = ViewStates.Gone;
				
				Cymetra.Settings.SetBool("help", true);
				
				CheckForNewFeaturesImage();
			}
		}

        /// <summary>
        /// Shows the newfeatures.png asset once per app version code. The version is saved before
        /// the asset is opened, so a missing asset also marks this version as handled.
        /// </summary>
        public void CheckForNewFeaturesImage()
        {
            int iVersionNumber = PackageManager.GetPackageInfo(PackageName, 0).VersionCode;

            // -1 as the default means a fresh install always counts as a new version.
            if (iVersionNumber != Cymetra.Settings.GetInt("Version", -1))
            {
                Cymetra.Settings.SetInt("Version", iVersionNumber);

                System.IO.Stream os = null;

                try
                {
                    os = this.Assets.Open("newfeatures.png");

                    var bitmap = BitmapFactory.DecodeStream(os);
                    FindViewById<ImageView>(Resource.Id.imageferatures).SetImageBitmap(bitmap);
                    bitmap.Dispose();

                    FindViewById(Resource.Id.features_overlay).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.features_overlay).Click += (a, b) =>
                    {
                        FindViewById(Resource.Id.features_overlay).Visibility = ViewStates.Gone;
                    };
                }
                catch (Exception e)
                {
                    //no assets
                }
                finally
                {
                    if (os != null)
                        os.Close();
                }
            }
        }
		
		/// <summary>
		/// Shows the shell's welcome HTML in a dialog when the shell has a welcome date and text
		/// and its version differs from the one last acknowledged.
		/// </summary>
		public void DisplayReleaseNotes()
		{
			if (!string.IsNullOrEmpty(Norralor.Globals.Shell.WelcomeTextDateEntered))
			{
				if (!string.IsNullOrEmpty(Norralor.Globals.Shell.WelcomeText))
				{
					// Stays 0.0 if the shell package is not among the installed packages.
					string sVersion = "0.0";
					
					PackageRef shell = ((global::Cyvetix.Ios.PackageManager)AppManager.Packages).Installed.Where(p => p.Id == AppManager.Config.ShellPackageKey).FirstOrDefault();
					
					if (shell != null)
					{
						sVersion = shell.Version + "";
					}
					
					if(!sVersion.Equals(Cymetra.Settings.GetString("WelcomeVersion", "")))
					{
						View view = ((LayoutInflater)GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.WelcomeDialog, null);
				
						view.FindViewById<WebView>(Resource.Id.wvWelcome).Reload();
						view.FindViewById<WebView>(Resource.Id.wvWelcome).LoadData(Norralor.Globals.Shell.WelcomeText, "text/html", "utf-8");
	
						AlertDialog.Builder builder = new AlertDialog.Builder(this);
						builder.SetView(view);
						builder.SetCancelable(true);
				
						AlertDialog dialog = builder.Create();
				
						// The version is saved only from the OK button. Cancelling with back
						// leaves the stored version unchanged, so the dialog appears again on the
						// next check.
						view.FindViewById<Button> (Resource.Id.btnOK).Click += delegate(object a, EventArgs args)
	               		{
							Cymetra.Settings.SetString("WelcomeVersion", sVersion);
							
							dialog.Dismiss();
						};

                        // Exceptions from Show are ignored, so a failure to display the dialog is
                        // silent.
                        try {
                            dialog.Show();
                        }
                        catch (Exception e) {}
                    }
				}
			}
		}
		
		#region Notification handling stuff vvv	

		///<summary>
		/// Check to see if there are new notifications to schedule
		///</summary>	
		public void CheckForScheduledItems(Context context)
		{
			// Downloads the schedule JSON and sets one RTC wakeup alarm per item, each delivered
			// to AlarmReceiver with the title, time, message and ID.
			var sURL = Factory.TLSScheduleURL;
			
			WebClient client = new WebClient();

            client.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    var result = JsonConvert.DeserializeObject<ScheduledItems>(e.Result);

                    // DefaultIfEmpty makes an empty item list store 0 instead of throwing from
                    // Max.
                    var iMaxId = result.items.Select(o => o.ID).DefaultIfEmpty().Max();

                    Cymetra.Settings.SetInt("SchedID", iMaxId);
                    // Saved as local time; OnResume reads it back to allow a new fetch only after
                    // 30 minutes.
                    Cymetra.Settings.SetString("SchedDate", DateTime.Now.ToString());

                    AlarmManager alarm = (AlarmManager)GetSystemService(Context.AlarmService);
                    var intentCancelAll = new Intent(this, typeof(AlarmManager));
                    var pCancelAll = PendingIntent.GetBroadcast(ApplicationContext, 0, intentCancelAll, PendingIntentFlags.Immutable);
                    alarm.Cancel(pCancelAll);

                    pCancelAll.Dispose();
                    intentCancelAll.Dispose();
                    alarm.Dispose();

                    foreach (ScheduledItem item in result.items)
                    {
                        // Alarm times are milliseconds since the Unix epoch, as AlarmManager.Set
                        // with RtcWakeup expects.
                        long lTime = (long)item.ScheduledDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

                        var intent = new Intent(this, typeof(AlarmReceiver));
                        intent.PutExtra("title", item.Title);
                        intent.PutExtra("time", lTime);
                        intent.PutExtra("description", item.Message);
                        intent.PutExtra("id", item.ID + "");

                        // The item ID is the PendingIntent request code, so items with different
                        // IDs get separate pending intents.
                        PendingIntent pIntent = PendingIntent.GetBroadcast(ApplicationContext, item.ID, intent, PendingIntentFlags.Immutable);
                        AlarmManager aManager = (AlarmManager)GetSystemService(Context.AlarmService);
                        aManager.Set(AlarmType.RtcWakeup, lTime, pIntent);
                    }
                }
            };

            try
			{
				// Exceptions from starting the download are ignored; errors during the download
				// skip the whole handler.
				client.DownloadStringAsync(new Uri(sURL));
			}
			catch (Exception e)
			{
			}
		}
		
		#endregion Notification handling stuff ^^
		
		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged(hasFocus);
			
			if (hasFocus)
            {
				// Focus gain is where the notification prompt is offered, so it appears only when
				// the window is actually visible.
				CheckNotificationSetting();
			}
		}

        protected override void OnResume()
		{
			base.OnResume();

            if (MData.MPackages.GetInstalledPackages(this).Count == 0)
            {
                return;
            }

			((MyApp)Android.App.Application.Context).m_MainIsActive = true;
			
			// The schedule is fetched again when SchedDate is missing, unparseable or more than 30
			// minutes old. For example, a fetch 31 minutes ago triggers a new one.
			bool bLoadScheduled = false;
			
			string sScheduled = Cymetra.Settings.GetString("SchedDate", "");
			
			if (!string.IsNullOrEmpty(sScheduled))
			{
				DateTime dateScheduled;
				if (DateTime.TryParse(sScheduled, out dateScheduled))
				{
					DateTime dateNow = DateTime.Now;
					TimeSpan span = dateNow.Subtract(dateScheduled);
					
					if (span.TotalMinutes > 30)
					{
						bLoadScheduled = true;
					}
				}
				else
				{
					bLoadScheduled = true;
				}
			}
			else
			{
				bLoadScheduled = true;
			}
			
			if (bLoadScheduled)
			{
				CheckForScheduledItems(this);
			}
			

			// An EventID extra removes that ID from the comma-separated events setting. For
			// example, "3,7,9" with EventID 7 becomes "3,9"; an ID not in the list leaves it
			// unchanged.
			int iExtra = Intent.GetIntExtra("EventID", -1);
			if (iExtra != -1)
			{
				var sEvents = Cymetra.Settings.GetString("events", "");

				var lstEvents = sEvents.Split(',').ToList();
				int index = lstEvents.IndexOf(iExtra + "");
			
				if (index != -1)
				{
					lstEvents.RemoveAt(index);
					
					string sNewIDs = "";
					
					if (lstEvents.Count > 0)
					{
						sNewIDs = string.Join(",", lstEvents);
					}
					
					Cymetra.Settings.SetString("events", sNewIDs);
				}
			}

            if (!bFirstRun)
            {
                bFirstRun = true;

                Norralor.Globals.GetNotifications();
            }

            if (Norralor.Globals.Notifications != null)
			{
                if (m_bMainScreenHTMLLoaded)
				{
	                var wvTitle = FindViewById<WebView>(Resource.Id.navigation_title_webview);
					
					if (wvTitle != null)
					{
						// The badge number is the count of notifications whose DateAcknowledged is
						// null.
						wvTitle.LoadUrl("javascript:setNotificationNumber(" + Norralor.Globals.Notifications.Where(n => !n.DateAcknowledged.HasValue).Count() + ")");
					}
				}
			}

            // GPS updates and the closer-location check only matter when there is more than one
            // location; OnPause pauses the updates under the same condition.
            if (Norralor.Globals.Locations.All.Count > 1)
			{
				Norralor.Globals.GPSLocation.StartUpdates();
				
				// Each early-return branch calls HandleGCMMessage itself, because returning skips
				// the call at the end of the method.
				if (m_bLocationPopupDisplayed == true)
				{
                    Android.Util.Log.Debug("Norralor","m_bLocationPopDisplayed section calling HandleGCMMessage();");
                    ((MyApp)this.Application).m_gcmUtility.HandleGCMMessage(Intent, false);

					m_drawerList.Adapter = new FlyoutAdapter(this);
					WidgetAndMenuCreator.AddWidgetsToScrollView(this);
					return;
				}
				else if (m_bCloserLocationWarningDisplayed == true)
                {
                    Android.Util.Log.Debug("Norralor", "m_bCloserLocationWarningDisplayed section calling HandleGCMMessage();");
                    ((MyApp)this.Application).m_gcmUtility.HandleGCMMessage(Intent, false);

                    m_drawerList.Adapter = new FlyoutAdapter(this);
					WidgetAndMenuCreator.AddWidgetsToScrollView(this);
					return;
				}
				else
				{
                    // Set before the check so later resumes take the branch above and never
                    // compare distances again.
                    m_bCloserLocationWarningDisplayed = true;

                    // showCloser is set to false by the Never change button of the dialog below.
                    if (Cymetra.Settings.GetBool("showCloser", true) == false)
                    {
                        Android.Util.Log.Debug("Norralor", "bShowCloser section calling HandleGCMMessage();");
                        ((MyApp)this.Application).m_gcmUtility.HandleGCMMessage(Intent, false);

                        m_drawerList.Adapter = new FlyoutAdapter(this);
						WidgetAndMenuCreator.AddWidgetsToScrollView(this);
						return;
					}
					else
					{
						LocationChangedArgs p = Norralor.Globals.GPSLocation.GetLastKnownLocation();
			
						if (p != null)
						{
			            	Norralor.Models.Location[] arrLocs = Norralor.Globals.Locations.All.ToArray();
				
							foreach (var loc in arrLocs)
                            {
                                // Distances from the last known fix are written into each
                                // location, and the array is sorted nearest first, so arrLocs[0]
                                // is the closest.
                                loc.Distance = Math.Abs(Norralor.LLocation.GetDistance(p.Latitude, p.Longitude, loc.Lat, loc.Lng));
							}

                            arrLocs = arrLocs.OrderBy(o => o.Distance).ToArray();

                            var cur = Norralor.Globals.Locations.Current;

                            // The dialog appears only when the nearest location is not the current
                            // one. Setting m_bLocationPopupDisplayed keeps the branch above active
                            // while the dialog is open.
                            if (!Norralor.Globals.Locations.Current.DTOLocation.Equals(arrLocs[0].DTOLocation))
							{
                                m_bLocationPopupDisplayed = true;
				
								View view = LayoutInflater.Inflate(Resource.Layout.CloserLocationLayout, null);
								
								AlertDialog.Builder builder = new AlertDialog.Builder(this);
								builder.SetView(view);
								builder.SetCancelable(false);
	
								AlertDialog dlg = builder.Create();
                                view.FindViewById<TextView>(Resource.Id.txtCloser).Text = string.Format("Your current location is set to {0} but you are closer to {1}. Would you like to change locations?\r\n\r\nYou may always change locations by selecting Locations from the menu in the upper left of the screen.", Norralor.Globals.Locations.Current.Title, arrLocs[0].Title);

                                #region Changing locations in Android app
                                view.FindViewById<Button> (Resource.Id.btnOk).Click += delegate(object a, EventArgs args)
	               				{
                                    // Converts the nearest location back to its position in All,
                                    // since SetCurrentLocation takes an index. The widgets are
                                    // then rebuilt for the new location.
                                    int iindex = 0;

									foreach (var qLocs in Norralor.Globals.Locations.All)
									{
										if (qLocs.Id.Equals(arrLocs[0].Id))
										{
											break;
										}
												
										iindex++;
									}
										
									Norralor.Globals.Locations.SetCurrentLocation(iindex, this);
                                    FindViewById<LinearLayout>(Resource.Id.linearview).RemoveAllViews();

                                    GC.Collect();

                                    WidgetAndMenuCreator.AddWidgetsToScrollView(this);

									m_drawerList.Adapter = new FlyoutAdapter(this);
									
									dlg.Dismiss();
									
									m_bLocationPopupDisplayed = false;
								};

                                view.FindViewById<Button> (Resource.Id.btnNo).Click += delegate(object a, EventArgs args)
	               				{
									
									m_drawerList.Adapter = new FlyoutAdapter(this);
									
									dlg.Dismiss();
									
									m_bLocationPopupDisplayed = false;
								};

                                view.FindViewById<Button> (Resource.Id.btnNeverChange).Click += delegate(object a, EventArgs args)
	               				{
									m_drawerList.Adapter = new FlyoutAdapter(this);
									
									dlg.Dismiss();
									
									Cymetra.Settings.SetBool("showCloser", false);
									
									m_bLocationPopupDisplayed = false;
								};

                                #endregion
                                dlg.Show();
							}
							else
							{
                                m_drawerList.Adapter = new FlyoutAdapter(this);
							}
				
						}
						else
						{
                            // With no GPS fix, only the flyout is rebuilt and the current location
                            // stays.
                            m_bLocationPopupDisplayed = false;
                            m_drawerList.Adapter = new FlyoutAdapter(this);
						}
					}
				}
			}
			else
			{
                m_drawerList.Adapter = new FlyoutAdapter(this);
				WidgetAndMenuCreator.AddWidgetsToScrollView(this);
			}
			
            // Passes the activity's current intent to the push-message handler, which may call
            // DisplayModule.
            Android.Util.Log.Debug("Norralor", "end of OnResume() calling HandleGCMMessage();");
            ((MyApp)this.Application).m_gcmUtility.HandleGCMMessage(Intent, false);
        }
		
		protected override void OnNewIntent(Android.Content.Intent intent)
		{
			base.OnNewIntent(intent);
			
	        // Replacing Intent lets OnResume and the handler read the extras of the newest launch,
	        // such as EventID.
	        Intent = intent;

            Android.Util.Log.Debug("Norralor", "OnNewIntent() calling HandleGCMMessage();");
            ((MyApp)this.Application).m_gcmUtility.HandleGCMMessage(Intent, false);
		}
		
		/// <summary>
		/// Reads the tag of the linearTitle layout, which varies by resource variant, and sets the
		/// app-wide layout type and multiplier: 0.75 for layout-small and 2 for large and xlarge.
		/// Any other tag leaves the previous values.
		/// </summary>
		public void GetLayoutType()
		{
			LinearLayout line = FindViewById<LinearLayout>(Resource.Id.linearTitle);
			
			if (line != null)
			{
				string sType = (string)line.Tag;
				
				if (sType != null)
				{
					if(sType.Equals("layout-small"))
					{
						((MyApp)Android.App.Application.Context).m_layoutType = MyApp.LayoutType.Small;
						((MyApp)Android.App.Application.Context).m_fLayoutMultiplier = 0.75f;
					}
					else if (sType.Equals("layout-large"))
					{
						((MyApp)Android.App.Application.Context).m_layoutType = MyApp.LayoutType.Large;
						((MyApp)Android.App.Application.Context).m_fLayoutMultiplier = 2f;
					}
					else if (sType.Equals("layout-xlarge"))
					{
						((MyApp)Android.App.Application.Context).m_layoutType = MyApp.LayoutType.XLarge;
						((MyApp)Android.App.Application.Context).m_fLayoutMultiplier = 2f;
					}
				}
			}
		}
		
		public override bool OnCreateOptionsMenu(IMenu menu)
		{						
			// While the help overlay is visible no options menu is shown.
			if (FindViewById(Resource.Id.helpoverlay).Visibility == ViewStates.Visible)
			{
				return false;
			}
				
			List<Section> lstSections = AppManager.Content.Shell.Sections.OrderBy(o => o.Order).ToList();
            
            int iCount = 0;

            for (int i = 0, j = lstSections.Count; i < j; i++)
            {
                Section s = lstSections[i];
                for (int k = 0, s2 = s.Modules.Count; k < s2; k++)
                {
                    Module md = s.Modules[k];

                    if (md.Options.GetAsBool("enabled", false))
					{
						// Item IDs are hash codes of module IDs and fixed titles.
						// OnOptionsItemSelected recomputes the same hashes to find the choice, so
						// both methods must hash the same strings.
						Android.Views.IMenuItem item = menu.Add(0, md.Id.GetHashCode(), iCount++, md.Title);
						
						// -1 means the module type has no icon, so the item is added without one.
						int r = ModuleHelper.GetIconIDForModule(md.Type);

						if (r != -1)
						{
							item.SetIcon(r);
						}
					}
				}
            }

			if (AppManager.Config.ShellPackageKey.Contains("elvitix4266") || 
			    AppManager.Config.ShellPackageKey.Contains("drareren7216"))
			{
				Android.Views.IMenuItem iItem = menu.Add(0, "Notifications".GetHashCode(), iCount++, "Notifications");
			}
			
			Android.Views.IMenuItem item2 = menu.Add(0, "Help".GetHashCode(), iCount++, "Help");
			Android.Views.IMenuItem item3 = menu.Add(0, "Settings".GetHashCode(), iCount++, "Settings");
		
			return true;
		}
		
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			List<Section> lstSections = AppManager.Content.Shell.Sections.OrderBy(o => o.Order).ToList();
            for (int i = 0, j = lstSections.Count; i < j; i++)
            {
                Section s = lstSections[i];

                for (int k = 0, s2 = s.Modules.Count; k < s2; k++)
                {
                    // Modules are matched first, so a module whose ID hashes to a fixed item's ID
                    // takes precedence.
                    if (s.Modules[k].Id.GetHashCode() == item.ItemId)
					{
						WidgetAndMenuCreator.StartModule(this, s.Modules[k]);
						return true;
					}
				}
            }
			
			if (item.ItemId == "Settings".GetHashCode())
			{
				StartActivityPerType(typeof(SettingsActivity));
			}

            if (item.ItemId == "Help".GetHashCode())
			{
				// Help restarts the tour at screen 1 and hides screen 3 so HelpScreen_Click begins
				// from the first step.
				FindViewById(Resource.Id.helpscreen1).Visibility = ViewStates.Visible;
				FindViewById(Resource.Id.helpscreen3).Visibility = ViewStates.Gone;
				FindViewById(Resource.Id.helpoverlay).Visibility = ViewStates.Visible;
			}
			
			
			if(item.ItemId == "Notifications".GetHashCode())
			{
				StartActivityPerType(typeof(NotificationsActivity));
			}
			
			return base.OnOptionsItemSelected(item);
		}
		
		/// <summary>
		/// Starts activities with the request codes that OnActivityResult checks: 999 locations,
		/// 998 punchcards, 997 coupons, 996 settings and 992 notifications. 993 and 994 get no
		/// handling there beyond the base call. Other types start without a result.
		/// </summary>
		public void StartActivityPerType(Type type)
		{
			if (type == typeof(SettingsActivity))
			{
				StartActivityForResult(type, 996);
			}
			else if (type == typeof(SpecialsActivity))
			{
				StartActivityForResult(type, 993);
			}
			else if (type == typeof(MenusActivity))
			{
				StartActivityForResult(type, 994);
			}
			else if (type == typeof(CouponsActivity))
			{
				StartActivityForResult(type, 997);
			}
			else if (type == typeof(PunchcardsActivity))
			{
				StartActivityForResult(type, 998);
			}
			else if (type == typeof(LocationsActivity))
			{
				StartActivityForResult(type, 999);
			}
			else if (type == typeof(NotificationsActivity))
			{
				StartActivityForResult(type, 992);
			}
			else
			{
            	StartActivity(type);
			}	
		}
		
		protected override void OnPause()
		{
			base.OnPause();
			
			((MyApp)Android.App.Application.Context).m_MainIsActive = false;
			
			if (Norralor.Globals.Locations.All.Count > 1)
			{
				Norralor.Globals.GPSLocation.PauseUpdates();
			}
        }

        protected override void OnStart()
        {
            base.OnStart();

            m_bIsActive = true;

            if (MData.MPackages.GetInstalledPackages(this).Count == 0)
            {
                return;
            }

            // Widgets are built on start only when the container is empty, so coming back from
            // another activity does not duplicate them.
            if (FindViewById<LinearLayout>(Resource.Id.linearview).ChildCount == 0)
			{
				WidgetAndMenuCreator.AddWidgetsToScrollView(this);
			}
		}
		
		protected override void OnStop()
		{
			base.OnStop();
			
			m_bIsActive = false;
		}
		
        /// <summary>
        /// Runs on the main thread when installed packages change. It reloads the background and
        /// overlay colour, rebuilds all widgets and the flyout, and checks the release notes again.
        /// </summary>
        public override void Packages_UpdatesChanged(object sender, EventArgs e)
		{
			Cymetra.Threading.InvokeOnMainThread(() =>
			{
				string sap = Norralor.Globals.Dashboard.Options.GetAsFile("background-image", "");
				
				if (sap!= null)
				{
					try
					{
						Bitmap bmScreen = BitmapFactory.DecodeFile(sap);

						FindViewById<ImageView>(Resource.Id.imageViewOverview).SetImageBitmap(bmScreen);
                        bmScreen.Dispose();
                    }
					catch (Exception)
					{
					}
				}
				
				FindViewById(Resource.Id.viewScreenOverlay).SetBackgroundColor(Norralor.Resources.ColorHomeOverlay);
				
				FindViewById<LinearLayout>(Resource.Id.linearview).RemoveAllViews();
				
				WidgetAndMenuCreator.AddWidgetsToScrollView(this);
				
				m_drawerList.Adapter = new FlyoutAdapter(this);
				
				DisplayReleaseNotes();
			});
		}
		
		private void MenuItemClicked(object sender, AdapterView.ItemClickEventArgs e)
		{
			MyMenuItem item = ((FlyoutAdapter)m_drawerList.Adapter)[e.Position];
			
			// Header rows are not selectable; taps on them do nothing and the drawer stays open.
			if (item.IsHeader)
			{
				return;
			}
				
			m_drawerLayout.CloseDrawer(m_drawerList);
			
			if (item.IsModule)
			{	
				WidgetAndMenuCreator.StartModule(this, item.module);
				return;
			}
			
			if (item.Title.Equals("Settings"))
			{
				StartActivityForResult(typeof(SettingsActivity), 996);
			}
			
			if(item.Title.Equals("Notifications"))
			{
				StartActivityForResult(typeof(NotificationsActivity), 992);
			}

            if(item.Title.Equals("Help"))
			{
				FindViewById(Resource.Id.helpscreen1).Visibility = ViewStates.Visible;
				FindViewById(Resource.Id.helpscreen3).Visibility = ViewStates.Gone;
				FindViewById(Resource.Id.helpoverlay).Visibility = ViewStates.Visible;

            }
		}

        /// <summary>
        /// Back closes things in order: the content web view, then the drawer, then the help
        /// overlay. The overlay can only be dismissed once the tour has been completed; before
        /// that, back is consumed with no effect.
        /// </summary>
        public override void OnBackPressed()
        {
			if (FindViewById<WebView>(Resource.Id.wvContent).Visibility == ViewStates.Visible)
			{
				FindViewById<WebView>(Resource.Id.wvContent).Visibility = ViewStates.Gone;
				return;
			}
			
			if (m_drawerLayout.IsDrawerOpen(m_drawerList))
			{
				m_drawerLayout.CloseDrawer(m_drawerList);
				return;
			}
			
			if (FindViewById(Resource.Id.helpoverlay).Visibility == ViewStates.Visible)
			{
				if (Cymetra.Settings.GetBool("help", false))
				{
					FindViewById(Resource.Id.helpoverlay).Visibility = ViewStates.Gone;
				}
				return;
			}
			
            base.OnBackPressed();
        }
		
		/// <summary>
		/// Tapping the title closes the content web view if it is showing; otherwise it toggles the
		/// drawer.
		/// </summary>
		void OnCaptionClicked (object sender, System.EventArgs e)
		{
			if (FindViewById<WebView>(Resource.Id.wvContent).Visibility == ViewStates.Visible)
			{
				FindViewById<WebView>(Resource.Id.wvContent).Visibility = ViewStates.Gone;
				return;
			}

			if (m_drawerLayout.IsDrawerOpen(m_drawerList))
			{
				m_drawerLayout.CloseDrawer(m_drawerList);
			}
			else
            {
				m_drawerLayout.OpenDrawer(m_drawerList);
			}
		}
		
		#region ISectionController

        public void StartActivityWithURL(Intent intent)
        {
			RunOnUiThread(() =>
			{
				StartActivity(intent);
			});
        }

        /// <summary>
        /// Handles a push message. While the home screen is active, a message with a module asks
        /// whether to open it and a message without one just alerts, with m_bDisplayingGCMMessage
        /// preventing stacked dialogs. While it is inactive, a module opens directly and a message
        /// without one is dropped.
        /// </summary>
        public void DisplayModule(string sMessage, Cyvetix.Folio.Api.Module m, string sMessageID)
        {
			RunOnUiThread(() =>
			{
                if (m != null)
                {
                    if (((MyApp)Android.App.Application.Context).m_MainIsActive == true)
                    {
                        if (m_bDisplayingGCMMessage == false)
                        {
                            m_bDisplayingGCMMessage = true;

                            MessageBox.Confirm(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", "").Replace("\\", ""), sMessage + "\nTap Yes to check this out or No to stay here", new Action<bool>((bOK) => {
                                m_bDisplayingGCMMessage = false;

                                if (bOK)
                                {
                                    WidgetAndMenuCreator.StartModule(this, m);
                                }
                            }));
                        }
                    }
                    else
                    {
                        WidgetAndMenuCreator.StartModule(this, m);
                    }
                }
                else
                {
                    if (((MyApp)Android.App.Application.Context).m_MainIsActive == true)
                    {
                        if (m_bDisplayingGCMMessage == false)
                        {
                            m_bDisplayingGCMMessage = true;

                            MessageBox.Alert(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", "").Replace("\\", ""), sMessage, new Action<int>((bOK) => {
                                m_bDisplayingGCMMessage = false;
                            }));
                        }
                    }
                }
            });
        }

        public Cyvetix.Folio.Api.Section Section
        {
            // This controller owns no section, so it always reports null.
            get { return null; }
        }

		#endregion ISectionController		
		
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
			base.OnActivityResult(requestCode, resultCode, data);
			
			// Location changed: the widget list is cleared and rebuilt for the new location.
			if (requestCode == 999 && resultCode == Result.Ok)	//Location changed
			{
				FindViewById<LinearLayout>(Resource.Id.linearview).RemoveAllViews();
				GC.Collect();
				WidgetAndMenuCreator.AddWidgetsToScrollView(this);
				return;
			}

			if (requestCode == 998 && resultCode == Result.Ok)	//Punchcards updated
			{
				foreach (PunchcardModule pm in ModuleHelper.FindLayoutModulesByType(FindViewById<LinearLayout>(Resource.Id.linearview), "va-punchcards"))
				{
					pm.RefreshDisplay(pm.Module);
				}
			}
			
			if (requestCode == 997 && resultCode == Result.Ok)	//Coupons updated
			{
				foreach (CouponModule cm in ModuleHelper.FindLayoutModulesByType(FindViewById<LinearLayout>(Resource.Id.linearview), "va-coupons"))
				{
					cm.RefreshDisplay();
				}
			}
			
			if (requestCode == 996 && resultCode == Result.Ok)	//Settings changed
			{
				if (resultCode == Result.Ok)
				{
					// After settings change, every punchcard cache is forced to update. Each
					// punchcard widget is redrawn only when its update reports new data.
					var pm = ModuleHelper.FindLayoutModuleByID(FindViewById<LinearLayout>(Resource.Id.linearview), "va-punchcards1");

					var arrPunchCards = ModuleHelper.GetModuleIDByType("va-punchcards");
					
					if (arrPunchCards.Count > 0)
					{
						foreach (string sId in arrPunchCards)
						{
							var cache = (global::Cymetra.Caching.DataCache<List<PunchCount>>)PunchcardPunches.ForModule(sId);
							cache.Update(true, new Action<bool>((bRefresh) =>
							{
								if (bRefresh)
								{
									PunchcardModule cm = (PunchcardModule)ModuleHelper.FindLayoutModuleByID(FindViewById<LinearLayout>(Resource.Id.linearview), sId);
							
									if (cm != null)
									{
										cm.RefreshDisplay(cm.Module);
									}
								}
							}));
						}
					}
				}
			}
			
			if (requestCode == 992 && resultCode == Result.Ok)
			{
				if (data == null)
				{
					return;
				}
				
				if (string.IsNullOrEmpty(data.Action))
				{
					return;
				}

				string sData = data.Action;
				if (sData.StartsWith("folio://"))
                {
					string[] arr = sData.Substring(8).Split('/');
					
					if (arr.Length > 1)
					{
						if (arr[0].Equals("modules"))
						{
							var sModuleId = arr[1];
							
							// IDs starting with "location" map to the va-locations1 module.
							if (sModuleId.StartsWith("location"))
							{
								sModuleId = "va-locations1";
							}

							// The lowercased ID is matched first against module IDs and then
							// against module types.
							Cyvetix.Folio.Api.Module module = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Id.Equals(sModuleId.ToLower()));
							
							if (module == null)
							{
								module = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Type.Equals(sModuleId.ToLower()));
							}

							if (module != null)
							{
                                WidgetAndMenuCreator.StartModule(this, module);
                            }
						}
					}
				}
                else if (sData.ToLower().StartsWith("http://") || sData.ToLower().StartsWith("https://"))
                {
                    IntBrowser.CreateInternalBrowser(this, sData);
                }
			}
			
			// Return from the location picker pushed in OnCreate. It is handled for any result
			// code, then the help overlay is shown if the tour is not done.
			if (requestCode == 991)
			{
				FindViewById<LinearLayout>(Resource.Id.linearview).RemoveAllViews();
				WidgetAndMenuCreator.AddWidgetsToScrollView(this);
				
				m_drawerList.Adapter = new FlyoutAdapter(this);
				
				if (Cymetra.Settings.GetBool("help", false) == false)
				{
					FindViewById(Resource.Id.helpoverlay).Visibility = ViewStates.Visible;
				}
			}
        }
    }
}
