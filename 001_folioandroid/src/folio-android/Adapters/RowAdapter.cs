/*
 * RowAdapter inflates one layout per row and leaves binding to a callback, so each screen supplies
 * only its field mapping. Listing holds a priced entry with its group, a first-of-group flag and
 * local image paths; CreateAdapter binds listings to rows and ShowDetail shows one in a dialog
 * with an HTML description. Images are decoded straight from files, and a missing file hides its
 * image view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Norralor.Models;

namespace folio_android.Adapters
{
	//one row layout per item, filled by the screen that shows the list
	public class RowAdapter<T> : BaseAdapter<T>
	{
		private Activity m_context;
		private int m_iLayout;
		private List<T> m_items;
		/// <summary>
		/// Receives the view, the item and its position; it must set every field, because a
		/// recycled view still holds the previous item's values.
		/// </summary>
		private Action<View, T, int> m_bind;

		public RowAdapter (Activity context, int iLayout, List<T> items, Action<View, T, int> bind)
		{
			m_context = context;
			m_iLayout = iLayout;
			// The list is stored by reference, so the rows read it as it is when each GetView
			// runs.
			m_items = items;
			m_bind = bind;
		}

		/// <summary>
		/// Ids equal positions, so they don't follow an item when the list changes.
		/// </summary>
		public override long GetItemId (int position)
		{
			return position;
		}

		public override T this[int position] {
			get {
				return m_items[position];
			}
		}

		public override int Count {
			get {
				return m_items.Count;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent) {
			View view = convertView; // re-use an existing view, if one is available
			if (view == null) 
				view = m_context.LayoutInflater.Inflate(m_iLayout, null);

			// Binding runs for new and reused views alike.
			m_bind (view, m_items[position], position);
			return view;
		}
	}

	//a priced listing of a menu, special, product or service group
	public class Listing
	{
		public string Group;
		public bool FirstOfGroup;
		public string Name;
		public string Price;
		public string Description;
		public string Thumbnail;
		public string Image;

		public Listing (string sGroup, bool bFirstOfGroup, string sName, string sPrice, string sDescription, ImageUrl thumbnail, ImageUrl image)
		{
			Group = sGroup;
			FirstOfGroup = bFirstOfGroup;
			Name = sName;
			Price = sPrice;
			Description = sDescription;
			// Only the Url of each image is kept; a missing image gives null.
			Thumbnail = thumbnail != null ? thumbnail.Url : null;
			Image = image != null ? image.Url : null;
		}

		public static void SetImage(ImageView iv, string sPath)
		{
			// The path must name an existing file; otherwise the view is set to Gone, so a reused
			// row doesn't keep showing an earlier image and takes no space.
			if (!string.IsNullOrEmpty (sPath) && File.Exists (sPath))
			{
				iv.SetImageBitmap (BitmapFactory.DecodeFile (sPath));
				iv.Visibility = ViewStates.Visible;
			}
			else
				iv.Visibility = ViewStates.Gone;
		}

		public static RowAdapter<Listing> CreateAdapter(Activity a, int iLayout, List<Listing> items)
		{
			return new RowAdapter<Listing> (a, iLayout, items, (view, l, position) => {
				view.FindViewById<TextView> (folio_android.Resource.Id.tvMenuItemHeader).Text = l.Group;
				// The header shows only on a group's first row and only when the group has a name.
				view.FindViewById (folio_android.Resource.Id.tvMenuItemHeader).Visibility = l.FirstOfGroup && !string.IsNullOrEmpty (l.Group) ? ViewStates.Visible : ViewStates.Gone;
				view.FindViewById<TextView> (folio_android.Resource.Id.tvMenuItemName).Text = l.Name;
				view.FindViewById<TextView> (folio_android.Resource.Id.tvMenuItemPrice).Text = l.Price;
				view.FindViewById<TextView> (folio_android.Resource.Id.tvMenuItemDesc).Text = l.Description;
				// Rows use the thumbnail; ShowDetail uses the full image.
				SetImage (view.FindViewById<ImageView> (folio_android.Resource.Id.ivMenuItemImage), l.Thumbnail);
			});
		}

		public void ShowDetail(Activity a)
		{
			View view = a.LayoutInflater.Inflate (folio_android.Resource.Layout.MenuItemDetailLayout, null);
			view.FindViewById<TextView> (folio_android.Resource.Id.tvFSMenuItemName).Text = Name;
			view.FindViewById<TextView> (folio_android.Resource.Id.tvFSMenuItemPrice).Text = Price;
			// The description is rendered as HTML; null becomes an empty page.
			view.FindViewById<WebView> (folio_android.Resource.Id.wvFSMenuItemDescription).LoadDataWithBaseURL (null, Description ?? "", "text/html", "utf-8", null);
			SetImage (view.FindViewById<ImageView> (folio_android.Resource.Id.ivMenuImage), Image);

			// The group name is the dialog title, empty when null.
			new AlertDialog.Builder (a).SetTitle (Group ?? "").SetView (view).SetPositiveButton (Android.Resource.String.Ok, (s, e) => {}).Create ().Show ();
		}
	}
}
