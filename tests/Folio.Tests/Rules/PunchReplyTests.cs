/*
 * Posts form requests to the punch endpoints of the locally started server and checks the
 * order-dependent card lifecycle. Card reads a card's status, Punch punches the bagel card with a
 * PIN, and Post sends every call under the instance's email. Punches accumulate on the server, so
 * each test's steps must run in the order written.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Norralor.Models;
using Norralor.Services;
using Xunit;

namespace Folio.Tests.Rules
{
	// The punch service's replies (from the server stand-in) read as PunchcardService reads them: card status into Punchcard, punch results through ProcessPunchResult.
	public class PunchReplyTests
	{
		static readonly HttpClient http = new HttpClient();
		/// <summary>
		/// xUnit creates a new instance per test, so each test gets a fresh email and starts with
		/// untouched cards.
		/// </summary>
		readonly string email = Guid.NewGuid().ToString("N") + "@folio.example";

		string Post(string call, string form)
		{
			AppRun.Serve(AppRun.SamplePackages);
			AppRun.StartServer();
			// Prepends the email to the form and blocks on .Result, returning the raw reply body.
			var reply = http.PostAsync("http://127.0.0.1:" + AppRun.Port + "/vanity/1.0/1/punch/" + call, new StringContent("email=" + email + "&" + form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
			return reply.Content.ReadAsStringAsync().Result;
		}

		Punchcard Card(string id)
		{
			// The reply is a list; only its first entry is used.
			var count = JsonConvert.DeserializeObject<List<PunchCount>>(Post("getpunchcount", "punchId=" + id))[0];
			return new Punchcard { Id = id, PunchStatus = count.PunchableStatus, LastPunchCount = count.NumPunches };
		}

		ProcessPunchResult Punch(string pin)
		{
			// The bagel card allows two punches.
			return ProcessPunchResult.FromPunchResponse(JsonConvert.DeserializeObject<SetPunchResponse>(Post("setpunchwpin", "punchId=bagel&maxPunches=2&pin=" + pin)));
		}

		[Fact]
		public void A_card_is_punched_full_then_refused_and_a_wrong_PIN_is_named()
		{
			Assert.True(Card("bagel").IsOpen);
			var wrong = Punch("1111");
			Assert.False(wrong.Succeeded);
			// A wrong PIN fails with its own message and adds no punch, so the card is still open
			// after the next good punch.
			Assert.Equal("Incorrect PIN number", wrong.ErrorMessage);
			Assert.True(Punch("1234").Succeeded);
			Assert.True(Card("bagel").IsOpen);
			Assert.True(Punch("1234").Succeeded);
			var full = Card("bagel");
			Assert.True(full.IsRedeemable);
			Assert.Equal(2, full.LastPunchCount);
			// Two punches fill the card, so a third is refused with a server-issue message.
			var beyond = Punch("1234");
			Assert.False(beyond.Succeeded);
			Assert.StartsWith("A server issue", beyond.ErrorMessage);
			// A response whose id is 99 is treated as a failure.
			Assert.False(ProcessPunchResult.FromPunchResponse(new SetPunchResponse { SetPunchResponseId = 99 }).Succeeded);
		}

		[Fact]
		public void Redeeming_reopens_a_reusable_card_closes_the_others_and_invalidating_closes_a_card()
		{
			for (int i = 0; i < 5; i++)
				Post("setpunchwpin", "punchId=coffee&maxPunches=5&pin=1234");
			Post("setpunchwpin", "punchId=bagel&maxPunches=2&pin=1234");
			Post("setpunchwpin", "punchId=bagel&maxPunches=2&pin=1234");
			// Coffee is full after five punches; resetting with the wrong PIN replies 5, with the
			// right one 1.
			Assert.Equal(5, JsonConvert.DeserializeObject<int>(Post("resetpunchwpin", "punchId=coffee&pin=0000")));
			Assert.Equal(1, JsonConvert.DeserializeObject<int>(Post("resetpunchwpin", "punchId=coffee&pin=1234")));
			Assert.Equal(1, JsonConvert.DeserializeObject<int>(Post("resetpunchwpin", "punchId=bagel&pin=1234")));
			var coffee = Card("coffee");
			Assert.True(coffee.IsOpen);
			Assert.Equal(0, coffee.LastPunchCount);
			// Coffee reopens with no punches while bagel is closed as complete.
			Assert.True(Card("bagel").IsComplete);

			// The reply is the plain text "1", not JSON.
			Assert.Equal("1", Post("invalidatepunch", "punchId=coffee&pin=1234"));
			Assert.True(Card("coffee").IsComplete);
		}
	}
}
