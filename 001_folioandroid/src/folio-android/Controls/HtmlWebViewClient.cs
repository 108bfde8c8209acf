using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.Webkit;
using Android.Content;
using Android.Content.PM;
using Cymetra;
using Android.App;
using Norralor;
using Android.Widget;
using Android.Views;
using Android.Util;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Graphics;
using System.Net;
using System.ComponentModel;

namespace folio_android.Controls
{
	public class HtmlWebViewClient : WebViewClient
	{
		/// <summary>
		/// Host activity; it supplies the views updated after each page load, the PackageManager
		/// for feature checks, StartActivity for intents and RunOnUiThread for callbacks.
		/// </summary>
		private Activity m_a;
		/// <summary>
		/// When true, plain http and https links load inside this view; when false they are handed
		/// to IntBrowser.CreateInternalBrowser instead.
		/// </summary>
		public bool KeepInUrlWebView = true;
		private bool m_bScannerIsRunning;
		private object m_objRequestLock;
		private string m_sOriginalUserAgent;

		// the session token goes over plain http only to the app's own server
		internal static bool IsAppServer(string host)
		{
			return ("http://" + host + "/").StartsWith(Cyvetix.Folio.AppManager.Config.ShellPackageServer.TrimEnd('/') + "/");
		}

		/// <summary>
		/// Shape of the JSON from the graph /me call; the login callback reads only email and
		/// birthday.
		/// </summary>
		class FBData
		{
			public string email { get; set; }
			public string birthday { get; set; }
			public string id { get; set; }
		}

		/// <summary>
		/// Watches a temporary login WebView and passes the access token to the callback once a
		/// loaded URL carries one.
		/// </summary>
		class FBWebViewClient : WebViewClient
		{
			Android.App.Activity m_a;
			Action<string> loginCallback;

			public FBWebViewClient(Android.App.Activity a, Action<string> callback)
						: base()
			{
				this.m_a = a;
				this.loginCallback = callback;
			}

			public override void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished(view, url);
				// 13 is the length of "access_token=". For "...#access_token=ABC&expires_in=60",
				// start lands on 'A' and end on '&', giving "ABC"; with no '&' after it, the rest
				// of the URL is the token. When '&' directly follows the '=', end equals start and
				// no callback is made.
				int start = url.IndexOf("access_token=");
				if (start > -1)
				{
					start += 13;
					int end = url.IndexOf('&', start);
					if (end > start)
					{
						loginCallback(url.Substring(start, end - start));
					}
					else if (end == -1)
					{
						loginCallback(url.Substring(start));
					}
				}
			}

		}

		public HtmlWebViewClient(Activity activity)
			: base()
		{
			m_a = activity;
			m_objRequestLock = new object();
		}

