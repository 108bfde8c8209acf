/*
 * Tests OptionsList colour parsing, DataCache's rules for reloading, the notification service's
 * callback on a connection failure, and how a running app routes a push. CountingCache counts
 * fills so that reloads can be asserted.
 */
using System;
using Cyvetix.ContentParsers;
using Cymetra.Caching;
using Xunit;

namespace Folio.Tests.Rules
{
	public class SettingsRulesTests
	{
		[Fact]
		public void Theme_colours_parse_from_hex_with_or_without_alpha_and_from_components_else_keep_the_default()
		{
			var options = new OptionsList();
			options.Set("rgb", "#336699");
			options.Set("argb", "#80336699");
			// Comma-separated components with spaces parse too; alpha then defaults to 255.
			options.Set("parts", "51, 102, 153");
			// "#12" is too short and "blue" is not hex, so both give the default.
			options.Set("bad", "#12");
			options.Set("word", "blue");
			var def = Cymetra.UI.Color.Gray;

			Assert.Equal(Cymetra.UI.Color.FromRGBA(0x33, 0x66, 0x99, 255), options.GetAsColor("rgb", def));
			Assert.Equal(Cymetra.UI.Color.FromRGBA(0x33, 0x66, 0x99, 0x80), options.GetAsColor("argb", def));
			Assert.Equal(Cymetra.UI.Color.FromRGBA(51, 102, 153, 255), options.GetAsColor("parts", def));
			Assert.Equal(def, options.GetAsColor("bad", def));
			Assert.Equal(def, options.GetAsColor("word", def));
			Assert.Equal(def, options.GetAsColor("missing", def));
		}

		class CountingCache : DataCache<int>
		{
			public int Fills;
			public bool SignedIn = true;
			public CountingCache(bool requiresAuthentication, int expiryMinutes) : base(requiresAuthentication, expiryMinutes) { }
			protected override bool IsAuthenticated { get { return SignedIn; } }
			/// <summary>
			/// Each fill hands the callback the next count, so Fills counts the loads.
			/// </summary>
			protected override void FillCache(Action<int> callback) { callback(++Fills); }
		}

		[Fact]
		public void A_data_cache_loads_once_while_valid_reloads_when_forced_or_expired_and_not_at_all_when_signed_out()
		{
			bool loaded = false;
			var cache = new CountingCache(true, 10);
			cache.Update(false, b => loaded = b);
			Assert.True(loaded);
			cache.Update(false, b => loaded = b);
			// A second Update within the ten-minute expiry does not load and reports false.
			Assert.False(loaded);
			cache.Update(true, b => loaded = b);
			// Forcing reloads even while valid, so Fills reaches 2.
			Assert.True(loaded);
			Assert.Equal(2, cache.Fills);

			cache.SignedIn = false;
			cache.Update(true, b => loaded = b);
			// With authentication required and the user signed out, even a forced Update neither
			// fills nor reports success.
			Assert.False(loaded);
			Assert.Equal(2, cache.Fills);

			// An expiry of 0 minutes makes every Update reload; the first call also shows a null
			// callback is accepted.
			var expired = new CountingCache(false, 0);
			expired.Update(false, null);
			expired.Update(false, b => loaded = b);
			Assert.True(loaded);
		}

		[Fact]
		public void A_service_call_that_cannot_reach_its_host_still_answers_its_caller_with_failure()
		{
			// Port 0 gets a free port from the system; stopping the listener leaves nothing
			// listening there.
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var service = new Norralor.Services.NotificationService { ApiUrl = "https://127.0.0.1:" + port + "/", AppVersionID = "1" };
			bool? registered = null;
			var done = new System.Threading.ManualResetEventSlim();
			service.RegisterDevice("APA91b", ok => { registered = ok; done.Set(); });

			// Waits up to 10 seconds for the callback.
			Assert.True(done.Wait(10000), "the caller was never answered");
			Assert.False(registered);
			Assert.True(service.HasLastError);
		}

		[Fact]
		public void A_push_chooses_a_module_by_its_link_or_its_notifications_url_a_page_on_a_module_screen_else_a_plain_alert()
		{
			var app = Jobs.SettingsTests.AtMainOptedIn();

			// no link in the text: notification 1 on the server points at the coupons module
			app.Do("push alert=Hi u=1");
			// Answering Yes opens the coupons module the notification points at.
			Assert.Contains("== CouponsActivity", app.Do("dialog Yes"));
			app.Do("back");

			// No notification 99 exists, so a plain alert with only OK is shown.
			Assert.Contains("buttons: [OK]\n", app.Do("push alert=Plain u=99"));
			app.Do("dialog OK");

			app.Do("tap imageButton1");
			app.Do("item lvMenu 3");
			// On a module screen, a URL in the message text opens directly in that screen's web
			// view.
			Assert.Contains("webView1 WebView http://www.folio.example/news", app.Do("push alert=Web message=\"See http://www.folio.example/news\""));
		}
	}
}
