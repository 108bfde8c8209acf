/*
 * Shows the module's HTML pages either as a list of titles or as one page in a WebView, with back
 * and forward buttons for the WebView's history. OnLoadItems keeps only pages with at least one
 * URL and opens the page directly when exactly one remains. ShowPage and ShowList swap which of
 * the WebView and the list is visible, and OnBackPressed walks that back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Cyvetix.Folio.Api;
using Norralor;
using Norralor.Models;
using folio_android.Adapters;
using folio_android.Controls;
using folio_android.Utility;

namespace folio_android.Activities
{
	[Activity (Label="Html", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class HtmlActivity : BaseModuleViewController
	{
		RowAdapter<HtmlModule> m_adapter;

		public HtmlActivity() : base()
		{
		}

		public HtmlActivity(Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.HtmlModule, null, Resource.Drawable.html_40x40, false, false);

			FindViewById (Resource.Id.titleBar).Click += delegate 
			{
				Finish();
			};

			FindViewById<ImageButton> (Resource.Id.imgWebViewBack).Click += delegate 
			{
				if (FindViewById<WebView> (Resource.Id.wvHtmlViewer).CanGoBack ())
					FindViewById<WebView> (Resource.Id.wvHtmlViewer).GoBack ();
			};

			FindViewById<ImageButton> (Resource.Id.imgWebViewForward).Click += delegate 
			{
				if (FindViewById<WebView> (Resource.Id.wvHtmlViewer).CanGoForward ())
					FindViewById<WebView> (Resource.Id.wvHtmlViewer).GoForward ();
			};

			FindViewById<ListView> (Resource.Id.lvHtmlItemList).ItemClick += (sender, e) => ShowPage (m_adapter[e.Position]);

			Norralor.Logging.LogAction (LoggingActionEnum.HtmlView, "");
		}

		public override void OnLoadItems ()
		{
			// Pages with no items are dropped here, which lets ShowPage read Items[0] directly.
			var pages = Module.GetTypedItems<HtmlModule> ().Where (p => p.Items.Count > 0).ToList ();

			WebView webView = FindViewById<WebView> (Resource.Id.wvHtmlViewer);
			ReflectionUtil.SetSoftwareLayer (webView);
			// The WebView is set up on every load, before any page is shown, with JavaScript and
			// DOM storage turned on.
			webView.SetWebViewClient (new HtmlWebViewClient (this));
			webView.SetWebChromeClient (new HtmlWebChromeClient (this));
			webView.Settings.JavaScriptEnabled = true;
			webView.Settings.DomStorageEnabled = true;

			m_adapter = new RowAdapter<HtmlModule> (this, Resource.Layout.HtmlListItemLayout, pages, (view, page, position) => {
				view.FindViewById<TextView> (Resource.Id.tvTitle).Text = page.Title;
			});

			FindViewById<ListView> (Resource.Id.lvHtmlItemList).Adapter = m_adapter;
			FindViewById (Resource.Id.tvNoItems).Visibility = pages.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

			// With one page there is nothing to choose from, so it opens at once.
			if (pages.Count == 1)
				ShowPage (pages[0]);
			else
				ShowList ();
		}

		void ShowPage(HtmlModule page)
		{
			string sUrl = page.Items[0];
			if (!sUrl.Contains ("://"))
				sUrl = "file://" + sUrl;

			FindViewById<WebView> (Resource.Id.wvHtmlViewer).LoadUrl (sUrl);
			FindViewById (Resource.Id.wvHtmlViewer).Visibility = ViewStates.Visible;
			FindViewById (Resource.Id.rlHtmlItems).Visibility = ViewStates.Gone;
		}

		void ShowList()
		{
			FindViewById (Resource.Id.wvHtmlViewer).Visibility = ViewStates.Gone;
			FindViewById (Resource.Id.rlHtmlItems).Visibility = ViewStates.Visible;
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// The activity's resume and pause are passed on to the WebView so it resumes or pauses
			// its own work with the activity.
			FindViewById<WebView> (Resource.Id.wvHtmlViewer).OnResume ();
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			FindViewById<WebView> (Resource.Id.wvHtmlViewer).OnPause ();
		}

		public override void OnBackPressed ()
		{
			WebView webView = FindViewById<WebView> (Resource.Id.wvHtmlViewer);

			// Back first steps through the WebView's history, then returns to the list when there
			// are several pages. With one page, or from the list, it leaves the activity.
			if (webView.Visibility == ViewStates.Visible)
			{
				if (webView.CanGoBack ())
				{
					webView.GoBack ();
					return;
				}

				if (m_adapter.Count > 1)
				{
					ShowList ();
					return;
				}
			}

			base.OnBackPressed ();
		}
	}
}
