/*
 * Shows the signed-in user's punch cards in a swipe gallery and lets them punch or redeem the
 * selected card with a typed PIN or a scanned barcode, or reset cards with a merchant code.
 * OnCreate checks the network, wires the views and asks for an email if none is stored. OnResume
 * then calls OnLoadItems when the data is dirty; it may first install the resources package on a
 * worker thread. Init and ShowPunchcardData then fetch punch counts and fill the gallery adapter
 * with cards that are not complete. The fields m_pd, m_bIsLoading, m_bIsActive and m_bDataIsDirty
 * are shared by these paths. A punch runs from the menu through EnterPIN or DoScanner to DoPunch,
 * which refreshes the counts and redraws the card's web view.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Util;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Result = Android.App.Result;
using Norralor;
using Norralor.Models;
using Cyvetix.Folio;
using Cymetra;
using Norralor.Services;
using Newtonsoft.Json.Linq;
using Cyvetix.Folio.Stores;
using Android.Media;
using Newtonsoft.Json;
using MData;
using Android.Support.V7.Widget;
using folio_android.Controls;
using folio_android.Adapters;
using ZXing.Mobile;
using ZXing;
using Cyvetix.Ios;

namespace folio_android.Activities
{
	// This activity is for punchcards.

	[Activity(Label = "Punchcards", Theme = "@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class PunchcardsActivity : BaseModuleViewController, IDialogInterfaceOnClickListener
	{
		/// <summary>
		/// Set true only after a punch completes a card; back navigation returns Ok when it is set
		/// and Canceled otherwise.
		/// </summary>
		private bool m_bLoggedIn = false;
		/// <summary>
		/// Progress dialog shared by OnLoadItems, Init and ShowPunchcardData; whichever path
		/// dismisses it also sets it to null.
		/// </summary>
		private ProgressDialog m_pd = null;
		/// <summary>
		/// Recorded in OnCreate from the camera-flash feature; DoScanner queries that feature again
		/// on its own.
		/// </summary>
		private bool m_bHasFlash = false;
		/// <summary>
		/// True while the resources package installs on a worker thread; the back handlers, the
		/// email refusal and the dialog Cancel all return early while it is set, so the activity is
		/// not closed mid-install.
		/// </summary>
		private bool m_bIsLoading = false;
		/// <summary>
		/// True between OnResume and OnPause; Packages_UpdatesChanged reloads immediately only
		/// while this is set.
		/// </summary>
		private bool m_bIsActive = false;
		/// <summary>
		/// Starts true so that the first OnResume loads the cards.
		/// </summary>
		private bool m_bDataIsDirty = true;
		
		public PunchcardsActivity ()
		{
		}

		/// <summary>
		/// Passes the module to the base controller; the Module property used throughout this class
		/// comes from there.
		/// </summary>
		public PunchcardsActivity (Cyvetix.Folio.Api.Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			// Inflates punchcards_home through the base controller's OnCreate overload.
			OnCreate (bundle, Resource.Layout.punchcards_home, null, 0, false, false);

			// With no internet, the activity logs the problem and shows a non-cancelable alert
			// whose OK button cancels and finishes. It returns before any view is wired, so none
			// of the handlers below are attached.
			if (!Cymetra.Network.Availability.HasInternet) {

				MData.MPackages.SaveLogData (this, true, "Punch card module has no network connection");

				new Android.App.AlertDialog.Builder (this)
					.SetTitle (Norralor.Globals.Shell.Title)
					.SetMessage ("A valid network connection is required by this module. Please connect to a network and try again.")
					.SetCancelable(false)
					.SetPositiveButton(global::Android.Resource.String.Ok, delegate(object a, DialogClickEventArgs c){
						SetResult (Result.Canceled);
						Finish();
					})
					.Create ().Show();
				
				return;
			}

			// The page indicator shows white dots with no text, at a cell size of 11.
			FindViewById<ViewPageIndicator>( Resource.Id.indicator ).SetBackgroundColor (Norralor.Resources.ColorSelectorBackground);
			FindViewById<ViewPageIndicator>( Resource.Id.indicator ).DotColor = Color.White;
			FindViewById<ViewPageIndicator>( Resource.Id.indicator ).DisplayText = false;
			FindViewById<ViewPageIndicator>( Resource.Id.indicator ).CellSize = 11;

			// Header back is ignored while loading, closes the popup menu first if it is open, and
			// otherwise finishes with a result based on m_bLoggedIn.
			FindViewById (Resource.Id.cmdHeaderBack).Click += delegate(object o, EventArgs s) {
				if( m_bIsLoading ) return;
				if( FindViewById(Resource.Id.popupMenuList).Visibility == ViewStates.Visible ){
					TogglePunchMenu (null, null);
					return;
				}
				if (m_bLoggedIn)
					SetResult (Result.Ok);
				else
					SetResult (Result.Canceled);
				Finish ();
			};

			FindViewById<ImageView> (Resource.Id.btnRefresh).Click += RefreshButton_Click;
			FindViewById<OneScrollGallery> (Resource.Id.gallery).ItemSelected += PunchcardsGallery_ItemSelected;
			FindViewById<Button> (Resource.Id.btnPunch).Click += TogglePunchMenu;
			FindViewById<ImageView> (Resource.Id.btnPunchMenu).Click += TogglePunchMenu;
			// Menu item clicks reach PunchMenuItemSelected with the item's position and text.
			FindViewById<PopupMenuList> (Resource.Id.popupMenuList).ItemClick = PunchMenuItemSelected;

			// Without a stored email, OnLoadItems does nothing, so this dialog's success callback
			// is what loads the cards. On success it saves the user and then loads. If the user
			// refuses, the activity finishes unless a load is running. The title and prompt come
			// from the module options, with built-in defaults when they are empty.
			if (!AppManager.Users.CurrentUser.HasValue ("email")) {
				
				string title = Module.Options.GetAsString ("title", "");
				if (string.IsNullOrEmpty (title))
					title = "Punch Cards";
				
				string prompt = Module.Options.GetAsString ("va-email-prompt", "");
				if (string.IsNullOrEmpty (prompt))
					prompt = "Your email address is required to use punch cards at this business.";
				
				new EmailDialog (this).ShowDialog (title, prompt, (bSuccess) => {
					
					if (!bSuccess) {
						if( m_bIsLoading ) return;

						SetResult (Result.Canceled);
						Finish ();
						return;
					}
					
					new Users ().Update (AppManager.Users.CurrentUser);
					
					OnLoadItems ();
					
				});
			}

			// The camera feature decides whether a Scan Code entry is offered at all.
			var hasCamera = PackageManager.HasSystemFeature (Android.Content.PM.PackageManager.FeatureCamera);

			m_bHasFlash = PackageManager.HasSystemFeature (Android.Content.PM.PackageManager.FeatureCameraFlash);

			var optionsEntries = new List<string> ();

			// The first entry, marked with "~", acts as a header; PunchMenuItemSelected ignores
			// position 0. With a camera the list has 4 entries (header, Enter PIN, Scan Code,
			// Cancel); without one it has 3.
			optionsEntries.Add ("~How would you like to punch this card?");

			optionsEntries.Add ("Enter PIN");

			if (hasCamera) {
				optionsEntries.Add ("Scan Code");
			}

			optionsEntries.Add ("Cancel");

			var optionsList = optionsEntries.ToArray ();
			FindViewById<PopupMenuList> (Resource.Id.popupMenuList).Items = optionsList;
			// Tapping the list itself also closes it.
			FindViewById<PopupMenuList> (Resource.Id.popupMenuList).Click += TogglePunchMenu;

			Norralor.Logging.LogAction (LoggingActionEnum.MainView, "");

			// An invisible 30dip button sits at the bottom centre of the holder. Tapping it clears
			// txtCode and shows the lytInterceptTouch overlay for entering a reset code. For
			// example, on a display with density 2.0 the button is 60 px square.
			var button = new Button (this);
			var size = (int)TypedValue.ApplyDimension (ComplexUnitType.Dip, 30, Resources.DisplayMetrics);
			var layout = new RelativeLayout.LayoutParams (size, size);
			layout.AddRule (LayoutRules.AlignParentBottom);
			layout.AddRule (LayoutRules.CenterHorizontal);

			button.SetBackgroundColor (Color.Transparent);

			button.LayoutParameters = layout;

			button.Click += delegate(object a, EventArgs c) {
				if( !Cymetra.Network.Availability.HasInternet ) return;
				FindViewById<EditText>( Resource.Id.txtCode ).Text = "";
				FindViewById (Resource.Id.lytInterceptTouch).Visibility = ViewStates.Visible;
				FindViewById<EditText>( Resource.Id.txtCode ).RequestFocus ();
			};

			// Submit hides the overlay. A non-empty code is sent to InvalidatePunchcardsAndCoupons
			// on a worker thread, because that method blocks while it waits on each network call.
			FindViewById<Button> (Resource.Id.btnSubmit).Click += delegate(object a, EventArgs c) {
				if( !Cymetra.Network.Availability.HasInternet ) return;
				
				FindViewById (Resource.Id.lytInterceptTouch).Visibility = ViewStates.Gone;
				
				string code = FindViewById<EditText>( Resource.Id.txtCode ).Text;
				
				if( !string.IsNullOrEmpty( code ) ){
					
					Cymetra.Threading.InvokeOnWorkerThread( () => this.InvalidatePunchcardsAndCoupons( code ) );
					
				}
			};

			FindViewById<RelativeLayout> (Resource.Id.holder).AddView (button);
		}

		/// <summary>
		/// Must run off the UI thread. It collects every module in sections with id "va-punchcards"
		/// and resets their cards one at a time. It stops at the first timeout or failure and shows
		/// an alert on the UI thread. Without an email it does nothing.
		/// </summary>
		public void InvalidatePunchcardsAndCoupons(string sCode){
			
			if ( !AppManager.Users.CurrentUser.HasValue ("email") ){
				return;
			}
			
			var modules = new List<Cyvetix.Folio.Api.Module>();
			
			var secs = AppManager.Content.Shell.Sections.Where (o => o.Id.Equals ("va-punchcards")).ToList();
			
			foreach (var s in secs) {
				modules.AddRange (s.Modules);
			}
			
			var sEmail = AppManager.Users.CurrentUser.GetValue ("email");
			
			// One event serves every card; it is reset before each request so that each wait
			// covers only the current card's callback.
			var stopEvent = new AutoResetEvent (false);
			
			ProcessPunchResult punchResult = null;
			
			foreach (var module in modules) {
				
				var items = module.GetTypedItems<Punchcard> ().ToList();
				
				foreach (var pc in items) {
					
					stopEvent.Reset ();
					
					pc.InvalidatePunchcard (sEmail, sCode, pc.Id, (result, sError) => {
						
						if (!string.IsNullOrEmpty(sError))
						{
							// Log to service
							MData.MPackages.SaveLogData(this, true, "Exception invalidating punch cards: " + sError);
						}
						
						// The callback may run on another thread; the result is stored before Set
						// so the waiting thread reads it after WaitOne returns.
						punchResult = result;
						stopEvent.Set();
						
					});
					
					
					// Each card gets up to 30000 ms (30 s); with 3 cards the worst case before
					// completion is 90 s.
					if (!stopEvent.WaitOne(30000))
					{
						RunOnUiThread(() =>{
							AlertDialog.Builder dlg = new AlertDialog.Builder(this);
							
							dlg.SetIcon(Android.Resource.Drawable.IcDialogAlert);
							dlg.SetTitle ("Reset Error");
							dlg.SetMessage ("The attempt to reset a punchcard timed out. Check your network connection and try again.");
							
							dlg.SetPositiveButton("OK", delegate(object a, DialogClickEventArgs c){
							});
							
							dlg.Show();
						});
						
						return;
					}
					
					// A null result counts as a failure, the same as Succeeded being false.
					if (punchResult == null || !punchResult.Succeeded) {
						
						RunOnUiThread(() =>{
							AlertDialog.Builder dlg = new AlertDialog.Builder(this);
							
							dlg.SetIcon(Android.Resource.Drawable.IcDialogAlert);
							dlg.SetTitle ("Reset Error");
							dlg.SetMessage ("An incorrect code for this merchant was specified");
							
							dlg.SetPositiveButton("OK", delegate(object a, DialogClickEventArgs c){
							});
							
							dlg.Show();
						});

						return;
					}

				}
				
			}
			
		}
		
		/// <summary>
		/// Package updates reload at once while the activity is visible; otherwise they mark the
		/// data dirty for the next OnResume.
		/// </summary>
		public override void Packages_UpdatesChanged(object sender, EventArgs e)
		{
			if (m_bIsActive) {
				OnLoadItems ();
			} else {
				m_bDataIsDirty = true;
			}
		}

		/// <summary>
		/// Listener for the progress dialog's Cancel button (set in Init). It dismisses the dialog
		/// and finishes unless a package install is running.
		/// </summary>
		public void OnClick (IDialogInterface dialog, int which)
		{
			if (m_pd != null) {
				m_pd.Dismiss ();
				m_pd = null;
			}
			if( m_bIsLoading ) return;
			this.Finish ();
		}

		/// <summary>
		/// This is called when the back key on the phone is pressed
		/// </summary>
		 
		public override void OnBackPressed ()
		{
			// Back closes layers in order: the code overlay, then the web layout, then the popup
			// menu. Only when none of these is open does it finish with a result based on
			// m_bLoggedIn. Everything is ignored while loading.
			if( m_bIsLoading ) return;
			
			if( FindViewById(Resource.Id.lytInterceptTouch).Visibility == ViewStates.Visible ){
				FindViewById( Resource.Id.lytInterceptTouch ).Visibility = ViewStates.Gone;
				return;
			}

			if (FindViewById (Resource.Id.weblyt).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.weblyt).Visibility = ViewStates.Gone;
				return;
			}

			if (FindViewById (Resource.Id.popupMenuList).Visibility == ViewStates.Visible) {
				TogglePunchMenu (null, null);
				return;
			}
			
			if( m_bLoggedIn )
				SetResult( Result.Ok );
			else
				SetResult( Result.Canceled );
			
			Finish();
		}

		/// <summary>
		/// The menu key toggles the punch popup; returning false means no system options menu is
		/// shown.
		/// </summary>
		public override bool OnCreateOptionsMenu (Android.Views.IMenu menu)
		{
			TogglePunchMenu (null, null);
			return false;
		}

		/// <summary>
		/// Keeps the adapter's position and the indicator page in step with the gallery, then sets
		/// the punch button for the newly selected card.
		/// </summary>
		private void PunchcardsGallery_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			((PunchcardAdapter)FindViewById<Gallery>(Resource.Id.gallery).Adapter).CurrentPosition = e.Position;
			
			FindViewById<ViewPageIndicator>( Resource.Id.indicator ).CurrentPage = e.Position;

			var card = ((PunchcardAdapter)FindViewById<Gallery>(Resource.Id.gallery).Adapter)[e.Position];

			UpdateMenuForCard (card);
		}

		public void UpdateMenuForCard (Punchcard card)
		{
			if (card == null)
				return;
			
			string sMenuSelection = "";
			
			// An open card offers "Punch Card", otherwise a redeemable card offers "Redeem
			// Reward"; any other card gets empty text and both buttons are hidden. Invisible,
			// unlike Gone, keeps their layout space.
			if( card.IsOpen )
			{
				sMenuSelection = "Punch Card";
			}
			else if( card.IsRedeemable )
			{
				sMenuSelection = "Redeem Reward";
			}
			
			FindViewById<Button>( Resource.Id.btnPunch ).Text = sMenuSelection;
			
			if( sMenuSelection.Length == 0 ){
				FindViewById (Resource.Id.btnPunch).Visibility = ViewStates.Invisible;
				FindViewById (Resource.Id.btnPunchMenu).Visibility = ViewStates.Invisible;
			} else {
				FindViewById (Resource.Id.btnPunch).Visibility = ViewStates.Visible;
				FindViewById (Resource.Id.btnPunchMenu).Visibility = ViewStates.Visible;
			}
		}

		private void RefreshButton_Click (object sender, EventArgs e)
		{
			OnLoadItems ();
		}
		
		protected override void OnResume ()
		{
			base.OnResume ();
			
			m_bIsActive = true;
			// The flag is cleared once OnLoadItems returns, even when that call has only started
			// an install that is still running.
			if (m_bDataIsDirty) {
				OnLoadItems ();
				m_bDataIsDirty = false;
			}
		}
		
		protected override void OnPause ()
		{
			base.OnPause ();
			
			m_bIsActive = false;
		}
		
		/// <summary>
		/// Nothing happens without an email. For a multi-part shell package whose resources are not
		/// yet installed, the install runs on a worker thread with m_bIsLoading set. Its completion
		/// reparses the items and calls OnLoadItems again, which now takes the installed path, and
		/// also posts Init to the UI thread. Otherwise the items are reparsed for multi-part
		/// packages and Init runs directly.
		/// </summary>
		public override void OnLoadItems()
		{
			if (AppManager.Users.CurrentUser.HasValue ("email")) {

				Android.Util.Log.Debug("Vanity", "Punchcards: Email address present");

				if (AppManager.Packages.IsMultiPartPackage(AppManager.Config.ShellPackageKey)) {

					Android.Util.Log.Debug("Vanity", "This is a multi part package");
					
					if (!AppManager.Packages.IsPackageTypeInstalled (AppManager.Config.ShellPackageKey, Cyvetix.Ios.PackageManager.PackageType.Resources)) {
						
						Android.Util.Log.Debug("Vanity", "The package has NOT yet been installed");
						
						Toast.MakeText(this, "Downloading additional content. This screen will refresh when the download is complete, please wait", ToastLength.Long).Show ();

						m_pd = new ProgressDialog (this);
						m_pd.SetMessage ("Downloading additional content, please wait.");
						m_pd.SetCancelable (false);
						// Show is wrapped so that a failure to display the dialog does not stop
						// the install from starting.
						try {
							m_pd.Show ();
						} catch (Exception) {
						}

						
						Cymetra.Threading.InvokeOnWorkerThread (() => {
							
							m_bIsLoading = true;
						
							Android.Util.Log.Debug("Vanity", "Installing punchcard package");

							AppManager.Packages.InstallMultiPartPackage (AppManager.Config.ShellPackageKey, Cyvetix.Ios.PackageManager.PackageType.Resources);
							
						}, () =>{
							
							Module.ParseItems ();
							OnLoadItems ();
							m_bIsLoading = false;
							
							// need to jump to UI thread as we want to update iUI page from there
							RunOnUiThread (() => {
								Init ();
							});
						});
						
						return;
					}

					Module.ParseItems ();
				}

				Init ();

			}

		}

		/// <summary>
		/// Replaces any existing progress dialog with a "Retrieving your cards" dialog whose Cancel
		/// button calls OnClick. It then copies the module items and hands them, with the user's
		/// email, to ShowPunchcardData. Both the dismissal and the Show are posted to the UI
		/// thread, so they run after this method continues.
		/// </summary>
		public void Init()
		{
			if (m_pd != null) {
				// need to jump to UI thread as we want to update iUI page from there
				RunOnUiThread(() => {

					try{
						
						m_pd.Dismiss();
						
					}
					catch(Exception){
					}
					m_pd = null;
				});
			}

			m_pd = new ProgressDialog(this);
			m_pd.SetMessage("Retrieving your cards...");
			m_pd.SetCancelable(false);
			m_pd.SetButton((int)DialogButtonType.Negative, "Cancel", this);

			try
			{
				RunOnUiThread(() => {
					m_pd.Show();
				});
			}
			catch(Exception){
				if( m_bIsLoading ) return;
				
				Finish ();
				return;
			}

			var items = new List<Punchcard>();
			// Each module item must be a Punchcard; the foreach cast throws InvalidCastException
			// otherwise.
			foreach (Punchcard p in Module.Items) {
				items.Add (p);
			}

			ShowPunchcardData(AppManager.Users.CurrentUser.GetValue ("email"), items);
		}
		
		/// <summary>
		/// Requests counts for the given card ids on a worker thread. It copies each count's status
		/// and punch number onto the matching Module.Items card, then rebuilds the gallery on the
		/// UI thread. Example: with 3 cards where one is complete, the indicator stays visible (3
		/// is not below 2) and shows 2 pages for the 2 cards displayed.
		/// </summary>
		public void ShowPunchcardData(string sEmail, List<Punchcard> cards)
		{
			Cymetra.Threading.InvokeOnWorkerThread (() => {
				
				var punchcardService = Factory.CreatePunchcardService ();

				var vals = new List<string> ();
				foreach (var c in cards) {
					vals.Add (c.Id);
				}

				punchcardService.GetPunchCounts (sEmail, vals.ToArray (), (counts, sError) => {

					if (!string.IsNullOrEmpty(sError))
					{
						// Log to service
						MData.MPackages.SaveLogData(this, true, "Exception retrieving punch card data: " + sError);
					}

					var items = new List<Punchcard>();

					foreach (var c in Module.Items) {
						var card = (Punchcard)c;
						// A card with no matching count keeps its previous PunchStatus and
						// LastPunchCount.
						var pc = counts.Find(o => o.PunchId == card.Id);
						if (pc != null) {
							card.PunchStatus = pc.PunchableStatus;
							card.LastPunchCount = pc.NumPunches;
						}

						items.Add (card);
					}

					RunOnUiThread (() => {

						// The indicator is hidden based on all cards, before the complete ones are
						// filtered out.
						if (items.Count < 2) {
							FindViewById (Resource.Id.indicator).Visibility = ViewStates.Gone;
						}

						var itemsToShow = items.Where (c => !c.IsComplete).ToList ();
						
						// If every card is complete, an alert is shown and its callback finishes
						// the activity; the gallery is left unset.
						if( itemsToShow.Count == 0 )
						{
							string sAppName = AppManager.Config.Options.GetAsString("app-name","").Replace("\\","");
							
							MessageBox.Alert(sAppName, "There are no cards available at this time. Try again later.", (a) => {
								Finish ();
							});
							
							return;
						}
						
						var gallery = FindViewById<Gallery>( Resource.Id.gallery );
						gallery.Adapter = new PunchcardAdapter (this, itemsToShow);
						
						FindViewById<ViewPageIndicator>( Resource.Id.indicator ).Pages = itemsToShow.Count;
						FindViewById<ViewPageIndicator>( Resource.Id.indicator ).CurrentPage = 0;

						// The dialog may already have been dismissed and cleared by another path.
						if (m_pd == null) {
							return;
						}
			
						try{

							m_pd.Dismiss ();

						}
						catch(Exception){
						}
						finally {
							m_pd = null;
						}

					});
					
				});
				
			} );
			
		}
		
		/// <summary>
		/// Used both as a click handler and, with null arguments, to open or close the menu from
		/// code.
		/// </summary>
		public void TogglePunchMenu(object sender, EventArgs e)
		{
			if( FindViewById(Resource.Id.popupMenuList).Visibility == ViewStates.Visible )
				FindViewById(Resource.Id.popupMenuList).Visibility = ViewStates.Gone;
			else
				FindViewById(Resource.Id.popupMenuList).Visibility = ViewStates.Visible;
		}
		
		/// <summary>
		/// Shows a non-cancelable dialog holding the PIN layout. Submit ignores a code that is
		/// empty after trimming; otherwise it remembers the selected card and calls DoPunch. A
		/// failure shows the error on the main thread. On success, if the remembered card is now
		/// redeemable, the gallery and the menu are refreshed.
		/// </summary>
		public void EnterPIN()
		{
			var layoutInflater = (LayoutInflater)GetSystemService (LayoutInflaterService);
			var view = layoutInflater.Inflate (Resource.Layout.punchcards_pin, null);
			
			var builder = new AlertDialog.Builder (this);
			builder.SetView (view);
			builder.SetCancelable (false);
			
			var dlg = builder.Create ();
			
			view.FindViewById<Button> (Resource.Id.btnSubmit).Click += (o, s) => {
				
				string sCode = view.FindViewById<EditText> (Resource.Id.editText).Text.Trim ();
				
				if (sCode.Length == 0) {
					return;
				}
				
				var gallery = FindViewById<OneScrollGallery>( Resource.Id.gallery );
				var position = gallery.SelectedItemPosition;
				Punchcard card = ((PunchcardAdapter)gallery.Adapter) [position];

				DoPunch (sCode, (bSuccess, sErrorMessage) => {
					
					dlg.Dismiss ();
					
					if (!bSuccess) {
						
						Cymetra.Threading.InvokeOnMainThread (() => {
							MessageBox.Alert (AppManager.Config.Options.GetAsString ("app-name", ""), sErrorMessage, null);
						});
						
						return;
					}
					
					if( card.IsRedeemable )
					{

						Cymetra.Threading.InvokeOnMainThread (() => {
							((PunchcardAdapter)FindViewById<Gallery>(Resource.Id.gallery).Adapter).NotifyDataSetChanged ();
							UpdateMenuForCard (card);
						});
					}
				
				});
				
			};
			
			view.FindViewById<Button> (Resource.Id.btnCancel).Click += (o, s) => {
				dlg.Dismiss ();
			};
			
			// display dialog
			dlg.Show ();
			
			// The keyboard is requested from a posted callback once the EditText gains focus; the
			// RequestFocus call after Show triggers that focus change.
			EditText et = dlg.FindViewById<EditText> (Resource.Id.editText);
			et.FocusChange += (ve, h) => {
				et.Post (() => {
					var inputMethodManager = (InputMethodManager)GetSystemService (Android.Content.Context.InputMethodService);
					inputMethodManager.ShowSoftInput (et, ShowFlags.Implicit);
				});
			};
			dlg.FindViewById<EditText> (Resource.Id.editText).RequestFocus ();
		}

		/// <summary>
		/// Returns true once a punch or redeem request has started for the selected card. Without
		/// an email it returns false and never calls the callback. On success the callback gets
		/// (true, null) right after the count refresh starts, so the caller runs before the new
		/// counts are applied. On failure it gets (false, the result's ErrorMessage).
		/// </summary>
		public bool DoPunch(string sPIN, Action<bool,string> callback)
		{
			
			bool bHandled = false;
			
			if (AppManager.Users.CurrentUser.HasValue ("email")) {

				string sEmail = AppManager.Users.CurrentUser.GetValue ("email");
	
				var gallery = FindViewById<OneScrollGallery>( Resource.Id.gallery );
				var position = gallery.SelectedItemPosition;
				Punchcard card = ((PunchcardAdapter)gallery.Adapter) [position];

				card.ProcessPunchOrRedeem (sEmail, sPIN, (ppr, sError) => {

					if (!string.IsNullOrEmpty(sError))
					{
						// Log to service
						MData.MPackages.SaveLogData(this, true, "Exception with punchcard punch or redeem: " + sError);
					}
		
					// After a successful punch, counts are fetched again for every module item,
					// and only the punched card is updated from them.
					if (ppr.Succeeded) {
						var vals = new List<string> ();
						foreach (var c in Module.Items) {
							vals.Add (c.Id);
						}

						Factory.CreatePunchcardService().GetPunchCounts (sEmail, vals.ToArray (), (counts, sError2) => {

							if (!string.IsNullOrEmpty(sError2))
							{
								// Log to service
								MData.MPackages.SaveLogData(this, true, "Exception retrieving punch count: " + sError2);
							}

							var punch = counts.Find(o => o.PunchId == card.Id);
							if (punch != null) {
								card.PunchStatus = punch.PunchableStatus;
								card.LastPunchCount = punch.NumPunches;
							}
		
							RunOnUiThread (() => {
								Punchcard newCard = null;
								// A card that is not complete replaces the adapter item at its
								// position. A complete card is set to null at that position. If
								// the adapter then reports no cards, the activity finishes with
								// Ok. Otherwise the gallery and indicator return to the first card
								// and m_bLoggedIn becomes true.
								if (!card.IsComplete) {
									var gal = FindViewById<Gallery> (Resource.Id.gallery);
									var adapter = (PunchcardAdapter)gal.Adapter;
									adapter.SetPunchcardItem (position, card);
								} else {
									var gal = FindViewById<Gallery> (Resource.Id.gallery);
									var adapter = (PunchcardAdapter)gal.Adapter;
									adapter.SetPunchcardItem (position, null);
									if (adapter.Count == 0) {
										string sAppName = AppManager.Config.Options.GetAsString("app-name","");
										MessageBox.Alert(sAppName, "There are no more valid cards! Tap OK to return to the dashboard.", null);
										this.SetResult (Result.Ok);
										this.Finish ();
										return;
									}

									FindViewById<Gallery>( Resource.Id.gallery ).SetSelection(0);
									try{
										newCard = ((PunchcardAdapter)FindViewById<OneScrollGallery>( Resource.Id.gallery ).Adapter) [0];
									} catch (Exception){
										this.SetResult (Result.Ok);
										this.Finish ();
									}
									FindViewById<ViewPageIndicator>( Resource.Id.indicator ).Pages = ((PunchcardAdapter)(FindViewById<Gallery>( Resource.Id.gallery ).Adapter)).Count; 
									FindViewById<ViewPageIndicator>( Resource.Id.indicator ).CurrentPage = 0;

									m_bLoggedIn = true;
								}

								// The new count is stored in the options so that it is included in
								// the options JSON sent to the web view.
								card.Options.Set ("punches", card.LastPunchCount.ToString ());

								// The JSON is escaped so it fits inside a double-quoted JavaScript
								// string. Every " becomes \", so {"a":1} becomes {\"a\":1}. An
								// existing escape \" first becomes \\" and the second Replace
								// turns that into \\\", which JavaScript reads back as \".
								string sMetaJSE = card.Metadata.ToJSON (Norralor.Resources.ColorCaption).Replace ("\"", "\\\"").Replace ("\\\\\"", "\\\\\\\"");
								string sOptionsJSE = card.Options.ToJSON (Norralor.Resources.ColorCaption).Replace ("\"", "\\\"").Replace ("\\\\\"", "\\\\\\\"");
								string sJS = string.Format ("initCard(\"{0}\",\"{1}\");", sMetaJSE, sOptionsJSE);

								// Only the gallery's selected view receives initCard, and only
								// when the card is still open or redeemable.
								View view = FindViewById<OneScrollGallery> (Resource.Id.gallery).SelectedView;

								if (view != null) {
									if (card.IsOpen || card.IsRedeemable) {
										Log.Debug("Vanity", sJS);
										view.FindViewById<WebView> (Resource.Id.webPunchCard).LoadUrl ("javascript:" + sJS);
									}
								}

								// After a completed card, the menu reflects the first remaining
								// card instead of the punched one.
								if (newCard != null) {
									card = newCard;
								}

								UpdateMenuForCard (card);

							});
						});

						callback (true, null);

						return;
					}
					
					callback (false, ppr.ErrorMessage);
					
				});
				
				return true;
			}
			
			return bHandled;
		}

		public void PunchMenuItemSelected(int iPosition, string sItemText)
		{
			// Position 0 is the header entry. The menu closes before the chosen action runs;
			// "Cancel" matches neither text, so it only closes the menu.
			if (iPosition == 0)
				return;

			TogglePunchMenu(null,null);

			if( sItemText.Equals ("Enter PIN") ){
				EnterPIN();
			}
			
			if( sItemText.Equals ("Scan Code") ){
				DoScanner();
			}
		}

		/// <summary>
		/// Scans QR, Code 128, Code 39, UPC-A and UPC-E codes with a custom overlay. The overlay
		/// has a torch toggle (hidden without flash) and a Cancel button that stops the scanner. A
		/// null result skips punching. A failed punch shows an alert on the UI thread. The scanner
		/// is uninitialized after the await in every case.
		/// </summary>
		public async void DoScanner()
		{
			MobileBarcodeScanner.Initialize (Application);
			var opts = new MobileBarcodeScanningOptions() {
				PossibleFormats = new List<BarcodeFormat>() {
					BarcodeFormat.QR_CODE, BarcodeFormat.CODE_128, BarcodeFormat.CODE_39, BarcodeFormat.UPC_A, BarcodeFormat.UPC_E
				}
			};
			var scanner = new MobileBarcodeScanner();
			scanner.UseCustomOverlay = true;
			var overlay = LayoutInflater.Inflate (Resource.Layout.scanner_overlay, null);
			scanner.CustomOverlay = overlay;
			var flashButton = overlay.FindViewById<Button>(Resource.Id.cmdLight);
			if (PackageManager.HasSystemFeature (Android.Content.PM.PackageManager.FeatureCameraFlash)) {
				flashButton.Click += (a, c) => {
					scanner.ToggleTorch ();
				};
			} else {
				flashButton.Visibility = ViewStates.Invisible;
			}
			overlay.FindViewById<Button>(Resource.Id.btnCancel).Click += (object a, EventArgs c) => {
				scanner.Cancel();
				MobileBarcodeScanner.Uninitialize(Application);
			};

			var result = await scanner.Scan(opts);

			if (result != null) {
				string sCode = result.Text;

				var gallery = FindViewById<OneScrollGallery>( Resource.Id.gallery );
				var position = gallery.SelectedItemPosition;
				Punchcard card = ((PunchcardAdapter)gallery.Adapter) [position];

				DoPunch (sCode, (bSuccess, sErrorMessage) => {
					
					if (!bSuccess) {
						var builder = new AlertDialog.Builder (this);
						builder.SetTitle(AppManager.Config.Options.GetAsString("app-name",""));
						builder.SetMessage (sErrorMessage);
						builder.SetPositiveButton ("OK", (o, s) => {
						});
						RunOnUiThread (() => {
							try {
								builder.Show ();
							} catch (Exception) {
							}
						});
					}

				});
			}

			MobileBarcodeScanner.Uninitialize (Application);
		}


	}
}
