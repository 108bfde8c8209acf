/*
 * Shows the first UrlModule of a module either in an embedded WebView or in an external browser.
 * OnCreate makes the title tap close the screen and binds the forward and back buttons to the
 * WebView's history. OnLoadItems configures the WebView and decides where the URL opens. The
 * lifecycle overrides pause and resume the WebView and cookie syncing together.
 */
using System;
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
using Android.Content;
using Android.Net;
using folio_android.Utility;

namespace folio_android.Activities
{
	[Activity(Label="Url", Theme="@style/Theme.Splash", ScreenOrientation = ScreenOrientation.Nosensor)]
	public class UrlActivity : BaseModuleViewController
	{	
		/// <summary>
		/// Created lazily and kept across OnLoadItems calls, so a KeepInUrlWebView value set for
		/// one URL stays on the same client.
		/// </summary>
		HtmlWebViewClient webViewClient;

		public UrlActivity(){}

		public UrlActivity(Module module):base(module){}

		protected override void OnCreate (Bundle bundle) {
			
			base.OnCreate (bundle, Resource.Layout.VideoWeb, null, Resource.Drawable.ic_content_browser, false, false);

			FindViewById(Resource.Id.TextNavBarTitle).Click += delegate {
				Finish ();
			};

			FindViewById(Resource.Id.layout_nav).SetBackgroundColor(Norralor.Resources.ColorSelectorBackground);

			FindViewById<ImageButton>(Resource.Id.buttonForward).Click += delegate {
				if(FindViewById<WebView>(Resource.Id.webView1).CanGoForward())
					FindViewById<WebView>(Resource.Id.webView1).GoForward();
			};

			FindViewById<ImageButton>(Resource.Id.buttonBackward).Click += delegate {
				if(FindViewById<WebView>(Resource.Id.webView1).CanGoBack())
					FindViewById<WebView>(Resource.Id.webView1).GoBack();
			};

			Norralor.Logging.LogAction (LoggingActionEnum.ClickModuleUrl, "");
		}

		public void Packages_UpdatesChanged (object sender, EventArgs e)
		{
			this.OnLoadItems ();
		}
		
		public override void OnBackPressed ()
		{
			base.OnBackPressed ();
		}
		
		protected override void OnStop ()
		{
			base.OnStop ();
			// Cookie syncing is stopped in both OnPause and OnStop and restarted only in OnResume.
			CookieSyncManager.Instance.StopSync ();
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			FindViewById<WebView> (Resource.Id.webView1).OnResume ();
			CookieSyncManager.Instance.StartSync ();
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			FindViewById<WebView> (Resource.Id.webView1).OnPause ();
			CookieSyncManager.Instance.StopSync ();
		}

		public override void OnLoadItems ()
		{
			var urlModules = GetModuleData<UrlModule> ();
			
			// Only the first UrlModule is used; an empty list or an empty URL leaves the WebView
			// unconfigured.
			if(urlModules.Count > 0)
			{
				string urlString = urlModules[0].Url;
				if(!string.IsNullOrEmpty(urlString))
				{
					WebView webView = FindViewById<WebView> (Resource.Id.webView1);
					ReflectionUtil.SetSoftwareLayer (webView);
					if(webViewClient == null)
						webViewClient = new HtmlWebViewClient (this);
					webView.SetWebViewClient (webViewClient);
					webView.SetWebChromeClient (new HtmlWebChromeClient (this));
					webView.Settings.JavaScriptEnabled = true;
				    webView.Focusable = true;
                    webView.FocusableInTouchMode = true;

                    webView.Settings.DomStorageEnabled = true;

					// CookieSyncManager.Instance, used by the lifecycle overrides, needs
					// CreateInstance to have run first.
					CookieSyncManager.CreateInstance (this);

					if(!urlString.StartsWith ("http://") && !urlString.StartsWith ("https://"))
						urlString = "http://" + urlString;

					if(urlString.EndsWith("@tlsview"))
					{
						urlString = urlString.Replace ("@tlsview", "");
						if(webViewClient == null)
							webViewClient = new HtmlWebViewClient (this);
						webViewClient.KeepInUrlWebView = false;
					}

					// BrowserType "internal" loads the page in the WebView; any other value hands
					// the URL to an ACTION_VIEW intent and finishes this activity, so going back
					// skips the empty screen.
					if(urlModules[0].BrowserType.Equals("internal"))
						FindViewById<WebView> (Resource.Id.webView1).LoadUrl (urlString);
					else
					{
						Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(urlString));
						
						StartActivity(intent);
						
						Finish ();
					}
				}
			}
		}
	}
}
