/*
 * Lists the listings of every product in one list, ordered by product and then by group, and opens
 * a listing's detail when tapped.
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
	[Activity (Label="Products", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class ProductsActivity : BaseModuleViewController
	{
		RowAdapter<Listing> m_adapter;

		public ProductsActivity() : base()
		{
		}

		public ProductsActivity(Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.Products, null, Resource.Drawable.listing_40x40, false, false);

			FindViewById (Resource.Id.titleBar).Click += delegate 
			{
				Finish();
			};

			FindViewById<ListView> (Resource.Id.lvItems).ItemClick += (sender, e) => m_adapter[e.Position].ShowDetail (this);

			Norralor.Logging.LogAction (LoggingActionEnum.ProductsView, "");
		}

		public override void OnLoadItems ()
		{
			var rows = new List<Listing> ();

			// SelectMany flattens the groups of all products in order, so groups with the same
			// name under different products stay separate runs.
			foreach (ProductGroup g in Module.GetTypedItems<Product> ().SelectMany (p => p.Groups))
			{
				for (int i = 0; i < g.Items.Count; i++)
				{
					ProductListing l = g.Items[i];
					// As in MenusActivity.ListingsOf, true marks only the first item of a group,
					// and thumbnail and full image urls are looked up per listing.
					rows.Add (new Listing (g.Name, i == 0, l.Name, l.PriceForDisplay, l.Description, l.FindImage (ImageUrlType.Thumbnail), l.FindImage (ImageUrlType.Full)));
				}
			}

			m_adapter = Listing.CreateAdapter (this, Resource.Layout.ProductAdapterItem, rows);
			FindViewById<ListView> (Resource.Id.lvItems).Adapter = m_adapter;
			// The empty-state text depends on the listing rows, so products whose groups have no
			// items count as empty.
			FindViewById (Resource.Id.tvNoItems).Visibility = rows.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
