/*
 * Checks the first start and a start with nothing to install. With the sample packages, the shell
 * and data packages are installed under Documents/packages: the data package's contents join the
 * shell's, and each spec is cut down to its metadata. With an empty served folder, the app warns,
 * and OK ends it.
 */
using System.IO;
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
			var packages = Path.Combine(app.DataDirectory, "Documents/packages/");
			Assert.True(File.Exists(packages + "folio-menu/folio-menu.mpkg"));
			// the data package's contents join the shell's; each spec is trimmed to its metadata
			Assert.True(File.Exists(packages + "folio-v2/contents/menus/menus.xml"));
			Assert.False(Directory.Exists(packages + "folio-menu/contents"));
			Assert.StartsWith("<metadata>", File.ReadAllText(packages + "folio-menu/folio-menu.mpkg.1.xml"));
		}

		[Fact]
		public void A_server_without_packages_gives_the_warning_and_OK_ends_the_app()
		{
			// An empty folder is served, so the server has no packages to offer at the first
			// start.
			var empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "folio-empty-" + System.Guid.NewGuid().ToString("N"))).FullName;
			var app = new AppRun(empty);

			app.WaitFor("dialog AlertDialog \"WARNING!\"");
			app.Do("dialog OK");

			Assert.Contains("(the app has ended)", app.Screen);
		}
	}
}
