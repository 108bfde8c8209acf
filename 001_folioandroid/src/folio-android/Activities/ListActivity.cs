/*
 * Lists the module's items by title and shows the HTML body of one in a WebView in place of the
 * list. ShowItem and ShowList swap the visibility of the two views. Back returns from a body to
 * the list only when the list has more than one item.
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

namespace folio_android.Activities
{
	[Activity (Label="Lists", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class ListActivity : BaseModuleViewController
	{
		RowAdapter<ListItem> m_adapter;

		public ListActivity() : base()
		{
		}

		public ListActivity(Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.Lists, null, Resource.Drawable.list_40x40, false, false);

			FindViewById (Resource.Id.titleBar).Click += delegate 
			{
				Finish();
			};

			FindViewById<ListView> (Resource.Id.lvList).ItemClick += (sender, e) => ShowItem (m_adapter[e.Position]);

			Norralor.Logging.LogAction (LoggingActionEnum.OrderListView, "");
		}

		public override void OnLoadItems ()
		{
			var items = Module.GetTypedItems<ListItem> ();

			// Each row shows only the item's title.
			m_adapter = new RowAdapter<ListItem> (this, Resource.Layout.ListItemLayout, items, (view, item, position) => {
				view.FindViewById<TextView> (Resource.Id.tvTitle).Text = item.Title;
			});

			FindViewById<ListView> (Resource.Id.lvList).Adapter = m_adapter;
			FindViewById (Resource.Id.tvNoItems).Visibility = items.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

			//a list of one item shows its body at once
			if (items.Count == 1)
				ShowItem (items[0]);
			else
				ShowList ();
		}

		void ShowItem(ListItem item)
		{
			// A null body is shown as an empty page, loaded with no base URL.
			FindViewById<WebView> (Resource.Id.wvList).LoadDataWithBaseURL (null, item.Body ?? "", "text/html", "utf-8", null);
			FindViewById (Resource.Id.wvList).Visibility = ViewStates.Visible;
			FindViewById (Resource.Id.lvList).Visibility = ViewStates.Gone;
		}

		void ShowList()
		{
			FindViewById (Resource.Id.wvList).Visibility = ViewStates.Gone;
			FindViewById (Resource.Id.lvList).Visibility = ViewStates.Visible;
		}

		public override void OnBackPressed ()
		{
			// With a single item the list was never shown, so back from the body leaves the
			// activity.
			if (FindViewById (Resource.Id.wvList).Visibility == ViewStates.Visible && m_adapter.Count > 1)
			{
				ShowList ();
				return;
			}

			base.OnBackPressed ();
		}
	}
}
