/*
 * Builds the activity's home screen: a web-page title view at the top, then one inflated tile for
 * each enabled module that passes the location rules, then one web view for each dashboard widget,
 * all stacked in one vertical container. AddWidgetsToScrollView does the building. Before loading
 * the title page it patches the page's HTML on disk to add a notifications button, and it installs
 * TitleWebViewClient, which calls initDashboard and setNotificationNumber in the page once it has
 * loaded. Tiles and title-page links open modules through StartModule, which uses
 * CanNetworkWidgetRun to check for a network first. TitleWebViewClient also turns custom URL
 * schemes requested by page script into native actions and sends results back by loading
 * "javascript:" URLs into the same view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Java.Interop;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Timers;
using folio_android.Utility;
using Android.Webkit;
using System.Net;
using System.IO;
using Cyvetix.Folio.Api;

namespace folio_android.Controls
{
	/// <summary>
	/// Activity helper methods
	/// </summary>
	class WidgetAndMenuCreator
	{
		/// <summary>
		/// Rebuilds the whole home container on every call. The activity's Application must be
		/// MyApp because of the casts below. Because TitleWebViewClient casts its activity to
		/// folio_android.Activities.Main when a page finishes, the activity passed in is expected
		/// to be that type.
		/// </summary>
		public static void AddWidgetsToScrollView(Activity context)
		{
			// Tints the overlay view that sits over the home screen's background.
			context.FindViewById(Resource.Id.viewScreenOverlay).SetBackgroundColor(Norralor.Resources.ColorHomeOverlay);
			// One inflater is reused for every module tile and widget tile below.
			LayoutInflater li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);

			// Every tile, the title host included, is added to this container in order, so its
			// child order matches the order of creation.
			LinearLayout widgetContainer = context.FindViewById<LinearLayout>(Resource.Id.linearview);

			// clear out any widgets already added
			widgetContainer.RemoveAllViews();

			// Counts the views added so far. Any count above zero gives the next tile a 24-pixel
			// top margin. The title host is counted at the end of the title setup, so every module
			// tile and widget after it gets that margin.
			int iWidgetsAdded = 0;
			// Carries the height picked by the type branches below. A value of 0 means the tile is
			// dropped, and the value is reset to 0 after each tile is added.
			int iWidgetHeight = 0;


            // Get Variables
            //has to read at beginning to make sure the first set of widgets load also.
            LinearLayout.LayoutParams vwlp;
            // The title web view's settings are applied only if the layout contains it. Later
            // steps call it without this check.
            WebView title = context.FindViewById<WebView>(Resource.Id.navigation_title_webview);
            if (title != null)
            {
                vwlp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ((MyApp)context.Application).ScreenHeight);

                // JavaScript must be on so that the initDashboard, setTop and
                // setNotificationNumber calls and the jshooks interface can run in the page.
                title.Settings.JavaScriptEnabled = true;
				ReflectionUtil.SetSoftwareLayer(title);
				
                title.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
                // With NoCache the view reads the title file again on each load, so the
                // notification markup written to disk further down is not hidden by a cached copy.
                title.Settings.CacheMode = CacheModes.NoCache;

                // Exposes a JSTitleHooks object to the page's script under the name "jshooks".
                title.AddJavascriptInterface(new JSTitleHooks(context), "jshooks");
                // This chrome client stays only when no location is available. With a location it
                // is replaced by MainWebChromeClient further down.
                title.SetWebChromeClient(new HtmlWebChromeClient(context));
            }


            // Falls back to the first known location, so the title and the location filters below
            // have an id whenever at least one location exists.
            Norralor.Models.Location current = Norralor.Globals.Locations.Current;
            if (current == null)
            {
                // Get first available, doesn't really matter
                current = Norralor.Globals.Locations.All.FirstOrDefault();
            }

            //// Load the title whether one or no locations
            if (current != null)
            {
                // Get the associated modules
                bool isLoyalTree = false;
                // Becomes true when an htmlmodule element flagged isLoyalTree lists the current
                // location id.
                bool showLoyalTreeButtons = false;
                // The flags are only ever set to true inside this loop and are written to MyApp
                // after each module. The values left after the last module are therefore true if
                // any module matched.
                foreach (var m in Norralor.Globals.Shell.Modules)
                {
                    if (m.Type.Equals("va-html"))
                    {
                        foreach (System.Xml.Linq.XElement xe in m.XmlNode.Elements("htmlmodule"))
                        {
                            System.Xml.Linq.XAttribute xa = xe.Attribute("isLoyalTree");
                            if (xa != null && xa.Value.ToLower().Equals("yes"))
                            {
                                isLoyalTree = true;

                                // A comma list is split and each piece compared exactly. For
                                // "12,15" and current id "15", the pieces "12" and "15" give a
                                // match. Pieces are not trimmed, so "12, 15" gives " 15", which
                                // does not match. A value without a comma is compared whole.
                                string sSelectedLocations = xe.Attribute("location").Value;
                                if (sSelectedLocations.IndexOf(',') != -1)
                                {
                                    string sLocID = sSelectedLocations.Split(',').Where(n => n.Equals(current.Id)).FirstOrDefault();
                                    if (!string.IsNullOrEmpty(sLocID))
                                    {
                                        showLoyalTreeButtons = true;
                                    }
                                }
                                else if (sSelectedLocations.Equals(current.Id))
                                {
                                    showLoyalTreeButtons = true;
                                }
                            }
                        }
                    }

                    ((MyApp)context.ApplicationContext)._bIsLoyalTree = isLoyalTree;
                    ((MyApp)context.ApplicationContext)._bShowLoyalTreeButtons = showLoyalTreeButtons;
                }
                // Options may hand back null even with a default given, so null is turned into an
                // empty string before it goes into the script call.
                string signupMsg = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeSignupMessage", "");
                if (signupMsg == null)
                {
                    signupMsg = "";
                }

                // Escapes every double quote as \" so the metadata JSON can sit inside a
                // double-quoted JavaScript string. Every character with code 255 is also replaced
                // by an escaped-quote sequence.
                string dash = Norralor.Globals.Dashboard.Metadata.ToJSON(Norralor.Resources.ColorCaption).Replace("\"", "\\\"").Replace(char.ConvertFromUtf32(255), @"\\\""");
                string loc = current.ToJSON().Replace("\"", "\\\"");
                // Gives a call such as initDashboard("{…}", "{…}", true, false, "text"), with the
                // two flags written as JavaScript literals and the signup message inserted as is.
                string sMethod = string.Format("initDashboard(\"{0}\", \"{1}\", " + (isLoyalTree ? "true" : "false") + ", " + (showLoyalTreeButtons ? "true" : "false") + ", \"" + signupMsg + "\");", dash, loc);

                // The client keeps sMethod and runs it from OnPageFinished, so initDashboard runs
                // only after the page has loaded.
                title.SetWebViewClient(new WidgetAndMenuCreator.TitleWebViewClient(context, sMethod));
                title.SetWebChromeClient(new WidgetAndMenuCreator.MainWebChromeClient());
            }
            else
            {
                // Undefined because no location
                title.SetWebViewClient(new WidgetAndMenuCreator.TitleWebViewClient(context, null));
            }

			// Path of the dashboard's title HTML file. An empty value skips the asset copy and the
			// HTML patch below.
			string title_file = Norralor.Globals.Dashboard.Options.GetAsFile("background-file", "");
			// The button image is placed in the same folder as the title file, so the relative
			// url(not-button.png) in the injected CSS resolves next to the page.
			string notification_file = string.IsNullOrEmpty(title_file) ? "" : Path.Combine(Path.GetDirectoryName(title_file), "not-button.png");
			// The image is copied from the app assets only when it is not already there, so this
			// happens once per content folder.
			if (!string.IsNullOrEmpty(title_file) && !File.Exists(notification_file))
			{
				Stream s = context.Assets.Open("not-button.png");
				using (FileStream x = new FileStream(notification_file, FileMode.Create))
				{
					try
					{
						// A failed copy is ignored, and the screen still builds.
						s.CopyTo(x);
					}
					catch (Exception)
					{

					}
					x.Close();
				}
				s.Close();
			}
			
			string sData = string.IsNullOrEmpty(title_file) ? "" : System.IO.File.ReadAllText(title_file);
			// The name setNotificationNumber works as a marker. A file that already contains it is
			// left alone, so the three insertions are made once, and the patched text is saved
			// back over the same file.
			if ( !string.IsNullOrEmpty(sData) && sData.IndexOf("setNotificationNumber") == -1 )
			{
				// Find header
				int i = sData.IndexOf("</style>");
				// Both injected CSS classes are inserted before the first closing style tag. They
				// differ only in background colour, and the red one is used when the count is
				// above zero.
				if (i > -1 )
				{
					sData = sData.Substring(0, i) + @"

.notification div {
background: url(not-button.png) no-repeat; 
background-size: 16px 16px;
background-position:10px 8px;
background-color: rgba(0,0,0,0.5);
width: auto;
height: 25px;
padding-right: 10px;
border-radius: 4px;
-webkit-font-smoothing: antialiased;
}
" + @".rednotification div {
background: url(not-button.png) no-repeat; 
background-size: 16px 16px;
background-position:10px 8px;
background-color: rgba(192,0,0,0.5);
width: auto;
height: 25px;
padding-right: 10px;
border-radius: 4px;
-webkit-font-smoothing: antialiased;
}
" + sData.Substring(i);
				}

				// Find script
				i = sData.IndexOf("</script>");
				// The injected function is inserted before the first closing script tag. For 0 it
				// shows "Notifications" with the normal class. For 1 it shows "1  Notification"
				// and for 3 "3  Notifications". The red class is set for any nonzero value,
				// because that assignment follows the inner if/else.
				if (i > -1)
				{
					sData = sData.Substring(0, i) + @"

	function setNotificationNumber(iValue) {
		if(iValue == 0) {
			document.getElementById('not').innerText = 'Notifications';
			document.getElementById('notDiv').className='notification hotspot';
		} else  {
			if(iValue == 1) document.getElementById('not').innerText = iValue + '  Notification';
			else  document.getElementById('not').innerText = iValue + '  Notifications'; document.getElementById('notDiv').className='rednotification hotspot';
		}
	}

" + sData.Substring(i);
				}

				// Find bottom
				i = sData.IndexOf("</body>");
				if (i > -1)
				{
					sData = sData.Substring(0, i) + @"<div class='clear'></div>

<div id='notDiv' class='notification hotspot'>
<a id='notA' href='folio://modules/notifications'>
<div id='not'>Notifications</div></a></div>
" + sData.Substring(i);

				}

				// Save the file
				try
				{
					// A failed write is ignored. The page then loads without the notification
					// markup.
					System.IO.File.WriteAllText(title_file, sData);
				}
				catch (Exception)
				{

				}

			}

            // Transparent, so the overlay and background behind the title stay visible.
            title.SetBackgroundColor(Android.Graphics.Color.Transparent);

			// CView wraps the title web view. Its YPos is kept equal to the scroll view's vertical
			// offset through the ScrollEvent handler below.
			CView av = new CView(context, title);
			av.Enabled = true;
			LinearLayout.LayoutParams avl = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ((MyApp)context.Application).ScreenHeight);
			av.LayoutParameters = avl;
			av.SetBackgroundColor(Android.Graphics.Color.Transparent);
			OBScrollView osv = context.FindViewById<OBScrollView>(Resource.Id.mainscrollview);
			osv.ScrollEvent += (a, c) =>
			{
				av.YPos = osv.ScrollY;
			};

			// The title host is always the container's first child.
			widgetContainer.AddView(av);

            // Disable the scroll view
            context.FindViewById(Resource.Id.mainscrollview).Enabled = false;


			// The page is loaded only when a background file is configured. If no file is
			// configured, the client installed above never gets an OnPageFinished call from here.
			if (!string.IsNullOrEmpty(Norralor.Globals.Dashboard.Options.GetAsFile("background-file", "")))
			{
				// clear this in case we're coming back from a new module
				title.ClearView();
				string sURL = "file://" + Norralor.Globals.Dashboard.Options.GetAsFile("background-file", "");
				// Any "title.html" in the path becomes "title2.html", so the page loaded may be a
				// file next to the one patched above rather than that file itself.
				sURL = sURL.Replace("title.html", "title2.html");
				Android.Util.Log.Debug("FolioApp", "Setting webview URL to " + sURL);
				title.LoadUrl(sURL);
			}

			iWidgetsAdded++;
            // This starting height matters only for a module whose type matches none of the
            // branches below. Such a module keeps whatever value is current. Since the value is
            // reset to 0 after each added tile, a later unmatched module is not shown.
            iWidgetHeight = (int)(170 * ((MyApp)context.Application).m_metrics.Density);

			
			// Sections are shown in ascending Order. Modules keep their order within each section.
			List<Cyvetix.Folio.Api.Section> shellSections = Cyvetix.Folio.AppManager.Content.Shell.Sections.OrderBy(o => o.Order).ToList<Cyvetix.Folio.Api.Section>();

			// Set by every recognised type branch and kept across modules. When true, the chosen
			// height is used as raw pixels instead of being scaled.
			bool isFullWidth = false;

            // Either path gives the same id as current, because current was taken from
            // Locations.Current whenever it was set. The result is null only when no location
            // exists.
            string sCurrentLocation = null;
            if ( Norralor.Globals.Locations.Current != null )
            {
               sCurrentLocation = Norralor.Globals.Locations.Current.Id;
            }
            else
            {
                sCurrentLocation = current == null ? null : current.Id;
            }

			foreach (Cyvetix.Folio.Api.Section s in shellSections)
			{
				foreach (Cyvetix.Folio.Api.Module m in s.Modules)
				{
					bool add = false;
					// Modules whose "enabled" option is not true are skipped.
					if (m.Options.GetAsBool("enabled", false))
					{

						System.Xml.Linq.XElement e = null;


						// These five types can be tied to locations. The element kinds are
						// searched in the order htmlmodule, urlmodule, list, cards, images, and
						// the first element whose location equals the current id or is empty is
						// taken. With a null current id, only elements with an empty location can
						// match.
						if (m.Type.Equals("va-html") || m.Type.Equals("va-url") || m.Type.Equals("va-images") || m.Type.Equals("va-lists") || m.Type.Equals("va-punchcards"))
						{
							// Is this module enabled for the current location
							e = m.XmlNode.Elements("htmlmodule").Where(o => (o.Attribute("location").Value == sCurrentLocation || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
							if (e == null)
							{
								e = m.XmlNode.Elements("urlmodule").Where(o => (o.Attribute("location").Value == sCurrentLocation || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
							}

							if (e == null)
							{
								e = m.XmlNode.Elements("list").Where(o => (o.Attribute("location").Value == sCurrentLocation || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
							}

							if (e == null)
							{
								e = m.XmlNode.Elements("cards").Where(o => (o.Attribute("location").Value == sCurrentLocation || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
							}

							if (e == null)
							{
								e = m.XmlNode.Elements("images").Where(o => (o.Attribute("location").Value == sCurrentLocation || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
							}
						}
						else
						{
							// Other types have no location element to check, so they start out
							// accepted.
							add = true;
						}

						// With a current location, e, when found, already has a location equal to
						// the current id or an empty one. The checks below accept it, and a null e
						// is accepted too.
						if (!string.IsNullOrEmpty(sCurrentLocation))
						{
							if (e != null)
							{
								string sSelectedLocations = e.Attribute("location").Value;
								if (sSelectedLocations.IndexOf(",") != -1)
								{
									add = sSelectedLocations.Contains(sCurrentLocation);
								}
								else if (!string.IsNullOrEmpty(sSelectedLocations))
								{
									add = sSelectedLocations.Equals(sCurrentLocation);
								}
								else
								{
									add = true;
								}
							}
							else
							{
								add = true;
							}
						}
						else
						{
							// Without a current location, a module is added only when no element
							// matched or the matched element has an empty location.
							add = (e == null || string.IsNullOrEmpty(e.Attribute("location").Value));
						}
						if (add)
						{
							// Each tile gets a Tag of the form type#id, for example
							// "va-events#abc".
							View v = li.Inflate(Resource.Layout.widget_menu, null );
                            v.SetBackgroundColor(Norralor.Resources.ColorWidgetBackground);
                            v.Tag = m.Type + "#" + m.Id;

							// caption
							if (s.EnableCaption)
							{
								v.FindViewById<TextView>(Resource.Id.caption).Text = m.Title;
								v.FindViewById<TextView>(Resource.Id.caption).Visibility = ViewStates.Visible;
								v.FindViewById(Resource.Id.caption2).Visibility = ViewStates.Visible;
							}
							else
							{
								v.FindViewById<TextView>(Resource.Id.caption).Visibility = ViewStates.Gone;
								v.FindViewById(Resource.Id.caption2).Visibility = ViewStates.Gone;
							}

							// Each type branch sets isFullWidth and iWidgetHeight and puts its
							// view into widget_host. An empty Items list sets the height to 0,
							// which drops the tile. A null Items list leaves the height unchanged.
							if (m.Type.Equals("va-menu"))
							{
								isFullWidth = false;
								if ( m.Items != null )
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_food);


										MenuModule x = new MenuModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										// Heights in these branches are units that are later
										// scaled by the layout multiplier and the screen density.
										iWidgetHeight = 160;
									}
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							if (m.Type.Equals("va-products"))
							{
								// Full-width types take their height in raw pixels, worked out
								// from the bitmap for the screen width less 16.
								isFullWidth = true;
								if (m.Items != null)
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_menu);

										ProductsModule x = new ProductsModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										int iWidgetHeightProducts = folio_android.Utility.ImageInfo.GetWidgetHeightForBitmap(m, ((MyApp)context.Application).ScreenWidth - 16);
										if (iWidgetHeightProducts != 0)
										{
											// If GetWidgetHeightForBitmap gives 0, the fallback of
											// 240 is used. Because this type is full width, that
											// is 240 raw pixels, not scaled units.
											iWidgetHeight = iWidgetHeightProducts;
										}
										else
										{
											iWidgetHeight = 240;
										}
									}
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							if (m.Type.Equals("va-services"))
							{
								isFullWidth = true;
								if (m.Items != null)
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_menu);

										ServicesModule x = new ServicesModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										int iWidgetHeightServices = folio_android.Utility.ImageInfo.GetWidgetHeightForBitmap(m, ((MyApp)context.Application).ScreenWidth - 16);
										if (iWidgetHeightServices != 0)
										{
											iWidgetHeight = iWidgetHeightServices;
										}
										else
										{
											iWidgetHeight = 240;
										}
									}
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							if (m.Type.Equals("va-events"))
							{
								isFullWidth = false;
								if (m.Items != null)
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_event);

										EventModule x = new EventModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										iWidgetHeight = 200;
									}
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							if (m.Type.Equals("va-locations"))
							{
								isFullWidth = false;
                                // Unlike the other types, this one checks only that Items is not
                                // null. An empty locations list still gets a 180-unit tile.
                                iWidgetHeight = 0;
                                if (m.Items != null)
                                {
									v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_location);

                                    LocationModule x = new LocationModule(context, m);
                                    v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
                                    iWidgetHeight = 180;
                                }
							}

							if (m.Type.Equals("va-specials"))
							{
								isFullWidth = false;
								if (m.Items != null)
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_special);

										SpecialsModule x = new SpecialsModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										iWidgetHeight = 160;
									}
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							if (m.Type.Equals("va-coupons"))
							{
								isFullWidth = false;
								if (m.Items != null)
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_menu);

										CouponModule x = new CouponModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										iWidgetHeight = 180;
									}
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							if (m.Type.Equals("va-punchcards"))
							{
								isFullWidth = false;
								if (m.Items != null)
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_punch);

										PunchcardModule x = new PunchcardModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										iWidgetHeight = 160;
									}
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							if (m.Type.Equals("va-images"))
							{
								isFullWidth = false;
								if (m.Items != null)
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_picture);

										PictureModule x = new PictureModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										iWidgetHeight = 280;
									} 
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							if (m.Type.Equals("va-lists")) 
							{
								isFullWidth = false;
								if (m.Items != null)
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_index);

										folio_android.Widgets.ListModule x = new folio_android.Widgets.ListModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										iWidgetHeight = 200;
									}
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							if (m.Type.Equals("va-html"))
							{
                                // An html module whose Section is "va-htmllt" gets height 0 and so
                                // no tile, although it still counts as enabled.
                                if ( m.Section.Equals("va-htmllt"))
                                {
                                    iWidgetHeight = 0;
                                }
                                else
                                {
                                    isFullWidth = true;
                                    if (m.Items != null)
                                    {
                                        if (m.Items.Count > 0)
                                        {
                                            v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_internal);

                                            folio_android.Widgets.HtmlWidgetModule x = new folio_android.Widgets.HtmlWidgetModule(context, m);
                                            v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
                                            int iWidgetHeightHtml = folio_android.Utility.ImageInfo.GetWidgetHeightForBitmap(m, ((MyApp)context.Application).ScreenWidth - 16);
                                            if (iWidgetHeightHtml != 0)
                                            {
                                                iWidgetHeight = iWidgetHeightHtml;
                                            }
                                            else
                                            {
                                                iWidgetHeight = 240;
                                            }
                                        }
                                        else
                                        {
                                            iWidgetHeight = 0;
                                        }
                                    }
                                }
							}

							if (m.Type.Equals("va-url"))
							{
								isFullWidth = true;
								if (m.Items != null)
								{
									if (m.Items.Count > 0)
									{
										v.FindViewById<ImageView>(Resource.Id.caption_image).SetImageResource(Resource.Drawable.icon_48_internal);

										folio_android.Widgets.UrlWidgetModule x = new folio_android.Widgets.UrlWidgetModule(context, m);
										v.FindViewById<LinearLayout>(Resource.Id.widget_host).AddView(x);
										int iWidgetHeightUrl = folio_android.Utility.ImageInfo.GetWidgetHeightForBitmap(m, ((MyApp)context.Application).ScreenWidth - 16);
										if (iWidgetHeightUrl != 0)
										{
											iWidgetHeight = iWidgetHeightUrl;
										}
										else
										{
											iWidgetHeight = 240;
										}
									}
									else
									{
										iWidgetHeight = 0;
									}
								}
							}

							// A zero height drops the inflated view without adding it.
							if (iWidgetHeight != 0)
							{
								v.FindViewById<ImageView>(Resource.Id.caption_image).SetColorFilter(Android.Graphics.Color.White);

								if (!isFullWidth)
								{
									// For example, 160 units with multiplier 1.0 and density 2.0
									// give 320 pixels. The multiplier is read from the global
									// application context and the density from the activity's
									// application, and both are cast to MyApp.
									vwlp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)(iWidgetHeight * ((MyApp)Android.App.Application.Context).m_fLayoutMultiplier * ((MyApp)context.Application).m_metrics.Density));
								}
								else
								{
									vwlp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, iWidgetHeight);
								}

								if (iWidgetsAdded > 0)
								{
									// The 24 is in raw pixels, not density-scaled.
									vwlp.TopMargin = 24;
								}

								v.LayoutParameters = vwlp;

								// On a click, the first child of widget_host is read as a
								// GenericModule to get its module, which is then started. A tile
								// with an empty host does nothing.
								v.Click += (sender, args) =>
								{
									LinearLayout host = ((View)sender).FindViewById<LinearLayout>(Resource.Id.widget_host);
									if (host.ChildCount > 0)
									{
										Cyvetix.Folio.Api.Module module = (host.GetChildAt(0) as GenericModule).Module;
										StartModule(context, module);
									}
								};

								widgetContainer.AddView(v);
								iWidgetsAdded++;
								// Resetting here is what keeps a later module of an unmatched type
								// from reusing this tile's height.
								iWidgetHeight = 0;
							}
						}
					}
				}
			}

			// Dashboard widgets always come after all module tiles and are not filtered by
			// location.
			foreach (Norralor.Models.Widget w in Norralor.Globals.Dashboard.Widgets)
			{
				View v = li.Inflate(Resource.Layout.widget_webview, null);
                v.SetBackgroundColor(Norralor.Resources.ColorWidgetBackground);
                v.FindViewById<TextView>(Resource.Id.caption).Text = w.Title;

				// A widget Height of 0 falls back to 200 units. For example, with multiplier 1.0
				// and density 3.0 that gives 600 pixels.
				iWidgetHeight = w.Height != 0 ? (int)( w.Height * ((MyApp)Android.App.Application.Context).m_fLayoutMultiplier * ((MyApp)context.Application).m_metrics.Density) : (int)(200 * ((MyApp)Android.App.Application.Context).m_fLayoutMultiplier * ((MyApp)context.Application).m_metrics.Density);

				vwlp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, iWidgetHeight);

				if (iWidgetsAdded > 0)
				{
					vwlp.TopMargin = 24;
				}

				v.LayoutParameters = vwlp;

				// webview
				WebView vw = v.FindViewById<WebView>(Resource.Id.widgetwebview);
				vw.Settings.JavaScriptEnabled = true;
				vw.Focusable = true;
				vw.FocusableInTouchMode = true;
				// Each widget's web view draws in a software layer.
				vw.SetLayerType(LayerType.Software, null);
				// Taking focus on touch-down and touch-up lets form fields inside the widget page
				// get input. Handled is set to false so the web view still processes the touch
				// itself.
				vw.Touch += (s, e) =>
				{
					if (e.Event.Action == Android.Views.MotionEventActions.Up || e.Event.Action == Android.Views.MotionEventActions.Down)
					{
						if (!((View)s).HasFocus)
						{
							((View)s).RequestFocus();
						}
					}
					e.Handled = false;
				};

				// WidgetWebViewClient keeps the widget from navigating to other local files and
				// asks before dialling tel: links.
				vw.SetWebViewClient(new WidgetAndMenuCreator.WidgetWebViewClient(context));
				string sURL = "file://" + w.Html;
				List<string> parameters = new List<string>();
                if (!string.IsNullOrEmpty(w.Options.GetAsString("tax-rate", "")))
                {
                    parameters.Add("tax=" + w.Options.GetAsString("tax-rate", ""));
                }
                if (parameters.Count > 0)
				{
					sURL = sURL + "?" + string.Join("&", parameters);
				}
				vw.LoadUrl(sURL);
				vw.SetBackgroundColor(Android.Graphics.Color.Argb(0, 0, 0, 0));
				widgetContainer.AddView(v);
				vw.Invalidate();
				iWidgetsAdded++;
			}
		}

		/// <summary>
		/// Returns false, after showing a dialog, when the module is null or its type has no entry
		/// in AppManager.Modules. Returns false when the type needs a network that is absent, and
		/// logs the attempt. Otherwise it pushes the module's controller and returns true.
		/// </summary>
		public static bool StartModule(Activity a, Module m)
		{
			if (m == null || Cyvetix.Folio.AppManager.Modules.Find(m.Type) == null)
			{
				AlertDialog.Builder alert = new AlertDialog.Builder(a);
				alert.SetTitle(Android.Resource.String.DialogAlertTitle);
				alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage("Module not defined");
				alert.SetPositiveButton("OK", (s, e) =>
				{ });
				alert.Show();

				return false;
			}

            // The null check above has to come first, because CanNetworkWidgetRun reads m.Type.
            if (!CanNetworkWidgetRun(m) )
            {
                Cymetra.MessageBox.Alert(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", ""), "You must have an Internet connection to use this feature. Verify your connection and refresh.");

                // Log the action
                MData.MPackages.SaveLogData(a, true, "No network attempting to enter " + m.Title + " (" + m.Id + ") module");
                return false;
            }

			// The controller is created before the type checks. Five types are then pushed for a
			// result, each with its own request code, so the calling activity can tell their
			// results apart.
			Cyvetix.Folio.Api.ModuleViewController ivc = Cyvetix.Folio.Api.ModuleViewController.CreateFromModule(a, m);

            if ( m.Type.Equals("va-specials") )
            {
                ivc.PushActivityForResult(a, 993);
                return true;
            }

            if (m.Type.Equals("va-menu"))
            {
                ivc.PushActivityForResult(a, 994);
                return true;
            }

            if (m.Type.Equals("va-locations"))
            {
                ivc.PushActivityForResult(a, 999);
                return true;
            }

            if (m.Type.Equals("va-coupons"))
            {
                ivc.PushActivityForResult(a, 997);
                return true;
            }

            if (m.Type.Equals("va-punchcards"))
            {
                ivc.PushActivityForResult(a, 998);
                return true;
            }

            if (m.Type.Equals("va-locations"))
            {
                ivc.PushActivityForResult(a, 999);
                return true;
            }

            // Default
            ivc.PushActivity(false);
            return true;
		}

		/// <summary>
		/// Only punchcards, coupons and url modules need Internet access. Every other type returns
		/// true without checking, and the method itself returns the HasInternet value for those
		/// three.
		/// </summary>
		public static bool CanNetworkWidgetRun(Module m)
		{
			if (m.Type.Equals("va-punchcards") || m.Type.Equals("va-coupons") ||
				m.Type.Equals("va-url"))
			{
                if (Cymetra.Network.Availability.HasInternet )
                {
                    return true;
                }
                else
                {
                    return false;
                }
			}
			return true;
		}

		/// <summary>
		/// Client for the title page. Besides loading and setting up the page, it turns custom
		/// schemes requested by the page into native actions. Most answers are sent back by loading
		/// "javascript:callback(...)" into the same view on the UI thread. m_a and m_activity refer
		/// to the same activity.
		/// </summary>
		class TitleWebViewClient : WebViewClient
		{
			private Android.App.Activity m_activity;
			private string m_sJSONCall;
			private object m_objRequestLock;
			private Android.App.Activity m_a;
			private bool m_bScannerIsRunning;

			/// <summary>
			/// When true, http and https links load inside this view. When false, they open in the
			/// internal browser.
			/// </summary>
			public bool KeepInUrlWebView = true; // false to exit view when clicked

			public TitleWebViewClient(Android.App.Activity activity, string sJSONCall)
			{
				Android.Util.Log.Debug("FolioApp", "TitleWebViewClient created: " + (string.IsNullOrEmpty(sJSONCall) ? "No JSON" : sJSONCall));
				m_a = activity;
				m_activity = activity;
				m_sJSONCall = sJSONCall;
				m_objRequestLock = new object();
			}

			public override bool ShouldOverrideUrlLoading(WebView view, string url)
			{
				Android.Util.Log.Debug("FolioApp", "TitleWebViewClient:ShouldOverrideUrlLoading called: " + url);

				// Returning true for local files means the title page cannot navigate to another
				// local page.
				if (url.StartsWith("file://"))
				{
					return true;
				}
				else if (url.StartsWith("tel:"))
				{
					if (m_activity.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony))
					{
                        // "%20" becomes a space for the dialog and the dial intent, so
                        // "tel:555%201234" asks about "555 1234".
                        string sURL = url.Replace("%20", " ");
						Cymetra.MessageBox.Confirm(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", ""), "Would you like to call " + sURL.Substring(4) + "?", (ok) =>
						{
							if (ok)
							{
								m_activity.StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse(sURL)));
							}
						});
					}
					else
					{
						Cymetra.MessageBox.Alert(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", ""), "This device is not able to make phone calls!");
					}
					return true;
				}
				else if (url.StartsWith("folio://"))
				{
					String[] sParts = url.Substring(8).Split('?');
					String[] sMain = sParts[0].Split('/');

					if (sMain.Length > 1 && sMain[0].Equals("modules"))
					{
						string sModuleId = sMain[1];
						// Any id beginning with "location" is sent to one fixed locations module
						// id.
						if (sModuleId.StartsWith("location"))
						{
							sModuleId = "va-locations1"; // LAME
						}
                        if ( sModuleId.StartsWith("notifications"))
                        {
                            // Notifications
                            Cymetra.Threading.InvokeOnMainThread(() =>
            				{
                                // Notifications open their own activity, for a result with request
                                // code 992, on the main thread instead of as a module.
                                m_activity.StartActivityForResult(typeof(folio_android.Activities.NotificationsActivity), 992);
            				});
                            return true;
                        }
						// Ids are compared with the lower-cased requested id, so a module matches
						// here only if its own id is lower case.
						Module m = Cyvetix.Folio.AppManager.Content.Shell.Modules.Where<Module>(p => p.Id.Equals(sModuleId.ToLower())).FirstOrDefault<Module>();
						if (m != null)
						{
							if ( sParts.Length > 1 )
							{
								Cymetra.Settings.SetString("htmlmodparam", sParts[1]);
							}
							WidgetAndMenuCreator.StartModule(m_activity, m);
							return true;
						}
					}
					return true;
				}


				// Scheme tests use this lower-case copy, while substrings are cut from the
				// original url so names, values and callback names keep their case.
				string sTemp = url.ToLower();
				Android.Util.Log.Debug("FolioApp", "HtmlWebViewClient:ShouldOverrideUrlLoading(): url=" + sTemp);

				if (sTemp.StartsWith("setvar://"))
				{
					String[] sData = url.Substring(9).Split('#');
					if (sData.Length == 2)
					{
                        // Write the value
						Cyvetix.Folio.Models.User u = Cyvetix.Folio.AppManager.Users.CurrentUser;
						u.SetValue(sData[0], sData[1]);
						new Cyvetix.Folio.Stores.Users().Update(u);
					}
					return true;
				}

				if (sTemp.StartsWith("folio:"))
				{
					// This path lower-cases the whole URL, skips the 8-character prefix and
					// ignores any query. If no module id matches, it falls back to the first
					// module whose Type equals the value.
					String[] sParts = sTemp.Substring(8).Split('/');

					if (sParts.Length > 1 && sParts[0].Equals("modules"))
					{
						string sModuleId = sParts[1];
						if (sModuleId.StartsWith("location"))
						{
							sModuleId = "va-locations1"; // LAME
						}

						Module m = Cyvetix.Folio.AppManager.Content.Shell.Modules.Where<Module>(p => p.Id.Equals(sModuleId.ToLower())).FirstOrDefault<Module>();
						if (m == null)
						{
							m = Cyvetix.Folio.AppManager.Content.Shell.Modules.Where<Module>(p => p.Type.Equals(sModuleId.ToLower())).FirstOrDefault<Module>();
						}
						if (m != null)
						{
							m_a.RunOnUiThread(new Action(() =>
						   {

							   WidgetAndMenuCreator.StartModule(m_a, m);
						   }));
						}
					}
					return true;
				}

				if (sTemp.StartsWith("setvarc://"))
				{
					String[] sData = url.Substring(10).Split('#');
					if (sData.Length == 3)
					{
						Cyvetix.Folio.Models.User u = Cyvetix.Folio.AppManager.Users.CurrentUser;
						u.SetValue(sData[0], sData[1]);
						new Cyvetix.Folio.Stores.Users().Update(u);
						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl("javascript:" + sData[2] + "()");
						}));
					}
					return true;
				}

				if (sTemp.StartsWith("setvars://"))
				{
					// The first part is the callback, and the rest are key/value pairs. "cb#a#1#b"
					// leaves [a, 1, b]: the loop stores a = 1 and drops the lone trailing key b.
					// At least three parts are needed.
					List<string> sData = url.Substring(10).Split('#').ToList();
					if (sData.Count > 2)
					{
						string sCallback = sData[0];
						sData.RemoveAt(0);

						Cyvetix.Folio.Models.User u = Cyvetix.Folio.AppManager.Users.CurrentUser;
						for (int i = 0; i + 1 < sData.Count; i += 2)
						{
							u.SetValue(sData[i], sData[i + 1]);
						}
						new Cyvetix.Folio.Stores.Users().Update(u);
						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl("javascript:" + sCallback + "()");
						}));
					}
					return true;
				}

				if (sTemp.StartsWith("getvar://"))
				{
					String[] sData = url.Substring(9).Split('#');
					if (sData.Length == 2)
					{
						string sValue = Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue(sData[0]);
						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl("javascript:" + sData[1] + "('" + sValue + "')");
						}));
					}
					return true;
				}

				if (sTemp.StartsWith("getvars://"))
				{
					String[] sData = url.Substring(10).Split('#');
					if (sData.Length > 1)
					{
						string sCallback = sData[0];
						var data = new List<string>();
						foreach (string s in sData)
						{
							if (!s.Equals(sCallback))
							{
								string sValue = Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue(s);
								if (sValue == null) sValue = "";
								data.Add("'" + s + "':'" + sValue + "'");
							}
						}

						var sOutput = string.Join(",", data);

						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl("javascript:" + sCallback + "(\"{" + sOutput + "}\")");
						}));
					}
					return true;
				}

				if (sTemp.StartsWith("addlog://"))
				{
					String[] sData = url.Substring(9).Split('#');
					if (sData.Length == 2)
					{
						if (sData[0].ToLower().Equals("html"))
						{
							Norralor.Logging.LogAction(Norralor.LoggingActionEnum.VIEWPAGE, sData[1]);
						}
						if (sData[0].ToLower().Equals("url"))
						{
							Norralor.Logging.LogAction(Norralor.LoggingActionEnum.VIEWURL, sData[1]);
						}
					}
					return true;
				}

				//
				// Native functions
				// feature accessors
				//

				if (sTemp.StartsWith("features://"))
				{
					// The text after the scheme is the callback name. It receives a single-quoted
					// JSON object text with device capabilities, versions, content path and screen
					// size.
					string sFunction = url.Substring(11);
					if (sFunction.Length > 0)
					{
						var items = new List<string>();
						items.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower());
						items.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower());
						items.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower());
						items.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower());
						items.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower());
						items.Add("\"network\":" + Cymetra.Network.Availability.HasInternet.ToString().ToLower());
						items.Add("\"platform\":\"android\"");
						items.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release + "\"");
						items.Add("\"displayScale\":\"" + ((MyApp)m_a.Application).m_metrics.Density + "\"");

						// Get the shell package data version
						Cymetra.And.Packaging.PackageRef shellpkg = ((Cyvetix.Ios.PackageManager)Cyvetix.Folio.AppManager.Packages).Installed.Where<Cymetra.And.Packaging.PackageRef>(p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault<Cymetra.And.Packaging.PackageRef>();
						if (shellpkg != null)
						{
							items.Add("\"dataversion\":\"" + shellpkg.Version + "\"");
						}
						else
						{
							items.Add("\"dataversion\":\"0\"");
						}

						// App data
						items.Add("\"appversion\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-version", "") + "\"");
						items.Add("\"pushtoken\":\"" + Cymetra.Settings.GetString("DeviceToken", "") + "\"");

                        items.Add("\"HTMLFiles\":\"" + Path.Combine( Norralor.Globals.ContentPath, "contents", "files", "HTMLfiles" ) + "\"");

						items.Add("\"screenWidth\":" + ((MyApp)m_a.Application).ScreenWidth);
						items.Add("\"screenHeight\":" + ((MyApp)m_a.Application).ScreenHeight);

						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl("javascript:" + sFunction + "('{" + string.Join(",", items) + "}')");
						}));
					}
					return true;
				}

				if (sTemp.StartsWith("location://"))
				{
					string sFunction = url.Substring(11);
					if (sFunction.Length > 0)
					{
						// The callback gets longitude first, then latitude, then accuracy. When no
						// fix is known it gets (0.0,0.0,0.0).
						Norralor.LocationChangedArgs location = Norralor.Globals.GPSLocation.GetLastKnownLocation();

						m_a.RunOnUiThread(new Action(() =>
						{
							if (location != null)
							{
								view.LoadUrl("javascript:" + sFunction + "(" + location.Longitude + "," + location.Latitude + "," + location.Accuracy + ")");
							}
							else
							{
								view.LoadUrl("javascript:" + sFunction + "(0.0,0.0,0.0)");
							}
						}));
					}
					return true;
				}

				if (sTemp.StartsWith("merchant://"))
				{
					string sFunction = url.Substring(11);
					if (sFunction.Length > 0)
					{
						var items = new List<string>();
						// Apart from the location count and the shell title, every field comes
						// from Locations.Current. The title is escaped for single quotes and
						// ampersands.
						items.Add("\"locations\":" + Norralor.Globals.Locations.All.Count);
						items.Add("\"name\":\"" + Norralor.Globals.Shell.Title.Replace("'", "\\'").Replace("&", "&amp;") + "\"");
						items.Add("\"title\":\"" + Norralor.Globals.Locations.Current.Title + "\"");
						items.Add("\"description\":\"" + Norralor.Globals.Locations.Current.Description + "\"");
						items.Add("\"latitude\":" + Norralor.Globals.Locations.Current.Lat);
						items.Add("\"longitude\":" + Norralor.Globals.Locations.Current.Lng);
						items.Add("\"distance\":" + Norralor.Globals.Locations.Current.Distance);
						items.Add("\"address1\":\"" + Norralor.Globals.Locations.Current.Info.Address.Address1 + "\"");
						items.Add("\"address2\":\"" + Norralor.Globals.Locations.Current.Info.Address.Address2 + "\"");
						items.Add("\"city\":\"" + Norralor.Globals.Locations.Current.Info.Address.City + "\"");
						items.Add("\"state\":\"" + Norralor.Globals.Locations.Current.Info.Address.State + "\"");
						items.Add("\"zip\":\"" + Norralor.Globals.Locations.Current.Info.Address.Zip + "\"");
						items.Add("\"id\":\"" + Norralor.Globals.Locations.Current.Id + "\"");

						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl("javascript:" + sFunction + "('{" + string.Join(",", items) + "}')");
						}));
					}
					return true;
				}


				if (sTemp.StartsWith("scanner://"))
				{
					// While the flag is set, further scanner requests are ignored.
					if (m_bScannerIsRunning)
					{
						return true;
					}
					string sFunction = url.Substring(10);
					if (sFunction.Length > 0)
					{
						m_bScannerIsRunning = true;
						// Without a camera or a scanner view in the activity, the callback gets an
						// empty string and the flag is cleared again.
						if (!m_activity.PackageManager.HasSystemFeature(PackageManager.FeatureCamera) || m_activity.FindViewById<RelativeLayout>(Resource.Id.scanner) == null)
						{
							Cymetra.Threading.InvokeOnMainThread(() =>
							{
								view.LoadUrl("javascript:" + sFunction + "('')");
								m_bScannerIsRunning = false;
							});
							return true;
						}
					}
					return true;
				}

				if (sTemp.StartsWith("sendmail://"))
				{
					String[] sData = url.Substring(11).Split('#');
					if (sData.Length == 3)
					{
						Intent i = new Intent(Intent.ActionSend);
						i.PutExtra(Intent.ExtraEmail, new[] { sData[0] });
						i.PutExtra(Intent.ExtraSubject, sData[1]);
						i.PutExtra(Intent.ExtraText, sData[2]);
						i.SetType("message/rfc822");
						try
						{
							m_activity.StartActivity(Intent.CreateChooser(i, "Send Email..."));
						}
						catch (Exception)
						{
							return false;
						}
					}
					return true;
				}

				if (sTemp.StartsWith("request://"))
				{
					Android.Util.Log.Debug("FolioApp", "request:// called, locking object");
					lock (m_objRequestLock)
					{
						string sURL = url.Substring(10);
						String[] sParts = sURL.Split('#');
						if (sParts.Length == 2)
						{
							WebClient wc = new WebClient();
							wc.DownloadStringCompleted += (sender, e) =>
							{
								if (e.Error != null)
								{
									Android.Util.Log.Debug("FolioApp", "e.Error is NOT NULL...error=" + e.Error);
									m_a.RunOnUiThread(new Action(() =>
									{
										view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
									}));
									return;
								}
								else
								{
									string sData = "";
									if (!string.IsNullOrEmpty(e.Result))
									{
										// Single quotes are escaped so the response fits inside
										// cb('…'). An empty or null result is sent as ''.
										sData = e.Result.Replace("'", "\\'");
									}
									string sCall = "javascript:" + sParts[1] + "('" + sData + "')";

									m_a.RunOnUiThread(new Action(() =>
									{
										view.LoadUrl(sCall);
									}));

								}

							};

							try
							{
								string ss;
								ss = Cymetra.Settings.GetString("LTSession", "");

								// The stored session token is sent only when one exists and
								// HtmlWebViewClient.IsAppServer accepts the host part.
								if (!string.IsNullOrEmpty(ss) && HtmlWebViewClient.IsAppServer(sParts[0]))
								{
									wc.Headers.Add("USER-SESSION-TOKEN", ss);
								}

								wc.DownloadStringAsync(new Uri("http://" + sParts[0]));
							}
							catch (Exception e)
							{
								Android.Util.Log.Debug("FolioApp", "Exception calling DownloadStringAsync: " + e.Message);
								if (e.InnerException != null)
								{
									Android.Util.Log.Debug("FolioApp", "Inner exception: " + e.InnerException.Message);
								}
								string sMsg = e.Message.Replace("'", "\\'");
								if (e.InnerException != null)
								{
									sMsg = sMsg + " : Inner Exception: " + e.InnerException.Message.Replace("'", "\\'");
								}

								m_a.RunOnUiThread(new Action(() =>
								{
									view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + sMsg + "\"}')");
								}));
							}
						}
					}
					return true;
				}

				if (sTemp.StartsWith("requests://"))
				{
					string sURL = url.Substring(11);
					String[] sParts = sURL.Split('#');
					if (sParts.Length == 2)
					{
						Android.Util.Log.Debug("Norralor", sTemp + " called");
						WebClient wc = new WebClient();
						wc.DownloadStringCompleted += (sender, e) =>
						{
							if (e.Error != null)
							{
								// Error
								Android.Util.Log.Debug("Norralor", "Error in request: " + e.Error.Message);
								view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + e.Error.Message.Replace("'", "\\'") + "\"}')");
								return;
							}
							
							// Store the session
							string sSessionHeader = wc.ResponseHeaders.Get("USER-SESSION-TOKEN");
							if (!string.IsNullOrEmpty(sSessionHeader))
							{
								Android.Util.Log.Debug("Norralor", "Found header token");
								Cymetra.Settings.SetString("LTSession", sSessionHeader);
							}
							string sCall = "javascript:" + sParts[1] + "('" + e.Result.Replace("'", "\\'") + "')";
							m_a.RunOnUiThread(new Action(() =>
							{
								view.LoadUrl(sCall);
							}));
						};

						try
						{
							// Add the session back if there
							string ss2;
							ss2 = Cymetra.Settings.GetString("LTSession", "");
							if (!string.IsNullOrEmpty(ss2))
							{
								Android.Util.Log.Debug("Norralor", "Found session in header");
								wc.Headers.Add("USER-SESSION-TOKEN", ss2);
							}
							// Send it
							wc.DownloadStringAsync(new Uri("https://" + sParts[0]));
						}
						catch (Exception e)
						{
							Android.Util.Log.Debug("Norralor", "Exception: " + e.Message);
							m_a.RunOnUiThread(new Action(() =>
							{
								view.LoadUrl("javascript:" + sParts[1] + "('{\"error\":\"" + e.Message.Replace("'", "\\'") + "\"}')");
							}));
						}
					}
					return true;
				}

				if (sTemp.StartsWith("configoptions://"))
				{
					string sURL = url.Substring(16);
					String[] sParts = sURL.Split('#');
					if (sParts.Length == 2)
					{
						string sValue = Cyvetix.Folio.AppManager.Config.Options.GetAsString(sParts[0], "");
						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl("javascript:" + sParts[1] + "('" + sValue.Replace("'", "\\'") + "')");
						}));
					}
					return true;
				}

				if (sTemp.StartsWith("deviceid://"))
				{
					string sFunction = url.Substring(11);
					if (sFunction.Length > 0)
					{
						string sCall = "javascript:" + sFunction + "('" + Norralor.Globals.DeviceID + "')";
						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl(sCall);
						}));
					}
					return true;
				}

				if (sTemp.StartsWith("pushtoken://"))
				{
					string sFunction = url.Substring(12);
					if (sFunction.Length > 0)
					{
						// A null push token is sent as an empty string.
						string sParam = string.IsNullOrEmpty(Cymetra.PushNotifications.CurrentDeviceToken) ? "" : Cymetra.PushNotifications.CurrentDeviceToken;
						string sCall = "javascript:" + sFunction + "('" + sParam + "')";
						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl(sCall);
						}));
					}
					return true;
				}

				if (sTemp.StartsWith("clearparam://"))
				{
					Cymetra.Settings.SetString("htmlmodparam", "");
					return true;
				}

				if (sTemp.StartsWith("devopts://"))
				{
					string sIn = url.Substring(10);
					if (!string.IsNullOrEmpty(sIn))
					{
						var items = new List<string>();
						items.Add( "\"pushtoken\":\"" + (string.IsNullOrEmpty(Cymetra.PushNotifications.CurrentDeviceToken) ? "" : Cymetra.PushNotifications.CurrentDeviceToken) + "\"");
						items.Add("\"gcmtoken\":\"" + Cymetra.Settings.GetString("gcmtoken", "") + "\"");
						items.Add("\"deviceid\":\"" + Norralor.Globals.DeviceID + "\"");
                 
                        items.Add("\"appverid\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString("dto-appverid", "") + "\"");

						items.Add("\"optInSeen\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("optInSeen") + "\"");
						items.Add("\"email\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("email") + "\"");
						items.Add("\"uname\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("uname") + "\"");
						items.Add("\"currentCountry\":\"" + Cyvetix.Folio.AppManager.Users.CurrentUser.GetValue("currentCountry") + "\"");
						items.Add("\"param\":\"" + Cymetra.Settings.GetString("htmlmodparam", "") + "\"");

						items.Add("\"currentLocationID\":\"" + Norralor.Globals.Locations.Current.Id + "\"");

                        // From contents.xml
                        string sFontColor = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeFontColor", "");
                        string sButtonColor = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeButtonColor", "");
                        string sBackColor = Norralor.Globals.Shell.Options.GetAsString("LoyalTreeBackgroundColor", "");
                        items.Add("\"backgroundColor\":\"" + sBackColor + "\"");
                        items.Add("\"textColor\":\"" + sFontColor + "\"");
                        items.Add("\"buttonBackground\":\"" + sButtonColor + "\"");

						// Feature Checks
						var features = new List<string>();
						features.Add("\"camera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCamera).ToString().ToLower());
						features.Add("\"frontcamera\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront).ToString().ToLower());
						features.Add("\"flash\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFlash).ToString().ToLower());
						features.Add("\"location\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureLocation).ToString().ToLower());
						features.Add("\"telephony\":" + m_a.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony).ToString().ToLower());
						features.Add("\"network\":" + Cymetra.Network.Availability.HasInternet.ToString().ToLower());
						features.Add("\"platform\":\"android\"");
						features.Add("\"systemVersion\":\"" + Android.OS.Build.VERSION.Release + "\"");
						features.Add("\"displayScale\":\"" + ((MyApp)m_a.Application).m_metrics.Density + "\"");

						// Get the shell package data version
						Cymetra.And.Packaging.PackageRef shellpkg = ((Cyvetix.Ios.PackageManager)Cyvetix.Folio.AppManager.Packages).Installed.Where<Cymetra.And.Packaging.PackageRef>(p => p.Id == Cyvetix.Folio.AppManager.Config.ShellPackageKey).FirstOrDefault<Cymetra.And.Packaging.PackageRef>();
						if (shellpkg != null)
						{
							features.Add("\"dataversion\":\"" + shellpkg.Version + "\"");
						}
						else
						{
							features.Add("\"dataversion\":\"0\"");
						}

						// App data
						features.Add("\"appversion\":\"" + Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-version", "") + "\"");

                        features.Add("\"pushtoken\":\"" + Cymetra.Settings.GetString("DeviceToken", "") + "\"");

                        features.Add("\"HTMLFiles\":\"" + Path.Combine(Norralor.Globals.ContentPath, "contents", "files", "HTMLfiles") + "\"");

						features.Add("\"screenWidth\":" + ((MyApp)m_a.Application).ScreenWidth);
						features.Add("\"screenHeight\":" + ((MyApp)m_a.Application).ScreenHeight);

						items.Add("\"features\":{" + string.Join(",", features) + "}");

						string sCall = "javascript:" + sIn + "('{" + string.Join(",", items) + "}')";
						m_a.RunOnUiThread(new Action(() =>
						{
							view.LoadUrl(sCall);
						}));
					}
					return true;
				}

				// Hands the request to the activity's normal back handling.
				if (sTemp.StartsWith("back://"))
				{
					m_a.OnBackPressed();
					return true;
				}

				// Reached only by tel: URLs not written exactly as "tel:". Unlike the first tel:
				// branch, this one opens the dialler without asking.
				if (sTemp.StartsWith("tel:"))
				{
					try
					{
						Intent callIntent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
						m_a.StartActivity(callIntent);
						return true;
					}
					catch (Exception)
					{
						return false;
					}
				}
				if (sTemp.StartsWith("mailto:"))
				{
					try
					{
						Intent callIntent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse(url));
						m_a.StartActivity(callIntent);
						return true;
					}
					catch (Exception)
					{
						return false;
					}
				}

				// Everything after the 7-character prefix is opened by an outside activity that
				// views URLs.
				if (sTemp.StartsWith("newtab:"))
				{
					Intent browserIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url.Substring(7)));
					m_a.StartActivity(browserIntent);
					return true;
				}

				// With KeepInUrlWebView true, returning false lets this view load the page itself.
				// Otherwise "@tlsview" is removed and the URL opens in the internal browser.
				if (sTemp.StartsWith("http://") || sTemp.StartsWith("https://"))
				{
					if (!KeepInUrlWebView)
					{
						url = url.Replace("@tlsview", "");
						IntBrowser.CreateInternalBrowser(m_a, url);
						return true;
					}
					else
					{
						return false;
					}
				}

				return base.ShouldOverrideUrlLoading(view, url);
			}

			/// <summary>
			/// Runs after each page load. It marks the main screen as loaded, runs the stored
			/// initDashboard call, moves the top for screens up to 1024 pixels high, and then sets
			/// the unread count. For example, 5 notifications of which 2 are acknowledged give
			/// setNotificationNumber(3).
			/// </summary>
			public override void OnPageFinished(WebView view, string url)
			{
				Android.Util.Log.Debug("FolioApp", "OnPageFinished called: " + url);
				base.OnPageFinished(view, url);
				((folio_android.Activities.Main)m_activity).m_bMainScreenHTMLLoaded = true;
				view.Settings.JavaScriptEnabled = true;
				if (!string.IsNullOrEmpty(m_sJSONCall))
				{
					Android.Util.Log.Debug("FolioApp", "Calling: javascript:" + m_sJSONCall);
					view.LoadUrl("javascript:" + m_sJSONCall);
				}

                //
                // Need to check the available screen height and adjust
                // the top
                //

                if (((MyApp)m_activity.ApplicationContext).ScreenHeight <= 1024)
                {
                    view.LoadUrl("javascript:setTop(20)");
                }

                //
                // Notifications
                //
                if (Norralor.Globals.Notifications != null)
                {
                    int unread = Norralor.Globals.Notifications.Where(r => r.DateAcknowledged == null).Count();
                    view.LoadUrl("javascript:setNotificationNumber(" + unread.ToString() + ");");
                }
                else
                {
                    view.LoadUrl("javascript:setNotificationNumber(0);");
                }
			}
		}

		/// <summary>
		/// Has no overrides, so it gives the default chrome behaviour. It replaces the
		/// HtmlWebChromeClient set earlier whenever a location exists.
		/// </summary>
		class MainWebChromeClient : WebChromeClient
		{
			public MainWebChromeClient()
			{

			}
		}

		/// <summary>
		/// Client for dashboard widget pages. It blocks navigation to local files and confirms tel:
		/// links before dialling. Anything else goes to the default handling.
		/// </summary>
		class WidgetWebViewClient : WebViewClient
		{
			private Activity m_activity;
			public WidgetWebViewClient(Activity activity)
			{
				m_activity = activity;
			}

			public override bool ShouldOverrideUrlLoading(WebView view, string url)
			{
				if (url.StartsWith("file://"))
				{
					return true;
				}
				else if (url.StartsWith("tel:"))
				{
					if (m_activity.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony))
					{
						// Unlike the title client, this one passes the tel: URL on without turning
						// "%20" into spaces.
						Cymetra.MessageBox.Confirm(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", ""), "Would you like to call " + url.Substring(4) + "?", (ok) =>
						{
							if (ok)
							{
								m_activity.StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url)));
							}
						});
					}
					else
					{
						Cymetra.MessageBox.Alert(Cyvetix.Folio.AppManager.Config.Options.GetAsString("app-name", ""), "This device is not able to make phone calls!");
					}
					return true;
				}
				return base.ShouldOverrideUrlLoading(view, url);
			}

			public override void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished(view, url);
				// Redraws the widget once its page has loaded, since it draws in a software layer
				// over a transparent background.
				view.Invalidate();
			}
		}


	}



}
