using Xunit;

namespace Folio.Tests.Jobs
{
	public class OpenModuleTests
	{
		[Fact]
		public void A_module_opens_from_the_drawer_in_the_shells_theme_colours_and_from_a_widget()
		{
			var app = AppRun.AtMain();
			app.Do("dialog Not Now");
			app.Do("tap btnOK");

			app.Do("tap linearTitle");
			// Row 4 of the drawer is expected to open Events.
			app.Do("item lvMenu 4");
			app.WaitFor("== EventsActivity");
			// the theme of the shell's content.xml: caption-color on the title bar, background-color behind the items
			Assert.Contains("titleBar LinearLayout (tap) bg #FFFFFFFF", app.Screen);
			// The same F5EBDC as the bgcolor in the coupon URL.
			Assert.Contains("bodySectionMain RelativeLayout bg #FFF5EBDC", app.Screen);
			app.Do("back");
			app.WaitFor("== Main");
			app.Do("tap Good to know");
			app.WaitFor("== ListActivity");
		}
	}
}
