/*
 * Admin-side tests drive the app through an AppRun and its text commands ("tap", "type … into",
 * "answer", "push", "link", "scan"), then check the rendered screen and the backend state it
 * changes. Each test starts from AppRun.Admin() (optionally with a setup lambda that edits the
 * backend state first) or from a plain AppRun that logs in by itself. Screen checks come through
 * Sees/Shows/Screen. Backend checks either read run.State under its lock or use Waits, which is
 * given a predicate on the state and a description of what is awaited. The last two tests call app
 * code directly, without a run.
 */
using System.Linq;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The admin's jobs from the menu's "Pannello di Gestione" and the dashboard tiles, each run through the host's commands.</summary>
	public class AdminJobTests
	{
		[Fact]
		public void DashboardShowsThePermittedTilesAndTheCallSwitchSetsAvailability()
		{
			// Users[1] is the admin in these runs; the dashboard lists its tiles and a switch that
			// starts off.
			using var run = AppRun.Admin();
			run.Sees("Admin.AdminPage", "Lista Clienti", "Chat Clienti", "Contatti Ricevuti", "Chat Interna", "Lista Utenti", "switch \"Disponibile per le chiamate\" = off");
			run.Do("toggle Disponibile per le chiamate");
			run.Waits(s => s.Users[1].DisponibileChiamate, "the admin becoming available");
			// a refused change shows the server's error
			lock (run.State) run.State.Users[1].EnabledChiamate = false;
			run.Shows("toggle Disponibile per le chiamate", "Non sei abilitato alle chiamate");
			lock (run.State) Assert.True(run.State.Users[1].DisponibileChiamate);
		}

		[Fact]
		public void DashboardOfABusinessWithTheShowcaseDisabledAlertsAndShowsNoTiles()
		{
			// A VetrinaAbilitata of 0 replaces the tiles with the unsigned-contract alert, so
			// "Lista Clienti" must be absent.
			using var run = AppRun.Admin(s => s.Users[1].VetrinaAbilitata = 0);
			run.Sees("contratto non risulta ancora firmato");
			Assert.DoesNotContain("Lista Clienti", run.Screen);
		}
	
		[Fact]
		public void CustomersAreListedSearchedOpenTheirSheetAndANewCustomerIsAdded()
		{
			using var run = AppRun.Admin();
			run.Shows("tap Lista Clienti", "row: Mario Rossi", "row: Laura Verdi");
			// Search narrows the list to matching rows, and the next assertion checks the other
			// customer is filtered out.
			run.Shows("type Verdi into Cerca", "row: Laura Verdi");
			Assert.DoesNotContain("Mario Rossi", run.Screen);
			run.Shows("tap Laura Verdi", "Vai al profilo", "Vai alla chat", "Gestione Spesa/Credito Cliente");
			run.Shows("answer Vai al profilo", "Customers.CustomerDetailPage", "laura.verdi@example.com", "Pasticceria");
			run.Do("back");
			// a new customer: the required name is checked before anything is sent
			run.Do("tap Aggiungi Nuovo");
			run.Do("type anna.neri@example.com into Email");
			// With only the email typed, Salva must stop at the required-fields alert. The later
			// Waits shows that the customer is created only on the second Salva.
			run.Shows("tap Salva", "Compilare tutti i campi obbligatori");
			run.Do("tap Chiudi");
			run.Do("type Anna into Nome");
			run.Do("type Neri into Cognome");
			run.Do("type 3331112222 into telefono");
			run.Shows("tap Salva", "Operazione Completata con Successo");
			// Waits is given the condition on the state, which matches the new user by email, name
			// and phone.
			run.Waits(s => s.Users.Any(u => u.Email == "anna.neri@example.com" && u.Nome == "Anna" && u.Telefono == "3331112222"), "adding the customer");
			run.Shows("tap Chiudi", "row: Anna Neri");
		}

		[Fact]
		public void TheSheetOfACustomerWithTheAppCallsItAndListsItsContactsAndAProfilePushOpensIt()
		{
			// Logging customer Users[0] in makes it reachable in the app, so its sheet offers
			// Chiama and its sent requests.
			using var run = AppRun.Admin(s => s.Login(s.Users[0]));
			run.Do("tap Lista Clienti");
			run.Shows("tap Mario Rossi", "Chiama", "Vai alle richieste inviate");
			run.Shows("answer Chiama", "Views.CallPage", "Stai chiamando Mario Rossi");
			run.Do("tap Riaggancia");
			// Hanging up before an answer leaves the single video call in the "annullata" state.
			run.Waits(s => s.VideoCalls.Single().Stato == "annullata", "hanging up");
			run.Do("tap Mario Rossi");
			// The forms list opened from a customer's sheet shows only that customer's requests,
			// so the other customer is asserted absent.
			run.Shows("answer Vai alle richieste inviate", "Forms.FormsListPage", "row: Prenota una torta | Mario Rossi");
			Assert.DoesNotContain("Laura Verdi", run.Screen);
			run.Do("back");
			// An "open_user_profile_azienda" push carries the customer id "3" and offers Apri,
			// which opens that customer's detail page.
			run.Shows("push {\"type\":\"open_user_profile_azienda\",\"id_iscritto\":\"3\",\"admin_activity_id\":\"1\",\"title_it\":\"Cliente\",\"message_it\":\"Laura Verdi\"}", "Apri");
			run.Shows("tap Apri", "Customers.CustomerDetailPage", "laura.verdi@example.com");
		}
	
		[Fact]
		public void ACustomerCardScannedOrTypedOpensItsCreditPageAndAnUnknownCodeIsRefused()
		{
			using var run = AppRun.Admin();
			run.Shows("tap Scansiona Codice", "Scannerizza Qr Code", "Inserisci Codice Cliente");
			run.Do("tap Scannerizza Qr Code");
			// The scanned code and the typed code reach the same credit page; C00001 shows a
			// credit of 25,00 € and C00003 shows 5,00 €.
			run.Shows("scan C00001", "Customers.CustomerModCheckCreditPage", "Mario Rossi", "25,00 €");
			run.Do("back");
			run.Do("tap Scansiona Codice");
			run.Do("tap Inserisci Codice Cliente");
			run.Do("type X999 into Codice Cliente");
			// An unknown code stops at an alert, and the field stays usable for the next code.
			run.Shows("tap Conferma", "Nessun cliente trovato con questo codice");
			run.Do("tap Chiudi");
			run.Do("type C00003 into Codice Cliente");
			run.Shows("tap Conferma", "Customers.CustomerModCheckCreditPage", "Laura Verdi", "5,00 €");
		}

		/// <summary>
		/// Reads a customer's credit from the backend's Iscritti record. The stored text uses a dot
		/// as the decimal separator, hence the invariant culture; the screen shows a comma instead.
		/// </summary>
		static decimal Credit(Backend.BackendState s, string id) =>
			decimal.Parse(s.Iscritti[id]["valore_credito"].ToString(), System.Globalization.CultureInfo.InvariantCulture);

		[Fact]
		public void CreditIsTakenPastTheBalanceOnlyAfterTheWarningAndAMovementIsUndone()
		{
			using var run = AppRun.Admin();
			run.Do("tap Lista Clienti");
			run.Do("tap Laura Verdi");
			run.Shows("answer Gestione Spesa/Credito Cliente", "5,00 €", "PREMI VINTI", "SPESE", "MOVIMENTI BUONO SPESA");
			run.Do("tap BUONO SPESA");
			// Amounts are typed as cents, so 1000 is 10,00 €. That is more than customer 3's 5,00
			// € credit.
			run.Do("type 1000 into Importo");
			run.Do("tap -");
			// Taking more than the balance first raises a warning. Annulla at that warning leaves
			// the credit at 5.
			run.Shows("tap Continua", "inferiore all'importo da scalare");
			run.Do("tap Annulla");
			lock (run.State) Assert.Equal(5m, Credit(run.State, "3"));
			run.Do("tap -");
			// The first Continua passes the warning and the second confirms, so the credit goes
			// from 5 to 5 − 10 = −5.
			run.Do("tap Continua");
			run.Do("tap Continua");
			run.Waits(s => Credit(s, "3") == -5m, "taking 10 euro");
			run.Sees("-5,00 €");
			run.Shows("tap MOVIMENTI BUONO SPESA", "Addebito manuale", "€ -10,00");
			// Reversing the "Addebito manuale" movement returns the 10 €, bringing the credit back
			// to 5.
			run.Do("tap Storna Causale: Addebito manuale");
			run.Shows("tap Storna", "5,00 €");
			lock (run.State) Assert.Equal(5m, Credit(run.State, "3"));
			// a customer without the card: the spend is kept, no points
			run.Do("tap REGISTRA SPESA");
			run.Do("type 6000 into ImportoEntry");
			run.Do("tap Registra");
			// A spend of 6000 cents (60 €) for customer 3 leaves the credit at 5,00 € and shows no
			// points message. The stored spend has 0 points.
			run.Shows("tap Continua", "5,00 €");
			Assert.DoesNotContain("disponibilità punti", run.Screen);
			lock (run.State) Assert.Equal(0, run.State.CustomerCards.Single(c => c.IdCliente == "3").Spese.Single(x => x.Importo == 60m).Punti);
		}

		[Fact]
		public void ASpendPaidPartlyInCashTopsUpTheCreditSpendsEarnCardPointsWithinTheAvailabilityAndAPrizeIsHandedOverOnce()
		{
			// the business may give 50 more points
			using var run = AppRun.Admin(s => s.PuntiDisponibili = 50);
			run.Do("tap Lista Clienti");
			run.Do("tap Mario Rossi");
			run.Do("answer Gestione Spesa/Credito Cliente");
			run.Do("tap CALCOLA SPESA");
			run.Do("type 1200 into Importo dovuto");
			// A due amount of 12,00 paid with 20 in cash gives 20 − 12 = 8,00 of change. That
			// change tops the 25,00 credit up to 33,00.
			run.Shows("tap 20", "Variazione: € 8,00", "Buono spesa residuo: € 33,00");
			run.Do("tap AGGIORNA BUONO SPESA");
			// The 12 € spend earns 12 points, so the availability falls from 50 to 38.
			run.Shows("tap Continua", "La tua attuale disponibilità punti è 38");
			// The card now shows 132 points, so it held 120 before the spend.
			run.Shows("tap Continua", "33,00 €", "Tessera: Aurora Card Punti: 132");
			lock (run.State)
			{
				Assert.Equal(33m, Credit(run.State, "1"));
				Assert.Contains(run.State.CustomerCards.Single(c => c.IdCliente == "1").Spese, x => x.Importo == 12m);
			}
			// a spend past the availability earns what is left of it
			run.Do("tap REGISTRA SPESA");
			run.Do("type 6000 into ImportoEntry");
			run.Do("tap Registra");
			// A 60 € spend would earn 60 points, but only the remaining 38 are credited. The
			// availability drops to 0 and the card goes from 132 to 132 + 38 = 170.
			run.Shows("tap Continua", "sarebbero 60 ma causa la tua disponibilità limitata sono stati accreditati solo 38 punti. La tua attuale disponibilità punti è 0");
			run.Shows("tap Continua", "Tessera: Aurora Card Punti: 170");
			run.Shows("tap MOVIMENTI TESSERA PUNTI", "row: Punti: 38 | Importo spesa: € 60,00");
			// The backend stores the card's points as text, hence the string comparison with
			// "170".
			lock (run.State) Assert.Equal("170", (string)run.State.Iscritti["1"]["tessera_fidelity"]["punti"]);
			run.Shows("tap PREMI VINTI", "Cornetto omaggio");
			run.Do("tap Cornetto omaggio");
			run.Do("tap Consegna");
			// Handing the prize over sets data_ritiro on the backend's premi entry at index 1.
			run.Waits(s => s.Iscritti["1"]["premi"][1]["data_ritiro"] != null, "handing the prize over");
			// a prize already handed over opens nothing
			run.Do("tap PREMI VINTI");
			// Once picked up, tapping the prize no longer opens the "Consegna Premio" step.
			Assert.DoesNotContain("Consegna Premio", run.Do("tap Cornetto omaggio"));
		}
	
		[Fact]
		public void AGiftCardIsActivatedForACustomerOnceAndAnActiveCardIsRefused()
		{
			using var run = AppRun.Admin();
			run.Do("tap menu");
			run.Shows("tap Attiva Gift Card", "1 - SELEZIONA IL CLIENTE");
			run.Do("tap Cliente");
			run.Shows("tap Laura Verdi", "Cliente | Laura Verdi");
			run.Do("tap Gift Card");
			// GC-0999 is already active in the backend, so confirming it must be refused.
			run.Do("scan GC-0999");
			// 2500 typed as cents is 25 €, the Valore asserted for the card that gets activated.
			run.Do("type 2500 into Importo");
			run.Do("tap INVIA");
			run.Shows("tap Conferma", "Questa Gift Card è già attiva");
			run.Do("tap Chiudi");
			run.Do("tap Gift Card");
			run.Shows("scan GC-1001", "Gift Card | GC-1001");
			run.Do("tap INVIA");
			run.Shows("tap Conferma", "Questa Gift Card è stata attivata correttamente!");
			// The activated card is bound to customer 3, the customer chosen in step 1.
			lock (run.State) Assert.Contains(run.State.GiftCards, g => g.Codice == "GC-1001" && g.Attiva && g.Valore == 25m && g.IdCliente == "3");
			// the form is emptied for the next card
			run.Shows("tap Chiudi", "Cliente | Seleziona");
		}
	
		[Fact]
		public void ReceivedContactsListTheFormsSentAndOpenTheirAnswersAlsoFromAPush()
		{
			using var run = AppRun.Admin();
			// Adds a second sent form "9" for the same form "2" and viewer "1". This gives "Lavora
			// con noi" rows for both customers.
			lock (run.State) run.State.FormsSent.Add(new Backend.FormSent { Id = "9", IdForm = "2", Viewer = "1", Valori = { ["41"] = "Mario Rossi", ["42"] = "mario@lavoro.example" } });
			run.Shows("tap Contatti Ricevuti", "row: Lavora con noi | Mario Rossi", "row: Lavora con noi | Laura Verdi", "row: Prenota una torta | Mario Rossi");
			run.Shows("tap Prenota una torta", "Forms.FormDetailPage", "Torta al cioccolato per 12 persone");
			// Opening a received contact records its id in FormsRead.
			lock (run.State) Assert.Contains("1", run.State.FormsRead);
			run.Do("back");
			// While the app is running, a "new_form_azienda" push only offers the detail in a
			// popup.
			run.Shows("push {\"type\":\"new_form_azienda\",\"id_form_iscritto\":\"s9\",\"title_it\":\"Nuovo contatto\",\"message_it\":\"Lavora con noi\"}", "Nuovo contatto", "Visualizza dettaglio");
			run.Do("tap Chiudi");
			// a push that launches the app opens the contact; one without its id is an error
			run.Relaunch("{\"type\":\"new_form_azienda\",\"id_form_iscritto\":\"s9\",\"title_it\":\"Nuovo contatto\",\"message_it\":\"Lavora con noi\"}");
			run.Sees("Forms.FormDetailPage", "mario@lavoro.example");
			run.Relaunch("{\"type\":\"new_form_azienda\",\"title_it\":\"Nuovo contatto\",\"message_it\":\"Lavora con noi\"}");
			run.Sees("errore nell'apertura di questa notifica");
		}

		[Fact]
		public void StaffListShowsTheAdminsWithTheirLastAccess()
		{
			using var run = AppRun.Admin();
			// Only staff are listed. An admin who is online shows "in linea", and the others show
			// their last access time.
			run.Shows("tap Lista Utenti", "AdminUsers.AdminListPage", "row: Giulia Bianchi | admin@example.com | Ultimo accesso: in linea", "row: Marco Gialli | marco.gialli@example.com | Ultimo accesso: 2024-05-09 19:30:00");
			Assert.DoesNotContain("Mario Rossi", run.Screen);
		}
	
		[Fact]
		public void AMessageFromTheCustomersAppIsSeenByTheAdminAndAnswered()
		{
			// A plain AppRun starts logged out, so this test signs in as the customer, writes from
			// that side, and logs out before the admin signs in.
			using var run = new AppRun();
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Menu("row: Chatta Con Noi");
			run.Do("tap Chatta Con Noi");
			// The welcome-back popup can cover the menu. When it appears, it is dismissed and the
			// menu row is reached again.
			if (run.Screen.Contains("Continua la navigazione")) // the welcome back popup may come first
			{
				run.Do("tap Continua la navigazione");
				run.Menu("row: Chatta Con Noi");
				run.Do("tap Chatta Con Noi");
			}
			run.Sees("Sì, fino alle 11!");
			run.Do("type Siete aperti domenica? into textView");
			run.Shows("tap sendButton", "Siete aperti domenica?");
			run.Menu("row: Logout");
			run.Do("tap Logout");
			// The first Logout tap is the menu row and the second confirms it. The Waits then
			// checks that the backend holds no session before the admin logs in.
			run.Do("tap Logout");
			run.Waits(s => s.Sessions.Count == 0, "ending the customer's session");
			run.LogIn("admin@example.com", "admin2024");
			run.Do("tap Continua la navigazione");
			run.MenuHeader("GIULIA BIANCHI");
			run.Do("tap Pannello di Gestione");
			// the push of the new message offers the chat
			run.Shows("push {\"type\":\"new_message_iscritto\",\"id_attivita\":\"1\",\"id_cliente\":\"1\",\"title_it\":\"Mario Rossi\",\"message_it\":\"Siete aperti domenica?\"}", "Apri");
			run.Shows("tap Apri", "BraviroChatPageWD", "Siete aperti domenica? | Mario Rossi");
			// an empty message is not sent
			run.Do("tap sendButton");
			run.Do("type Sì, dalle 8 alle 13 into textView");
			run.Shows("tap sendButton", "Sì, dalle 8 alle 13");
			run.Waits(s => s.Chats.Single(c => c.Tipo == "cliente" && c.Cliente == "1").Messaggi.Count(m => m.Recipient == "iscritto") == 2, "answering once");
			lock (run.State) Assert.Equal("Sì, dalle 8 alle 13", run.State.Chats.Single(c => c.Tipo == "cliente" && c.Cliente == "1").Messaggi.Last().Testo);
			run.Do("back");
			// The clients' chat list shows the last message under the customer's row.
			run.Shows("tap Chat Clienti", "row: Mario Rossi", "Sì, dalle 8 alle 13", "row: Laura Verdi");
		}

		[Fact]
		public void TheManageSheetAssignsClosesAndBansAChatAndTheAdminLinkOpensIt()
		{
			using var run = AppRun.Admin();
			// An admin chat link carries the business id and the customer id, and it opens that
			// customer's chat.
			run.Shows("link https://sampleapp.console.example/admin/chat/1/3", "BraviroChatPageWD", "Posso prenotare un tavolo per 4 stasera?");
			run.Shows("tap Gestisci", "Assegna Conversazione a un Utente", "Banna Cliente");
			run.Shows("answer Banna Cliente", "L'utenza non potrà inviare ulteriori messaggi");
			run.Do("tap Ok");
			// Reopening the chat after the ban marks it "(Bannato)", and its manage sheet then
			// offers "Abilita Cliente" in place of the ban.
			run.Shows("link https://sampleapp.console.example/admin/chat/1/3", "(Bannato)");
			run.Shows("tap Gestisci", "Abilita Cliente");
			run.Shows("answer Chiudi Conversazione", "Hai chiuso correttamente la conversazione");
			run.Do("tap Ok");
			run.Do("link https://sampleapp.console.example/admin/chat/1/3");
			run.Do("tap Gestisci");
			run.Shows("answer Assegna Conversazione a un Utente", "Marco Gialli");
			run.Shows("answer Marco Gialli", "Assegnazione Avvenuta");
			lock (run.State)
			{
				var chat = run.State.Chats.Single(c => c.Cliente == "3");
				// After ban, close and assign, the chat of customer 3 is assigned only to user
				// "5", and it is both closed and banned.
				Assert.Equal(new[] { "5" }, chat.Assegnati);
				Assert.True(chat.Chiusa && chat.Bannato);
			}
		}
	
		[Fact]
		public void AStaffChatIsAnsweredAndAColleagueIsInvitedFromItsInfo()
		{
			using var run = AppRun.Admin();
			run.Shows("tap Chat Interna", "row: Marco Gialli | Oggi apro io alle 7", "row: Sara Blu");
			run.Shows("tap Marco Gialli", "BraviroChatPageWD", "Oggi apro io alle 7 | Marco Gialli");
			run.Do("type Perfetto, grazie into textView");
			run.Shows("tap sendButton", "Perfetto, grazie");
			run.Shows("tap Info Chat", "Chat.BraviroDettaglioChat", "2 partecipanti");
			// Only colleagues not yet in the chat are offered for the invite; here it is the
			// single option "#1".
			run.Shows("tap Invita nella conversazione", "#1 - Sara Blu");
			run.Shows("answer #1 - Sara Blu", "Hai invitato correttamente l'utente selezionato");
			lock (run.State)
			{
				var chat = run.State.Chats.Single(c => c.Id == "3");
				// The invite adds user "6" to the two participants "2" and "5", and the reply is
				// the chat's last message.
				Assert.Equal(new[] { "2", "5", "6" }, chat.Partecipanti);
				Assert.Equal("Perfetto, grazie", chat.Messaggi.Last().Testo);
			}
			run.Do("tap OK");
			// a push about the chat while the panel is open offers it
			run.Do("back");
			// A "new_message_azienda" push for chat 3, arriving while the panel is open, offers
			// Apri, which reopens that chat.
			run.Shows("push {\"type\":\"new_message_azienda\",\"id_chat\":\"3\",\"id_attivita\":\"1\",\"titolo_chat\":\"Marco Gialli\",\"title_it\":\"Marco Gialli\",\"message_it\":\"Ci sei?\"}", "Ci sei?", "Apri");
			run.Shows("tap Apri", "BraviroChatPageWD", "Perfetto, grazie");
		}

		[Fact]
		public void ACommunityChatFromAPushAsksToAcceptTheContactAndADeclinedOneIsClosed()
		{
			// Adds community chat "20", requested by user "3" and involving user "1". Its Amicizia
			// value is asserted as "2" further down.
			using var run = new AppRun(s => s.Chats.Add(new Backend.ChatThread { Id = "20", Tipo = "community", Partecipanti = { "3", "1" }, RichiestaDa = "3" }));
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Do("screen");
			run.Shows("push {\"type\":\"new_message_community\",\"id_chat\":\"8\",\"titolo_chat\":\"Laura Verdi\",\"title_it\":\"Laura Verdi\",\"message_it\":\"Ciao Mario\"}", "Ciao Mario", "Apri");
			// A community chat not yet accepted shows Accetta and Rifiuta above its messages.
			// Accepting sets Amicizia of chat 8 to "1".
			run.Shows("tap Apri", "BraviroChatPageWD", "Ciao Mario, ci vediamo al bar?", "button: Accetta", "button: Rifiuta");
			run.Do("tap Accetta");
			run.Waits(s => s.Chats.Single(c => c.Id == "8").Amicizia == "1", "accepting the contact");
			run.Do("type Certo, alle 18 into textView");
			run.Shows("tap sendButton", "Certo, alle 18");
			run.Do("back");
			run.Do("push {\"type\":\"new_message_community\",\"id_chat\":\"20\",\"titolo_chat\":\"Laura Verdi\",\"title_it\":\"Laura Verdi\",\"message_it\":\"Ancora io\"}");
			run.Do("tap Apri");
			run.Shows("tap Rifiuta", "Sei sicuro di voler rifiutare");
			// cancelling keeps the request open
			run.Do("tap ANNULLA");
			lock (run.State) Assert.Equal("2", run.State.Chats.Single(c => c.Id == "20").Amicizia);
			run.Do("tap Rifiuta");
			run.Do("tap RIFIUTA");
			run.Waits(s => s.Chats.Single(c => c.Id == "20").Amicizia == "4", "declining the contact");
		}
	
		[Fact]
		public void TheBackOfficeRowsOpenTheirWebPagesAndTheLastRowLeavesThePanel()
		{
			using var run = AppRun.Admin();
			run.Do("tap menu");
			// Each back-office row opens its web page in a WebViewPage, with the business id 1 in
			// the query.
			run.Shows("tap Live Edit App", "Live Edit App (UtilityPages.WebViewPage)", "web: https://console.example/backoffice/live_edit_app?id=1");
			run.Do("tap menu");
			run.Shows("tap Nuovo Cliente", "web: https://console.example/backoffice/nuovo_cliente?id=1");
			run.Do("tap menu");
			run.Shows("tap Contenuti App", "web: https://console.example/backoffice/contenuti?id=1");
			run.Do("tap menu");
			// an "external" page opens in the browser
			run.Shows("tap Nuova Azienda", "» browser https://console.example/backoffice/nuova_azienda");
			run.Do("screen");
			run.MenuHeader("GIULIA BIANCHI");
			// The last row leaves the panel for the business's home. The menu then offers
			// "Pannello di Gestione" again and no longer shows the panel's rows.
			run.Shows("tap Torna a Bar Aurora", "Benvenuto al Bar Aurora");
			run.MenuHeader("GIULIA BIANCHI");
			run.Sees("row: Pannello di Gestione");
			Assert.DoesNotContain("row: Lista Utenti", run.Screen);
		}
	
		[Theory]
		[InlineData("1.23", "1.234", "12.34")] // each digit typed shifts the amount by a cent
		[InlineData(null, "7", "0.07")]
		[InlineData("0.00", "0", null)] // a zero amount clears the field
		[InlineData("1.23", "1.23a", "1.23")] // a letter keeps the amount
		public void AmountsAreTypedAsCents(string before, string typed, string shown)
		{
			// Given the previous and the typed text, ValidateCurrencyAmmountString returns the
			// amount to show, or null to clear the field. For example, "1.234" is read as 1234
			// cents, giving "12.34".
			Assert.Equal(shown, global::Prometheus.Prometheus.ValidateCurrencyAmmountString(before, typed));
		}

		[Fact]
		public void APrizeIsToHandOverUntilItsPickUpDateAndOnlyAZeroFlagIsNotReversed()
		{
			// Ritira is true only for a PREMIO_WIN movement whose pick-up date is still the zero
			// date. A set date or another causale makes it false.
			var prize = new global::Prometheus.Core.Entities.Movimento { causale = "PREMIO_WIN", variazione_testo = "Cornetto omaggio", data_ritiro = "0000-00-00 00:00:00", stornato = "0" };
			Assert.True(prize.Ritira);
			prize.data_ritiro = "2024-05-12 10:00:00";
			Assert.False(prize.Ritira);
			Assert.False(new global::Prometheus.Core.Entities.Movimento { causale = "CARICO", variazione_testo = "5 €", data_ritiro = "0000-00-00 00:00:00" }.Ritira);
			// Stornato is false when the flag is "0" and true for a new Movimento with no flag
			// set.
			Assert.False(prize.Stornato);
			Assert.True(new global::Prometheus.Core.Entities.Movimento().Stornato);
		}
	}
}
