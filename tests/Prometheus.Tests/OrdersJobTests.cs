/*
 * Exercises the admin side of the app. AppRun.Admin starts the app as the administrator,
 * optionally editing the seed first, and the tests walk the orders, till, calendar, table and
 * attendance screens. Screen text is checked with Shows and Sees, and the backend State is read
 * under lock to confirm each change was stored. Two tests attach a second AppRun to the admin's
 * run so that admin actions and a guest phone meet on one backend.
 */
using System.Linq;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The admin's orders, calendar, tables, till queue and attendance, each run through the host's commands.</summary>
	public class OrdersJobTests
	{
		[Fact]
		public void AnOrderIsAcceptedClosedWithItsClosingFieldsPaidAndTracked()
		{
			// Laura's order: a coupon, and delivered to Milano
			using var run = AppRun.Admin(s => { var o = s.Orders.Single(o => o.Id == "3"); o.Coupon = "AURORA10"; o.Sconto = 10; o.Indirizzo = "Via Torino 5"; o.IdCap = "201"; });
			// The list puts the highest order id first.
			run.Shows("tap Ordini e Prenotazioni", "row: Ordine #3-3-1 | Nominativo: Verdi Laura", "row: Ordine #2-1-1 | Nominativo: Rossi Mario", "row: Ordine #1-1-1");
			run.Shows("tap Ordine #3-3-1", "Reservation.ReservationDetailPage", "APERITIVO AURORA", "PAGATO: NO", "CAP\nlabel: 20121\nlabel: COMUNE\nlabel: Milano\nlabel: PROVINCIA\nlabel: Milano", "Importo + € 12,60");
			// the whole order
			run.Do("pick Accettata in StatoPicker");
			run.Shows("tap Ok", "picker \"Stato\" = Accettata");
			// The chosen state is saved only after Ok, and the backend records it as StatoTesto.
			lock (run.State) Assert.Equal("Accettata", run.State.OrdiniAdmin["3"].StatoTesto);
			// a line is closed once its closing fields are answered; the required one is checked first
			run.Do("pick Evasa in Stato");
			// Choosing Evasa for a row opens its closing fields instead of closing it at once.
			run.Shows("tap Ok", "Campi richiesti chiusura", "Esito del servizio");
			// INVIA with the required Esito still empty is refused with an alert, and OK dismisses
			// it before the field is typed.
			run.Shows("tap INVIA", "Compilare tutti i campi obbligatori");
			run.Do("tap OK");
			run.Do("type Servito al tavolo into esito");
			run.Do("tap INVIA");
			run.Do("tap Conferma");
			// Closing the row completes asynchronously, so the test waits for row "30" of order
			// "3" to reach "evasa".
			run.Waits(s => s.OrdiniAdmin["3"].Righe["30"].Stato == "evasa", "closing the line");
			run.Do("tap Chiudi");
			// After both Chiudi taps, the detail page shows the row as Evasa and offers the button
			// to review the closing fields that were saved.
			run.Shows("tap Chiudi", "picker \"Stato\" = Evasa", "button: Chiusura Ordine");
			run.Shows("tap Chiusura Ordine", "Reservation.ClosingFieldsPage", "Servito al tavolo");
			run.Do("tap Chiudi");
			// paid
			run.Do("toggle PAGATO");
			// Toggling PAGATO alone stores nothing. Modifica and then Continua submit the payment.
			run.Do("tap Modifica");
			run.Shows("tap Continua", "PAGATO: SI", "pagamento completo");
			// the order reloaded after the payment counts as read
			lock (run.State) Assert.True(run.State.Orders.Single(o => o.Id == "3").Pagato && run.State.OrdiniAdmin["3"].Letto);
			// an update for the customer: an empty one is refused
			run.Shows("tap Salva", "Compilare tutti i campi obbligatori");
			run.Do("tap OK");
			run.Do("type Tavolo servito alle 21 into Testo");
			// A saved update is recorded as the order's single tracking entry, which must be
			// marked as mailed.
			run.Shows("tap Salva", "Operazione Completata con Successo");
			run.Shows("tap Chiudi", "Tavolo servito alle 21");
			lock (run.State) Assert.True(run.State.OrdiniAdmin["3"].Tracking.Single().MailInviata);
			// back in the list the order shows paid
			run.Shows("back", "Verdi Laura | 10/12/2026 20:15 - n.2 Aperitivo Aurora | Consegna a domicilio | TOTALE: Sconto Coupon: TOTALE DA PAGARE: | € 14,00 - € 1,40 € 12,60 | pagamento completo");
		}

		[Fact]
		public void TheTillCallsTheNextCustomerWhosePhoneIsToldItsTurn()
		{
			// The guest is built from the admin's run, and the admin's State then holds the
			// guest's queue entry and socket, so both phones share one backend.
			using var admin = AppRun.Admin();
			using var guest = new AppRun(admin);
			guest.Do("tap menu");
			// Joining the queue shows the guest's number, 1 for the first in line.
			guest.Shows("tap Mettiti in Coda", "1");
			// The turn reaches the guest over its socket, so the test waits until the queued
			// device also has an open socket before calling.
			admin.Waits(s => s.Queue.Count == 1 && s.Sockets.Any(c => c.Device == s.Queue[0].Device), "the guest's phone in the queue and on its socket");
			admin.Shows("tap Coda Casse", "row: Cassa 1 | Aperta", "row: Cassa 2 | Chiusa");
			// A closed till cannot call anyone, hence the disabled button.
			admin.Shows("tap Cassa 2", "Cassa chiusa", "Clienti in coda: 1", "button: Chiama il successivo (disabled)");
			admin.Shows("tap Apri cassa", "Cassa aperta");
			// Calling moves the customer from the queue to the till, so the waiting count drops to
			// 0.
			admin.Shows("tap Chiama il successivo", "N° 1 Ospite", "Clienti in coda: 0");
			// The guest's screen is read up to 20 times, 250 ms apart (about 5 s in all). The Sees
			// check after the loop fails if the turn message never arrived.
			for (var i = 0; i < 20 && !guest.Do("screen").Contains("tuo turno"); i++) System.Threading.Thread.Sleep(250);
			guest.Sees("tuo turno", "Cassa 2");
			// a till serving a customer is not closed
			admin.Shows("tap Chiudi cassa", "Servi prima i clienti alla cassa");
			admin.Do("tap Chiudi");
			// With the queue empty, another call only alerts. Ok returns to the till, which still
			// lists the customer it is serving.
			admin.Shows("tap Chiama il successivo", "Nessun cliente in coda");
			admin.Shows("tap Ok", "Clienti in gestione: 1", "N° 1 - Ospite");
			// Gestito ends the serving, and only then can the till close. The queue entry's Stato
			// becomes "gestito".
			admin.Shows("tap Gestito", "Clienti in gestione: 0");
			lock (admin.State) Assert.Equal("gestito", admin.State.Queue.Single().Stato);
			admin.Shows("tap Chiudi cassa", "Cassa chiusa");
		}

		[Fact]
		public void TheCalendarListsADaysOrdersAndBlocksADayTablesListTheirOrdersAndPushesOpenATableOrAnOrderThenMovedAndDeleted()
		{
			// An order dated today is added to the seed so that today's calendar cell has
			// something to list.
			var today = System.DateTime.Today.ToString("yyyy-MM-dd");
			using var run = AppRun.Admin(s => s.Orders.Add(new Backend.ShopOrder
			{
				Id = "4", Viewer = "1", Stato = "confermato", DataRichiesta = today + " 08:30:00",
				Lines = { new Backend.OrderLine { Id = "40", IdProdotto = "7", Nome = "Degustazione di vini", Qta = 2, Prezzo = 15m, DataServizio = today } },
			}));
			run.Shows("tap Calendario", "Reservation.CalendarPage");
			// Calendar cells are tapped by day number, so today's Day selects today in the month
			// on screen.
			run.Shows("tap " + System.DateTime.Today.Day, "Reservation.ReservationListPage", "row: Ordine #4-1-1 | Nominativo: Rossi Mario", "n.2 Degustazione di vini in data");
			run.Do("back");
			// tomorrow blocked in the agenda (the day tapped is the block's first and last), then refused to a customer's booking
			var day = System.DateTime.Today.AddDays(1);
			// Tomorrow can fall in the next month, for example the day after a month's last day.
			// In that case the agenda is moved forward first. The same flag drives the guest's
			// date picker, which has its own arrow, rightArrow1.png.
			bool next = day.Month != System.DateTime.Today.Month;
			if (next) run.Do("tap rightArrow.png");
			run.Do("tap " + day.Day);
			// The block page shows dates in an invariant-culture long form, while the list row
			// below uses dd/MM/yyyy.
			run.Shows("tap Blocca", "Product.NewBloccoPage", "Data inizio | " + day.ToString("d MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture), "Data fine | " + day.ToString("d MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture));
			run.Do("type Chiuso per inventario into Motivazione");
			run.Shows("tap INVIA", "row: Blocco Agenda | Nominativo: Bianchi Giulia | Motivazione: Chiuso per inventario | Dal: " + day.ToString("dd/MM/yyyy"));
			// A guest on the same backend tries to book the blocked day and is refused.
			using (var guest = new AppRun(run))
			{
				guest.Shows("link https://sampleapp.console.example/order/7", "Degustazione di vini");
				guest.Do("tap continua");
				guest.Do("tap Seleziona...");
				if (next) guest.Do("tap rightArrow1.png");
				guest.Do("tap " + day.Day);
				guest.Do("tap SELEZIONA");
				guest.Shows("tap INVIA", "Il giorno scelto non è disponibile");
			}
			// Three backs leave the calendar screens before the tables are opened.
			run.Do("back");
			run.Do("back");
			run.Do("back");
			run.Shows("tap Lista Tavoli", "row: Tavolo n° 1 | Bar Aurora", "row: Tavolo n° 2 | Bar Aurora");
			run.Shows("tap Tavolo n° 2", "Nessuna prenotazione su questo tavolo");
			// a push of a table's order opens that table
			run.Relaunch("{\"type\":\"new_table_order\",\"table_id\":\"1\",\"table_number\":\"1\",\"title_it\":\"Nuovo ordine al tavolo\",\"message_it\":\"Tavolo 1\"}");
			run.Sees("Ordini Tavolo n°1", "Numero prenotazioni: | 1");
			// Tapping the booking's date lists that day's orders for the table.
			run.Shows("tap 2026-12-10", "row: Ordine #3-3-1 | Nominativo: Verdi Laura");
			// a push of a new order opens it; its day is moved and the order deleted; a push without its order is an error
			run.Relaunch("{\"type\":\"new_order_azienda\",\"order_id\":\"4\",\"title_it\":\"Nuovo ordine\",\"message_it\":\"Mario Rossi\"}");
			run.Sees("Reservation.ReservationDetailPage", "Ordine #4-1-1", "DEGUSTAZIONE DI VINI");
			// Opening an order from a push marks it as read.
			lock (run.State) Assert.True(run.State.OrdiniAdmin["4"].Letto);
			// Two days ahead, so the new day differs from both today and the blocked tomorrow.
			var later = System.DateTime.Today.AddDays(2);
			run.Shows("tap Modifica Data", "Product.EditBookPage", "Degustazione di vini");
			run.Do("tap Data");
			// As with the block, crossing into the next month first needs the picker's arrow.
			if (later.Month != System.DateTime.Today.Month) run.Do("tap rightArrow1.png");
			run.Do("tap " + later.Day);
			run.Do("tap SELEZIONA");
			run.Shows("tap INVIA", "Reservation.ReservationDetailPage");
			// Only the booked day of the single line changes, and the wait compares it in the
			// backend's yyyy-MM-dd form.
			run.Waits(s => s.Orders.Single(o => o.Id == "4").Lines.Single().DataServizio == later.ToString("yyyy-MM-dd"), "moving the booked day");
			run.Do("tap Cancella ordine");
			run.Shows("tap Eliminalo", "L'ordine desiderato è stato correttamente cancellato");
			run.Do("tap Chiudi");
			lock (run.State) Assert.DoesNotContain(run.State.Orders, o => o.Id == "4");
			// Without order_id the push cannot open any order, so it shows an error.
			run.Relaunch("{\"type\":\"new_order_azienda\",\"title_it\":\"Nuovo ordine\",\"message_it\":\"Mario Rossi\"}");
			run.Sees("errore nell'apertura di questa notifica");
		}

		[Fact]
		public void TheDaysAttendanceIsRegisteredAndAnAdminOrdersForACustomerByCategoryOrScannedCode()
		{
			using var run = AppRun.Admin();
			// the day's attendance, entry then exit
			run.Shows("tap menu", "row: Gestione Presenza");
			run.Shows("tap Gestione Presenza", "AdminUsers.PresenzaPage", "button: Registra entrata mattina");
			run.Shows("tap Registra entrata mattina", "Presenza registrata correttamente");
			run.Shows("tap Ok", "Entrata mattina", "button: Registra uscita mattina");
			// Attendance is keyed by user id "2", and registering the entry sets InizioAm.
			lock (run.State) Assert.NotNull(run.State.Presenze["2"].InizioAm);
			// an exit registered meanwhile elsewhere is not registered twice
			lock (run.State) run.State.Presenze["2"].FineAm = "12:00";
			// The page still offers the exit, but the backend already holds one and refuses. The
			// stored value stays the one set directly.
			run.Shows("tap Registra uscita mattina", "Questa presenza non si può registrare ora");
			run.Do("tap Chiudi");
			lock (run.State) Assert.Equal("12:00", run.State.Presenze["2"].FineAm);
			// the push asks first
			run.Shows("push {\"type\":\"registra_presenza\",\"title_it\":\"Presenza\",\"message_it\":\"Registra la presenza\"}", "Presenza dipendente");
			run.Shows("tap Registra", "AdminUsers.PresenzaPage", "Entrata mattina");
			// a new order for a customer
			run.Do("tap menu");
			run.Do("tap Ordini e Prenotazioni");
			// Nuovo Ordine starts with a category list, and a category lists its products with
			// their prices.
			run.Shows("tap Nuovo Ordine", "Scegli una Categoria", "row: Caffetteria", "row: Aperitivi");
			run.Shows("tap Caffetteria", "Scegli un Prodotto", "row: Caffè espresso | 1,20 €", "row: Cappuccino | 1,80 €");
			run.Do("back");
			// a scanned code of no product is refused
			run.Do("tap Scan");
			// A code that matches no product gives an alert instead of a product page.
			run.Shows("scan https://sampleapp.console.example/qr_code/0000", "Nessun prodotto con questo codice");
			run.Do("tap Chiudi");
			run.Do("tap Scan");
			// A known code opens the booking page for its product straight away.
			run.Shows("scan https://sampleapp.console.example/qr_code/8001234567890", "Product.NewBookPage", "Cappuccino");
			// TitleLabelView opens the customer picker, and choosing a customer fills the Cliente
			// field.
			run.Do("tap TitleLabelView");
			run.Shows("tap Laura Verdi", "Cliente | Laura Verdi");
			run.Do("tap INVIA");
			run.Do("tap Vai al Carrello");
			run.Do("tap Pagamento in sede");
			run.Do("tap Conferma e invia");
			run.Shows("tap Chiudi", "Reservation.ReservationListPage", "Nominativo: Verdi Laura", "n.1 Cappuccino");
			// The order is stored for customer "3" as confirmed, with a single line for product
			// "3".
			lock (run.State) Assert.Contains(run.State.Orders, o => o.Viewer == "3" && o.Stato == "confermato" && o.Lines.Single().IdProdotto == "3");
		}
	}
}
