/*
 * Shows a map page in a WebView above a list of all locations, and returns the tapped location's
 * index to the activity that started it. The "CanExit" extra decides whether the user may leave
 * without choosing: when false, back presses are ignored and the caption bar does not close the
 * screen. The list is given the GPS position when one is known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Norralor;
using folio_android.Adapters;
using folio_android.Utility;

namespace folio_android.Activities
{
	[Activity (Label="Location Map", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class LocationMapActivity : BaseActivity
	{
		LocationAdapter m_adapter;
		bool m_bCanExit;

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.LocationMap, "Select a Location", Resource.Drawable.Location, false);

			// Defaults to true when the starting intent does not set the extra.
			m_bCanExit = Intent.GetBooleanExtra ("CanExit", true);

			//the locations on the map page, the nearest first in the list below it
			WebView webView = FindViewById<WebView> (Resource.Id.wvMap);
			ReflectionUtil.SetSoftwareLayer (webView);
			webView.SetWebViewClient (new WebViewClient ());
			webView.Settings.JavaScriptEnabled = true;
			webView.AddJavascriptInterface (new JSLocationClass (this, FindViewById<TextView> (Resource.Id.tvMapStatus), -1), "JSLocationClass");
			webView.LoadUrl ("file:///android_asset/map.html");

			// GPSLocation may be missing or have no last fix; either way the adapter gets no
			// position.
			var gps = Globals.GPSLocation != null ? Globals.GPSLocation.GetLastKnownLocation () : null;

			if (gps != null)
				m_adapter = new LocationAdapter (this, Globals.Locations.All, gps.Latitude, gps.Longitude);
			else
				m_adapter = new LocationAdapter (this, Globals.Locations.All);

			ListView lvLocations = FindViewById<ListView> (Resource.Id.lvLocations);
			lvLocations.Adapter = m_adapter;
			// The list position goes through the adapter to become an index into
			// Globals.Locations.All.
			lvLocations.ItemClick += (sender, e) => SelectLocation (m_adapter.GetDataLocationOffset (e.Position));

			if (m_bCanExit)
			{
				FindViewById (Resource.Id.captionBar).Click += delegate 
				{
					Finish();
				};
			}

			Norralor.Logging.LogAction (LoggingActionEnum.LocationsViewed, "");
		}

		//hands the chosen location (its index in Globals.Locations.All) back to LocationsActivity
		public void SelectLocation(int iOrdinal)
		{
			// A negative index from the adapter means nothing to select, so the screen stays open.
			if (iOrdinal < 0)
				return;

			Intent data = new Intent ();
			data.PutExtra ("ordinal", iOrdinal);
			SetResult (Result.Ok, data);
			Finish ();
		}

		public override void OnBackPressed ()
		{
			//on the first run a location must be chosen
			if (!m_bCanExit)
				return;

			// Canceled tells the caller that no location was chosen.
			SetResult (Result.Canceled);
			base.OnBackPressed ();
		}
	}
}
