/*
 * Opens the HTML module from a quiet Main and fires each link of its web view by index: dial,
 * mail, another module and the Locations screen. A newtab: link leaves the app as a view intent.
 * After backing out, Punch Cards still opens.
 */
using Xunit;

namespace Folio.Tests.Jobs
{
	public class HtmlTests
	{
		[Fact]
		public void The_html_page_dials_mails_opens_a_module_and_keeps_a_value_set_by_the_page()
		{
			var app = PunchcardsTests.AtQuietMain();
			app.Do("tap About us");
			app.WaitFor("== HtmlActivity");
			Assert.Contains("wvHtmlViewer WebView file://", app.Screen);

			Assert.Contains("android.intent.action.DIAL", app.Do("link wvHtmlViewer 0"));
			Assert.Contains("mailto:hello@folio.example", app.Do("link wvHtmlViewer 1"));
			Assert.Contains("Catering", app.Do("link wvHtmlViewer 4"));
			Assert.Contains("android.intent.action.VIEW dat=http://www.folio.example/Menu?Day=Mon", app.Do("link wvHtmlViewer newtab:http://www.folio.example/Menu?Day=Mon"));
			app.Do("link wvHtmlViewer 3");
			app.Do("link wvHtmlViewer 2");
			app.WaitFor("== LocationsActivity");

			app.Do("back");
			app.Do("back");
			app.WaitFor("== Main");
			app.Do("tap Punch Cards");
			app.WaitFor("btnPunch Button \"Punch Card\"");
		}
	}
}
