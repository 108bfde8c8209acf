using Xunit;

namespace Folio.Tests.Jobs
{
	public class OpenModuleTests
	{
		[Fact]
		public void A_module_opens_from_the_drawer_and_a_widget()
		{
			var app = AppRun.AtMain();
			app.Do("dialog Not Now");
			app.Do("tap btnOK");

			app.Do("tap linearTitle");
			app.Do("item lvMenu 4");
			app.WaitFor("== EventsActivity");
			app.Do("back");
			app.WaitFor("== Main");
			app.Do("tap Good to know");
			app.WaitFor("== ListActivity");
		}
	}
}
