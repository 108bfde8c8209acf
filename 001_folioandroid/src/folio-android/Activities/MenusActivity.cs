/*
 * Shows the module's menus. One button opens a masking list to pick a menu and another opens one
 * to pick a group, while the main list shows the listings of the chosen group or of all groups.
 * ShowMenu stores the menu index and resets to "All". ShowGroup reads that index, rebuilds the
 * listing adapter and closes both masks. ListingsOf flattens groups into Listing rows for that
 * adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cyvetix.Folio.Api;
using Norralor;
using Norralor.Models;
using folio_android.Adapters;

namespace folio_android.Activities
{
	[Activity (Label="Menus", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class MenusActivity : BaseModuleViewController
	{
		List<Menu> m_menus;
		MenuListAdapter m_menuAdapter;
		SubMenuListAdapter m_subMenuAdapter;
		RowAdapter<Listing> m_listingAdapter;
		/// <summary>
		/// Index of the menu shown. ShowGroup reads it, so ShowMenu sets it before calling
		/// ShowGroup.
		/// </summary>
		int m_iMenu;

		public MenusActivity() : base()
		{
		}

		public MenusActivity(Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.Menus, null, Resource.Drawable.ForkAndSpoon, false, true);

			FindViewById (Resource.Id.titleBar).Click += delegate 
			{
				Finish();
			};

			FindViewById (Resource.Id.btnMainMenu).Click += delegate 
			{
				ToggleMask (Resource.Id.rlMenuListMask);
			};

			FindViewById (Resource.Id.btnBottomSubMenuButton).Click += delegate 
			{
				ToggleMask (Resource.Id.rlSubMenuListMask);
			};

			FindViewById<ListView> (Resource.Id.lvMenuList).ItemClick += (sender, e) => ShowMenu (e.Position);
			FindViewById<ListView> (Resource.Id.lvSubMenuList).ItemClick += (sender, e) => ShowGroup (e.Position);
			FindViewById<ListView> (Resource.Id.lvItems).ItemClick += (sender, e) => m_listingAdapter[e.Position].ShowDetail (this);

			Norralor.Logging.LogAction (LoggingActionEnum.MenuView, "");
		}

		public override void OnLoadItems ()
		{
			m_menus = Module.GetTypedItems<Menu> ();

			FindViewById (Resource.Id.tvNoItems).Visibility = m_menus.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
			// The menu picker is needed only with more than one menu, while the group picker
			// appears whenever any menu exists.
			FindViewById (Resource.Id.btnMainMenu).Visibility = m_menus.Count > 1 ? ViewStates.Visible : ViewStates.Gone;
			FindViewById (Resource.Id.btnBottomSubMenuButton).Visibility = m_menus.Count > 0 ? ViewStates.Visible : ViewStates.Gone;

			m_menuAdapter = new MenuListAdapter (this, m_menus);
			FindViewById<ListView> (Resource.Id.lvMenuList).Adapter = m_menuAdapter;

			if (m_menus.Count > 0)
				ShowMenu (0);
			else
				FindViewById<ListView> (Resource.Id.lvItems).Adapter = null;
		}

		void ShowMenu(int iMenu)
		{
			m_iMenu = iMenu;
			m_menuAdapter.Checkmark = iMenu;
			FindViewById<Button> (Resource.Id.btnMainMenu).Text = m_menus[iMenu].Name;

			m_subMenuAdapter = new SubMenuListAdapter (this, m_menus[iMenu]);
			FindViewById<ListView> (Resource.Id.lvSubMenuList).Adapter = m_subMenuAdapter;

			// A newly chosen menu always starts on "All".
			ShowGroup (0);
		}

		//position 0 of the group list is "All"
		void ShowGroup(int iGroup)
		{
			var groups = m_menus[m_iMenu].Groups;

			m_subMenuAdapter.Checkmark = iGroup;
			FindViewById<Button> (Resource.Id.btnBottomSubMenuButton).Text = iGroup == 0 ? "All" : groups[iGroup - 1].Name;

			// A choice of 2 uses GetRange(1, 1), a list holding only groups[1], while 0 passes
			// every group.
			m_listingAdapter = Listing.CreateAdapter (this, Resource.Layout.MenuItemLayout, ListingsOf (iGroup == 0 ? groups : groups.GetRange (iGroup - 1, 1)));
			FindViewById<ListView> (Resource.Id.lvItems).Adapter = m_listingAdapter;

			// Choosing from either list closes both masks.
			FindViewById (Resource.Id.rlMenuListMask).Visibility = ViewStates.Gone;
			FindViewById (Resource.Id.rlSubMenuListMask).Visibility = ViewStates.Gone;
		}

		void ToggleMask(int iMask)
		{
			// Whether the target mask was hidden is read before both masks are hidden. This makes
			// its button a toggle and ensures opening one mask closes the other.
			bool bShow = FindViewById (iMask).Visibility != ViewStates.Visible;

			FindViewById (Resource.Id.rlMenuListMask).Visibility = ViewStates.Gone;
			FindViewById (Resource.Id.rlSubMenuListMask).Visibility = ViewStates.Gone;
			FindViewById (iMask).Visibility = bShow ? ViewStates.Visible : ViewStates.Gone;
		}

		public static List<Listing> ListingsOf(IEnumerable<MenuGroup> groups)
		{
			var rows = new List<Listing> ();

			foreach (MenuGroup g in groups)
			{
				for (int i = 0; i < g.Items.Count; i++)
				{
					MenuListing l = g.Items[i];
					// The second argument is true only for the first item of each group, and
					// thumbnail and full image urls come from FindImage.
					rows.Add (new Listing (g.Name, i == 0, l.Name, l.PriceForDisplay, l.Description, l.FindImage (ImageUrlType.Thumbnail), l.FindImage (ImageUrlType.Full)));
				}
			}

			return rows;
		}

		public override void OnBackPressed ()
		{
			// Back closes an open mask before it would leave the activity.
			if (FindViewById (Resource.Id.rlMenuListMask).Visibility == ViewStates.Visible || FindViewById (Resource.Id.rlSubMenuListMask).Visibility == ViewStates.Visible)
			{
				FindViewById (Resource.Id.rlMenuListMask).Visibility = ViewStates.Gone;
				FindViewById (Resource.Id.rlSubMenuListMask).Visibility = ViewStates.Gone;
				return;
			}

			base.OnBackPressed ();
		}
	}
}
