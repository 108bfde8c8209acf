/*
 * Opens the URL passed in the "url" intent extra in an embedded WebView and closes itself when
 * that extra is missing or empty. Tapping the title bar also closes it.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Norralor;
using Norralor.Models;
using Cyvetix.Folio.Api;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Views;
using Android.Runtime;
using Android.Content.PM;
using Android.Util;
using folio_android.Controls;
using Android.Webkit;
using folio_android.Utility;

namespace folio_android.Activities
{
	[Activity(Label="Web Site", Theme="@style/Theme.Splash", ScreenOrientation = ScreenOrientation.Nosensor)]
	public class WebsiteViewerActivity : BaseActivity
	{	
		protected override void OnCreate(Bundle savedInstanceState)
		{			
			base.OnCreate (savedInstanceState, Resource.Layout.WebsiteViewer, "Web Viewer", Resource.Drawable.ic_content_browser, false);

			string sURL = Intent.GetStringExtra ("url");
			// Returning right after Finish stops the setup, so no WebView is configured without a
			// URL.
			if(string.IsNullOrEmpty (sURL))
			{
				Finish();
				return;
			}
		
			FindViewById(Resource.Id.TextNavBarTitle).Click += delegate {
				Finish();
			};

			ReflectionUtil.SetSoftwareLayer (FindViewById (Resource.Id.webView1));
					
			// A plain WebViewClient keeps link navigation inside this WebView instead of passing
			// it to a browser.
			FindViewById<WebView>(Resource.Id.webView1).SetWebViewClient(new WebViewClient());

			FindViewById<WebView> (Resource.Id.webView1).LoadUrl (sURL);
		}
	}
}
