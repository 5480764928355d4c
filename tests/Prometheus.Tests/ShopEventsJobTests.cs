using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>Event invitations, events and their photo gallery, table check-in and check-out, run through the host's commands as a user would.</summary>
	public class ShopEventsJobTests
	{
		/// <summary>Mario logs in; the welcome back he may get is closed.</summary>
		[Fact]
		public void AnInviteLinkAddsTheUserToTheEventWhoseGalleryTakesAPhoto()
		{
			using var run = new AppRun();
			run.LogInMario();
			run.Shows("link https://sampleapp.console.example/evento/30", "Evento non trovato"); // not a guest yet
			run.Do("tap CHIUDI");
			run.Shows("link https://sampleapp.console.example/invite/SBAGLIATO", "Il codice dell'invito non è valido");
			run.Do("tap CHIUDI");
			run.Shows("link https://sampleapp.console.example/invite/FESTA30", "Sei stato aggiunto alla lista dei partecipanti");
			run.Shows("tap Chiudi", "(Product.InvitoDetailPage)", "label: Laura Verdi", "label: ti ha invitato", "label: Aperitivo Aurora");
			lock (run.State) Assert.Contains("1", run.State.InvitiEvento.Single(i => i.Codice == "FESTA30").Partecipanti);

			// the event of that order, private to its guests, and its gallery
			run.Shows("link https://sampleapp.console.example/evento/30", "(Product.EventoPage)", "label: Aperitivo Aurora", "label: 10/12/2026 20:30",
				"label: Compleanno di Laura", "label: INVITATI\nlabel: Sara Blu\nlabel: Mario Rossi");
			run.Shows("tap Galleria foto", "row: https://baraurora.console.example/eventi/30/brindisi.jpg", "row: https://baraurora.console.example/eventi/30/torta.jpg");
			var foto = Path.Combine(Path.GetTempPath(), "festa-" + Guid.NewGuid().ToString("N") + ".jpg");
			File.WriteAllBytes(foto, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
			try
			{
				run.Do("tap Carica foto");
				run.Do("answer Seleziona una foto dal rullino");
				run.Shows("pick " + foto, "Sei sicuro di voler inviare questo file?");
				run.Shows("tap Invia", "row: https://baraurora.console.example/eventi/30/3_" + Path.GetFileName(foto));
			}
			finally { File.Delete(foto); }
			lock (run.State) Assert.Equal("1", run.State.Eventi.Single(e => e.IdPrenotazioneProdotto == "30").Foto.Last().Autore);

			// a booking_invite push that starts the app opens the invitation
			run.Relaunch("{\"type\":\"booking_invite\",\"booking_id\":\"3\",\"title_it\":\"Invito\",\"message_it\":\"Laura ti ha invitato\"}");
			for (var i = 0; i < 5 && !run.Screen.Contains("ti ha invitato"); i++) { Thread.Sleep(1000); run.Do("screen"); }
			run.Sees("(Product.InvitoDetailPage)", "label: Laura Verdi", "label: ti ha invitato");
		}

		[Fact]
		public void ATableAsksItsPasswordThenTheOrderGoesToTheKitchenAndTheCustomerChecksOut()
		{
			// the table's time to add to its order is over as soon as the first order goes
			using var run = new AppRun(s => s.MinutiTavolo = 0);
			run.LogInMario();
			// the table's QR code read by the scanner is its /tavolo/ link
			run.Shows("link https://sampleapp.console.example/table_qr_code/", "Inquadra il qr code sul tavolo");
			run.Shows("tap OK", "(Product.QRScannerPage)", "scanner");
			run.Shows("scan https://sampleapp.console.example/tavolo/2", "label: Password", "button: Check-in");
			run.Do("type 99 into Password");
			run.Shows("tap Check-in", "La password del tavolo non è corretta");
			run.Do("tap OK");
			run.Do("type 1234 into Password");
			run.Shows("tap Check-in", "Adesso puoi ordinare al tavolo!");
			run.Do("tap OK");
			run.Waits(s => s.TavoloDi("1")?.IdTavolo == "2", "the check-in at table 2");

			run.Shows("link https://sampleapp.console.example/product_addcart/2", "Vai al Carrello");
			run.Shows("tap Vai al Carrello", "Riepilogo Tavolo 2 - Conferma i prodotti aggiunti al carrello", "label: Caffè espresso");
			run.Do("tap Pagamento in sede");
			run.Do("toggle Dichiaro di aver preso visione e di accettare il trattamento dei dati da parte di Aurora S.r.l.");
			run.Shows("tap Conferma e invia", "Ti ringraziamo per aver effettuato un ordine");
			run.Waits(s => s.TavoloDi("1") is { } t && t.Ordini.Count == 1 && t.Comande.SequenceEqual(t.Ordini), "the order sent to the kitchen");
			run.Do("tap CHIUDI");

			// the table's time is over: the cart is the last order, paid at the till, and the customer checks out
			run.Do("link https://sampleapp.console.example/product_addcart/3");
			run.Do("tap Vai al Carrello");
			run.Do("tap Pagamento in sede");
			run.Sees("Riepilogo Tavolo 2", "label: Cappuccino", "button: Check-out");
			run.Shows("tap Check-out", "Ti aspettiamo in Cassa per il pagamento");
			lock (run.State) Assert.Equal(1, run.State.TavoloDi("1").Comande.Count); // the last order is not sent to the kitchen
			run.Shows("tap CHIUDI", "Grazie, Torna presto!");
			run.Waits(s => s.TavoloDi("1") == null, "the check-out");
		}

		[Fact]
		public void AGuestGivesANameToSitAtATableAndTheTableTimerIsShown()
		{
			using var run = new AppRun();
			run.Shows("link https://sampleapp.console.example/tavolo/1", "label: Nome", "button: Check-in");
			Assert.DoesNotContain("label: Password", run.Screen);
			run.Shows("tap Check-in", "Specifica un nome");
			Assert.False(run.Called("api_user_tavolo.php:table_checkin"));
			run.Do("tap Ok");
			run.Do("type Anna into Nome");
			run.Shows("tap Check-in", "Adesso puoi ordinare al tavolo!");
			run.Waits(s => s.SessioniTavolo.Any(t => t.IdTavolo == "1" && t.Clienti.ContainsValue("Anna")), "the guest at table 1");
			run.Do("tap OK");
			var closing = DateTime.Now.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss");
			run.Do("push {\"type\":\"booking_timer_started\",\"table_closing_date\":\"" + closing + "\"}");
			for (var i = 0; i < 5 && !run.Screen.Contains("per aggiungere qualcosa al tuo ordine"); i++) { Thread.Sleep(1000); run.Do("screen"); }
			run.Sees("Hai ancora 0", "per aggiungere qualcosa al tuo ordine");
		}
	}
}
