/*
 * Opens the URL module from a quiet Main. The site must load in the app's own web view with no
 * outside view intent, and a followed link must stay there. Backward returns to the start page,
 * and the title returns to Main.
 */
using Xunit;

namespace Folio.Tests.Jobs
{
	public class UrlTests
	{
		[Fact]
		public void The_url_module_shows_the_site_in_the_internal_browser()
		{
			var app = PunchcardsTests.AtQuietMain();
			app.Do("tap Our website");
			app.WaitFor("== UrlActivity");
			app.WaitFor("webView1 WebView http://www.folio.example/");
			Assert.Contains("txtWebServerTitle TextView \"http://www.folio.example/\"", app.Screen);
			Assert.DoesNotContain("android.intent.action.VIEW", app.Screen);
			app.Do("link webView1 http://www.folio.example/contents/html/about.html");
			app.WaitFor("About Folio Cafe");
			Assert.Contains("== UrlActivity", app.Screen);
			app.Do("tap buttonBackward");
			app.WaitFor("webView1 WebView http://www.folio.example/\n");
			app.Do("tap TextNavBarTitle");
			app.WaitFor("== Main");
		}
	}
}