		public override Android.Webkit.WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, string url)
		{
			// Handle file : scheme by looking for a local mapping before proceeding
			WebResourceResponse response = base.ShouldInterceptRequest(view, url);
			if (url != null && url.Contains("file://"))
			{
				try
				{
					var extension = Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(url);
					if (!string.IsNullOrEmpty(extension))
					{
						var mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
						if (!string.IsNullOrEmpty(mimeType))
						{
							// Drops the leading "file:" so the remaining slashes and path can be
							// passed to File.Open.
							String path = url.Substring(5);
							System.IO.Stream fis = System.IO.File.Open(path, System.IO.FileMode.Open);
							if (fis != null)
							{
								response = new Android.Webkit.WebResourceResponse(mimeType, "utf-8", fis);
							}
						}
					}
				}
				catch (Exception) { }
			}
			return response;
		}

		public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
		{
			base.OnPageStarted(view,url, favicon);
		}

		public override void OnReceivedError(Android.Webkit.WebView view, Android.Webkit.ClientError errorCode, string description, string failingUrl)
		{
			base.OnReceivedError(view, errorCode, description, failingUrl);
		}

		public override void OnPageFinished(Android.Webkit.WebView view, string url)
		{
			Log.Debug("Vanity","HtmlWebViewClient:OnPageFinished(): url=" + url);

			// Rewrites every link whose target is "_blank" to open in the same frame, with its
			// href prefixed by "newtab:", so the click reaches ShouldOverrideUrlLoading and the
			// newtab: branch.
			string js = "javascript: var allLinks = document.getElementsByTagName('a'); if (allLinks) { var i; for(i=0; i<allLinks.length; i++) { var link = allLinks[i]; var target = link.getAttribute('target'); if (target && target == '_blank') { link.setAttribute('target','_self'); link.href = 'newtab:' + link.href; } }}";

			// EvaluateJavascript exists from API level 19; older versions run the script by
			// loading it as a javascript: URL.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
				view.EvaluateJavascript(js, null);
			else
				view.LoadUrl(js);

			// The forward, back and title views are optional in the activity's layout, so each is
			// updated only if found; the arrows show only when the view has history in that
			// direction.
			if (m_a.FindViewById(Resource.Id.imgWebViewForward) != null)
				m_a.FindViewById<ImageButton>(Resource.Id.imgWebViewForward).Visibility = view.CanGoForward() ? ViewStates.Visible : ViewStates.Gone;

			if (m_a.FindViewById(Resource.Id.imgWebViewBack) != null)
				m_a.FindViewById<ImageButton>(Resource.Id.imgWebViewBack).Visibility = view.CanGoBack() ? ViewStates.Visible : ViewStates.Gone;

			if (m_a.FindViewById(Resource.Id.txtWebServerTitle) != null)
				m_a.FindViewById<TextView>(Resource.Id.txtWebServerTitle).Text = view.Title;
		
			base.OnPageFinished(view, url);
		}

		public void DeleteCacheandCookies()
		{
			// Removes all cookies, including session cookies, between StartSync and Sync so the
			// change is written out through CookieSyncManager.
			CookieSyncManager mgr = CookieSyncManager.CreateInstance(m_a);
			mgr.StartSync();
			CookieManager cookieManager = CookieManager.Instance;
			cookieManager.RemoveAllCookie();
			cookieManager.RemoveSessionCookie();
			mgr.StopSync();
			mgr.Sync();
		}

		public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return false;
			}

			var lcUrl = url.ToLower();

			Log.Debug("Norralor", "HtmlWebViewClient:ShouldOverrideUrlLoading(): url=" + lcUrl);

			// Writes one user value and saves the user, with no reply to the page; anything other
			// than exactly key#value is ignored.
			if (lcUrl.StartsWith("setvar://"))
			{
				// setvar://TERMSSIGNED#Y
				string[] pieces = url.Substring(9).Split('#');
				if (pieces.Length == 2)
				{
					var user = Cyvetix.Folio.AppManager.Users.CurrentUser;
					user.SetValue(pieces[0], pieces[1]);

					var store = new Cyvetix.Folio.Stores.Users();
					store.Update(user);
				}

				// we won't follow this link
				return true;
			}

			if ( lcUrl.StartsWith("folio:") ) {
				var folioUrl = lcUrl.Substring(6+2); // get rid of 'folio://' and deal with remaining url
				var pieces = folioUrl.Split('/');

				if ( pieces.Length > 1 && pieces[0].Equals("modules") ) {	

					var sModuleId = pieces[1];
					if ( sModuleId.StartsWith("location") )
						sModuleId = "va-locations1";
	
					// The module is matched first by Id, then by Type; if neither matches, nothing
					// starts but the link is still consumed.
					var module = Cyvetix.Folio.AppManager.Content.Shell.Modules.FirstOrDefault( p => p.Id.Equals(sModuleId.ToLower()) );
					if ( module == null )
						module = Cyvetix.Folio.AppManager.Content.Shell.Modules.FirstOrDefault( p => p.Type.Equals(sModuleId.ToLower()) );

					if ( module != null )
						m_a.RunOnUiThread(() => WidgetAndMenuCreator.StartModule(m_a,module) );
				}

				// we won't follow this link
				return true;
			}

			if (lcUrl.StartsWith("debug://"))
			{
				// debug://string
				var sMsg = lcUrl.Substring(8).Replace("%20", " ");
				Android.Util.Log.Debug("Vanity", sMsg);
				return true;
			}

			// Lays a full-screen login WebView over the activity, reads the token from its
			// redirect, fetches email and birthday with that token, and calls the page's function
			// with a JSON string holding email, token and birthday, or with an error object if the
			// fetch fails.
			if (lcUrl.StartsWith("fblogon://"))
			{
				// fblogon://function
				var sCallback = url.Substring(10);

				Threading.InvokeOnMainThread(() =>
				{
					var wv  = new WebView(m_a);
					wv.Visibility = ViewStates.Visible;
					wv.Tag = 255;
                    
					wv.SetWebViewClient(new FBWebViewClient(m_a, delegate(string code)
                        
					   {
                            Threading.InvokeOnMainThread(delegate
							{
								wv.Visibility = ViewStates.Gone;
								// The overlay is removed and disposed before the profile request
								// starts, so only the page receives the result.
								m_a.FindViewById<ViewGroup>(Android.Resource.Id.Content).RemoveView(wv);
                                wv.Dispose(); 

							    var wc = new WebClient();
							    wc.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
							    {
									Threading.InvokeOnMainThread(delegate 
									{
										wc.Dispose();
										if (e.Error != null)
										{
											view.LoadUrl("javascript:" + sCallback + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
											return;
										}
										var fbData = Newtonsoft.Json.JsonConvert.DeserializeObject<FBData>(e.Result);
										var result = @"{""email"":"""+fbData.email+ @""",""token"":""" + code + @""",""birthday"":"""+fbData.birthday+@"""}";
										view.LoadUrl("javascript:"+sCallback+"('" + result + "')");
									});
								};
								wc.DownloadStringAsync(new Uri("https://graph.facebook.com/me?fields=email,birthday&access_token=" + code));
							});
					   }));
					wv.Focusable = true;
					wv.RequestFocus();

					wv.LoadUrl("https://www.facebook.com/dialog/oauth?client_id=YOUR_FACEBOOK_APP_ID&redirect_uri=https://www.facebook.com/connect/login_success.html&display=touch&response_type=token&scope=public_profile,email,user_birthday");
					// Sized to the screen dimensions kept on the application object and placed at
					// 0,0 so it covers the current content.
					var aParams = new AbsoluteLayout.LayoutParams((m_a.ApplicationContext as MyApp).ScreenWidth, (m_a.ApplicationContext as MyApp).ScreenHeight, 0, 0);
					m_a.AddContentView(wv, aParams);
				});


				// we won't follow this link
				return true;
			}

			if (lcUrl.StartsWith("fbkill://"))
			{
				// fbkill://
				// find the webview we added over the top
				var vg = m_a.FindViewById<ViewGroup>(Android.Resource.Id.Content);
				int count = vg.ChildCount;
				for (int i = 0; i < count; i++)
				{
					var g = vg.GetChildAt(i);
					var tag = vg.GetChildAt(i).Tag;
					// Removes only the first child tagged 255 and stops.
					if (tag != null && ((int)tag) == 255)
					{
						vg.RemoveView(vg.GetChildAt(i));
						break;
					}
				}
				// we won't follow this link
				return true;
			}

			if (lcUrl.StartsWith("fblogoff://"))
			{
				// fblogoff://function
				var sCallback = url.Substring(11);
				// Clears cookies so the next login dialog does not reuse the previous session,
				// then calls the page function with no arguments.
				DeleteCacheandCookies();
				view.LoadUrl("javascript:" + sCallback + "()");
				// we won't follow this link
				return true;
			}

			if (lcUrl.StartsWith("setvarc://"))
			{
				// setvarc://TERMSSIGNED#Y#function
				string[] sData = url.Substring(10).Split('#');
				// Needs exactly key#value#function; the user is saved before the function is
				// called, so the page can read the new value in its callback.
				if (sData.Length == 3)
				{
					var user = Cyvetix.Folio.AppManager.Users.CurrentUser;
					user.SetValue(sData[0], sData[1]);

					var store = new Cyvetix.Folio.Stores.Users();
					store.Update(user);

					m_a.RunOnUiThread(() => view.LoadUrl("javascript:" + sData[2] + "()"));
				}
				return true;
			}

			if (lcUrl.StartsWith("setvars://"))
			{
				// setvars://function#TERMSSIGNED#Y#OPTINSIGNED#Y
				List<string> Params = url.Substring(10).Split('#').ToList();
				if (Params.Count > 2)
				{
					string sCallback = Params[0];
					Params.RemoveAt(0);
					var user = Cyvetix.Folio.AppManager.Users.CurrentUser;
					for (int i = 0; i + 1 < Params.Count; i+=2)
					{
						user.SetValue(Params[i], Params[i + 1]);
					}
					var store = new Cyvetix.Folio.Stores.Users();
					store.Update(user);

					m_a.RunOnUiThread(() => view.LoadUrl("javascript:" + sCallback + "()"));
				}
				return true;
			}

			if (lcUrl.StartsWith("getvar://"))
			{
				// getvar://code#function
				string sValue;

				string[] sData = url.Substring(9).Split('#');
				if (sData.Length == 2)
				{
					// GetValue's result is inserted between single quotes unescaped.
					sValue = Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue(sData[0]);
					m_a.RunOnUiThread(() => view.LoadUrl("javascript:" + sData[1] + "('" + sValue + "')"));
				}
				return true;
			}

			if (lcUrl.StartsWith("getvars://"))
			{
				// getvars://function#code#code
				string sValue;
				string[] Params = url.Substring(10).Split('#');
				if (Params.Length > 1)
				{
					var sCallback = Params[0];
					List<string> SendParams = new List<string>();
					foreach (string sData in Params)
					{
						if (!sData.Equals(sCallback))
						{
							sValue = Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue(sData);
							if (sValue == null)
							{
								sValue = "";
							}
							SendParams.Add("'" + sData + "':'" + sValue + "'");
						}
					}
					string sOutput = string.Join(",", SendParams);
					m_a.RunOnUiThread(() => view.LoadUrl("javascript:" + sCallback + "(\"{" + sOutput + "}\")"));
				}
				return true;
			}

			if (lcUrl.StartsWith("addlog://"))
			{
				// addlog://type#value
				string[] sParts = url.Substring(9).Split('#');
				if (sParts.Length == 2)
				{
					// The type is matched ignoring case; types other than html and url are
					// ignored.
					if (sParts[0].ToLower().Equals("html"))
					{
						Norralor.Logging.LogAction(Norralor.LoggingActionEnum.HtmlScreenVisit, sParts[1]);
					}
					if (sParts[0].ToLower().Equals("url"))
					{
						Norralor.Logging.LogAction(Norralor.LoggingActionEnum.URLClick, sParts[1]);
					}
				}
				return true;
			}

			if (lcUrl.StartsWith("features://"))
			{
				// features://functionname
				string sFunction = url.Substring(11);
				// Replies with one JSON object passed as a single-quoted string: booleans for
				// device features and network, plus platform, OS release, display density,
				// installed shell package version ("0" if none), app version, stored push token,
				// HTML files path and screen size.
				if (sFunction.Length > 0)
				{
					var aFeatures = new List<string>();
					aFeatures.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower());
					aFeatures.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower());
					aFeatures.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower());
					aFeatures.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower());
					aFeatures.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower());
					aFeatures.Add("\"network\":" + Cymetra.Network.Availability.HasInternet.ToString().ToLower());
					aFeatures.Add("\"platform\":\"android\"");
					aFeatures.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release + "\"");
					aFeatures.Add("\"displayScale\":\"" + ((MyApp)m_a.Application).m_metrics.Density + "\"");
					// The shell package is looked up among installed packages by the configured
					// ShellPackageKey.
					Cymetra.And.Packaging.PackageRef package = ((Cyvetix.Ios.PackageManager)Cyvetix.Folio.AppManager.Packages).Installed.Where(p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault();
					if (package != null)
					{
						aFeatures.Add("\"dataversion\":\"" + package.Version + "\"");	
					}
					else
					{
						aFeatures.Add("\"dataversion\":\"0\"");
					}
					aFeatures.Add("\"appversion\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-version","") + "\"");
					aFeatures.Add("\"pushtoken\":\"" + Settings.GetString("DeviceToken", "") + "\"");
					aFeatures.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(Norralor.Globals.ContentPath, "contents","files","HTMLfiles") + "\"");
					aFeatures.Add("\"screenWidth\":" + (m_a.Application as MyApp).ScreenWidth.ToString());
					aFeatures.Add("\"screenHeight\":" + (m_a.Application as MyApp).ScreenHeight.ToString());

					m_a.RunOnUiThread(() => view.LoadUrl("javascript:" + sFunction + "('{" + string.Join(",", aFeatures) + "}')"));
				}
				return true;
			}

			if (lcUrl.StartsWith("location://"))
			{
				// location://functionname
				string sFunction = url.Substring(11);
				if (sFunction.Length > 0)
				{
					var location = Globals.GPSLocation.GetLastKnownLocation();
					m_a.RunOnUiThread(
						() =>
						{
							// Arguments go in the order longitude, latitude, accuracy; with no
							// last known location the function gets three zeros.
							if (location != null)
								view.LoadUrl("javascript:" + sFunction + "(" + location.Longitude + "," + location.Latitude + "," + location.Accuracy + ")");
							else
								view.LoadUrl("javascript:" + sFunction + "(0.0,0.0,0.0)");
						}
						);
				}
				return true;
			}

			if (lcUrl.StartsWith("merchant://"))
			{
				// merchant://functionname
				string sFunction = url.Substring(11);
				if (sFunction.Length > 0)
				{
					var aFeatures = new List<string> ();
					aFeatures.Add ("\"locations\":" + Globals.Locations.All.Count);
					// Only the shell title is escaped (single quotes and ampersands); the other
					// location fields are inserted as they are.
					aFeatures.Add ("\"name\":\"" + Norralor.Globals.Shell.Title.Replace ("'", "\\'").Replace("&","&amp;") + "\"");
					aFeatures.Add ("\"title\":\"" + Norralor.Globals.Locations.Current.Title + "\"");
					aFeatures.Add ("\"description\":\"" + Norralor.Globals.Locations.Current.Description + "\"");
					aFeatures.Add ("\"latitude\":" + Norralor.Globals.Locations.Current.Lat);
					aFeatures.Add ("\"longitude\":" + Norralor.Globals.Locations.Current.Lng);
					aFeatures.Add ("\"distance\":" + Norralor.Globals.Locations.Current.Distance);
					aFeatures.Add ("\"address1\":\"" + Norralor.Globals.Locations.Current.Info.Address.Address1+ "\"");
					aFeatures.Add ("\"address2\":\"" + Norralor.Globals.Locations.Current.Info.Address.Address2+ "\"");
					aFeatures.Add ("\"city\":\"" + Norralor.Globals.Locations.Current.Info.Address.City+ "\"");
					aFeatures.Add ("\"state\":\"" + Norralor.Globals.Locations.Current.Info.Address.State+ "\"");
					aFeatures.Add ("\"zip\":\"" + Norralor.Globals.Locations.Current.Info.Address.Zip+ "\"");
					aFeatures.Add ("\"id\":\"" + Norralor.Globals.Locations.Current.Id+ "\"");

					m_a.RunOnUiThread(() => view.LoadUrl("javascript:" + sFunction + "('{" + string.Join(",", aFeatures) + "}')"));
				}
				return true;
			}

			if (lcUrl.StartsWith("scanner://"))
			{
				if (m_bScannerIsRunning)
				{
					return true;
				}

				string sFunction = url.Substring(10);
				if (sFunction.Length > 0)
				{
					m_bScannerIsRunning = true;
					// With no camera or no flTopLayout view, the page gets an empty string at once
					// and the flag is cleared on the main thread.
					if (!m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera) || (m_a.FindViewById<RelativeLayout>(Resource.Id.flTopLayout) == null))
					{
						Threading.InvokeOnMainThread(() =>
							{
								view.LoadUrl("javascript:" + sFunction + "('')");
								m_bScannerIsRunning = false;
							}
						);
					}
					else
					{
						DoScanner(view, sFunction);
					}
				}
				return true;
			}

			if (lcUrl.StartsWith("sendmail://"))
			{
				// sendmail://address#subject#body
				string[] sParts = url.Substring(11).Split('#');
				// Needs exactly address#subject#body; the chooser lets the user pick a mail app.
				// If starting it throws, false is returned and the WebView tries to load the URL
				// itself.
				if (sParts.Length == 3)
				{
					Intent emailIntent = new Intent(Intent.ActionSend);
					emailIntent.PutExtra(Intent.ExtraEmail, new String[] { sParts[0] });
					emailIntent.PutExtra(Intent.ExtraSubject, sParts[1]);
					emailIntent.PutExtra(Intent.ExtraText, sParts[2]);
					emailIntent.SetType("message/rfc822");

					try
					{
						m_a.StartActivity(Intent.CreateChooser(emailIntent, "Send Email..."));
					}
					catch (Exception)
					{
						return false;
					}
				}
				return true;
			}

			if (lcUrl.StartsWith("request://"))
			{
				Android.Util.Log.Debug("Vanity", "request:// called, locking object");
				// DownloadStringAsync returns once the request starts, so the lock covers only
				// setup, and the completion handler runs after it is released.
				lock (m_objRequestLock)
				{
					// request://host/path#callback
					string[] sParts = url.Substring(10).Split('#');
					if (sParts.Length == 2)
					{
						var wc = new WebClient();
						wc.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
							{
							if (e.Error != null)
							{
								m_a.RunOnUiThread(() => view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')"));
								return;
							}
								string buffer = "";
								if (!string.IsNullOrEmpty(e.Result))
								{
									buffer = e.Result.Replace("'", "\\'");
								}
								var outStr = @"javascript:" + sParts[1] + @"('" + buffer + @"')";
								var sSessionHeader = wc.ResponseHeaders.Get("USER-SESSION-TOKEN");
								if (!string.IsNullOrEmpty(sSessionHeader))
								{
									Console.WriteLine("Got session header");
									Settings.SetString("LTSession", sSessionHeader);
								}
								m_a.RunOnUiThread(() => view.LoadUrl(outStr));
															
							};
						try
						{
							var sSession = Cymetra.Settings.GetString("LTSession", "");
							// The stored token is attached only when the host passes IsAppServer.
							if (!string.IsNullOrEmpty(sSession) && IsAppServer(sParts[0]))
							{
								wc.Headers.Add("USER-SESSION-TOKEN", sSession);
							}
							// The host/path part is fetched over http; the result is passed to the
							// callback as one single-quoted string with single quotes escaped.
							wc.DownloadStringAsync(new Uri(@"http://" + sParts[0]));
						}
						catch (Exception e)
						{
							Android.Util.Log.Debug("Vanity", "Exception calling DownloadStringAsync: " + e.Message);
							if (e.InnerException != null)
							{
								Android.Util.Log.Debug("Vanity", "Inner exception: " + e.InnerException.Message);
							}
							var sMsg = e.Message.Replace("'","\\'");
							if (e.InnerException != null)
							{
								sMsg += " : Inner Exception: " + e.InnerException.Message.Replace("'", "\\'");
							}
							m_a.RunOnUiThread(() => view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + sMsg + "\"}')"));
						}
					}
				}
				return true;
			}
			if (lcUrl.StartsWith("requests://"))
			{
				// requests://host/path#callback
				string[] sParts = url.Substring(11).Split('#');
				if (sParts.Length == 2)
				{
					Android.Util.Log.Debug("Norralor", lcUrl + " called");
					var wc = new WebClient();
					wc.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
					{
						if (e.Error != null)
						{
							Android.Util.Log.Debug("Norralor", "Error in request: " + e.Error.Message);
							view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
							return;
						}
						var sSessionHeader = wc.ResponseHeaders.Get("USER-SESSION-TOKEN");
						if (!string.IsNullOrEmpty(sSessionHeader))
						{
							Android.Util.Log.Debug("Norralor", "Found header token");
							Settings.SetString("LTSession", sSessionHeader);
						}
						var outStr = @"javascript:" + sParts[1] + @"('" + e.Result.Replace("'", "\\'") + @"')";
						m_a.RunOnUiThread(() =>
							{
								Android.Util.Log.Debug("Norralor", "calling " + outStr);
								view.LoadUrl(outStr);
							});
					};
					try
					{
						var sSession = Settings.GetString("LTSession", "");
						if (!string.IsNullOrEmpty(sSession))
						{
							Android.Util.Log.Debug("Norralor", "Found session in header");
							wc.Headers.Add("USER-SESSION-TOKEN", sSession);
							Console.WriteLine("Adding session header");
						}
						wc.DownloadStringAsync(new Uri(@"https://" + sParts[0]));
					}
					catch (Exception e)
					{
						m_a.RunOnUiThread(() =>
							{
								Android.Util.Log.Debug("Norralor", "Exception: " + e.Message);
								view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + e.Message.Replace("'", "\\'") + "\"}')");
							});
					}
				}
				return true;
			}

			// configOptions
			if (lcUrl.StartsWith("configoptions://"))
			{
				// configoptions://key#function
				string sValue;

				string[] sParts = url.Substring(16).Split('#');
				if (sParts.Length == 2)
				{
					sValue = Cyvetix.Folio.AppManager.Config.Options.GetAsString(sParts[0],"");
					m_a.RunOnUiThread(() => view.LoadUrl("javascript:" + sParts[1] + "('" + sValue.Replace("'", "\\'") + "')"));
				}
				return true;
			}

			// deviceid
			if (lcUrl.StartsWith("deviceid://"))
			{
				// deviceid://function
				string sFunction = url.Substring(11);
				if (sFunction.Length > 0)
				{
					string sDeviceID = Norralor.Globals.DeviceID;
					string sFunctionString = "javascript:" + sFunction + "('" + sDeviceID + "')";
					m_a.RunOnUiThread(() => view.LoadUrl(sFunctionString));
				}
				return true;
			}

			// pushtoken
			if (lcUrl.StartsWith("pushtoken://"))
			{
				// pushtoken://function
				string sFunction = url.Substring(12);
				if (sFunction.Length > 0)
				{
					// A null token is sent as an empty string.
					string sPushToken = String.IsNullOrEmpty(PushNotifications.CurrentDeviceToken) ? "": PushNotifications.CurrentDeviceToken;
					string sFunctionString = "javascript:" + sFunction + "('" + sPushToken + "')";
					m_a.RunOnUiThread(() => view.LoadUrl(sFunctionString));
				}
				return true;
			}

			if (lcUrl.StartsWith("clearparam://"))
			{
				// clearparam://
				Settings.SetString("htmlmodparam", "");
				return true;
			}
			// devopts 
			if (lcUrl.StartsWith("devopts://"))
			{
				// devopts://function
				string sFunction = url.Substring(10);

				if (!string.IsNullOrEmpty(sFunction))
				{
					var aDevOps = new List<string>();
					aDevOps.Add("\"pushtoken\":\"" + (string.IsNullOrEmpty(PushNotifications.CurrentDeviceToken) ? "": PushNotifications.CurrentDeviceToken) + "\"");
					aDevOps.Add("\"gcmtoken\":\"" + Settings.GetString("gcmtoken", "") + "\"");
					aDevOps.Add("\"deviceid\":\"" + Globals.DeviceID + "\"");
					aDevOps.Add("\"appverid\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString("dto-appverid", "") + "\"");
					aDevOps.Add("\"optInSeen\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("optInSeen") + "\"");
					aDevOps.Add("\"email\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("email") + "\"");
					aDevOps.Add("\"uname\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("uname") + "\"");
					aDevOps.Add("\"currentCountry\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("currentCountry") + "\"");
					aDevOps.Add("\"param\":\"" + Settings.GetString("htmlmodparam","") + "\"");
					aDevOps.Add("\"currentLocationID\":\"" + Norralor.Globals.Locations.Current.Id + "\"");
					var sLTColorF = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeFontColor", "");
					var sLTColorB = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeButtonColor", "");
					var sLTColorBG = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeBackgroundColor", "");					
					aDevOps.Add("\"backgroundColor\":\"" + sLTColorBG + "\"");
					aDevOps.Add("\"textColor\":\"" + sLTColorF + "\"");
					aDevOps.Add("\"buttonBackground\":\"" + sLTColorB + "\"");
					
					// Feature List
					var aFeatures = new List<string>();
					aFeatures.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower());
					aFeatures.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower());
					aFeatures.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower());
					aFeatures.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower());
					aFeatures.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower());
					aFeatures.Add("\"network\":" + Cymetra.Network.Availability.HasInternet.ToString().ToLower());
					aFeatures.Add("\"platform\":\"android\"");
					aFeatures.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release + "\"");
					aFeatures.Add("\"displayScale\":\"" + ((MyApp)m_a.Application).m_metrics.Density + "\"");
					Cymetra.And.Packaging.PackageRef package = ((Cyvetix.Ios.PackageManager)Cyvetix.Folio.AppManager.Packages).Installed.Where(p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault();
					if (package != null)
					{
						aFeatures.Add("\"dataversion\":\"" + package.Version + "\"");	
					}
					else
					{
						aFeatures.Add("\"dataversion\":\"0\"");
					}
					aFeatures.Add("\"appversion\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-version","") + "\"");
					aFeatures.Add("\"pushtoken\":\"" + Settings.GetString("DeviceToken", "") + "\"");
					aFeatures.Add("\"HTMLFiles\":\"" + System.IO.Path.Combine(Norralor.Globals.ContentPath, "contents","files","HTMLfiles") + "\"");
					aFeatures.Add("\"screenWidth\":" + (m_a.Application as MyApp).ScreenWidth.ToString());
					aFeatures.Add("\"screenHeight\":" + (m_a.Application as MyApp).ScreenHeight.ToString());
					
					
					string sFunctionString = "javascript:" + sFunction + "('{" + string.Join(",", aDevOps) + @",""features"":{" + string.Join(",", aFeatures) + @"}}')";
					m_a.RunOnUiThread(() => view.LoadUrl(sFunctionString));
				}
				return true;
			}

			// back
			if (lcUrl.StartsWith("back://"))
			{
				// Hands the navigation to the activity's own back handling.
				m_a.OnBackPressed();
				return true;
			}

			if (lcUrl.StartsWith("tel:"))
			{
				try
				{
					// Opens the dialer with the number filled in; if no activity can take the
					// intent, false lets the WebView handle the URL.
					Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
					m_a.StartActivity(intent);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			if (lcUrl.StartsWith("mailto:"))
			{
				try
				{
					// Opens a mail composer through ACTION_SENDTO; on failure the WebView handles
					// the URL.
					Intent intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse(url));
					m_a.StartActivity(intent);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			if ( lcUrl.StartsWith("newtab:")) {

				// Strips "newtab:" (7 characters) and opens the original link with ACTION_VIEW;
				// these URLs come from the script injected in OnPageFinished.
				Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url.Substring(7)));
				m_a.StartActivity(intent);
				return true;
			}
			
			if (lcUrl.StartsWith("http://") || lcUrl.StartsWith("https://"))
			{
				if (!KeepInUrlWebView)
				{
                    // The "@tlsview" marker is removed before the URL is passed to IntBrowser.
                    url = url.Replace("@tlsview", "");
					IntBrowser.CreateInternalBrowser(m_a, url);
					return true;
				}
				return false;
			}

			// return false to let webview handle call
			return false;
		}

		/// <summary>
		/// Runs one barcode scan with a custom overlay, then reports the text, escaped for a
		/// single-quoted JavaScript string, or an empty string to the page function. Being async
		/// void, the caller returns at once. Cancel clears m_bScannerIsRunning, so a Scan that
		/// completes afterwards only logs and sends nothing, and the page never receives two
		/// replies.
		/// </summary>
		public async void DoScanner(Android.Webkit.WebView view, string sFunction)
		{
			var options = new ZXing.Mobile.MobileBarcodeScanningOptions();
			// Only these five formats are decoded; codes in any other format are not reported.
			options.PossibleFormats = new List<ZXing.BarcodeFormat>()
			{
                ZXing.BarcodeFormat.QR_CODE,
                ZXing.BarcodeFormat.CODE_128,
                ZXing.BarcodeFormat.CODE_39,
                ZXing.BarcodeFormat.UPC_A,
                ZXing.BarcodeFormat.UPC_E
			};
			options.AutoRotate = false;
			var scanner = new ZXing.Mobile.MobileBarcodeScanner();
			scanner.UseCustomOverlay = true; //Set this to true
			View zxingOverlay = m_a.LayoutInflater.Inflate(Resource.Layout.zxing_overlay, null);
			scanner.CustomOverlay = zxingOverlay;

			// flash light button hookup
			Android.Widget.Button button = zxingOverlay.FindViewById<Android.Widget.Button> (Resource.Id.flashButton);
			// The torch button works only on devices reporting a flash; otherwise it is hidden but
			// keeps its space in the layout.
			if (m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash))
			{
				Android.Util.Log.Debug("Vanity","Flash found on camera, setting click handler on flash button");
				button.Click += delegate
				{
					scanner.ToggleTorch(); // toggle the flash
				};		
			}
			else
			{
				Android.Util.Log.Debug("Vanity","No flash found, making button invisible");
				button.Visibility = ViewStates.Invisible;
			}

			// cancel button hookup
			Android.Widget.Button button2 = zxingOverlay.FindViewById<Button> (Resource.Id.btnCancel);
			button2.Click += delegate
			{
				Android.Util.Log.Debug("Vanity","Cancel clicked, cancelling scanner and uninitializing library");
				scanner.Cancel();
				ZXing.Mobile.MobileBarcodeScanner.Uninitialize(m_a.Application);
				Threading.InvokeOnMainThread(() =>
					{
						Android.Util.Log.Debug("Vanity","Sending empty string to javascript");
						view.LoadUrl("javascript:" + sFunction + "('')");	
					});
				Android.Util.Log.Debug("Vanity","Setting scanner flag to false");
				m_bScannerIsRunning = false;
			};
				
			Android.Util.Log.Debug("Vanity","Starting scan operation");
			ZXing.Result result = await scanner.Scan(options);
			// The library is uninitialized after every scan that returns, in addition to the
			// cancel path.
			ZXing.Mobile.MobileBarcodeScanner.Uninitialize(m_a.Application);
			if (m_bScannerIsRunning)
			{
				if (result != null)
				{
					string strResult = result.Text;
					if (strResult == null)
					{
						strResult = "";
					}
					// Backslashes are escaped before single quotes, so the backslashes added for
					// quotes are not doubled again; "a'b\c" becomes a\'b\\c.
					string strEscaped = strResult.Replace("\\", "\\\\").Replace("'", "\\'");
					Threading.InvokeOnMainThread(() =>
						{
							Android.Util.Log.Debug("Vanity","Scanner result is " + strResult + ", sending to javascript");
							view.LoadUrl("javascript:" + sFunction + "('" + strEscaped + "')");
							Android.Util.Log.Debug("Vanity","Uninitializing library");
							Android.Util.Log.Debug("Vanity","Setting scanner flag to false");
							m_bScannerIsRunning = false;
						});
				}
				else
				{
					Threading.InvokeOnMainThread(() =>
						{
							Android.Util.Log.Debug("Vanity","Uninitializing library");
							Android.Util.Log.Debug("Vanity","Scan result was null...sending empty string to javascript");
							view.LoadUrl("javascript:" + sFunction + "('')");
							Android.Util.Log.Debug("Vanity","Setting scanner flag to false");
							m_bScannerIsRunning = false;
						});
				}
			}
			else
			{
				Android.Util.Log.Debug("Vanity","Scan() function returned but scanner flag was false, ignoring everything else");
			}
		}

		public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, Android.Net.Http.SslError error)
		{
			// Cancels the load on any SSL certificate error, so such pages never display.
			handler.Cancel();
		}

	}
}
