/*
 * Opens each module from Main's cards and checks what it lists: locations and choosing one, menus
 * and their groups, events, coupons, specials, products and services, the gallery and lists. Every
 * test starts from AtMainCleared, a fresh run whose two first-start prompts are answered so that
 * cards can be tapped. One test starts a second AppRun on the first run's DataDirectory to show
 * that a choice is kept. Another builds a SubMenuListAdapter directly, outside any device run.
 */
using Xunit;

namespace Folio.Tests.Jobs
{
	public class ModuleTests
	{
		// Main with the welcome and notification prompts answered, so that its cards can be tapped.
		static AppRun AtMainCleared()
		{
			var app = AppRun.AtMain();
			// The prompts come up after Main appears, so the helper waits for Main's text before
			// answering them.
			app.WaitFor("\"Notifications\"");
			app.Do("dialog Not Now");
			app.Do("tap btnOK");
			return app;
		}

		[Fact]
		public void Locations_shows_the_current_location_and_choosing_another_reloads_the_module_items_and_is_kept()
		{
			var app = AtMainCleared();
			app.Do("tap Locations");
			Assert.Contains("tvCityStateZip TextView \"New York, NY 10007\"", app.Screen);
			app.Do("tap btnHours");
			Assert.Contains("\"Saturday  8:00 AM-3:00 PM\"", app.Screen);
			app.Do("tap btnContact");
			Assert.Contains("android.intent.extra.EMAIL=[ann@folio.example]", app.Do("tap tvEmail"));
			// Opening the current location brings back the location list. Choosing row 1 and Use
			// Location makes that location current and returns to Main.
			app.Do("tap rlCurrentLocation");
			app.Do("item lvLocations 1");
			app.Do("tap tvUseLocation");
			app.WaitFor("== Main");

			// The Lunch entry of the first location is gone, which shows that the module items
			// were reloaded for the new choice.
			Assert.Contains("\"Harbor Point\"", app.Screen);
			Assert.DoesNotContain("\"Lunch\"", app.Screen);

			// the choice is kept: the app started again on this device goes straight to Main at Harbor Point
			var again = new AppRun(null, app.DataDirectory);
			again.WaitFor("== Main");
			Assert.Contains("\"Harbor Point\"", again.Screen);
		}

		[Fact]
		public void A_later_start_nearer_another_location_offers_it_and_yes_makes_it_current()
		{
			var app = AtMainCleared();
			// The GPS fix is set before leaving, so the next start finds the device nearer Harbor
			// Point than the current Main Street.
			app.Do("gps 40.7003 -74.0120");
			// the help tour's three pages first, then back leaves the app
			for (int i = 0; i < 3; i++)
			{
				app.Do("tap helpoverlay");
				app.Do("wait 1.2");
			}
			// Back on Main after the tour leaves no activity open. start then launches the app
			// again on the same device, which offers the nearer location.
			Assert.Contains("(no activity", app.Do("back"));
			app.Do("start");
			app.WaitFor("set to Main Street but you are closer to Harbor Point");
			app.Do("tap btnOk");

			app.WaitFor("\"Harbor Point\"");
		}

		[Fact]
		public void Menus_lists_the_groups_listings_and_prices_and_filters_by_group()
		{
			var app = AtMainCleared();
			app.Do("tap Menu");
			Assert.Contains("tvMenuItemName TextView \"Club\" ; tvMenuItemPrice TextView \"$8.50\"", app.Screen);
			app.Do("tap btnBottomSubMenuButton");
			// The group list has All at row 0, so row 2 is the second group, and the items are
			// filtered to its single listing.
			app.Do("item lvSubMenuList 2");

			Assert.Contains("lvItems ListView 1 rows", app.Screen);
			Assert.Contains("\"Latte\"", app.Screen);

			// the group list's rows are "All" and then the menu's groups
			var menu = new Norralor.Models.Menu { Groups = new System.Collections.Generic.List<Norralor.Models.MenuGroup> { new Norralor.Models.MenuGroup { Name = "Food" }, new Norralor.Models.MenuGroup { Name = "Drinks" } } };
			// With All first and the two groups after it, Count is 3, so index 2 must be Drinks.
			// The null first argument is enough for reading rows.
			var groups = new folio_android.Activities.SubMenuListAdapter(null, menu);
			Assert.Equal("Drinks", groups[groups.Count - 1].Name);
		}

		[Fact]
		public void Events_lists_the_locations_events_and_an_event_opens_with_its_reminder()
		{
			var app = AtMainCleared();
			app.Do("tap Events");
			Assert.Contains("tvTitle TextView \"Live Jazz\"", app.Screen);
			// Row 0 is the first event, and its detail shows the description and the reminder
			// button.
			app.Do("item lvItems 0");

			Assert.Contains("The Harbor Trio plays standards", app.Screen);
			Assert.Contains("[Remind Me]", app.Screen);
		}

		[Fact]
		public void Coupons_loads_the_carousel_for_the_entered_email_and_is_refused_without_network()
		{
			var app = AtMainCleared();
			app.Do("tap Coupons");
			app.Do("type EditText a@b.example");
			app.Do("dialog OK");
			// The coupon request carries the entered e-mail, and the screen reports two coupons
			// for it.
			app.WaitFor("2 coupon(s) for a@b.example");
			// Factory's URL: the shell's dto-root, the app version, the location's dto-location, the theme's background, the e-mail
			Assert.Contains("http://www.menuhost.example/vanity/1.0/1/couponCarousel/101?bgcolor=F5EBDC&email=a@b.example", app.Screen);
			app.Do("back");
			// With the device offline, a second open of Coupons shows the connection message
			// instead of asking for an e-mail.
			app.Do("offline");
			app.Do("tap Coupons");

			Assert.Contains("You must have an Internet connection to use this feature", app.Screen);
		}

		[Fact]
		public void Specials_products_and_services_show_their_listings_with_prices()
		{
			var app = AtMainCleared();
			app.Do("tap Specials");
			// Specials, Shop and Services all show their listings as name and price rows, and Shop
			// also shows group headers.
			Assert.Contains("tvMenuItemName TextView \"Pumpkin Spice Latte\" ; tvMenuItemPrice TextView \"$4.50\"", app.Screen);
			app.Do("back");
			app.Do("tap Shop");
			Assert.Contains("tvMenuItemHeader TextView \"Coffee Beans\"", app.Screen);
			Assert.Contains("\"$13.00\"", app.Screen);
			app.Do("back");
			app.Do("tap Services");

			Assert.Contains("tvMenuItemName TextView \"Pastry Platter\" ; tvMenuItemPrice TextView \"$40.00\"", app.Screen);
		}

		[Fact]
		public void Images_shows_a_full_size_image_and_opens_a_video_link()
		{
			var app = AtMainCleared();
			app.Do("tap Gallery");
			// Row 0 is an image, which opens full size with its description. Row 1 is a video
			// link, which leaves the app as a view intent.
			app.Do("item lvImages 0");
			Assert.Contains("tvDescription TextView \"Our espresso bar\"", app.Screen);
			app.Do("back");
			app.Do("item lvImages 1");

			Assert.Contains("dat=https://www.youtube.com/watch?v=dQw4w9WgXcQ", app.Screen);
		}

		[Fact]
		public void Lists_shows_an_items_body()
		{
			var app = AtMainCleared();
			// Good to know is a list module, and row 0 opens that item's body.
			app.Do("tap Good to know");
			app.Do("item lvList 0");

			Assert.Contains("Ask the barista for today's password.", app.Screen);
		}
	}
}
