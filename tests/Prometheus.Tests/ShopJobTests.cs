/*
 * Drives the shop end to end: adding to cart from pages and links, age and stock checks, bookings
 * by day and code, cart edits, coupons, delivery, required order fields, orders in the calendar
 * and payment choices. Each test seeds the backend State through AppRun's lambda, sends text
 * commands and checks the printed screen. It then reads the backend under lock (run.State) to
 * confirm what was stored. Until waits on screens that arrive late, closing a welcome on the way.
 * BookingDays picks two calendar days that the month view shows together.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The shop's jobs (cart, booking, orders ...), each run through the host's commands as a user would.</summary>
	public class ShopJobTests
	{
		/// <summary>Looks at the screen again (10 s at most) until it shows text, as a user waits for a toast or a welcome to go.</summary>
		static void Until(AppRun run, string text)
		{
			// Up to 10 rounds of about one second each. If the text never appears, the final Sees
			// fails the test.
			for (var i = 0; i < 10 && !run.Screen.Contains(text); i++)
			{
				// the welcome back a customer may get once logged in
				if (run.Screen.Contains("== Bentornato")) run.Do("tap Continua la navigazione");
				// The screen is reprinted only after the pause, since `Screen` holds the last
				// printed text.
				Thread.Sleep(1000);
				run.Do("screen");
			}
			// Asserts the text, so a timeout reports which text was missing.
			run.Sees(text);
		}

		/// <summary>Mario logs in; the welcome back he may get is closed.</summary>
		[Fact]
		public void AddToCartFromAProductPageAsksTheAgeAndTheQuantityThenOpensTheCart()
		{
			using var run = new AppRun();
			// Opens product 5 through the app's own scheme rather than a web link.
			run.Do("link sampleapp://open?action=product&id=5");
			run.Shows("scroll", "button: Aggiungi al carrello");
			run.Shows("tap Aggiungi al carrello", "riservato solo a persone maggiorenni");
			// Confirming the age brings up the quantity popup, which starts at 1.
			run.Shows("tap Confermo di avere 18 anni o più", "Aperitivo Aurora", "entry \"Quantità\" = 1");
			// no quantity: the popup asks for one and nothing is sent
			run.Do("type 0 into Quantità");
			run.Shows("tap Aggiungi al carrello", "Specifica Quantità");
			// Nothing reached the add-item endpoint, so the cart is unchanged.
			Assert.False(run.Called("api_add_item.php:save_data_direct"));
			run.Do("tap OK");
			run.Do("type 2 into Quantità");
			run.Do("tap Aggiungi al carrello");
			Until(run, "(Product.NewCartPage)");
			// Two units at € 14,00 means € 7,00 each, which is the product's unit price.
			run.Sees("label: Aperitivo Aurora", "Quantità: 2", "€ 14,00");
			// The backend cart holds one line for product 5, with a quantity of 2.
			lock (run.State) Assert.Equal(2, run.State.Orders.Single(o => o.Stato == "carrello").Lines.Single(l => l.IdProdotto == "5").Qta);
		}

		[Fact]
		public void AddToCartLinksRefuseAMinorAndWhatIsOutOfStockAndCountTheCartInTheBadge()
		{
			using var run = new AppRun();
			// the age is asked by the server's answer; a minor adds nothing
			run.Shows("link https://sampleapp.console.example/product_addcart/5", "riservato solo a persone maggiorenni");
			run.Do("tap Ho meno di 18 anni");
			// No cart line exists after the minor's answer.
			lock (run.State) Assert.DoesNotContain(run.State.Orders, o => o.Stato == "carrello" && o.Lines.Any());
			run.Shows("link https://sampleapp.console.example/product_addcart/4", "Articolo Aggiunto al Carrello", "Vai al Carrello");
			// The cart icon's badge counts the one line just added.
			run.Shows("tap Continua la navigazione", "link: CartIcon\nlink: 1");
			// two cakes are left: one in the cart and two more are too many
			run.Shows("link https://sampleapp.console.example/product_addcart/4/qty", "Torta della nonna");
			run.Do("type 2 into Quantità");
			// One cake is already in the cart, and two more would make 3, over the 2 left, so the
			// add is refused.
			run.Shows("tap Aggiungi al carrello", "Disponibili solo 2 pezzi");
			// The cart keeps its single line with a quantity of 1.
			lock (run.State) Assert.Equal(1, run.State.Orders.Single(o => o.Stato == "carrello").Lines.Single().Qta);
		}
	
		/// <summary>Two days the calendar shows together (the month is turned when needed): the first is out, the second is booked.</summary>
		static (System.DateTime Out, System.DateTime Day, bool NextMonth) BookingDays()
		{
			// Today is taken without time, so the days compare and format as whole dates.
			var today = System.DateTime.Today;
			// If tomorrow and the day after share a month, they are used. Otherwise the day after
			// tomorrow is the 1st, and the 2nd and 3rd are used. Either way both days fall in one
			// month view. For example, with today the 30th of a 31-day month, `first` is the 2nd
			// of the next month.
			var first = today.AddDays(1).Month == today.AddDays(2).Month ? today.AddDays(1) : today.AddDays(3);
			// NextMonth tells the tests to turn the picker once before tapping the days.
			return (first, first.AddDays(1), first.Month != today.Month);
		}

		[Fact]
		public void BookingAsksACodeThenADayOutOfTheOutOnesAndPlacesWithinTheStockIntoTheCart()
		{
			var (outDay, day, next) = BookingDays();
			// (the seed's own tasting booking, on a fixed day, is taken off so that no day's places are already taken)
			using var run = new AppRun(s => { s.ShopProducts["7"].GiorniOut = new() { outDay.ToString("yyyy-MM-dd") }; s.ShopProducts["7"].Giacenza = 2; s.Orders.ForEach(o => o.Lines.RemoveAll(l => l.IdProdotto == "7")); });
			run.Shows("link https://sampleapp.console.example/order/7", "Degustazione di vini", "codice di prenotazione");
			// no code: a new booking
			run.Shows("tap continua", "Data | Seleziona...", "SCEGLI UN OPERATORE");
			run.Do("tap Seleziona...");
			if (next) run.Do("tap rightArrow1.png");
			// The out day is disabled while the next day is an ordinary button; the trailing
			// newline stops "1" from matching "12".
			run.Sees("button: " + outDay.Day + " (disabled)", "button: " + day.Day + "\n");
			run.Do("tap " + day.Day);
			// One place at € 15,00.
			run.Shows("tap SELEZIONA", "Posti | RemoveBtn | 1 | AddBtn | Totale: | € 15,00");
			// The booking's total places go from 1 to 2.
			run.Shows("tap AddPrenotazioneBtn", "Quantità totale prenotazione (Posti): | RemovePrenotazioneBtn | 2");
			// two places are all the day has
			run.Shows("tap AddPrenotazioneBtn", "massima disponibilità");
			run.Do("tap CHIUDI");
			// Two places cost € 30,00 (2 × 15).
			run.Shows("tap AddBtn", "Posti | RemoveBtn | 2 | AddBtn | Totale: | € 30,00");
			run.Shows("tap INVIA", "Articolo Aggiunto al Carrello");
			run.Shows("tap Vai al Carrello", "(Product.NewCartPage)", "label: Degustazione di vini", "Quantità: 2");
			lock (run.State)
			{
				var line = run.State.Orders.Single(o => o.Stato == "carrello").Lines.Single();
				// The cart line keeps the day picked and the 2 places.
				Assert.Equal((day.ToString("yyyy-MM-dd"), 2), (line.DataServizio, line.Qta));
				// A new booking gets a generated code starting with "PR".
				Assert.StartsWith("PR", line.Codice);
			}
		}

		[Fact]
		public void ABookingCodeJoinsItsBookingOnItsDayWithinItsPlaces()
		{
			var (_, day, next) = BookingDays();
			// No out days, so any of the BookingDays days can be picked.
			using var run = new AppRun(s => s.ShopProducts["7"].GiorniOut.Clear());
			run.Do("link https://sampleapp.console.example/order/7");
			// a code that no booking holds
			run.Do("type SBAGLIATO into codice di prenotazione");
			run.Shows("tap continua", "Codice Prenotazione non riconosciuto");
			// An unknown code creates no cart at all.
			lock (run.State) Assert.DoesNotContain(run.State.Orders, o => o.Stato == "carrello");
			run.Do("tap CHIUDI");
			run.Do("type aurora7 into codice di prenotazione");
			run.Shows("tap continua", "La prenotazione ha un totale di 4 posti a tavola");
			run.Shows("tap CONFERMA", "Codice: aurora7", "N. posti totali: 4");
			run.Do("tap Seleziona...");
			if (next) run.Do("tap rightArrow1.png");
			run.Do("tap " + day.Day);
			run.Do("tap SELEZIONA");
			run.Shows("tap INVIA", "Articolo Aggiunto al Carrello");
			lock (run.State)
			{
				var line = run.State.Orders.Single(o => o.Stato == "carrello").Lines.Single();
				// The code typed in lower case is stored as "AURORA7", with a quantity of 1.
				Assert.Equal(("AURORA7", "2026-12-19", 1), (line.Codice, line.DataServizio, line.Qta));
			}
		}
	
		/// <summary>Mario's cart: two coffees and a cappuccino.</summary>
		static void MariosCart(Backend.BackendState s)
		{
			// The order has no Stato set here. The tests reach it through the cart pages and
			// through Cart("1").
			s.Orders.Add(new Backend.ShopOrder
			{
				Id = "10", Viewer = "1",
				Lines = { new Backend.OrderLine { Id = "20", IdProdotto = "2", Nome = "Caffè espresso", Qta = 2, Prezzo = 1.2m }, new Backend.OrderLine { Id = "21", IdProdotto = "3", Nome = "Cappuccino", Qta = 1, Prezzo = 1.8m } },
			});
			// the cappuccino's order asks a name for the cup (required) and a picture
			s.ShopProducts["3"] = new Backend.ShopProduct { Campi = (System.Text.Json.Nodes.JsonArray)System.Text.Json.Nodes.JsonNode.Parse(
				"[{\"id\": \"31\", \"campo\": \"Nome sulla tazza\", \"tipo\": \"text\", \"obbligatorio\": \"1\"}, {\"id\": \"32\", \"campo\": \"Foto per la latte art\", \"tipo\": \"file\", \"obbligatorio\": \"0\"}]") };
		}

		[Fact]
		public void CartShowsRowsAndTotalsDropsARowTakesACouponAndConfirmsTheOrder()
		{
			using var run = new AppRun(MariosCart);
			run.LogInMario();
			run.Menu("row: Carrello");
			run.Do("tap Carrello");
			Until(run, "Conferma e invia");
			// 2 × 1,20 + 1,80 = € 4,20.
			run.Sees("label: Caffè espresso", "Quantità: 2", "label: Cappuccino", "TOTALE DA PAGARE:\nlabel: € 4,20");
			run.Shows("tap DeleteButton", "Cancella Caffè espresso?");
			run.Do("tap Cancella");
			Until(run, "Conferma e invia");
			Assert.DoesNotContain("Caffè espresso", run.Screen);
			// With the coffee row gone, only the cappuccino's € 1,80 remains.
			run.Sees("TOTALE DA PAGARE:\nlabel: € 1,80");
			// a coupon that does not exist
			run.Do("tap Coupon");
			// An unknown code shows an error and leaves the total alone.
			run.Do("type SBAGLIATO into codice");
			run.Shows("tap Salva", "Coupon non valido");
			run.Do("tap CHIUDI");
			run.Do("type aurora10 into codice");
			run.Do("tap Salva");
			Until(run, "Conferma e invia");
			// The code is stored in upper case, and the discount is a tenth of the total: 1,80 −
			// 0,18 = 1,62.
			run.Sees("Codice Coupon: AURORA10", "- € 0,18", "TOTALE DA PAGARE:\nlabel: € 1,62");
			run.Do("tap Pagamento in sede");
			run.Do("toggle Dichiaro di aver preso visione e di accettare il trattamento dei dati da parte di Aurora S.r.l.");
			// the fields the cappuccino's order asks (save_fields, save_file)
			run.Shows("tap Conferma e invia", "(Product.CartUserFieldPage)", "row: Foto per la latte art");
			var foto = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "latte-" + System.Guid.NewGuid().ToString("N") + ".jpg");
			System.IO.File.WriteAllBytes(foto, new byte[] { 0xff, 0xd8, 0xff, 0xe0, 1, 2, 3 });
			run.Do("type Mario into Nome sulla tazza *");
			run.Do("tap Allega un file...");
			run.Do("answer Seleziona un file");
			run.Do("pick " + foto);
			run.Shows("tap INVIA", "Ti ringraziamo per aver effettuato un ordine");
			lock (run.State)
			{
				var order = run.State.Orders.Last();
				// The confirmed order keeps its viewer, the coupon and payment id "1" chosen by
				// paying at the shop.
				Assert.Equal(("confermato", "1", "AURORA10", "1"), (order.Stato, order.Viewer, order.Coupon, order.IdPagamento));
				Assert.Equal("Cappuccino", order.Lines.Single().Nome);
				// Answers are keyed by field id: the typed name, and the picked file's name for
				// the file field.
				Assert.Equal(("Mario", System.IO.Path.GetFileName(foto)), (order.Risposte["31"], order.Risposte["32"]));
				// After the order is sent, the user's cart is empty.
				Assert.Empty(run.State.Cart("1").Lines);
			}
		}

		[Fact]
		public void EmptyingTheCartDropsEveryRowAndTheBadge()
		{
			using var run = new AppRun();
			run.Do("link https://sampleapp.console.example/product_addcart/2");
			// The badge shows the one line added by the link.
			run.Shows("tap Continua la navigazione", "link: CartIcon\nlink: 1");
			run.Menu("row: Carrello");
			run.Do("tap Carrello");
			Until(run, "Conferma e invia");
			run.Shows("tap Svuota", "Cancella");
			run.Do("tap Cancella");
			// Emptying removes every line but keeps the cart order itself.
			lock (run.State) Assert.Empty(run.State.Orders.Single(o => o.Stato == "carrello").Lines);
			run.Do("screen");
			// The screen is reprinted first, so the badge check sees the state after the deletion.
			Assert.DoesNotContain("link: CartIcon\nlink: 1", run.Screen);
		}
	
		[Fact]
		public void DeliveryAsksTheAddressThenTheDayAndTheHourBeforeTheOrderGoes()
		{
			// The delivery day is tomorrow, and the picker is turned only if that falls in the
			// next month.
			var day = System.DateTime.Today.AddDays(1);
			// the place is picked in the cart, not taken from the delivery preferences
			using var run = new AppRun(s => { s.Configuration["show_preference_consegna"] = false; s.Orders.Add(new Backend.ShopOrder { Id = "10", Viewer = "1", Lines = { new Backend.OrderLine { Id = "20", IdProdotto = "4", Nome = "Torta della nonna", Qta = 1, Prezzo = 3.5m } } }); });
			run.LogInMario();
			run.Menu("row: Carrello");
			run.Do("tap Carrello");
			Until(run, "Conferma e invia");
			run.Sees("row: INDIRIZZO DI CONSEGNA", "row: Destinatario", "row: Indirizzo");
			run.Do("tap Coupon");
			run.Do("type AURORA10 into codice");
			run.Do("tap Salva");
			// 3,50 − 0,35 = € 3,15 after the same one-tenth coupon.
			Until(run, "TOTALE DA PAGARE:\nlabel: € 3,15");
			run.Do("tap Pagamento in sede");
			run.Do("toggle Dichiaro di aver preso visione e di accettare il trattamento dei dati da parte di Aurora S.r.l.");
			// no address yet
			run.Shows("tap Conferma e invia", "Compilare tutti i campi obbligatori");
			run.Do("tap CHIUDI");
			run.Do("type Mario Rossi into Destinatario");
			run.Do("type Via Verdi 3, Roma into Indirizzo");
			// the towns of the province picked, then the postcodes of the town (api_destinazione)
			run.Do("tap Provincia");
			run.Do("tap Roma");
			run.Do("back");
			// The province picked is saved on the cart, as "1", before the town list depends on
			// it.
			run.Waits(s => s.Cart("1").IdProvincia == "1", "the province kept");
			run.Shows("tap Comune", "row: Fiumicino");
			// Towns are filtered by the province, so a town of another province is absent.
			Assert.DoesNotContain("row: Milano", run.Screen);
			run.Do("tap Fiumicino");
			run.Do("back");
			run.Shows("tap CAP", "row: 00054");
			// Postcodes are filtered by the town in the same way.
			Assert.DoesNotContain("00118", run.Screen);
			run.Do("tap 00054");
			run.Do("back");
			run.Shows("tap Conferma e invia", "(Product.ConsegnaPage)", "Scegli l'orario");
			run.Do("tap Seleziona...");
			if (day.Month != System.DateTime.Today.Month) run.Do("tap rightArrow1.png");
			run.Do("tap " + day.Day);
			run.Do("tap SELEZIONA");
			// Picking 16 selects the 16:00 - 18:00 slot, stored below as IdFascia "2".
			run.Shows("pick 16 in Scegli l'orario", "picker = 16:00 - 18:00");
			run.Shows("tap INVIA", "Ti ringraziamo per aver effettuato un ordine");
			lock (run.State)
			{
				var order = run.State.Orders.Last();
				Assert.Equal(("confermato", "Mario Rossi", "Via Verdi 3, Roma", day.ToString("yyyy-MM-dd"), "2"), (order.Stato, order.Destinatario, order.Indirizzo, order.DataConsegna, order.IdFascia));
				// Province, town and postcode are stored as ids. "103" is the id of postcode
				// 00054.
				Assert.Equal(("1", "12", "103"), (order.IdProvincia, order.IdComune, order.IdCap));
			}
			// the order keeps the coupon's discount and the place's names
			run.Do("tap CHIUDI");
			// The order page shows the stored place by name, together with the discount: € 3,50 −
			// € 0,35 = € 3,15.
			run.Shows("link sampleapp://open?action=get_order&id=11", "CAP\nlabel: 00054\nlabel: COMUNE\nlabel: Fiumicino\nlabel: PROVINCIA\nlabel: Roma", "€ 3,50 - € 0,35 € 3,15", "Importo € 3,15");
		}

		[Fact]
		public void CartRowsMoveToAnotherCourseAskToBeToldOfPriceChangesAndABookedRowTakesAnotherDay()
		{
			// Only `first` and `day` are used; the cart's booked row starts on `first` and is
			// moved to `day`.
			var (first, day, _) = BookingDays();
			// Invariant culture gives the month names the edit page prints, whatever the machine's
			// culture.
			var inv = System.Globalization.CultureInfo.InvariantCulture;
			using var run = new AppRun(s =>
			{
				s.ShopProducts["7"].GiorniOut.Clear();
				s.Orders.Add(new Backend.ShopOrder
				{
					Id = "10", Viewer = "1",
					Lines = { new Backend.OrderLine { Id = "20", IdProdotto = "6", Nome = "Analcolico alla frutta", Qta = 1, Prezzo = 5m }, new Backend.OrderLine { Id = "21", IdProdotto = "7", Nome = "Degustazione di vini", Qta = 2, Prezzo = 15m, DataServizio = first.ToString("yyyy-MM-dd") } },
				});
			});
			run.LogInMario();
			run.Menu("row: Carrello");
			run.Do("tap Carrello");
			Until(run, "Conferma e invia");
			// The cart shows the courses, and the price notice starts off.
			run.Sees("label: PRIMA USCITA", "switch \"Tienimi aggiornato se il prezzo cambia.\" = off");
			// The move prompt lists the two courses, and the answer is the course's full label.
			run.Shows("tap MoveButton", "In quale portata vuoi spostare questa pietanza? [1 - Prima uscita | 2 - Seconda uscita]");
			run.Do("answer 2 - Seconda uscita");
			Until(run, "SECONDA USCITA");
			run.Sees("label: SECONDA USCITA\ncheckbox \"SECONDA USCITA\" = on\nlabel: Analcolico alla frutta");
			run.Do("toggle Tienimi aggiornato se il prezzo cambia.");
			// Toggling the switch sets NotificaPrezzo on the backend cart.
			run.Waits(s => s.Cart("1").NotificaPrezzo, "the price change notice asked");
			// the row's edit page: the booked day changes, the places stay
			run.Shows("tap EditButton", "(Product.EditBookPage)", first.ToString("d MMMM yyyy", inv));
			run.Do("tap " + first.ToString("d MMMM yyyy", inv));
			// The month is turned only when the picker's header does not show `day`'s month and
			// year.
			if (!run.Screen.Contains(day.ToString("MMMM yyyy", inv))) run.Do("tap rightArrow1.png");
			run.Do("tap " + day.Day);
			run.Do("tap SELEZIONA");
			run.Do("tap INVIA");
			// The cart row shows the new service day once the edit is saved.
			Until(run, "Data servizio: " + day.ToString("dd/MM/yyyy"));
			lock (run.State)
			{
				var cart = run.State.Cart("1");
				// The moved row's course is stored as "2".
				Assert.Equal("2", cart.Lines.Single(l => l.Id == "20").Portata);
				// The booked row has the new day and keeps its 2 places.
				Assert.Equal((day.ToString("yyyy-MM-dd"), 2), (cart.Lines.Single(l => l.Id == "21").DataServizio, cart.Lines.Single(l => l.Id == "21").Qta));
			}
		}

		[Fact]
		public void DeliveryPreferencesFromTheLinkAskProvinceTownAndPostcodeThenTheProductIsOffered()
		{
			using var run = new AppRun();
			run.Shows("link https://sampleapp.console.example/pref_consegna/2", "(Product.PreferencesConsegna)", "row: Provincia");
			// nothing chosen: the form says so and nothing is sent
			run.Shows("tap INVIA", "row: CAP | Formato non valido o campo obbligatorio");
			// The failed check sent nothing to save_consegna.
			Assert.False(run.Called("api_preferences_consegna.php:save_consegna"));
			run.Do("tap Provincia");
			run.Do("tap Roma");
			run.Do("back");
			// the towns of the province chosen, then the postcodes of the town
			run.Shows("tap Comune", "row: Fiumicino");
			Assert.DoesNotContain("Milano", run.Screen);
			run.Do("tap Fiumicino");
			run.Do("back");
			run.Shows("tap CAP", "row: 00054");
			Assert.DoesNotContain("00118", run.Screen);
			run.Do("tap 00054");
			run.Do("back");
			run.Shows("tap INVIA", "Puoi cambiare le impostazioni in qualsiasi momento");
			// The preferences keep the postcode id "103", the id of 00054.
			run.Waits(s => s.PreferenzeConsegna.ContainsValue("103"), "the postcode kept");
			// After saving, the product from the link (id 2) is offered, and its INVIA adds it to
			// the cart.
			Until(run, "Caffè espresso");
			run.Shows("tap INVIA", "Articolo Aggiunto al Carrello");
			lock (run.State) Assert.Equal("2", run.State.Orders.Single(o => o.Stato == "carrello").Lines.Single().IdProdotto);
		}

		[Fact]
		public void OrdersAreListedByDayInTheCalendarAndAnOrderPaidByCardStaysUnpaid()
		{
			var today = System.DateTime.Today;
			// The first line of order 2 is moved to today, so the calendar marks today and lists
			// that order.
			using var run = new AppRun(s => s.Orders.Single(o => o.Id == "2").Lines[0].DataServizio = today.ToString("yyyy-MM-dd"));
			run.LogInMario();
			run.Menu("row: Calendario");
			run.Shows("tap Calendario", "(Product.CalendarUserPage)", "button: " + today.Day);
			// The calendar asked the backend for its reservation list.
			Assert.True(run.Called("api_order_list.php:get_reservation_list_for_calendar"));
			run.Shows("tap " + today.Day, "(Product.NewOrderPage)", "row: Ordine #2-1-1");
			// Order 1 is on another day, so it is not listed under today.
			Assert.DoesNotContain("Ordine #1-1-1", run.Screen);
			run.Shows("tap Ordine #2-1-1", "(Product.OrderDetailPage)", "label: Degustazione di vini", "pagamento incompleto", "PAGATO: NO", "button: PAGA ORA");
			run.Do("tap Carta di credito - Stripe");
			run.Shows("tap PAGA ORA", "Paga con Stripe - Carta di credito", "Totale € 60,00");
			run.Shows("tap Conferma", "(Payments.Stripe3DPage)", "TOT. € 60.00");
			// The card gateway page is served from the local backend, with the order's payment id
			// 2 in its query.
			run.Shows("tap Paga", "web: http://127.0.0.1:", "/stripe_do_payment.php?id_pagamento=2");
			// the gateway's page never takes the payment: back in the app, it says so
			run.Shows("back", "Pagamento non effettuato");
			run.Do("tap CHIUDI");
			// the order's page was opened over the calendar: its Close goes back there
			run.Do("tap Chiudi");
			Until(run, "(Product.NewOrderPage)");
			run.Shows("link sampleapp://open?action=get_orders", "row: Ordine #2-1-1", "row: Ordine #1-1-1");
			// The order stays unpaid, with the card's payment id "2" still set.
			lock (run.State) Assert.Equal((false, "2"), (run.State.Orders.Single(o => o.Id == "2").Pagato, run.State.Orders.Single(o => o.Id == "2").IdPagamento));
			// the links to an order: a paid one, and one that is not there
			run.Shows("link sampleapp://open?action=get_order&id=1", "label: Ordine #1-1-1", "pagamento completo", "PAGATO: SI");
			Assert.DoesNotContain("PAGA ORA", run.Screen);
			// An id with no order gives the not-found alert.
			run.Shows("link sampleapp://open?action=get_order&id=99", "Non trovo la prenotazione desiderata");
			// A go_to_cart push at launch opens the cart, which can take a moment to appear.
			run.Relaunch("{\"type\":\"go_to_cart\",\"title_it\":\"Carrello\",\"message_it\":\"Hai prodotti nel carrello\"}");
			Until(run, "(Product.NewCartPage)");
		}

		[Fact]
		public void AFormToPayChoosesAMethodTheCardIsNotPaidAndPayingAtTheShopConfirmsTheOrder()
		{
			using var run = new AppRun();
			run.LogInMario();
			// Each call fills and sends form 4 and lands on the payment choice; every call makes a
			// new order.
			void SendTheForm()
			{
				run.Shows("link https://sampleapp.console.example/form/4", "Corso di latte art");
				run.Do("tap APRI");
				run.Do("type Mario into Nome");
				run.Do("toggle Dichiaro");
				run.Do("tap INVIA");
				run.Shows("tap Conferma", "(Payments.ChoosePaymentMethod)", "row: Pagamento in sede", "row: Carta di credito", "row: Satispay");
			}
			SendTheForm();
			run.Shows("tap Carta di credito", "(Payments.Stripe3DPage)", "TOT. € 25.00");
			run.Shows("tap Paga", "/stripe_do_payment.php");
			run.Shows("back", "Pagamento non effettuato");
			string card;
			// Remembers the order made by the first form, which the card payment leaves unpaid.
			lock (run.State) card = run.State.Orders.Last().Id;
			run.Do("tap CHIUDI");
			Until(run, "row: Ordine #" + card + "-1-1");
			SendTheForm();
			// a second thought: nothing is sent
			run.Shows("tap Pagamento in sede", "Sei sicuro di voler proseguire con questo metodo di pagamento?");
			run.Do("tap Annulla");
			// Cancelling the confirmation made no call to pay without online payment.
			Assert.False(run.Called("api_payment.php:pay_without_ecommerce"));
			run.Do("tap Pagamento in sede");
			run.Shows("tap Prosegui", "Paghi alla cassa del bar quando ritiri l'ordine.");
			string shop;
			// The order just confirmed by paying at the shop is the last one made.
			lock (run.State) shop = run.State.Orders.Last().Id;
			run.Do("tap CHIUDI");
			Until(run, "row: Ordine #" + shop + "-1-1");
			// Both orders are listed: the unpaid card one and the one confirmed at the shop.
			run.Sees("(Product.NewOrderPage)", "row: Ordine #" + card + "-1-1");
			lock (run.State)
			{
				var unpaid = run.State.Orders.Single(o => o.Id == card);
				var confirmed = run.State.Orders.Single(o => o.Id == shop);
				// The card order stays "inviata", unpaid, with no payment id.
				Assert.Equal(("inviata", false, null, "Corso di latte art"), (unpaid.Stato, unpaid.Pagato, unpaid.IdPagamento, unpaid.Lines.Single().Nome));
				// The shop order is "confermato" with payment id "1" and a total of 25, but is
				// still unpaid until paid at the till.
				Assert.Equal(("confermato", false, "1", 25m), (confirmed.Stato, confirmed.Pagato, confirmed.IdPagamento, confirmed.Totale));
			}
		}
	}
}
