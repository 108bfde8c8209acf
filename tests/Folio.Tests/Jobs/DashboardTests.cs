/*
 * Drives the app from Main through its dashboard: the title page and widgets, the first-start
 * prompts, the three-page help tour, the navigation drawer and the options menu. Each test starts
 * its own AppRun on a fresh device, so no state carries between them. A test that changes
 * content.xml first makes a fresh copy with CopyOfSamplePackages and passes it to AtMain, which
 * serves that folder for every request from then on.
 */
using System.IO;
using Xunit;

namespace Folio.Tests.Jobs
{
	public class DashboardTests
	{
		[Fact]
		public void Main_shows_title_page_widgets_release_notes_help_whats_new_drawer_and_options_menu_which_opens_a_module()
		{
			var app = AppRun.AtMain();

			Assert.Contains("navigation_title_webview WebView", app.Screen);
			Assert.Contains("Fri Jan 15, 11:00 PM  Live Jazz", app.Screen);
			Assert.Contains("| Today: fresh scones.", app.Screen);
			Assert.Contains("| Welcome to the new Folio Cafe app.", app.Screen);
			// The prompts go in this order: the push opt-in is declined first, then the welcome
			// screen's OK, and only then does the help tour's first page show.
			app.Do("dialog Not Now");
			app.Do("tap btnOK");
			Assert.Contains("helpscreen1 ImageView", app.Screen);
			app.Do("tap helpoverlay");
			app.WaitFor("helpscreen2 ImageView");
			// The tour takes its time between pages, so each page is waited for and given a pause
			// before the next tap.
			app.Do("wait 1.2");
			app.Do("tap helpoverlay");
			app.WaitFor("helpscreen3 ImageView");
			app.Do("wait 1.2");
			Assert.Contains("features_overlay LinearLayout", app.Do("tap helpoverlay"));

			app.Do("tap linearTitle");
			Assert.Matches("(?s)lvMenu ListView.*\"Home\".*\"Locations\".*\"Punch Cards\".*\"Notifications\".*\"Help\".*\"Settings\"", app.Screen);
			Assert.DoesNotContain("lvMenu", app.Do("back"));
			// The options menu numbers its entries, and the pattern fixes Help and Settings at 12
			// and 13, right after Punch Cards.
			Assert.Matches("(?s)menu \\[0\\] Locations.*Punch Cards\nmenu \\[12\\] Help\nmenu \\[13\\] Settings", app.Do("menu"));
			Assert.Contains("helpscreen1 ImageView", app.Do("menu Help"));
			Assert.DoesNotContain("helpoverlay", app.Do("back"));
			app.Do("menu Gallery");
			app.WaitFor("== ImagesActivity");

			// a dashboard without a title page (no background-file) still shows its widgets
			var packages = AppRun.CopyOfSamplePackages();
			var content = Path.Combine(packages, "folio-v2", "content.xml");
			// Dropping the background-file option leaves the dashboard with no title page, and the
			// edited copy's widget text must still show.
			File.WriteAllText(content, File.ReadAllText(content).Replace("<option key=\"background-file\">contents/html/title.html</option>", ""));
			Assert.Contains("Fri Jan 15, 11:00 PM  Live Jazz", AppRun.AtMain(packages).Screen);
		}

		[Fact]
		public void The_drawer_shows_a_module_of_several_locations_and_the_options_menu_opens_each_of_two_modules_of_one_type()
		{
			var packages = AppRun.CopyOfSamplePackages();
			var content = Path.Combine(packages, "folio-v2/content.xml");
			// The first Replace turns every empty location list into one for locations 1 and 2.
			// The second inserts a second va-lists module titled FAQ ahead of va-html1, so two
			// modules of one type reach the options menu.
			File.WriteAllText(content, File.ReadAllText(content).Replace("<list location=\"\">", "<list location=\"1,2\">").Replace("  <module id=\"va-html1\"",
				"  <module id=\"va-lists2\" type=\"va-lists\" section=\"main\" order=\"12\" title=\"FAQ\">\n    <options><option key=\"enabled\">true</option><option key=\"title\">FAQ</option></options>\n"
				+ "    <list location=\"\"><item id=\"fq1\"><title>Parking</title><body>Park behind the cafe.</body></item></list>\n  </module>\n  <module id=\"va-html1\""));
			var app = AppRun.AtMain(packages);
			app.Do("dialog Not Now");
			app.Do("tap btnOK");
			// Three taps, each with a pause, take the help tour through its pages so that its
			// overlay no longer covers the title bar.
			for (int i = 0; i < 3; i++)
			{
				app.Do("tap helpoverlay");
				app.Do("wait 1.2");
			}

			Assert.Matches("(?s)lvMenu ListView.*\"Good to know\"", app.Do("tap linearTitle"));
			app.Do("back");
			app.Do("menu FAQ");
			app.WaitFor("Park behind the cafe.");
		}
	}
}
