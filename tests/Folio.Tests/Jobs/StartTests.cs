using Xunit;

namespace Folio.Tests.Jobs
{
	public class StartTests
	{
		[Fact]
		public void First_start_installs_the_sample_packages_and_opens_Main_with_the_shells_content()
		{
			var app = AppRun.AtMain();

			Assert.Contains("| Folio Cafe", app.Screen);
			Assert.Contains("caption TextView \"Locations\"", app.Screen);
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(app.DataDirectory, "Documents/packages/folio-menu/folio-menu.mpkg")));
		}
	}
}
