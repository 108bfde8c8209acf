/*
 * Drives a location-picker screen: a web-view map, a row of tab buttons that swap in address,
 * amenity, contact or hours details, and either a current-location row or a "use this location /
 * pick another" panel. OnCreate reads the persisted settings flags FirstLocationPicked, CanExitSet
 * and CanExit and the Ordinal intent extra to decide whether leaving is allowed and which location
 * to show. On a first run with several locations it opens LocationMapActivity at once under
 * request code 991. OnActivityResult takes the chosen ordinal back and rebinds the use-location
 * button to it. DisplayCurrentLocation renders everything, and ReturnFromActivity or the
 * use-location handlers store the choice through Globals.Locations.SetCurrentLocation before
 * finishing.
 */
using Android.App;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Webkit;
using System.Collections.Generic;
using Cyvetix.Folio;
using Norralor;
using Norralor.Models;
using folio_android.Utility;
using folio_android.Adapters;
using Cymetra;
using Android.Net;
using Java.Lang;
using MData;

namespace folio_android.Activities
{
	[Activity(Label = "Locations",  ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/Theme.Splash")]			
	public class LocationsActivity : BaseModuleViewController, IDialogInterfaceOnCancelListener
	{
        /// <summary>
        /// Chrome client that drops JavaScript alert, confirm and prompt dialogs while its
        /// ActivityIsActive flag is false, and hands them to the default WebChromeClient behaviour
        /// otherwise.
        /// </summary>
        public class MyWebChromeClient : WebChromeClient
        {
            /// <summary>
            /// Set to true by DisplayCurrentLocation when the client is created, and back to false
            /// by ReturnFromActivity just before the activity finishes.
            /// </summary>
            private bool m_bActivityIsActive;
            Activity m_a;

            public MyWebChromeClient(Activity a)
                : base()
            {
                m_a = a;
            }

            public bool ActivityIsActive
            {
                get
                {
                    return m_bActivityIsActive;
                }
                set
                {
                    m_bActivityIsActive = value;
                }
            }

            /// <summary>
            /// Returning true tells the WebView the alert was handled, so no dialog appears while
            /// the activity is inactive; the confirm and prompt overrides below follow the same
            /// rule.
            /// </summary>
            public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
            {
                if ( ! ActivityIsActive )
                {
                    return true;
                }

                return base.OnJsAlert(view, url, message, result);
            }

            public override bool OnJsConfirm(WebView view, string url, string message, JsResult result)
            {
                if ( ! ActivityIsActive )
                {
                    return true;
                }

                return base.OnJsConfirm(view, url, message, result);
            }

            public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
            {
                if ( ! ActivityIsActive )
                {
                    return true;
                }

                return base.OnJsPrompt(view, url, message, defaultValue, result);
            }
        }


		ListView _listView;
		/// <summary>
		/// Id of the location that was current when OnCreate ran, or empty when there was none.
		/// ReturnFromActivity compares the tapped item's id with it to choose between Ok and
		/// Canceled.
		/// </summary>
		string m_sCurrentLocation = "";
		/// <summary>
		/// Index into Globals.Locations.All, resolved through the list adapter when a row is
		/// tapped; -1 means nothing has been picked from the list.
		/// </summary>
		int m_iLastSelectedPosition = -1;
		/// <summary>
		/// Selects which detail panel DisplayCurrentLocation inflates. It keeps the enum's default
		/// value until one of the four tab buttons assigns it.
		/// </summary>
		CurrentInfo m_currentInfo;
        /// <summary>
        /// Recreated on every DisplayCurrentLocation call for a visible location, so it always
        /// refers to the client currently attached to webView1.
        /// </summary>
        MyWebChromeClient m_client;
        /// <summary>
        /// Index of a location to offer in the selected-location panel; any negative value shows
        /// the current-location row instead.
        /// </summary>
        int m_iOrdinal = -1;
        /// <summary>
        /// False only on a first run with more than one location; ReturnFromActivity returns
        /// without doing anything while it is false.
        /// </summary>
        bool bAllowExit = true;
        bool? m_bCanExit;

		public LocationsActivity()
		{
		}

        /// <summary>
        /// Writes CanExit to settings and raises CanExitSet. OnCreate reads these two settings
        /// rather than the field, copies CanExit into the intent, and then clears CanExitSet so the
        /// hand-off happens once.
        /// </summary>
        public LocationsActivity(Cyvetix.Folio.Api.Module module, bool bCanExit)
            : base(module)
        {
            m_bCanExit = bCanExit;

            Cymetra.Settings.SetBool("CanExitSet", true);
            Cymetra.Settings.SetBool("CanExit", bCanExit);
        }

		protected override void OnCreate (Bundle bundle)
		{            
			// Captured before any selection is made, so later comparisons are against the location
			// that was active when the screen opened.
			if (Globals.Locations.Current != null)
			{
				m_sCurrentLocation = Globals.Locations.Current.Id;
			}
			else
			{
				m_sCurrentLocation = "";
			}


            // First run with several locations: the base OnCreate gets -1 where the other branch
            // passes the loading-splash layout, and exiting is blocked until a location is picked.
            if ( ! Cymetra.Settings.GetBool("FirstLocationPicked", false) &&
                 Globals.Locations.All.Count != 1 )
            {
			    OnCreate (bundle, Resource.Layout.Locations, null, -1, false, false);
                bAllowExit = false;
            }
            else
            {

			    OnCreate (bundle, Resource.Layout.Locations, null, Resource.Layout.LoadingSplash, false, false);
                // allow the user to exit, if this is not the first time the user has loaded this 
                // activity, 
                // Or, if there is only one location.
                bAllowExit = true;
            }

            // One-shot hand-off from the module constructor. When CanExit is false, ordinal 0 is
            // preselected so the first location can be confirmed through the selected panel. The
            // Ordinal extra below can still override it.
            if ( ! Cymetra.Settings.GetBool("FirstLocationPicked", false) &&
                  Cymetra.Settings.GetBool("CanExitSet", false) )
            {
                Intent.PutExtra("CanExit", Cymetra.Settings.GetBool("CanExit", false));

            	Cymetra.Settings.SetBool("CanExitSet", false);
                if ( ! Cymetra.Settings.GetBool("CanExit", false) )
                {
                    m_iOrdinal = 0; // Opening up the first possibly hidden location to be selected.
                }                
            }

			// An explicit Ordinal extra wins over the value above. Int32.Parse throws if the extra
			// is not a whole number.
			var ordinal = Intent.GetStringExtra("Ordinal");
			if (!string.IsNullOrEmpty(ordinal))
			{
				m_iOrdinal = System.Int32.Parse(ordinal);
			}


            // With a single location there is nothing to choose, so the current-location row is
            // always shown.
            if (Globals.Locations.All.Count == 1)
            {
                m_iOrdinal = -1;
            }

            FindViewById<Button>(Resource.Id.btnAddress).Click += new System.EventHandler(btnAddress_Click);
            FindViewById<Button>(Resource.Id.btnInfo).Click += new System.EventHandler(btnInfo_Click);
            FindViewById<Button>(Resource.Id.btnContact).Click += new System.EventHandler(btnContact_Click);
            FindViewById<Button>(Resource.Id.btnHours).Click += new System.EventHandler(btnHours_Click);

            // The two panels share space: a negative ordinal shows the tappable current-location
            // row, and any other value shows the use/another choice for that ordinal.
            if (m_iOrdinal < 0)
            {
                FindViewById<RelativeLayout>(Resource.Id.rlCurrentLocation).Visibility = ViewStates.Visible;
                FindViewById<RelativeLayout>(Resource.Id.rlSelectedLocation).Visibility = ViewStates.Invisible;
                FindViewById<RelativeLayout>(Resource.Id.rlCurrentLocation).Click += new System.EventHandler(rlCurrentLocation_Click);
                FindViewById(Resource.Id.rlCurrentLocation).SetBackgroundColor(Norralor.Resources.ColorSelectorBackground);
            }
            else
            {
                FindViewById<RelativeLayout>(Resource.Id.rlCurrentLocation).Visibility = ViewStates.Invisible;
                FindViewById<RelativeLayout>(Resource.Id.rlSelectedLocation).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.tvUseLocation).Click += new System.EventHandler(tvUseLocation_Click);
                FindViewById<TextView>(Resource.Id.tvAnotherLocation).Click += new System.EventHandler(tvAnotherLocation_Click);
                FindViewById(Resource.Id.rlSelectedLocation).SetBackgroundColor(Norralor.Resources.ColorSelectorBackground);
            }

            FindViewById(Resource.Id.llButtons).SetBackgroundColor(Norralor.Resources.ColorSelectorBackground);


            // Tapping the header behaves like Back, but it skips the FirstLocationPicked check and
            // relies only on bAllowExit.
            FindViewById(Resource.Id.rlHeader).Click += delegate
            {
                ReturnFromActivity();
            };

            // Title backdrop: black at alpha 128 of 255, so roughly half transparent, with corners
            // rounded by 6.
            GradientDrawable gd = new GradientDrawable();
            gd.SetColor(Android.Graphics.Color.Argb(128, 0, 0, 0));
            gd.SetCornerRadius(6);

            FindViewById<TextView>(Resource.Id.tvTitle).SetBackgroundDrawable( gd );


            if (m_client != null)
            {
                m_client.ActivityIsActive = true;
            }

			Norralor.Logging.LogAction(Norralor.LoggingActionEnum.LocationsViewed, "");
			
			// Passing -1 makes DisplayCurrentLocation choose from m_iOrdinal or the current
			// location, and true loads the map page.
			DisplayCurrentLocation(true, -1);

            // Runs after the screen has been drawn. A first run with several locations goes
            // straight to the map picker with CanExit false. With exactly one location, the first
            // pick is recorded as done automatically.
            if ( ! Cymetra.Settings.GetBool("FirstLocationPicked", false) &&
                 Globals.Locations.All.Count != 1 )
            {
                Intent intent = new Intent(this, typeof(LocationMapActivity));
                intent.PutExtra("CanExit", false);
                StartActivityForResult(intent, 991);
            }
            else if ( Globals.Locations.All.Count == 1 )
            {
                Cymetra.Settings.SetBool("FirstLocationPicked", true);
            }
        }

		/// <summary>
		/// Package updates re-run OnLoadItems, which fetches the locations again and re-anchors the
		/// layout.
		/// </summary>
		public override void Packages_UpdatesChanged(object sender, System.EventArgs e)
		{
			OnLoadItems();
		}		

		/// <summary>
		/// Central exit path. It stores the list selection, sets the activity result, deactivates
		/// the chrome client and finishes. It does nothing while bAllowExit is false.
		/// </summary>
		void ReturnFromActivity()
		{
            if (!bAllowExit)
            {
                return;
            }

            // If the user has selected a location.
            if (m_iLastSelectedPosition != -1)
            {
                // Save the current location.
                if (!Globals.Locations.All[m_iLastSelectedPosition].Id.Equals(m_sCurrentLocation))
                {
                    // A different location is saved and reported as Ok. Tapping the location that
                    // was already current reports Canceled, because nothing changed.
                    Globals.Locations.SetCurrentLocation(m_iLastSelectedPosition, this);

                    SetResult(Result.Ok);
                }
                else 
                {
                    SetResult(Result.Canceled);
                }
            }
            else
            {
                // Leaving without a pick still guarantees a current location by defaulting to
                // index 0, but the result stays Canceled.
                if (Globals.Locations.Current == null)
                {
                    Globals.Locations.SetCurrentLocation(0, this);
                }

                SetResult(Result.Canceled);
            }

            // Deactivated before Finish so any JavaScript dialogs the page raises afterwards are
            // swallowed instead of shown over a closing activity.
            if (m_client != null)
            {
                m_client.ActivityIsActive = false;
            }

			Finish();
		}

		/// <summary>
		/// Back is ignored until the first location has been picked; after that, ReturnFromActivity
		/// still applies the bAllowExit gate.
		/// </summary>
		public override void OnBackPressed()
		{   
            if ( Cymetra.Settings.GetBool("FirstLocationPicked", false) == false )
            {
                return;
            }

			ReturnFromActivity();
		}

		/// <summary>
		/// Each tab handler sets m_currentInfo and re-renders with bRedrawMap false, so the detail
		/// panel changes without reloading the map page.
		/// </summary>
		void btnAddress_Click(object sender, System.EventArgs e)
		{
			m_currentInfo = CurrentInfo.Address;
			DisplayCurrentLocation(false, -1);
		}

		void btnInfo_Click(object sender, System.EventArgs e)
		{
			m_currentInfo = CurrentInfo.Info;
			DisplayCurrentLocation(false, -1);
		}
		
		void btnContact_Click(object sender, System.EventArgs e)
		{
			m_currentInfo = CurrentInfo.Contact;
			DisplayCurrentLocation(false, -1);
		}

		void btnHours_Click(object sender, System.EventArgs e)
		{
			m_currentInfo = CurrentInfo.Hours;
			DisplayCurrentLocation(false, -1);
		}

		
		/// <summary>
		/// The menu key opens the map picker through rlCurrentLocation_Click. Returning false means
		/// no options menu is ever shown.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
            rlCurrentLocation_Click(null, null);

            return false;
		}

		#region IDialogInterfaceOnCancelListener implementation
		/// <summary>
		/// When a dialog is cancelled, the title is made visible again and the map page is
		/// reloaded.
		/// </summary>
		public void OnCancel (IDialogInterface dialog)
		{
			FindViewById(Resource.Id.tvTitle).Visibility = ViewStates.Visible;
			FindViewById<WebView>(Resource.Id.webView1).Reload();
		}
		#endregion


		/// <summary>
		/// Confirms the ordinal chosen in OnCreate. It marks the first pick as done, so Back works
		/// on later visits.
		/// </summary>
		void tvUseLocation_Click(object sender, System.EventArgs e)
		{			
            Cymetra.Settings.SetBool("FirstLocationPicked", true);
            Globals.Locations.SetCurrentLocation(m_iOrdinal, this);

			SetResult(Result.Ok);
			Finish();
		}

		/// <summary>
		/// Opens the picker with CanExit true, so the user can leave it without choosing; results
		/// return through OnActivityResult under request code 991.
		/// </summary>
		void tvAnotherLocation_Click(object sender, System.EventArgs e)
		{

			Intent intent = new Intent(this, typeof(LocationMapActivity));
			intent.PutExtra("CanExit", true);
			StartActivityForResult(intent, 991);
		}

		void rlCurrentLocation_Click(object sender, System.EventArgs e)
		{
			// The picker opens only while the map container is visible.
			if (FindViewById(Resource.Id.llMap).Visibility == ViewStates.Invisible)
			{
				return;
			}

			Intent intent = new Intent(this, typeof(LocationMapActivity));
			intent.PutExtra("CanExit", true);
			StartActivityForResult(intent, 991);
		}

		/// <summary>
		/// Handles a pick from LocationMapActivity. It shows the picked location and switches to
		/// the selected panel, then rebinds the use-location button to the picked ordinal.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			if (requestCode == 991 && resultCode == Result.Ok)
			{
				// Assumes the picker returns an "ordinal" extra with any Ok result; the value is
				// passed as an explicit index, which takes priority over m_iOrdinal.
				int iOrdinal = data.Extras.GetInt("ordinal");
				DisplayCurrentLocation(true, iOrdinal);

				FindViewById<RelativeLayout>(Resource.Id.rlCurrentLocation).Visibility = ViewStates.Invisible;
				FindViewById<RelativeLayout>(Resource.Id.rlSelectedLocation).Visibility = ViewStates.Visible;

				// Both earlier handlers are removed before adding a new one. C# delegate equality
				// matches the method-group handler added in OnCreate, and removing a null
				// m_useLocationClick on the first pass does nothing. For example, picking ordinal
				// 2 and then 4 leaves only the handler that captured 4.
				FindViewById<TextView>(Resource.Id.tvUseLocation).Click -= new System.EventHandler(tvUseLocation_Click);
				FindViewById<TextView>(Resource.Id.tvUseLocation).Click -= m_useLocationClick;
				FindViewById<TextView>(Resource.Id.tvUseLocation).Click+= m_useLocationClick = new System.EventHandler( delegate {
					Cymetra.Settings.SetBool("FirstLocationPicked", true);
					Globals.Locations.SetCurrentLocation(iOrdinal, this);

					SetResult(Result.Ok);
					Finish();
				});

				// Ensures this path subscribes tvAnotherLocation_Click at most once, however many
				// picks come back.
				if (!bClickSet)
				{
					bClickSet = true;
					FindViewById<TextView>(Resource.Id.tvAnotherLocation).Click += new System.EventHandler(tvAnotherLocation_Click);
				}

                FindViewById(Resource.Id.rlSelectedLocation).SetBackgroundColor(Norralor.Resources.ColorSelectorBackground);
			}
		}

