/*
 * Lists the services of this screen's module as flat rows, with a group header on the first row of
 * each group; tapping a row opens its detail dialog. OnLoadItems flattens every group of every
 * Service item into Listing objects and binds them through Listing.CreateAdapter.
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
	[Activity (Label="Services", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class ServicesActivity : BaseModuleViewController
	{
		RowAdapter<Listing> m_adapter;

		public ServicesActivity() : base()
		{
		}

		public ServicesActivity(Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.Services, null, Resource.Drawable.listing_40x40, false, false);

			FindViewById (Resource.Id.titleBar).Click += delegate 
			{
				Finish();
			};

			// m_adapter is set in OnLoadItems; a position indexes the same flat row list.
			FindViewById<ListView> (Resource.Id.lvItems).ItemClick += (sender, e) => m_adapter[e.Position].ShowDetail (this);

			Norralor.Logging.LogAction (LoggingActionEnum.ServicesView, "");
		}

		public override void OnLoadItems ()
		{
			var rows = new List<Listing> ();

			// Groups of all Service items of the module are walked in order, one after another.
			foreach (ServiceGroup g in Module.GetTypedItems<Norralor.Models.Service> ().SelectMany (p => p.Groups))
			{
				for (int i = 0; i < g.Items.Count; i++)
				{
					ServiceListing l = g.Items[i];
					// i == 0 flags the group's first row so its header shows once; a group of
					// three services gives flags true, false, false.
					rows.Add (new Listing (g.Name, i == 0, l.Name, l.PriceForDisplay, l.Description, l.FindImage (ImageUrlType.Thumbnail), l.FindImage (ImageUrlType.Full)));
				}
			}

			m_adapter = Listing.CreateAdapter (this, Resource.Layout.ServiceAdapterItem, rows);
			FindViewById<ListView> (Resource.Id.lvItems).Adapter = m_adapter;
			// The empty-list message shows only when no group has any service.
			FindViewById (Resource.Id.tvNoItems).Visibility = rows.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
