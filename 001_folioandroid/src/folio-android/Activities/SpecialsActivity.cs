/*
 * Shows the listings of the module's Menu items as cards in a Gallery; tapping a card opens its
 * detail dialog. Rows come from MenusActivity.ListingsOf and go through the same Listing adapter
 * as the other list screens, with a card layout.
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
	[Activity (Label="Specials", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class SpecialsActivity : BaseModuleViewController
	{
		RowAdapter<Listing> m_adapter;

		public SpecialsActivity() : base()
		{
		}

		public SpecialsActivity(Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.Specials, null, Resource.Drawable.Sale, false, true);

			FindViewById (Resource.Id.titleBar).Click += delegate 
			{
				Finish();
			};

			// Gallery positions index the same row list that OnLoadItems built.
			FindViewById<Gallery> (Resource.Id.gSpecials).ItemClick += (sender, e) => m_adapter[e.Position].ShowDetail (this);

			Norralor.Logging.LogAction (LoggingActionEnum.SpecialsView, "");
		}

		//the specials are menus of the current location: one card per listing of every group
		public override void OnLoadItems ()
		{
			// Groups of every Menu item are flattened into one sequence before becoming rows.
			var rows = MenusActivity.ListingsOf (Module.GetTypedItems<Menu> ().SelectMany (m => m.Groups));

			m_adapter = Listing.CreateAdapter (this, Resource.Layout.SpecialItemLayout, rows);
			FindViewById<Gallery> (Resource.Id.gSpecials).Adapter = m_adapter;
			// The empty message shows when no menu group has a listing.
			FindViewById (Resource.Id.tvNoItems).Visibility = rows.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