        /// <summary>
        /// Stays true after the first successful pick for the rest of this activity instance.
        /// </summary>
        bool bClickSet = false;
        /// <summary>
        /// Kept so the previous lambda can be unsubscribed; an anonymous delegate cannot be removed
        /// without a reference to it.
        /// </summary>
        System.EventHandler m_useLocationClick;

		/// <summary>
		/// Loads the module's locations and prepares the list. If the fetch throws, the activity
		/// finishes with Canceled and the list is left untouched.
		/// </summary>
		public override void OnLoadItems()
		{			
			List<Location> locations = null;
			
			try
			{
				locations = Module.GetTypedItems<Location>();
			}
			catch (System.Exception)
			{
				SetResult(Result.Canceled);
				Finish();
				return;
			}
			
			_listView = FindViewById<ListView>(Resource.Id.lvLocations);			
			// Removing before adding keeps exactly one click handler on the list across repeated
			// loads, such as update notifications.
			_listView.ItemClick -= new System.EventHandler<AdapterView.ItemClickEventArgs>(location_itemClick);
			_listView.ItemClick += new System.EventHandler<AdapterView.ItemClickEventArgs>(location_itemClick);


			// See if the map needs to be moved up.
			if (locations.Count < 2)
			{
				// With zero or one location, the info area and the list are each anchored below
				// the button row and fill the parent.
				RelativeLayout.LayoutParams rlParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				rlParams.AddRule(LayoutRules.Below, Resource.Id.llButtons);
				FindViewById(Resource.Id.llInfo).LayoutParameters = rlParams;
				rlParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				rlParams.AddRule(LayoutRules.Below, Resource.Id.llButtons);
				FindViewById(Resource.Id.lvLocations).LayoutParameters = rlParams;
			}			
		}
		
