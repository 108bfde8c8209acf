using System.Linq;
using Android.App;
using Android.Widget;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace folio_android.Controls
{
	/// <summary>
	/// va-menu: the menus and their groups
	/// </summary>
	public class MenuModule : GenericModule
	{
		/// <summary>
		/// At most the first three menus, each with its group names. A menu with null Groups passes
		/// null to AddGroups.
		/// </summary>
		public MenuModule(Activity context, Module m) : base(context, m)
		{
			foreach (Norralor.Models.Menu menu in m.GetTypedItems<Norralor.Models.Menu>().Take(3))
				AddGroups(menu.Name, menu.Groups == null ? null : menu.Groups.Select(g => g.Name));
		}
	}

	/// <summary>
	/// va-specials: the specials of the current location with their prices
	/// </summary>
	public class SpecialsModule : GenericModule
	{
		public SpecialsModule(Activity context, Module m) : base(context, m)
		{
			// Flattens the groups and their items across all menus, skipping null lists, and shows
			// only the first four items.
			var listings = m.GetTypedItems<Norralor.Models.Menu>().Where(s => s.Groups != null).SelectMany(s => s.Groups).Where(g => g.Items != null).SelectMany(g => g.Items);
			foreach (MenuListing l in listings.Take(4))
				AddLine(l.Name + "  " + l.PriceForDisplay);
		}
	}

	/// <summary>
	/// va-products: the module's image, or the products and their groups
	/// </summary>
	public class ProductsModule : GenericModule
	{
		public ProductsModule(Activity context, Module m) : base(context, m)
		{
			// The item lists are shown only when AddWidgetImage returns false.
			if (!AddWidgetImage())
			{
				foreach (Product p in m.GetTypedItems<Product>().Take(3))
					AddGroups(p.Name, p.Groups == null ? null : p.Groups.Select(g => g.Name));
			}
		}
	}

	/// <summary>
	/// va-services: the module's image, or the services and their groups
	/// </summary>
	public class ServicesModule : GenericModule
	{
		public ServicesModule(Activity context, Module m) : base(context, m)
		{
			// Same rule as ProductsModule: an image replaces the list.
			if (!AddWidgetImage())
			{
				foreach (Norralor.Models.Service s in m.GetTypedItems<Norralor.Models.Service>().Take(3))
					AddGroups(s.Name, s.Groups == null ? null : s.Groups.Select(g => g.Name));
			}
		}
	}

	/// <summary>
	/// va-events: the next events of the calendars
	/// </summary>
	public class EventModule : GenericModule
	{
		public EventModule(Activity context, Module m) : base(context, m)
		{
			// Keeps events from midnight today onward, earliest first, so an event earlier today
			// still counts.
			var events = m.GetTypedItems<Calendar>().Where(c => c.Events != null).SelectMany(c => c.Events)
				.Where(e => e.When >= System.DateTime.Today).OrderBy(e => e.When);
			foreach (Event e in events.Take(4))
				AddLine(e.When.ToString("ddd MMM d, h:mm tt") + "  " + e.Title);
			// events is a deferred query, so Any runs the filter again. The fallback line appears
			// only when nothing is upcoming.
			if (!events.Any())
				AddLine("No upcoming events");
		}
	}

	/// <summary>
	/// va-locations: the location chosen, with its address
	/// </summary>
	public class LocationModule : GenericModule
	{
		public LocationModule(Activity context, Module m) : base(context, m)
		{
			// Falls back to the first location when none is current. With no locations at all, the
			// widget stays empty.
			Location location = Norralor.Globals.Locations.Current ?? Norralor.Globals.Locations.All.FirstOrDefault();
			if (location == null)
				return;

			AddLine(location.Title, true);
			AddLine(location.Info.Address.Address1);
			AddLine(location.Info.Address.CityStateZip);
			// The count line is added only when there is more than one location.
			if (Norralor.Globals.Locations.All.Count > 1)
				AddLine(Norralor.Globals.Locations.All.Count + " locations");
		}
	}

	/// <summary>
	/// va-images: the first pictures
	/// </summary>
	public class PictureModule : GenericModule
	{
		public PictureModule(Activity context, Module m) : base(context, m)
		{
			// Horizontal, so up to three images sit side by side.
			Orientation = Orientation.Horizontal;
			foreach (Image i in m.GetTypedItems<Image>().Take(3))
				AddImage(string.IsNullOrEmpty(i.ThumbPath) ? i.Id : i.ThumbPath);
		}
	}

	/// <summary>
	/// va-punchcards: each card with its punches (from the punch-card service)
	/// </summary>
	public class PunchcardModule : GenericModule
	{
		public PunchcardModule(Activity context, Module m) : base(context, m)
		{
			RefreshDisplay(m);

			// Cached cards are shown at once, then the punch-card data is updated. The redraw
			// after a refresh is posted to the UI thread.
			Norralor.Data.PunchcardPunches.ForModule(m.Id).Update(false, (bRefreshed) =>
			{
				if (bRefreshed)
					m_activity.RunOnUiThread(() => RefreshDisplay(Module));
			});
		}

		public void RefreshDisplay(Module m)
		{
			// Clear earlier lines so repeated refreshes do not stack.
			RemoveAllViews();
			foreach (Punchcard card in m.GetTypedItems<Punchcard>())
			{
				string sState = card.IsRedeemable ? "Reward ready!" : (card.LastPunchCount + " of " + card.HoleCount + " punches");
				AddLine(card.Options.GetAsString("title", "Untitled") + ": " + sState);
			}
		}
	}

	/// <summary>
	/// va-coupons: the coupons' pictures
	/// </summary>
	public class CouponModule : GenericModule
	{
		public CouponModule(Activity context, Module m) : base(context, m)
		{
			RefreshDisplay();
		}

		public void RefreshDisplay()
		{
			RemoveAllViews();
			// Only coupons whose image file exists on disk count. The title line appears only when
			// none do.
			var images = Module.GetTypedItems<Coupon>().Where(c => !string.IsNullOrEmpty(c.Image) && System.IO.File.Exists(c.Image)).Select(c => c.Image).ToList();
			foreach (string sImage in images.Take(2))
				AddImage(sImage);
			if (images.Count == 0)
				AddLine(Module.Options.GetAsString("title", Module.Title));
		}
	}
}
