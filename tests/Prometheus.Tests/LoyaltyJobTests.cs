using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Backend;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The loyalty jobs (card, prizes, credit links, lottery, instant win and its slot, ratings), each run through the host's commands as a user would.</summary>
	public class LoyaltyJobTests
	{
		const string Site = "link https://sampleapp.console.example";

		static string Punti(AppRun run) { lock (run.State) return (string)run.State.Iscritti[run.State.Users.First(u => u.Email.StartsWith("mario")).Id]["tessera_fidelity"]["punti"]; }

		/// <summary>Asks for the screen until it shows text (the slot's advert and reels run on timers).</summary>
		static void Until(AppRun run, string text, int seconds = 20)
		{
			for (var i = 0; i < seconds * 2 && !run.Do("screen").Contains(text); i++)
				System.Threading.Thread.Sleep(500);
			run.Sees(text);
		}

		/// <summary>Logs in; the welcome prompts the business may show after the login (once the configuration reloads) are passed over.</summary>
		static void LogIn(AppRun run, string email, string password)
		{
			run.LogIn(email, password);
			for (var i = 0; i < 3; i++)
			{
				if (run.Screen.Contains("Continua la navigazione")) run.Do("tap Continua la navigazione");
				System.Threading.Thread.Sleep(1000);
				run.Do("screen");
			}
		}

		[Fact]
		public void TheCardShowsThePointsAPrizeIsCollectedWithThemOneOutOfReachIsNotAndTheLotteryTakesOneNumber()
		{
			using var run = new AppRun();
			LogIn(run, "mario.rossi@example.com", "mario2024");
			run.Shows(Site + "/tessera_punti/", "120 punti", "Numero: AUR-0001", "CATALOGO PREMI");
			run.Shows("tap CATALOGO PREMI", "row: Caffè omaggio", "row: Buono da 10 euro | Un buono spesa da 10 euro | 300 pti");
			// out of reach: the points are shown, the prize cannot be collected
			run.Shows("tap Buono da 10 euro", "300 punti", "hai 120 punti");
			Assert.DoesNotContain("Ritira il Premio", run.Screen);
			run.Do("tap Chiudi");
			run.Shows("tap Caffè omaggio", "hai 120 punti");
			run.Shows("tap Ritira il Premio", "Specifica la Quantità:");
			run.Do("type 3 into Quantità");
			run.Shows("tap Ritira il Premio", "La Quantità massima che puoi ritirare è 2");
			run.Do("tap OK");
			Assert.Equal("120", Punti(run));
			run.Do("type 2 into Quantità");
			run.Shows("tap Ritira il Premio", "Operazione completata con successo");
			run.Shows("tap Chiudi", "hai 20 punti");
			Assert.Equal("20", Punti(run));
			run.Shows("tap Chiudi", "20 punti", "Note: 2 x Caffè omaggio");

			// the lottery: a number must be picked and the rules accepted first; number 5 is taken
			run.Shows(Site + "/lottery/", "Lotteria di Natale", "Premio: € 50,00 sul tuo Buono Spesa", "button: 5 (disabled)", "Lotteria di Pasqua", "Hai Vinto!!");
			run.Shows("tap Gioca", "Seleziona un numero");
			run.Do("tap Chiudi");
			run.Do("tap 7");
			run.Do("toggle Seleziona il numero che vuoi giocare");
			run.Shows("tap Gioca", "Numero Selezionato: 7");
			run.Shows("tap Conferma", "Giocata correttamente registrata");
			lock (run.State) Assert.Equal("7", run.State.Lotteria.Giocate["1"]);
			// a lottery push opens the page on launch, with the number played
			run.Relaunch("{\"type\":\"go_to_lottery\",\"title_it\":\"Lotteria\",\"message_it\":\"Si gioca\"}");
			Until(run, "Hai Giocato il Numero: 7");
			Assert.DoesNotContain("button: Gioca", run.Screen);
			// with no draw running the page shows the server's error and takes input again
			lock (run.State) run.State.Lotteria = null;
			run.Shows(Site + "/lottery/", "Nessuna lotteria in corso");
			run.Do("tap Chiudi");
			Assert.DoesNotContain("loading:", run.Screen);
		}

		[Fact]
		public void ACustomerJoinsTheCardAndRedeemsACreditLinkOnceAndAnUnknownCodeIsRefused()
		{
			using var run = new AppRun();
			LogIn(run, "laura.verdi@example.com", "laura2024");
			run.Shows(Site + "/tessera_punti/", "Aderisci alla raccolta punti");
			// cancelling sends nothing
			run.Do("tap Aderisci alla raccolta punti");
			run.Shows("tap Annulla", "Aderisci alla raccolta punti");
			Assert.False(run.Called("api_join_tessera_fidelity.php:join_tessera"));
			run.Do("tap Aderisci alla raccolta punti");
			run.Shows("tap Conferma", "Operazione completata con successo");
			run.Shows("tap Chiudi", "0 punti", "Numero: AUR-0003");
			Assert.DoesNotContain("Aderisci alla raccolta punti", run.Screen);

			// Mario's gift code, in a link
			run.Shows(Site + "/coupon/GIFT1001", "Mario Rossi ti ha regalato un Buono Spesa", "Buon compleanno");
			run.Shows("tap Accredita Coupon", "Coupon accreditato");
			run.Shows("tap Vai al profilo", "Laura Verdi");
			run.Shows("tap BUONO SPESA", "15");
			lock (run.State)
			{
				Assert.Equal("15.00", (string)run.State.Iscritti["3"]["valore_credito"]);
				Assert.Equal("3", run.State.CouponUsati["GIFT1001"]);
			}
			run.Shows(Site + "/coupon/GIFT1001", "Coupon già utilizzato");
			run.Do("tap Chiudi");
			run.Shows(Site + "/coupon/NOPE99/friend", "Coupon non valido");
			lock (run.State) Assert.Equal("15.00", (string)run.State.Iscritti["3"]["valore_credito"]);
		}

		[Fact]
		public void TheInstantWinPushOpensItsPrizesAndTheSlotPlaysAWinThenALossUntilNoPlaysAreLeft()
		{
			using var run = new AppRun();
			LogIn(run, "mario.rossi@example.com", "mario2024");
			const string push = "{\"type\":\"go_to_instant_win\",\"id_instant_win\":\"1\",\"title_it\":\"Slot\",\"message_it\":\"Gioca ora\"}";
			run.Relaunch(push);
			Until(run, "Slot Aurora");
			run.Sees("BUONO SPESA di", "Caffè omaggio", "n. 2 giocate");
			// the prizes view opens the prize
			run.Shows("tap Caffè omaggio", "Dettaglio Premio", "Un caffè espresso al banco");
			run.Do("tap Chiudi");
			run.Shows("tap Gioca", "Devi leggere e accettare il Regolamento");
			run.Do("tap CHIUDI");
			run.Do("toggle Chiusura Giocate il: 31/12/2026");
			run.Shows("tap Gioca", "Hai n.2 giocate a disposizione");
			// the advert plays first and blocks the page until it ends
			run.Shows("tap GIOCA", "(popup Core.TychePopup)");
			Until(run, "(SlotMachine.SlotPage)");
			run.Do("tap spin.png");
			Until(run, "COMPLIMENTI HAI VINTO");
			run.Sees("accredito di € 5");
			lock (run.State)
			{
				Assert.True(run.State.Giocate.Single().Effettiva);
				Assert.Equal("30.00", (string)run.State.Iscritti["1"]["valore_credito"]);
			}
			run.Do("tap Gioca ancora");
			Until(run, "link: spin.png");
			run.Do("tap spin.png");
			Until(run, "Non hai vinto");
			run.Sees("La prossima volta sarai più fortunato");
			lock (run.State) Assert.Equal(0, run.State.InstantWins[0].GiocateRestanti["1"]);
			run.Do("tap CHIUDI");
			run.Relaunch(push);
			Until(run, "Slot Aurora");
			run.Do("toggle Chiusura Giocate il: 31/12/2026");
			run.Shows("tap Gioca", "Non hai giocate disponibili");
			lock (run.State) Assert.Equal(2, run.State.Giocate.Count);
			// an instant win the server does not know shows its error, and the page takes input again
			run.Relaunch(push.Replace("\"1\"", "\"9\""));
			Until(run, "Gioco non trovato");
			run.Do("tap Chiudi");
			Assert.DoesNotContain("loading:", run.Screen);
		}

		[Fact]
		public void AfterTheWelcomePromptTheServersRatingPopupsSendTheStarsChosenAndNoneWithoutAStar()
		{
			using var run = new AppRun(s => { s.PromoPopups.Clear(); s.InfoPopups.Clear(); foreach (var p in s.Popups.Where(p => (string)p["type"] is not ("rate_activity" or "prod_rating_popup")).ToList()) s.Popups.Remove(p); }, popups: true);
			run.LogIn("laura.verdi@example.com", "laura2024");
			// the login and the configuration that follows it each ask; the server's popups are taken once one is accepted
			for (var i = 0; i < 6; i++)
			{
				if (run.Screen.Contains("Vai alla Community")) run.Do("tap Vai alla Community");
				System.Threading.Thread.Sleep(1000);
				run.Do("screen");
			}
			run.Menu("row: Preferenze consegna");
			run.Do("tap Preferenze consegna");
			run.Do("tap Continua la navigazione");
			// one popup every two seconds, the product's first (its priority is higher)
			Until(run, "Dai un voto a Bar Aurora!");
			run.Shows("tap VOTA", "Seleziona un voto prima di inviarlo.");
			run.Do("tap OK");
			run.Do("tap starEmptyR.png");
			run.Shows("tap VOTA", "Dai un voto a Caffè espresso!");
			run.Do("tap starEmpty.png");
			run.Do("type Buonissimo into CommentEntry");
			run.Do("tap INVIA VOTO");
			run.Waits(s => s.Ratings.Count == 2, "both ratings");
			lock (run.State)
			{
				Assert.Equal(("rate", 1.0), (run.State.Ratings[0].Action, run.State.Ratings[0].Value));
				var prodotto = run.State.Ratings[1];
				Assert.Equal(("rate_product", "901", 1.0, "Buonissimo"), (prodotto.Action, prodotto.Target, prodotto.Value, prodotto.Comment));
			}
		}

		static JsonObject Call(HttpClient http, string endpoint, params (string, string)[] p) =>
			(JsonObject)JsonNode.Parse(http.PostAsync("/baraurora/version_2/" + endpoint, new FormUrlEncodedContent(p.Select(x => new KeyValuePair<string, string>(x.Item1, x.Item2)))).Result.Content.ReadAsStringAsync().Result);

		static string Error(JsonObject r) => (int)r["success"] == 1 ? null : (string)r["error"];

		[Fact]
		public void TheBackendRefusesWhatTheCardTheLotteryTheLinksAndTheSlotDoNotAllow()
		{
			var server = BackendServer.Start("http://127.0.0.1:0");
			try
			{
				using var http = new HttpClient { BaseAddress = new Uri(server.Url) };
				string Token(string email, string pw) => (string)Call(http, "api_user_login.php", ("email", email), ("password", pw))["token"];
				string mario = Token("mario.rossi@example.com", "mario2024"), laura = Token("laura.verdi@example.com", "laura2024");

				// the card: joined once; prizes paid with enough points only, in a whole quantity; a guest sees no prize to collect
				Assert.Equal("Hai già aderito alla tessera", Error(Call(http, "api_join_tessera_fidelity.php", ("token", mario), ("action", "join_tessera"))));
				Assert.Equal("Non hai aderito alla tessera", Error(Call(http, "api_join_tessera_fidelity.php", ("token", laura), ("action", "collect_prize"), ("id_premio", "51"), ("qta", "1"))));
				Assert.Equal("Punti insufficienti per questo premio", Error(Call(http, "api_join_tessera_fidelity.php", ("token", mario), ("action", "collect_prize"), ("id_premio", "53"), ("qta", "1"))));
				Assert.Equal("Specifica la quantità", Error(Call(http, "api_join_tessera_fidelity.php", ("token", mario), ("action", "collect_prize"), ("id_premio", "52"), ("qta", "0"))));
				Assert.Null(Error(Call(http, "api_join_tessera_fidelity.php", ("token", mario), ("action", "collect_prize"), ("id_premio", "52"), ("qta", "1"))));
				var prize = (JsonObject)Call(http, "api_premi.php", ("token", mario), ("action", "get_premio"), ("id_premio", "51"))["premio"];
				Assert.Equal(("20", false, 0), ((string)prize["punti"], (bool)prize["ritira"], (int)prize["quanti"]));
				var guest = (JsonArray)Call(http, "api_premi.php", ("action", "get_list"), ("id_tessera", "1"), ("segmento", "0"))["premi"];
				Assert.Equal(3, guest.Count);
				Assert.All(guest, p => Assert.Equal(0, (int)p["id_tessera_cliente"]));
				Assert.Empty((JsonArray)Call(http, "api_premi.php", ("action", "get_list"), ("id_tessera", "1"), ("segmento", "1"))["premi"]);
				Assert.Equal("Premio non trovato", Error(Call(http, "api_premi.php", ("action", "get_premio"), ("id_premio", "99"))));

				// the lottery: a taken number, a number out of range, a second play, a guest
				Assert.Equal("Il numero è già stato scelto", Error(Call(http, "api_lotteria.php", ("token", mario), ("action", "save_number"), ("id_lotteria", "7"), ("numero", "5"))));
				Assert.Equal("Numero non valido", Error(Call(http, "api_lotteria.php", ("token", mario), ("action", "save_number"), ("id_lotteria", "7"), ("numero", "13"))));
				Assert.Null(Error(Call(http, "api_lotteria.php", ("token", mario), ("action", "save_number"), ("id_lotteria", "7"), ("numero", "9"))));
				Assert.Equal("Hai già giocato un numero", Error(Call(http, "api_lotteria.php", ("token", mario), ("action", "save_number"), ("id_lotteria", "7"), ("numero", "10"))));
				Assert.Null(Call(http, "api_lotteria.php", ("token", mario), ("action", "get_lottery"))["numeri"]);
				Assert.Equal("invalid_login", (string)Call(http, "api_lotteria.php", ("action", "save_number"), ("id_lotteria", "7"), ("numero", "10"))["error_code"]);

				// the credit links: a code (in any case) shows its giver and value, and is credited only once
				Assert.Equal("Coupon non valido", Error(Call(http, "api_user_credit_transfer.php", ("token", laura), ("action", "verify_link"), ("code", ""))));
				var mov = Call(http, "api_user_credit_transfer.php", ("token", laura), ("action", "verify_link"), ("code", "gift1002"))["movimento"];
				Assert.Equal(("5.00", "Mario Rossi"), ((string)mov["variazione"], (string)mov["name_modified"]));
				Assert.Null(Error(Call(http, "api_user_credit_transfer.php", ("token", laura), ("action", "activate_link"), ("code", "gift1002"))));
				Assert.Equal("Coupon già utilizzato", Error(Call(http, "api_user_credit_transfer.php", ("token", mario), ("action", "activate_link"), ("code", "GIFT1002"))));

				// the slot: a play's end is confirmed once; without plays left there is no play; the third play of anyone loses
				Assert.Equal("Non hai giocate disponibili", Error(Call(http, "api_slot.php", ("token", Token("luca.neri@example.com", "luca2024")), ("action", "play"), ("id_instant_win", "1"))));
				var play = Call(http, "api_slot.php", ("token", laura), ("action", "play"), ("id_instant_win", "1"));
				Assert.Single((JsonArray)play["winners"]);
				Assert.Equal(3, ((JsonArray)play["wheels"]).Count);
				Assert.False((bool)play["play_again"]);
				Assert.Equal(200, (int)http.GetAsync(new Uri((string)play["wheels"][0]["images"][0]["file_path"])).Result.StatusCode);
				Assert.Equal("Giocata non trovata", Error(Call(http, "api_slot.php", ("token", mario), ("action", "end_play"), ("id_giocata", (string)play["id_giocata"]))));
				Assert.Null(Error(Call(http, "api_slot.php", ("token", laura), ("action", "end_play"), ("id_giocata", (string)play["id_giocata"]))));
				Assert.Equal("Giocata già conclusa", Error(Call(http, "api_slot.php", ("token", laura), ("action", "end_play"), ("id_giocata", (string)play["id_giocata"]))));
				Assert.Equal("Non hai giocate disponibili", Error(Call(http, "api_slot.php", ("token", laura), ("action", "play"), ("id_instant_win", "1"))));
				Assert.Empty((JsonArray)Call(http, "api_slot.php", ("token", mario), ("action", "play"), ("id_instant_win", "1"))["winners"]);

				// ratings: no stars is no vote; a product's rating popup is served until that product is rated
				Assert.Equal("Voto non valido", Error(Call(http, "api_rating.php", ("token", mario), ("action", "rate_product"), ("rating", "0"), ("id_prod_pren", "901"))));
				bool ProductPopup() => ((JsonArray)Call(http, "api_popup.php", ("token", mario))["popup"]).Any(p => (string)p["type"] == "prod_rating_popup");
				Assert.True(ProductPopup());
				Assert.Null(Error(Call(http, "api_rating.php", ("token", mario), ("action", "rate_product"), ("rating", "4"), ("comment", "Ottimo"), ("id_prod_pren", "901"))));
				Assert.False(ProductPopup());
			}
			finally { server.StopAsync().Wait(); }
		}
	}
}
