using System.IO;
using Xunit;

namespace Folio.Tests.Jobs
{
	public class UpdateTests
	{
		[Fact]
		public void Check_for_updates_in_Settings_installs_a_new_shell_version_and_Main_shows_its_content()
		{
			var packages = AppRun.CopyOfSamplePackages();
			var app = AppRun.AtMain(packages);
			// a device that has lost its shell package installs the packages again at its next start
			Directory.Delete(Path.Combine(app.DataDirectory, "Documents/packages/folio-v2"), true);
			// Removing the old log lets the later WaitForLog match only lines from this start.
			File.Delete(Path.Combine(app.DataDirectory, "logcat.txt"));
			// A new run over the same data directory acts as the next start of the same device.
			app = new AppRun(packages, app.DataDirectory);
			app.WaitFor("== Main");
			app.WaitForLog("packages installed"); // the start's own update check has read the server's list before the packages change
			app.Do("dialog Not Now");
			app.Do("tap btnOK");
			var shell = Path.Combine(packages, "folio-v2");
			File.WriteAllText(Path.Combine(shell, "content.xml"), File.ReadAllText(Path.Combine(shell, "content.xml")).Replace("Our website", "Our web shop"));
			// The raised version lets the check find a newer shell; the changed caption shows that
			// the new content reached Main.
			File.WriteAllText(Path.Combine(shell, "folio-v2.mspec"), File.ReadAllText(Path.Combine(shell, "folio-v2.mspec")).Replace("<version>1.0.0", "<version>1.0.1"));
			app.Do("tap linearTitle");
			Assert.Contains("textAppVersion TextView \"Version: 1.0.0\"", app.Do("item lvMenu 17"));
			app.Do("wait 3"); // the content manager takes a reload within 3 s of the last one for a hanging one, and skips it
			app.Do("tap btnCheckUpdate");
			// The version field changes only after the new shell is installed.
			app.WaitFor("textAppVersion TextView \"Version: 1.0.1\"");
			app.Do("back");

			app.WaitFor("caption TextView \"Our web shop\"");
		}
	}
}
