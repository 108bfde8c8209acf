/*
 * Shows a module's coupons in a WebView. Creation requires a network connection, then wires the
 * title bar to close the screen and the refresh button to reload the page. If the user has no
 * stored email, loading waits until the email dialog reports success. OnLoadItems builds the
 * coupon URL and shows a progress dialog whose Cancel button closes the activity through OnClick.
 * It hands that dialog to CouponsWebViewClient, which dismisses it when the page finishes.
 * Exceptions while loading or reloading are passed to MPackages.SaveLogData instead of being
 * shown.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using folio_android.Controls;
using Java.Lang;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Norralor;
using AndroidApp = Android.App.Application;
using Paths = System.Environment.SpecialFolder;
using Norralor.Services;
using MData;
using folio_android.Utility;
using Android.Support.V4.Widget;
using Android.Support.V4.View;
using Android.Support.V4.App;
using Exception = System.Exception;

namespace folio_android.Activities
{
	[Activity (Label="Coupons", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class CouponsActivity: BaseModuleViewController, IDialogInterfaceOnClickListener
	{
		private ProgressDialog m_pd;

		public CouponsActivity() : base()
		{
		}

		public CouponsActivity(Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.MenuCoupons, null, Resource.Drawable.Coupons, false, false);

			// Without internet the activity logs, shows an alert that can only be closed with OK,
			// and finishes; the return skips the rest of setup, so no handlers are attached.
			if(!Cymetra.Network.Availability.HasInternet)
			{
				MPackages.SaveLogData (this, true, "Coupon module has no network connection");
				new AlertDialog.Builder(this).SetTitle(Globals.Shell.Title).SetMessage("A valid network connection is required by this module. Please connect to a network and try again.").SetCancelable(false).SetPositiveButton(Android.Resource.String.Ok, (a, c) =>  {
					
					Finish();
				}).Create().Show();
				return;
			}

			FindViewById (Resource.Id.titleBar).Click += delegate 
			{
				Finish();
			};

			FindViewById<ImageView>(Resource.Id.imgCouponsRefresh).Click += RefreshCoupons_Click;

			FindViewById<WebView>(Resource.Id.wvCoupons).Settings.JavaScriptEnabled = true;
			FindViewById<View>(Resource.Id.wvCoupons).SetSoftwareLayer();

			// The module options "title" and "va-email-prompt" replace the default wording when
			// non-empty. Declining the prompt finishes the activity; accepting loads the coupons.
			if(!AppManager.Users.CurrentUser.HasValue("email"))
			{
				string sTitle = Module.Options.GetAsString("title", "");
				if(string.IsNullOrEmpty(sTitle))
				{
					sTitle = "Coupons";
				}

				string sMessage = Module.Options.GetAsString("va-email-prompt", "");
				if(string.IsNullOrEmpty(sMessage))
				{
					sMessage = "Your email address is required to use coupons at this business.";
				}

				new EmailDialog(this).ShowDialog(sTitle, sMessage, delegate(bool bSuccess) { 
					if(!bSuccess)
					{
						Finish(); return;
					}

					OnLoadItems();
				}, null);
			}

			Norralor.Logging.LogAction (LoggingActionEnum.CouponView, "");
		}

		/// <summary>
		/// Same email prompt as at creation, but declining here just leaves the current page in
		/// place; accepting reloads it.
		/// </summary>
		private void RefreshCoupons_Click(object sender, EventArgs e)
		{	
			if(!AppManager.Users.CurrentUser.HasValue("email"))
			{
				string sTitle = Module.Options.GetAsString("title", "");
				if(string.IsNullOrEmpty(sTitle))
				{
					sTitle = "Coupons";
				}

				string sMessage = Module.Options.GetAsString("va-email-prompt", "");
				if(string.IsNullOrEmpty(sMessage))
				{
					sMessage = "Your email address is required to use coupons at this business.";
				}

				new EmailDialog(this).ShowDialog(sTitle, sMessage, delegate(bool bSuccess) { 
					if(!bSuccess)
					{
						return;
					}

					try
					{
						FindViewById<WebView>(Resource.Id.wvCoupons).Reload();
					}
					catch(Exception ex)
					{
						MPackages.SaveLogData (this, true, "Coupon exception: " + ex.Message + "\r\n" + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\n" + ex.StackTrace);
					}

				}, null);
				return;
			}
			try
			{
				FindViewById<WebView>(Resource.Id.wvCoupons).Reload();
			}
			catch(Exception ex)
			{
				MPackages.SaveLogData (this, false, "Coupon exception: " + ex.Message + "\r\n" + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\n" + ex.StackTrace);
			}
		}

		public override void OnLoadItems ()
		{
			// Without a stored email nothing loads; the email dialog's callback calls this again
			// after success.
			if(!AppManager.Users.CurrentUser.HasValue("email"))
			{
				return;
			}

			string sURL = Norralor.Services.Factory.CreateCouponsUrl();
			WebView wv = FindViewById<WebView> (Resource.Id.wvCoupons);
			wv.Settings.JavaScriptEnabled = true;

			// Cancel is routed to this activity's OnClick, because the activity itself is the
			// dialog's click listener.
			m_pd = new ProgressDialog (this);
			m_pd.SetMessage ("Retrieving your coupons...");
			m_pd.SetCancelable(false);
			m_pd.SetButton((int)DialogButtonType.Negative, "Cancel", this);
			RunOnUiThread (() =>
				{
					m_pd.Show ();

					// A new client is built for each load and given this load's dialog, so it
					// dismisses that dialog and not an older one.
					wv.SetWebViewClient(new CouponsWebViewClient(this, m_pd));

					try
					{
						wv.LoadUrl(sURL);
					}
					catch(Exception ex)
					{
						MPackages.SaveLogData (this, false, "Coupon exception: " + ex.Message + "\r\n" + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\n" + ex.StackTrace);
					}
				});
		}

		/// <summary>
		/// Handles the progress dialog's Cancel by dismissing and clearing it, then finishing the
		/// activity and abandoning the page load.
		/// </summary>
		public new void OnClick(IDialogInterface dialog, int which)
		{
			if(m_pd != null)
			{
				m_pd.Dismiss();
				m_pd = null;
			}

			Finish();
		}
	}

	/// <summary>
	/// Holds the progress dialog for one load and dismisses it on the first finished page; later
	/// finishes find the field null and do nothing.
	/// </summary>
	public class CouponsWebViewClient : WebViewClient
	{
		Activity m_a;
		ProgressDialog m_pd;

		public CouponsWebViewClient(Activity a, ProgressDialog pd)
		{
			this.m_a = a;
			this.m_pd = pd;
		}

		public override bool ShouldOverrideUrlLoading (WebView view, string url)
		{
			// Defers to WebViewClient's default, so followed links load inside this WebView.
			return base.ShouldOverrideUrlLoading(view, url);   
		}

		public override void OnPageFinished(WebView view, string url)
		{
			base.OnPageFinished(view, url);

			m_a.RunOnUiThread (() =>
				{
					if(m_pd != null)
					{
						try
						{
							// Dismiss can throw if the activity's OnClick already dismissed this
							// same dialog, so the exception is swallowed.
							m_pd.Dismiss();
						}
						catch(Exception)
						{
							//could already be disposed
						}

						m_pd = null;
					}
				});
		}

		public override void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
		{
            // Any SSL certificate error cancels the load instead of proceeding.
            handler.Cancel();
		}
	}
}