		public void location_itemClick(object sender, AdapterView.ItemClickEventArgs e)
		{	
            // The adapter converts the tapped row position into an index into the location data,
            // which ReturnFromActivity then looks up in Globals.Locations.All.
            m_iLastSelectedPosition = ((folio_android.Adapters.LocationAdapter)_listView.Adapter).GetDataLocationOffset(e.Position);

			ReturnFromActivity();
		}
		
		
		
		#region Location Info

		/// <summary>
		/// Chooses a location in this order: an explicit non-negative iOrdinal, then Current when
		/// m_iOrdinal is negative or past the end of All, then All[m_iOrdinal]. For example,
		/// iOrdinal -1 with m_iOrdinal 5 and three locations gives 5 &gt; 2, so Current is used. It
		/// then lays out the buttons and map and replaces llInfo's contents with the active panel.
		/// </summary>
		public void DisplayCurrentLocation(bool bRedrawMap, int iOrdinal)
		{
			LayoutInflater inflater = null;

			View detailView = null;

			Location location = null;

			if ( iOrdinal >= 0 )
			{
				location = Norralor.Globals.Locations.All[iOrdinal];
			}
			else if ( m_iOrdinal < 0 )
			{
				location = Norralor.Globals.Locations.Current;
			}
			else if (m_iOrdinal > Norralor.Globals.Locations.All.Count - 1)
			{
				location = Norralor.Globals.Locations.Current;
			}		
			else
			{
				location = Norralor.Globals.Locations.All[m_iOrdinal];
			}




			// A hidden location collapses the bottom area and pins the buttons under the header;
			// otherwise the buttons are centred vertically.
			if (location != null && location.HideLocation)
			{
				FindViewById(Resource.Id.lBottom).Visibility = ViewStates.Gone;
				RelativeLayout.LayoutParams rlParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
				rlParams.AddRule(LayoutRules.Below, Resource.Id.rlHeader);
				FindViewById(Resource.Id.llButtons).LayoutParameters = rlParams;
			}
			else
			{
				FindViewById(Resource.Id.lBottom).Visibility = ViewStates.Visible;
				RelativeLayout.LayoutParams rlParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
				rlParams.AddRule(LayoutRules.CenterVertical);
				FindViewById(Resource.Id.llButtons).LayoutParameters = rlParams;
			}

			// Map setup runs only for a visible location. A new chrome client replaces m_client
			// each time. The JavaScript bridge receives m_iOrdinal, the field, not the iOrdinal
			// argument.
			if (location != null && !location.HideLocation)
			{
				ReflectionUtil.SetSoftwareLayer(FindViewById(Resource.Id.webView1));

				FindViewById<WebView>(Resource.Id.webView1).SetWebViewClient(new WebViewClient());

                m_client = new MyWebChromeClient(this);
                m_client.ActivityIsActive = true;
				FindViewById<WebView>(Resource.Id.webView1).SetWebChromeClient(m_client);

				FindViewById<WebView>(Resource.Id.webView1).Settings.JavaScriptEnabled = true;
				FindViewById<WebView>(Resource.Id.webView1).AddJavascriptInterface(new JSLocationClass(this, FindViewById<TextView>(Resource.Id.tvTitle), m_iOrdinal), "JSLocationClass");
			}

			// A null location stops here, after the layout changes above, so llInfo keeps whatever
			// it showed before.
			if (location == null)
			{
				return;
			}

			if (location.HideLocation == false)
			{
				// The map page is reloaded only when bRedrawMap is true; the tab handlers pass
				// false so the map keeps its state.
				if (bRedrawMap)
				{
					FindViewById(Resource.Id.tvTitle).Visibility = ViewStates.Visible;
					FindViewById<WebView>(Resource.Id.webView1).LoadUrl("file:///android_asset/map.html");
				}
			}

			// The Info tab is shown only when the location's amenities are marked for display.
			if (location.Info.Amenitites.DisplayAmenities)
			{
				FindViewById(Resource.Id.btnInfo).Visibility = ViewStates.Visible;
			}
			else
			{
				FindViewById(Resource.Id.btnInfo).Visibility = ViewStates.Gone;
			}

			
			// Every render inflates a fresh detail view, so click handlers attached below never
			// pile up on an earlier view.
			inflater = (LayoutInflater) this.GetSystemService("layout_inflater");
			detailView = null;
			
			
			// Reset button colors.
			FindViewById(Resource.Id.btnAddress).SetBackgroundColor (Android.Graphics.Color.Argb(0, 0, 0, 0));
			FindViewById(Resource.Id.btnInfo).SetBackgroundColor (Android.Graphics.Color.Argb(0, 0, 0, 0));
			FindViewById(Resource.Id.btnContact).SetBackgroundColor (Android.Graphics.Color.Argb(0, 0, 0, 0));
			FindViewById(Resource.Id.btnHours).SetBackgroundColor (Android.Graphics.Color.Argb(0, 0, 0, 0));
			
			
			if (m_currentInfo == CurrentInfo.Address)
			{
				// In the title, each literal "<br />" becomes a CRLF line break.
				detailView = inflater.Inflate(Resource.Layout.LocationsDetailAddress, null);
				detailView.FindViewById(Resource.Id.tvAddress1).Visibility = ViewStates.Visible;
				detailView.FindViewById(Resource.Id.tvCityStateZip).Visibility = ViewStates.Visible;
				detailView.FindViewById(Resource.Id.tvGetDirections).Visibility = ViewStates.Visible;
				detailView.FindViewById(Resource.Id.tvShareDirections).Visibility = ViewStates.Visible;
                detailView.FindViewById<TextView>(Resource.Id.tvTitle).Text = location.Title.Replace("<br />", "\r\n");
				// The active tab is marked with black at alpha 64; the other tabs were reset to
				// fully transparent just above.
				FindViewById(Resource.Id.btnAddress).SetBackgroundColor (Android.Graphics.Color.Argb(64, 0, 0, 0));

				if (! location.HideLocation)
				{
					// Address2 is added on its own line only when it is non-empty.
					string sAddress = location.Info.Address.Address1;
					
					if (!string.IsNullOrEmpty(location.Info.Address.Address2))
					{
						sAddress += "\r\n" + location.Info.Address.Address2;
					}
					
					
					detailView.FindViewById<TextView>(Resource.Id.tvAddress1).Text = sAddress;
					detailView.FindViewById<TextView>(Resource.Id.tvCityStateZip).Text = location.Info.Address.CityStateZip;
					
					
					
					detailView.FindViewById<TextView>(Resource.Id.tvGetDirections).Click += delegate
					{							
						// Builds a Google Maps directions URL with periods removed and spaces
						// turned into '+'. For example "12 Main St., Springfield" becomes
						// "12+Main+St,+Springfield". This handler sets it as the destination
						// (daddr).
						string sGMAddress = location.Info.Address.Address1 + ", " + location.Info.Address.CityStateZip;
						sGMAddress = "http://maps.google.com/maps?f=d&source=s_d&hl=en&z=14&daddr=" + sGMAddress.Replace(".", "").Replace(" ", "+") + "&output=embed";
						
						Uri uri = Uri.Parse(sGMAddress);
						Intent browserIntent = new Intent("android.intent.action.VIEW", uri);
						StartActivity(browserIntent);
					};
					
					detailView.FindViewById<TextView>(Resource.Id.tvShareDirections).Click += delegate
					{							
						// Same URL as above, but the address is sent as the start point (saddr)
						// instead of the destination.
						string sGMAddress = location.Info.Address.Address1 + ", " + location.Info.Address.CityStateZip;
						sGMAddress = "http://maps.google.com/maps?f=d&source=s_d&hl=en&z=14&saddr=" + sGMAddress.Replace(".", "").Replace(" ", "+") + "&output=embed";
						
						Uri uri = Uri.Parse(sGMAddress);
						Intent btn = new Intent("android.intent.action.VIEW", uri);
						StartActivity(btn);

					};

				}
				else
				{
					// A hidden location keeps the title but hides the address lines and both
					// direction links.
					detailView.FindViewById(Resource.Id.tvAddress1).Visibility = ViewStates.Gone;
					detailView.FindViewById(Resource.Id.tvCityStateZip).Visibility = ViewStates.Gone;
					detailView.FindViewById(Resource.Id.tvGetDirections).Visibility = ViewStates.Gone;
					detailView.FindViewById(Resource.Id.tvShareDirections).Visibility = ViewStates.Gone;
				}
				
			}
			
			if (m_currentInfo == CurrentInfo.Info)
			{
				detailView = inflater.Inflate(Resource.Layout.LocationItemInfoExtra, null);
				detailView.FindViewById<TextView>(Resource.Id.tvDressCode).Text = location.Info.Amenitites.DressCode;
				detailView.FindViewById<TextView>(Resource.Id.tvDressCode).Selected = true;
				detailView.FindViewById<TextView>(Resource.Id.tvParking).Text = location.Info.Amenitites.Parking;
				detailView.FindViewById<TextView>(Resource.Id.tvParking).Selected = true;
				detailView.FindViewById<TextView>(Resource.Id.tvAgeLevelPreference).Text = location.Info.Amenitites.AgeLevelPreference;
				// Zero seating or group size is shown as blank instead of "0"; the boolean
				// amenities below are shown as Yes or No.
				detailView.FindViewById<TextView>(Resource.Id.tvSeatingQzty).Text = (location.Info.Amenitites.SeatingQuantity == 0) ? "" : location.Info.Amenitites.SeatingQuantity.ToString();
				detailView.FindViewById<TextView>(Resource.Id.tvMaxGroupSize).Text = (location.Info.Amenitites.MaxGroupSize == 0) ? "" : location.Info.Amenitites.MaxGroupSize.ToString();
				
				detailView.FindViewById<TextView>(Resource.Id.tvSmokingAvailable).Text = location.Info.Amenitites.SmokingAllowed ? "Yes" : "No";
				detailView.FindViewById<TextView>(Resource.Id.tvDeliveryAvailable).Text = location.Info.Amenitites.DeliveryAvailable ? "Yes" : "No";
				detailView.FindViewById<TextView>(Resource.Id.tvTakeoutAvailable).Text = location.Info.Amenitites.TakeoutAvailable ? "Yes" : "No";
				detailView.FindViewById<TextView>(Resource.Id.tvReservationsAvailable).Text = location.Info.Amenitites.ReservationsAvailable ? "Yes" : "No";
				detailView.FindViewById<TextView>(Resource.Id.tvCateringAvailable).Text = location.Info.Amenitites.CateringAvailable ? "Yes" : "No";
				detailView.FindViewById<TextView>(Resource.Id.tvPetsAllowed).Text =  location.Info.Amenitites.PetsAllowed ? "Yes" : "No";
				detailView.FindViewById<TextView>(Resource.Id.tvWheelchairAccessible).Text =  location.Info.Amenitites.WheelchairAccessible ? "Yes" : "No";
				
				FindViewById(Resource.Id.btnInfo).SetBackgroundColor (Android.Graphics.Color.Argb(64, 0, 0, 0));
			}
			
			if (m_currentInfo == CurrentInfo.Contact)
			{
					// Contact panel: a row for each named person, then the location-wide phone,
					// fax and website, each hidden when empty.
					detailView = inflater.Inflate(Resource.Layout.LocationsDetailContact, null);
				
					
				
			if (location.Info.Contact.People.Count > 0)
			{
				var llContacts = detailView.FindViewById<LinearLayout>(Resource.Id.llContacts);
				
				foreach (var p in location.Info.Contact.People )
				{
						View vContact;
			
							vContact = inflater.Inflate(Resource.Layout.LocationsDetailContactItem, null);
						
						// A person is listed only when both first and last names are present; a
						// row without them is skipped even if it has a phone or email. The name
						// reads as "Ann Lee (Manager)", or "Ann Lee " with a trailing space when
						// Type is empty.
						if (!string.IsNullOrEmpty(p.FirstName) && !string.IsNullOrEmpty(p.LastName))
						{
							vContact.FindViewById<TextView>(Resource.Id.tvName).Text = string.Format("{0} {1} {2}", string.IsNullOrEmpty(p.FirstName) ? "" : p.FirstName, string.IsNullOrEmpty(p.LastName) ? "" : p.LastName, string.IsNullOrEmpty(p.Type) ? "" : "(" + p.Type +")");
							vContact.FindViewById<TextView>(Resource.Id.tvName).Visibility = ViewStates.Visible;
							
							if (!string.IsNullOrEmpty(p.Phone))
							{
								vContact.FindViewById<TextView>(Resource.Id.tvPhone).Text = string.Format("{0}", p.Phone);
								vContact.FindViewById<TextView>(Resource.Id.tvPhone).Visibility = ViewStates.Visible;
								
								vContact.FindViewById<TextView>(Resource.Id.tvPhone).Click += delegate
								{
									// The call offer appears only on devices with telephony.
									// Confirming opens the dialer with the number prefilled
									// through ACTION_DIAL, which does not place the call.
									if (this.PackageManager.HasSystemFeature("android.hardware.telephony") )
									{
										string sPhone = vContact.FindViewById<TextView>(Resource.Id.tvPhone).Text;
										
										

										MessageBox.Confirm(AppManager.Config.Options.GetAsString("app-name", ""),  "Would you like to call " + sPhone + "?", delegate(bool ok)
                                        {
											if (ok)
											{
												StartActivity(new Intent("android.intent.action.DIAL",  Android.Net.Uri.Parse("tel:" + sPhone)));
											}

                                        });
									}
									else
									{
                                        MessageBox.Alert(AppManager.Config.Options.GetAsString("app-name", ""),  "This device is not able to make phones calls!");
									}
								};
							}
							
							if (!string.IsNullOrEmpty(p.Email))
							{
								vContact.FindViewById<TextView>(Resource.Id.tvEmail).Text = string.Format("{0}", p.Email);
								vContact.FindViewById<TextView>(Resource.Id.tvEmail).Visibility = ViewStates.Visible;
								
								vContact.FindViewById<TextView>(Resource.Id.tvEmail).Click += delegate
								{
									string sEmail = vContact.FindViewById<TextView>(Resource.Id.tvEmail).Text;
									// The email's subject is the title of
									// Globals.Locations.Current, not necessarily the location
									// being displayed. The chooser lets the user pick the mail
									// app.
									Intent emailer = new Intent(Intent.ActionSend);
									emailer.SetType("text/html");
									emailer.PutExtra(Intent.ExtraEmail, new string[] { sEmail });
									emailer.PutExtra(Intent.ExtraSubject,  Globals.Locations.Current.Title);
									StartActivity(Intent.CreateChooser(emailer, "Send Email"));

								};
							}
							
							llContacts.AddView(vContact);
							
						}
					}
					
				}
				
				// Location-wide phone, using the same telephony check and dial confirmation as the
				// per-person numbers.
				if (! string.IsNullOrEmpty(location.Info.Contact.Phone))
				{
					detailView.FindViewById<TextView>(Resource.Id.tvPhone).Text = location.Info.Contact.Phone;
					detailView.FindViewById<TextView>(Resource.Id.tvPhone).Click += delegate 
					{
						
						// If the device is a phone, allow the user to call.
						if (this.PackageManager.HasSystemFeature("android.hardware.telephony") )
						{	
                            MessageBox.Confirm(AppManager.Config.Options.GetAsString("app-name", ""),  "Would you like to call " + location.Info.Contact.Phone + "?", delegate(bool ok)
                            {
								if (ok)
								{
									StartActivity(new Intent("android.intent.action.DIAL",  Android.Net.Uri.Parse("tel:" + location.Info.Contact.Phone)));
								}
                            });
						}
						else
						{
                            MessageBox.Alert(AppManager.Config.Options.GetAsString("app-name", ""),  "This device is not able to make phone calls!");
						}
						
					};
					detailView.FindViewById(Resource.Id.tvPhone).Visibility = ViewStates.Visible;
					detailView.FindViewById(Resource.Id.ivPhone).Visibility = ViewStates.Visible;
				}
				else
				{
					detailView.FindViewById(Resource.Id.tvPhone).Visibility = ViewStates.Gone;
					detailView.FindViewById(Resource.Id.ivPhone).Visibility = ViewStates.Gone;
				}
				
				// The fax line, its icon and its separator are shown or hidden together.
				if (! string.IsNullOrEmpty(location.Info.Contact.Fax))
				{
					detailView.FindViewById<TextView>(Resource.Id.tvFax).Text = location.Info.Contact.Fax;
					detailView.FindViewById(Resource.Id.tvFax).Visibility = ViewStates.Visible;
					detailView.FindViewById(Resource.Id.ivFax).Visibility = ViewStates.Visible;
					detailView.FindViewById(Resource.Id.ivSep).Visibility = ViewStates.Visible;
				}
				else
				{
					detailView.FindViewById(Resource.Id.tvFax).Visibility = ViewStates.Gone;
					detailView.FindViewById(Resource.Id.ivFax).Visibility = ViewStates.Gone;
					detailView.FindViewById(Resource.Id.ivSep).Visibility = ViewStates.Gone;
				}
				
				if (!string.IsNullOrEmpty(location.Info.Contact.Website))
				{
					detailView.FindViewById<TextView>(Resource.Id.tvWebsite).Text = location.Info.Contact.Website;
					detailView.FindViewById(Resource.Id.tvWebsite).Visibility = ViewStates.Visible;
					detailView.FindViewById(Resource.Id.ivWeb).Visibility = ViewStates.Visible;
					
					detailView.FindViewById(Resource.Id.tvWebsite).Click += delegate 
					{
						string sWebSite = location.Info.Contact.Website;
						
						if (!sWebSite.ToLower().StartsWith("http://") && ! sWebSite.ToLower().StartsWith("https://"))
						{
							sWebSite = "http://" + sWebSite;
						}
						
						StartActivity(new Intent("android.intent.action.VIEW",  Android.Net.Uri.Parse(sWebSite)));
					};
				}
				else
				{
					detailView.FindViewById(Resource.Id.tvWebsite).Visibility = ViewStates.Gone;
					detailView.FindViewById(Resource.Id.ivWeb).Visibility = ViewStates.Gone;
				}
				
				// The final separator appears only when both a phone and a website are present.
				if (string.IsNullOrEmpty(location.Info.Contact.Phone) || string.IsNullOrEmpty(location.Info.Contact.Website) )
				{
					detailView.FindViewById(Resource.Id.ivLastSep).Visibility = ViewStates.Gone;
				}
				else
				{
					detailView.FindViewById(Resource.Id.ivLastSep).Visibility = ViewStates.Visible;
				}
				
				FindViewById(Resource.Id.btnContact).SetBackgroundColor (Android.Graphics.Color.Argb(64, 0, 0, 0));
			}
			
			if (m_currentInfo == CurrentInfo.Hours)
			{
				// The hours layout's root is itself a ListView. It is scrolled to the position the
				// adapter reports as initial.
				detailView = inflater.Inflate(Resource.Layout.LocationsDetailHours, null);
				
				var adapter = new HoursAdapter(this);
				((ListView) detailView).Adapter = adapter;

                ((ListView)detailView).SetSelection(adapter.GetInitialPos());

				FindViewById(Resource.Id.btnHours).SetBackgroundColor (Android.Graphics.Color.Argb(64, 0, 0, 0));
			}

			// A hidden location's panel sits at the top of llInfo; otherwise it is centred.
			if (location != null && location.HideLocation)
			{
				FindViewById<RelativeLayout>(Resource.Id.llInfo).SetGravity(GravityFlags.Top);
			}
			else
			{
				FindViewById<RelativeLayout>(Resource.Id.llInfo).SetGravity(GravityFlags.Center);
			}


			// Clearing first ensures llInfo holds only the panel built by this call.
			FindViewById<RelativeLayout>(Resource.Id.llInfo).RemoveAllViews();
			FindViewById<RelativeLayout>(Resource.Id.llInfo).AddView(detailView);
		}

		#endregion
	}

}
