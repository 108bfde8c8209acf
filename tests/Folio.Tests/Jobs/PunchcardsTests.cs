/*
 * Runs the punch card module against the test server with a new random e-mail per test, so cards
 * stored on the server by one test never show up in another. The first test posts three punches
 * over HTTP before opening the module. It then checks a link from the card's page, a wrong PIN, a
 * scanned code, and redeeming a full card. The second checks the merchant's hidden code.
 * AtQuietMain, which other test classes also use, answers the first-start dialogs in whatever
 * order they appear.
 */
using System;
using System.Net.Http;
using Xunit;

namespace Folio.Tests.Jobs
{
	public class PunchcardsTests
	{
		// Main with its first-start dialogs (push opt-in, release notes) answered.
		internal static AppRun AtQuietMain()
		{
			var app = AppRun.AtMain();
			// Polls for up to 10 seconds, pausing 0.3 s between looks, and answers whichever
			// prompt is showing. It stops once Main shows Punch Cards with no alert or welcome
			// text left. If that never happens, the run is returned as it is rather than failing.
			for (var end = DateTime.Now.AddSeconds(10); DateTime.Now < end; app.Do("wait 0.3"))
				if (app.Screen.Contains("[Not Now]"))
					app.Do("dialog Not Now");
				else if (app.Screen.Contains("btnOK Button"))
					app.Do("tap btnOK");
				else if (app.Screen.Contains("alerts special") == false && app.Screen.Contains("Welcome to the new") == false && app.Screen.Contains("Punch Cards"))
					break;
			return app;
		}

		[Fact]
		public void Punch_cards_take_a_wrong_PIN_a_scanned_code_and_redeem_a_full_card()
		{
			var email = Guid.NewGuid().ToString("N") + "@folio.example";
			// This reads the server's port the same way AppRun.Port does: from the shell server
			// URL in Config.xml.
			var port = new Uri(System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets/Config.xml")).Root.Element("shell").Element("server").Value).Port;
			var app = AtQuietMain();
			// Three punches are posted straight to the server for this e-mail, on a card with PIN
			// 1234 and 5 holes, so the module opens the card at 3 of 5.
			using (var http = new HttpClient())
				for (int i = 0; i < 3; i++)
					http.PostAsync("http://127.0.0.1:" + port + "/vanity/1.0/1/punch/setpunchwpin", new StringContent("email=" + email + "&punchId=coffee&pin=1234&maxPunches=5", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result.EnsureSuccessStatusCode();

			app.Do("tap Punch Cards");
			app.WaitFor("Your email address is required");
			app.Do("type EditText " + email);
			app.Do("dialog OK");
			app.WaitFor("btnPunch Button \"Punch Card\"");
			Assert.Contains("contents/punchcards/holes.html", app.Screen);
			app.Do("link webPunchCard http://www.folio.example/contents/html/about.html");
			app.WaitFor("== WebsiteViewerActivity");
			app.WaitFor("About Folio Cafe");
			app.Do("back");
			app.WaitFor("== PunchcardsActivity");
			// The card's data sits JSON-escaped in the page and must read 5 holes, reusable, 3
			// punches.
			Assert.Contains("Coffee Card\\\",\\\"holes\\\":\\\"5\\\",\\\"reusable\\\":\\\"true\\\",\\\"punches\\\":\\\"3", app.Screen);

			app.Do("tap btnPunch");
			app.Do("tap Enter PIN");
			// 1111 differs from the card's PIN 1234, so the server refuses it.
			app.Do("type editText 1111");
			app.Do("tap btnSubmit");
			app.WaitFor("Incorrect PIN number");
			app.Do("dialog OK");

			app.Do("tap btnPunch");
			app.Do("tap Scan Code");
			// The scanned code and then PIN 1234 each add a punch, so 3 becomes 5 and the button
			// turns to Redeem Reward.
			app.Do("scan 1234");
			app.Do("tap btnPunch");
			app.Do("tap Enter PIN");
			app.Do("type editText 1234");
			app.Do("tap btnSubmit");
			app.WaitFor("btnPunch Button \"Redeem Reward\"");
			Assert.Contains("contents/punchcards/reward.html", app.Screen);

			// Redeeming the full reusable card resets it, so the button is Punch Card again and
			// the list reads 0 of 5.
			app.Do("tap btnPunch");
			app.Do("tap Enter PIN");
			app.Do("type editText 1234");
			app.Do("tap btnSubmit");
			app.WaitFor("btnPunch Button \"Punch Card\"");
			app.Do("back");
			app.WaitFor("Coffee Card: 0 of 5 punches");
		}

		[Fact]
		public void The_merchants_hidden_code_invalidates_the_cards_after_refusing_a_wrong_one()
		{
			var app = AtQuietMain();
			app.Do("tap Punch Cards");
			app.WaitFor("Your email address is required");
			app.Do("type EditText " + Guid.NewGuid().ToString("N") + "@folio.example");
			app.Do("dialog OK");
			app.WaitFor("btnPunch Button \"Punch Card\"");
			// Button#2 opens the merchant code entry. 0000 is refused first, and then 1234 resets
			// the cards.
			app.Do("tap Button#2");
			app.Do("type txtCode 0000");
			app.Do("tap btnSubmit");
			app.WaitFor("An incorrect code for this merchant was specified");
			app.Do("dialog OK");
			app.Do("tap Button#2");
			app.Do("type txtCode 1234");
			app.Do("tap btnSubmit");
			app.Do("wait 2"); // the reset runs off the UI thread
			app.Do("tap btnRefresh");
			app.WaitFor("There are no cards available");
		}
	}
}
