/*
 * Drives a running app to the HTML module's page, follows bridge links in its web view and waits
 * for the script the app runs back. It covers stored values, device features, location, the
 * scanner, server requests with their failures, and a social sign-in and sign-out. Each test
 * starts from AtHtmlPage.
 */
using Folio.Tests.Jobs;
using Xunit;

namespace Folio.Tests.Rules
{
	// The HTML/JS bridge's URL schemes, as links followed in the HTML module's page; a callback shows as the script run in the page.
	public class HtmlBridgeTests
	{
		static AppRun AtHtmlPage()
		{
			var app = PunchcardsTests.AtQuietMain();
			app.Do("tap About us");
			app.WaitFor("wvHtmlViewer WebView file://");
			return app;
		}

		[Fact]
		public void Values_set_by_a_page_are_read_back_singly_and_together()
		{
			var app = AtHtmlPage();
			app.Do("link wvHtmlViewer setvar://nickname#Ann");
			// After the callback name, the rest of the fragment alternates keys and values:
			// city=Boston, zip=02110.
			app.Do("link wvHtmlViewer setvars://saved#city#Boston#zip#02110");
			app.WaitFor("js saved()");
			app.Do("link wvHtmlViewer getvar://nickname#show");
			app.WaitFor("js show('Ann')");
			app.Do("link wvHtmlViewer getvars://showAll#city#zip");
			// The named values come back as one quoted string in single-quote JSON form.
			app.WaitFor("js showAll(\"{'city':'Boston','zip':'02110'}\")");
		}

		[Fact]
		public void A_page_asks_for_the_devices_features_its_place_and_a_scanned_code()
		{
			var app = AtHtmlPage();
			app.Do("link wvHtmlViewer features://showFeatures");
			app.WaitFor("js showFeatures('{");
			Assert.Contains("\"platform\":\"android\"", app.Screen);
			app.Do("link wvHtmlViewer location://showPlace");
			// Before any fix, location answers with zeros.
			app.WaitFor("js showPlace(0.0,0.0,0.0)");
			app.Do("gps 40.7128 -74.006");
			app.Do("link wvHtmlViewer location://showPlace");
			// After a fix at 40.7128, -74.006, the callback gets the longitude first, then the
			// latitude.
			app.WaitFor("js showPlace(-74.006,40.7128,");
			app.Do("link wvHtmlViewer scanner://showCode");
			app.WaitFor("camera: scanning");
			app.Do("scan TABLE-7");
			app.WaitFor("js showCode('TABLE-7')");
		}

		[Fact]
		public void A_page_requests_a_server_page_and_hears_its_failure()
		{
			var app = AtHtmlPage();
			app.Do("link wvHtmlViewer request://www.folio.example/contents/html/about.html#showReply");
			app.WaitFor("js showReply('<html>");
			app.Do("link wvHtmlViewer request://www.folio.example/nothing#showReply");
			app.WaitFor("js showReply('{\"error\":");
			app.Do("link wvHtmlViewer fblogon://showLogin");
			// Sign-in runs in a second web view; even after the success redirect with a token, the
			// page hears an error.
			app.Do("link WebView#2 http://www.facebook.com/connect/login_success.html#access_token=T1&expires_in=60");
			app.WaitFor("js showLogin('{\"error\":");
			// Sign-out answers at once: its script shows in the output of the same Do call.
			Assert.Contains("js signedOut()", app.Do("link wvHtmlViewer fblogoff://signedOut"));
		}
	}
}
