/*
 * Provides three list adapters. FlyoutAdapter builds the side-menu rows from dashboard metadata
 * and from the enabled modules that fit the current location. LocationAdapter lists locations and
 * can sort them by distance from a given position. PunchcardAdapter shows each punchcard as a
 * local HTML page in a WebView and can replace or remove cards in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using folio_android;
using Cyvetix.Folio;
using Norralor;
using Cyvetix.Folio.Api;
using System.Xml.Linq;
using Android.Text;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Graphics;
using Cymetra;

namespace folio_android.Adapters
{
    /// <summary>
    /// Rows are held in a fixed array. The styling fields are filled only by CreateMenuItems, so
    /// they are set only when the single-argument constructor is used.
    /// </summary>
    public class FlyoutAdapter : BaseAdapter<MyMenuItem>
    {
        private MyMenuItem[] items;
        private bool m_bShowIcon = true;
        private bool m_bShowArrow = true;
        private Context m_context;
        private LayoutInflater li;
        private Cymetra.UI.Color m_backgroundColor;
        private Cymetra.UI.Color m_textColor;
        private Cymetra.UI.Color m_iconColor;
        private int m_iTextSize;

        /// <summary>
        /// Uses the caller's list as given. CreateMenuItems is not called, so the colours and text
        /// size keep their field defaults, while icons and arrows stay shown.
        /// </summary>
        public FlyoutAdapter(Context context, List<MyMenuItem> items)
        {
            m_context = context;
            this.items = items.ToArray();
            li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
        }

        public FlyoutAdapter(Context context)
        {
            m_context = context;
            li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            this.items = CreateMenuItems().ToArray();
        }

        /// <summary>
        /// Builds the menu in this order: a "MAIN" header, "Home", the enabled modules of every
        /// section in ascending section Order, an "OTHER" header, "Notifications", "Help" and
        /// "Settings". It also loads the flyout styling from dashboard metadata as a side effect,
        /// using a dark background, white text and a text size of 18 when the keys are absent.
        /// </summary>
        public List<MyMenuItem> CreateMenuItems()
        {
            List<MyMenuItem> retVal = new List<MyMenuItem>();
            m_bShowIcon = Globals.Dashboard.Metadata.GetAsBool("flyout-showicon", true);
            m_bShowArrow = Globals.Dashboard.Metadata.GetAsBool("flyout-showarrow", true);
            m_backgroundColor = Globals.Dashboard.Metadata.GetAsColor("flyout-background", Cymetra.UI.Color.FromRGB(30, 30, 30));
            m_textColor = Globals.Dashboard.Metadata.GetAsColor("flyout-text", Cymetra.UI.Color.FromRGB(255, 255, 255));
            m_iconColor = Globals.Dashboard.Metadata.GetAsColor("flyout-selectedbkgnd", Cymetra.UI.Color.FromRGB(0, 0, 0));
            m_iTextSize = Globals.Dashboard.Metadata.GetAsInt("flyout-textsize", 18);

            MyMenuItem item = new MyMenuItem();
            item.IsHeader = true;
            item.Title = "MAIN";
            retVal.Add(item);

            item = new MyMenuItem();
            item.Title = "Home";
            item.ImageId = Resource.Drawable.ic_action_go_home;
            retVal.Add(item);

            List<Section> allSections = AppManager.Content.Shell.Sections.OrderBy(o => o.Order).ToList();
            MData.Utils.DebugOut("FlyAdapter:CreateMenuItems() - Start parsing at " + DateTime.Now.ToString());

            string sCurrentLocation = null;
            if (Globals.Locations.Current != null)
                sCurrentLocation = Globals.Locations.Current.Id;

            foreach (Section s in allSections)
            {
                foreach (Module m in s.Modules)
                {
                    // A module with no "enabled" option defaults to false and is skipped.
                    if (m.Options.GetAsBool("enabled", false))
                    {
                        if (m.Options.Has("enabled") && m.Options.GetAsBool("enabled", false))
                        {
                            string sTrimmedUrl = string.Format("folio://modules/{0}", m.Id);
                            bool bInclude = false;
                            XElement m_node = null;
                            // Only these types carry per-location child nodes. Every other type
                            // starts with bInclude set to true and is not filtered by location
                            // when no node is found.
                            if (m.Type.Equals("va-punchcards") || m.Type.Equals("va-lists") || m.Type.Equals("va-html") || m.Type.Equals("va-url") || m.Type.Equals("va-images") || m.Type.Equals("va-lists"))
                            {
                                // Looks for the first child in the order htmlmodule, urlmodule,
                                // list, cards, images whose comma-separated location attribute
                                // contains the current location or is empty. When no location is
                                // set, only children with an empty location attribute can match.
                                m_node = m.XmlNode.Elements("htmlmodule").Where(o => (o.Attribute("location").Value.Split(',').Contains(sCurrentLocation) || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
                                if (m_node == null)
                                    m_node = m.XmlNode.Elements("urlmodule").Where(o => (o.Attribute("location").Value.Split(',').Contains(sCurrentLocation) || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
                                if (m_node == null)
                                    m_node = m.XmlNode.Elements("list").Where(o => (o.Attribute("location").Value.Split(',').Contains(sCurrentLocation) || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
                                if (m_node == null)
                                    m_node = m.XmlNode.Elements("cards").Where(o => (o.Attribute("location").Value.Split(',').Contains(sCurrentLocation) || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
                                if (m_node == null)
                                    m_node = m.XmlNode.Elements("images").Where(o => (o.Attribute("location").Value.Split(',').Contains(sCurrentLocation) || string.IsNullOrEmpty(o.Attribute("location").Value))).FirstOrDefault();
                            }
                            else
                            {
                                bInclude = true;
                            }

                            // With a current location, a node found above decides inclusion. For
                            // example, with current location "L2", an attribute of "L1,L2"
                            // includes the module, "L1" excludes it and an empty attribute
                            // includes it. If a location-aware type finds no node, bInclude stays
                            // false and the module is hidden.
                            if (!string.IsNullOrEmpty(sCurrentLocation))
                            {
                                if (m_node != null)
                                {
                                    string sCheckLocation = m_node.Attribute("location").Value;
                                    if (sCheckLocation.IndexOf(',') == -1)
                                    {
                                        if (!string.IsNullOrEmpty(sCheckLocation))
                                            bInclude = sCheckLocation.Equals(sCurrentLocation);
                                        else
                                            bInclude = true;
                                    }
                                    else
                                    {
                                        string [] parts = sCheckLocation.Split(',');
                                        bInclude = !string.IsNullOrEmpty(parts.Where(n => n.Equals(sCurrentLocation)).FirstOrDefault());
                                    }
                                }
                            }
                            else
                            {
                                // With no current location, a module is included when no node was
                                // found or when the node's location is empty.
                                bInclude = (m_node == null || string.IsNullOrEmpty(m_node.Attribute("location").Value));
                            }

                            if (!bInclude)
                                continue;
                        }
                        // Modules with an empty title are never listed, even when they pass the
                        // location check. Types not matched below keep an ImageId of 0, so GetView
                        // falls back to the bitmap or to a blank icon.
                        if (!string.IsNullOrEmpty(m.Title))
                        {
                            item = new MyMenuItem();
                            item.IsModule = true;
                            item.module = m;

                            if (m.Type.Equals("va-menu"))
                                item.ImageId = Resource.Drawable.ic_action_view_as_list;

                            if (m.Type.Equals("va-events"))
                                item.ImageId = Resource.Drawable.ic_action_event;

                            if (m.Type.Equals("va-locations"))
                                item.ImageId = Resource.Drawable.ic_action_location_found;

                            if (m.Type.Equals("va-specials"))
                                item.ImageId = Resource.Drawable.ic_action_price_tag;

                            if (m.Type.Equals("va-coupons"))
                                item.ImageId = Resource.Drawable.ic_action_coupon;

                            if (m.Type.Equals("va-punchcards"))
                                item.ImageId = Resource.Drawable.ic_action_cards;

                            if (m.Type.Equals("va-images"))
                                item.ImageId = Resource.Drawable.ic_action_picture;

                            if (m.Type.Equals("va-lists"))
                                item.ImageId = Resource.Drawable.ic_action_view_as_list;

                            if (m.Type.Equals("va-html"))
                                item.ImageId = Resource.Drawable.ic_action_web_community;

                            if (m.Type.Equals("va-url"))
                                item.ImageId = Resource.Drawable.ic_action_web_site;

                            if (m.Type.Equals("va-products"))
                                item.ImageId = Resource.Drawable.ic_action_coupon;

                            if (m.Type.Equals("va-services"))
                                item.ImageId = Resource.Drawable.ic_action_coupon;

                            retVal.Add(item);
                        }
                    }
                }
            }

            item = new MyMenuItem();
            item.IsHeader = true;
            item.Title = "OTHER";
            retVal.Add(item);

            item = new MyMenuItem();
            item.Title = "Notifications";

            // Draws a red count badge for Notifications. Counts of 100 or more display "99". At a
            // density of 2.0, the bitmap is 48 by 48 pixels with a circle of radius 24, white text
            // at 32 pixels, the baseline at y = 36, and x centred by the measured text width.
            int iNotificationCount = ((MyApp)m_context.ApplicationContext).iLastNotificationCount;
            if (iNotificationCount > 0)
            {
                string sNotifyCount = "99";
                if (iNotificationCount < 100)
                    sNotifyCount = iNotificationCount.ToString();

                int iSize = (int)(24 * ((MyApp)m_context.ApplicationContext).m_metrics.Density);
                Android.Graphics.Bitmap tmpBitmap = Android.Graphics.Bitmap.CreateBitmap(iSize, iSize, Android.Graphics.Bitmap.Config.Argb8888);
                Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(tmpBitmap);

                Android.Graphics.Paint p = new Android.Graphics.Paint();
                p.Color = Android.Graphics.Color.Red;
                canvas.DrawCircle(iSize / 2, iSize / 2, iSize / 2, p);

                p.Color = Android.Graphics.Color.White;
                p.AntiAlias = true;
                p.SetStyle(Android.Graphics.Paint.Style.FillAndStroke);
                p.StrokeWidth = 1;
                p.TextSize = (int)(16 * ((MyApp)m_context.ApplicationContext).m_metrics.Density);
                float fOffset = p.MeasureText(sNotifyCount);
                canvas.DrawText(sNotifyCount, (iSize - (int)fOffset) / 2, 18 * ((MyApp)m_context.ApplicationContext).m_metrics.Density, p);

                if (item.bmp != null)
                {
                    item.bmp.Recycle();
                    item.bmp.Dispose();
                }
                item.bmp = tmpBitmap;
                // The item now owns the bitmap; the local reference is cleared so only the item
                // holds it.
                tmpBitmap = null;
            }
            else
            {
                // With no notifications, no bitmap is attached and GetView shows the Notifications
                // row without an icon.
                item.bmp = null;
            }
            retVal.Add(item);

            item = new MyMenuItem();
            item.Title = "Help";
            retVal.Add(item);

            item = new MyMenuItem();
            item.Title = "Settings";
            retVal.Add(item);

            MData.Utils.DebugOut("FlyoutAdapter:CreateMenuItems() - Parsing ended at " + DateTime.Now.ToString());

            return retVal;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override MyMenuItem this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Length; }
        }

        /// <summary>
        /// Rows are recycled, so every branch sets visibility, typeface and size explicitly;
        /// otherwise a row would keep the state of the item it showed before. Headers are bold and
        /// have neither icon nor arrow. For module rows the text comes from the module's title, not
        /// from item.Title.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
                row = li.Inflate(Resource.Layout.lrow_flyoutmenu, null);

            row.SetBackgroundColor(m_backgroundColor);
            row.FindViewById<TextView>(Resource.Id.txtTitle).SetTextColor(m_textColor);

            if (items[position].IsHeader)
            {
                row.FindViewById(Resource.Id.imgIcon).Visibility = ViewStates.Gone;
                row.FindViewById(Resource.Id.imgArrow).Visibility = ViewStates.Gone;
                row.FindViewById<TextView>(Resource.Id.txtTitle).Text = items[position].Title;
                row.FindViewById<TextView>(Resource.Id.txtTitle).SetTypeface(null, TypefaceStyle.Bold);
                row.FindViewById<TextView>(Resource.Id.txtTitle).SetTextSize(ComplexUnitType.Sp, m_iTextSize);
            }
            else
            {
                if (!m_bShowArrow)
                    row.FindViewById(Resource.Id.imgArrow).Visibility = ViewStates.Gone;
                else
                {
                    row.FindViewById(Resource.Id.imgArrow).Visibility = ViewStates.Visible;
                    Drawable d = row.Resources.GetDrawable(Resource.Drawable.arrow_view);
                    row.FindViewById<ImageView>(Resource.Id.imgArrow).SetImageDrawable(d);
                }

                if (items[position].IsModule)
                    row.FindViewById<TextView>(Resource.Id.txtTitle).Text = items[position].module.Title;
                else
                    row.FindViewById<TextView>(Resource.Id.txtTitle).Text = items[position].Title;
                row.FindViewById<TextView>(Resource.Id.txtTitle).SetTypeface(null, TypefaceStyle.Normal);
                row.FindViewById<TextView>(Resource.Id.txtTitle).SetTextSize(ComplexUnitType.Sp, m_iTextSize);

                // A resource icon takes precedence over a bitmap. Invisible is used instead of
                // Gone so that rows without an icon keep their text aligned with rows that have
                // one.
                if (items[position].ImageId != 0)
                {
                    row.FindViewById(Resource.Id.imgIcon).Visibility = ViewStates.Visible;
                    if (m_bShowIcon)
                    {
                        Drawable d = row.Resources.GetDrawable(items[position].ImageId);
                        row.FindViewById<ImageView>(Resource.Id.imgIcon).SetImageDrawable(d);
                    }
                    else
                        row.FindViewById<ImageView>(Resource.Id.imgIcon).Visibility = ViewStates.Invisible;
                }
                else
                {
                    // With neither a resource nor a bitmap, the placeholder image is set but kept
                    // invisible, so the row shows no icon.
                    if (items[position].bmp == null)
                    {
                        row.FindViewById(Resource.Id.imgIcon).Visibility = ViewStates.Invisible;
                        row.FindViewById<ImageView>(Resource.Id.imgIcon).SetImageResource(Resource.Drawable.anonymous);
                    }
                    else
                    {
                        if (m_bShowIcon)
                        {
                            row.FindViewById<ImageView>(Resource.Id.imgIcon).Visibility = ViewStates.Visible;
                            row.FindViewById<ImageView>(Resource.Id.imgIcon).SetImageBitmap(items[position].bmp);
                        }
                        else
                            row.FindViewById(Resource.Id.imgIcon).Visibility = ViewStates.Invisible;
                    }
                }
            }

            return row;
        }
    }

    /// <summary>
    /// Adapter for location rows. When distances are known, locations are sorted with known
    /// distances first, then unknown ones (Distance -1), with ties broken by title.
    /// </summary>
    public class LocationAdapter : BaseAdapter<Norralor.Models.Location>
    {
        private Norralor.Models.Location[] m_locations;
        private Context m_context;
        private double m_dLatitude;
        private double m_dLongitude;

        /// <summary>
        /// Keeps the caller's order and leaves each Location's Distance untouched.
        /// </summary>
        public LocationAdapter(Context context, List<Norralor.Models.Location> locations)
        {
            m_context = context;
            m_locations = locations.ToArray();
        }

        public LocationAdapter(Context context, List<Norralor.Models.Location> locations, double dLatitude, double dLongitude)
        {
            m_context = context;
            m_locations = locations.ToArray();
            m_dLatitude = dLatitude;
            m_dLongitude = dLongitude;

            // If either coordinate is exactly 0, the position counts as unknown: no distances are
            // computed and the list is not sorted.
            if ((dLatitude != 0) && (dLongitude != 0))
            {
                foreach (Norralor.Models.Location o in locations)
                {
                    // Distance is written onto the caller's Location objects, so anything else
                    // holding them sees the new value. A location whose Lat and Lng are both 0
                    // gets -1.
                    if ((o.Lat == 0) && (o.Lng == 0))
                        o.Distance = -1;
                    else
                        o.Distance = Math.Abs(LLocation.GetDistance(dLatitude, dLongitude, o.Lat, o.Lng));
                }

                // OrderBy on (Distance < 0) puts false first. For example, distances 3.2, -1 and
                // 0.5 end up ordered 0.5, 3.2, -1.
                m_locations = m_locations.OrderBy(o => o.Distance < 0).ThenBy(o => o.Distance).ThenBy(o => o.Title).ToArray();
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Norralor.Models.Location this[int position]
        {
            get { return m_locations[position]; }
        }

        public override int Count
        {
            get { return m_locations.Length; }
        }

        /// <summary>
        /// Maps a row position in this possibly sorted list to the index of the location with the
        /// same Id in Globals.Locations.All, or -1 if it is absent. For example, the row at
        /// position 0 whose Id is third in All returns 2.
        /// </summary>
        public int GetDataLocationOffset(int iSelectedOffset)
        {
            string sLocId = m_locations[iSelectedOffset].Id;
            int iFoundOffset = 0;
            foreach (Norralor.Models.Location o in Norralor.Globals.Locations.All)
            {
                if (o.Id.Equals(sLocId))
                    return iFoundOffset;

                iFoundOffset++;
            }

            return -1;
        }

        /// <summary>
        /// Recomputes distances for a new position, re-sorts and redraws. A position with either
        /// coordinate equal to 0 is ignored and the current order is kept.
        /// </summary>
        public void SetLocation(double dLatitude, double dLongitude)
        {
            if ((dLatitude != 0) && (dLongitude != 0))
            {
                foreach (Norralor.Models.Location o in m_locations)
                {
                    if ((o.Lat == 0) && (o.Lng == 0))
                        o.Distance = -1;
                    else
                        o.Distance = LLocation.GetDistance(dLatitude, dLongitude, o.Lat, o.Lng);
                }

                m_locations = m_locations.OrderBy(o => o.Distance < 0).ThenBy(o => o.Distance).ThenBy(o => o.Title).ToArray();
                NotifyDataSetChanged();
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;

            if (row == null)
                row = ((LayoutInflater)m_context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.lrow_location, null);

            // The literal "<br />" in titles becomes a line break.
            row.FindViewById<TextView>(Resource.Id.txtTitle).Text = m_locations[position].Title.Replace("<br />", "\r\n");

            if (!m_locations[position].HideLocation)
            {
                row.FindViewById(Resource.Id.txtAddress1).Visibility = ViewStates.Visible;
                row.FindViewById(Resource.Id.txtAddress2).Visibility = ViewStates.Visible;
                row.FindViewById(Resource.Id.txtDistance).Visibility = ViewStates.Visible;
                row.FindViewById<TextView>(Resource.Id.txtAddress1).Text = m_locations[position].Info.Address.Address1;
                row.FindViewById<TextView>(Resource.Id.txtAddress2).Text = m_locations[position].Info.Address.CityStateZip;
                // A Distance of -1 hides the distance field. Any other value shows one decimal
                // place, for example 12.04 becomes "Distance: 12.0 mi.".
                if (m_locations[position].Distance != -1)
                {
                    row.FindViewById<TextView>(Resource.Id.txtDistance).Text = "Distance: " + m_locations[position].Distance.ToString("F1") + " mi.";
                    row.FindViewById<TextView>(Resource.Id.txtDistance).Visibility = ViewStates.Visible;
                }
                else
                    row.FindViewById<TextView>(Resource.Id.txtDistance).Visibility = ViewStates.Gone;
            }
            else
            {
                row.FindViewById(Resource.Id.txtAddress1).Visibility = ViewStates.Gone;
                row.FindViewById(Resource.Id.txtAddress2).Visibility = ViewStates.Gone;
                row.FindViewById(Resource.Id.txtDistance).Visibility = ViewStates.Gone;
            }

            return row;
        }
    }

    /// <summary>
    /// Adapter for punchcard pages. It keeps the owning Activity so that it can finish that
    /// activity when the last card is removed.
    /// </summary>
    public class PunchcardAdapter : BaseAdapter<Norralor.Models.Punchcard>
    {
        private Norralor.Models.Punchcard[] m_items;
        private Activity m_context;
        private LayoutInflater m_li;
        public int CurrentPosition;

        public PunchcardAdapter(Activity context, List<Norralor.Models.Punchcard> items)
        {
            m_context = context;
            m_items = items.ToArray();
            m_li = (LayoutInflater)m_context.GetSystemService(Context.LayoutInflaterService);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get { return m_items.Length; }
        }

        public override Norralor.Models.Punchcard this[int position]
        {
            get { return m_items[position]; }
        }

        /// <summary>
        /// Positions outside the array are ignored. A null card removes that position, and an empty
        /// result finishes the activity while still updating the array and notifying. Any other
        /// card replaces the entry at that position.
        /// </summary>
        public void SetPunchcardItem(int iPosition, Norralor.Models.Punchcard card)
        {
            if ((iPosition < 0) || (iPosition > m_items.Length - 1))
                return;
            if (card == null)
            {
                List<Norralor.Models.Punchcard> newItems = m_items.ToList();
                newItems.RemoveAt(iPosition);
                if (newItems.Count == 0)
                    m_context.Finish();
                m_items = newItems.ToArray();
            }
            else
                m_items[iPosition] = card;
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;

            if (row == null)
            {
                // WebView setup runs once per inflated row with JavaScript on and zoom off;
                // recycled rows reuse it. The WebViewClient receives the card at this position at
                // inflation time.
                row = m_li.Inflate(Resource.Layout.lrow_punchcard, null);
                WebView web = row.FindViewById<WebView>(Resource.Id.webPunchCard);
                web.Settings.JavaScriptEnabled = true;
                web.Settings.SetSupportZoom(false);
                row.SetLayerType(LayerType.Software, null);
                web.SetWebViewClient(new folio_android.Activities.PunchcardWebViewClient(m_context, m_items[position]));
                web.SetWebChromeClient(new PunchcardWebChromeClient());
            }

            // An open card loads holes.html from its folder, and a redeemable or complete card
            // loads reward.html. Any other state, or a null card, loads an empty page, which also
            // clears what a recycled row showed before.
            string sUrl = null;
            if (m_items[position] != null)
            {
                if (m_items[position].IsOpen)
                {
                    sUrl = m_items[position].Folder + "/holes.html";
                }
                else if (m_items[position].IsRedeemable || m_items[position].IsComplete)
                {
                    sUrl = m_items[position].Folder + "/reward.html";
                }
                if (!string.IsNullOrEmpty(sUrl))
                    row.FindViewById<WebView>(Resource.Id.webPunchCard).LoadUrl("file://" + sUrl);
                else row.FindViewById<WebView>(Resource.Id.webPunchCard).LoadDataWithBaseURL(null, "<html><body></body></html>", "text/html", "UTF-8", null);
            }
            else row.FindViewById<WebView>(Resource.Id.webPunchCard).LoadDataWithBaseURL(null, "<html><body></body></html>", "text/html", "UTF-8", null);

            return row;
        }
    }

    public class PunchcardWebChromeClient : WebChromeClient
    {
        public PunchcardWebChromeClient() : base()
        {
        }
    }
}
