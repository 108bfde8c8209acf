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
			app.Do("tap TextNavBarTitle");
			app.WaitFor("== Main");
		}
	}
}
