using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The jobs of the user's account, each run through the host's commands as a user would.</summary>
	public class AccountJobTests
	{
		[Fact]
		public void LoginRefusesEmptyAndWrongCredentialsOnThePageThenTheCustomerReachesTheHomeWithTheirMenu()
		{
			// The using makes Dispose quit the host, stop the backend and delete the data folder
			// even when an assertion throws.
			using var run = new AppRun();
			// Menu taps menu or Account up to four times until the Login row shows; the login is
			// typed by hand here, not through LogIn, so the failures can be checked on the page.
			run.Menu("row: Login");
			run.Do("tap Login");
			// a guest's empty login is wrong credentials, not an expired session
			run.Shows("tap LOGIN", "Email o password non corretti");
			run.Shows("tap OK", "(Activity.LoginPage)");
			run.Do("type mario.rossi@example.com into Indirizzo e-mail");
			run.Do("type sbagliata into Password");
			run.Shows("tap LOGIN", "Email o password non corretti");
			// After the alert is dismissed the page keeps the typed email, so the retry below only
			// changes the password.
			run.Shows("tap OK", "(Activity.LoginPage)", "mario.rossi@example.com");
			// the sign-in stand-in answers "not signed in": the page stays
			run.Shows("tap LOGIN CON FACEBOOK", "(Activity.LoginPage)");
			// Called reads State.Calls under the lock: the social sign-in never reached the
			// backend.
			Assert.False(run.Called("api_app_social_login.php"));
			run.Do("type mario2024 into Password");
			run.Shows("tap LOGIN", "Benvenuto al Bar Aurora");
			run.Menu("row: Logout");
			// Logged in, the Account group shows Logout where Login was, and the header carries
			// the customer's name in capitals.
			run.Sees("MARIO ROSSI", "row: Profilo");
		}

		[Fact]
		public void RegistrationChecksTheFormRefusesATakenEmailAndLogsInOnceTheMailedCodeIsValid()
		{
			// The seed runs before launch, so the app starts with reg_confirm on, and registration
			// ends on the code check instead of the home page.
			using var run = new AppRun(s => s.Configuration["reg_confirm"] = true);
			run.Menu("row: Login");
			run.Do("tap Login");
			run.Shows("tap REGISTRATI!", "(User.RegistrationPage)", "Aurora S.r.l.");
			run.Shows("tap REGISTRATI", "Compilare tutti i campi obbligatori");
			run.Do("tap OK");
			// The first email is one the seed already holds, so once the password mismatch is
			// fixed the backend answers that the email is taken.
			foreach (var (text, field) in new[] { ("Luca", "Nome"), ("Verdi", "Cognome"), ("mario.rossi@example.com", "Indirizzo e-mail"), ("pw123", "Password"), ("pw123", "Conferma password") })
				run.Do("type " + text + " into " + field);
			run.Do("toggle Dichiaro");
			run.Do("type pw124 into Conferma password");
			// The mismatch text comes from the app's own Italian string table, so the assertion
			// follows whatever the app shows.
			run.Shows("tap REGISTRATI", global::Prometheus.FirstTheme.Resources.Strings.Get("PasswordMismatchError", "it"));
			run.Do("tap OK");
			run.Do("type pw123 into Conferma password");
			run.Shows("tap REGISTRATI", "Email già registrata");
			run.Do("tap OK");
			run.Do("type luca@example.com into Indirizzo e-mail");
			run.Shows("tap REGISTRATI", "Valida registrazione", "luca@example.com");
			string code;
			// The backend serves the app on its own threads and changes State, so reads take the
			// lock; the stored code stands in for the mailed one.
			lock (run.State)
			{
				Assert.Contains(run.State.Users, u => u.Email == "luca@example.com" && u.Nome == "Luca");
				code = run.State.RegistrationCodes["luca@example.com"];
			}
			run.Do("type 000000 into CodeEntry");
			run.Shows("tap Invia", "Codice non valido");
			run.Do("tap OK");
			// With the code the backend stored, confirmation passes: the pending code is dropped
			// and a session opens for the new user, which Waits polls for.
			run.Do("type " + code + " into CodeEntry");
			run.Shows("tap Invia", "Registrazione effettuata con successo");
			run.Waits(s => s.RegistrationCodes.Count == 0 && s.Sessions.ContainsValue(s.Users.Single(u => u.Email == "luca@example.com").Id), "the confirmed user's session");
			// the required account fields, sent: the form and its loader go
			run.Shows("tap OK", "Completa la registrazione");
			run.Shows("tap INVIA", "Compilare tutti i campi obbligatori");
			run.Do("tap OK");
			run.Do("type 3339876543 into telefono");
			run.Do("tap INVIA");
			run.Shows("tap Conferma", "Benvenuto al Bar Aurora");
			Assert.DoesNotContain("loading:", run.Screen);
			// Fields["11"] holds what was typed into telefono, saved by the missing-fields form.
			lock (run.State) Assert.Equal("3339876543", run.State.Users.Single(u => u.Email == "luca@example.com").Fields["11"]);
		}

		[Fact]
		public void ResetPasswordMailsANewOneToAKnownAddressOnly()
		{
			using var run = new AppRun();
			run.Menu("row: Login");
			run.Do("tap Login");
			run.Shows("tap Recupera Password", "(User.ResetPasswordPage)");
			run.Shows("tap RIPRISTINA PASSWORD", "Compilare tutti i campi obbligatori");
			run.Do("tap Chiudi");
			run.Do("type nessuno@example.com into Email");
			run.Do("tap RIPRISTINA PASSWORD");
			// Do already returned the new screen, so Sees checks it without another command.
			run.Sees("Email non registrata");
			run.Do("tap Chiudi");
			run.Do("type mario.rossi@example.com into Email");
			run.Do("tap RIPRISTINA PASSWORD");
			run.Sees("nuova password");
			lock (run.State)
			{
				// Only the known address is listed in PasswordResets, not the unknown one tried
				// before, and the seed password has been replaced.
				Assert.Equal(new[] { "mario.rossi@example.com" }, run.State.PasswordResets);
				Assert.NotEqual("mario2024", run.State.Users.Single(u => u.Email == "mario.rossi@example.com").Password);
			}
		}
			/// <summary>Logs the customer in and opens Account → Profilo.</summary>
		static AppRun Profile(System.Action<Backend.BackendState> seed = null)
		{
			// The seed passes through to AppRun; the caller owns the returned run and disposes it,
			// usually through using.
			var run = new AppRun(seed);
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Menu("row: Profilo");
			// The profile page is reached only after the login, and it shows the logged-in email.
			run.Shows("tap Profilo", "(User.NewAccountDetailPage)", "mario.rossi@example.com");
			return run;
		}

		[Fact]
		public void AccountAreaUnlocksWithThePasswordThenChangesItAndSavesTheProfileFields()
		{
			using var run = Profile();
			// The seed's profile values show before the account area is unlocked.
			run.Sees("label: 3331234567", "label: Caffetteria");
			run.Do("tap MODIFICA ACCOUNT");
			run.Do("type sbagliata into Password");
			run.Shows("tap Conferma", "Password errata");
			run.Do("tap OK");
			run.Do("type mario2024 into Password");
			// Only the right password unlocks the page, bringing PasswordEditButton and the
			// MODIFICA PROFILO action.
			run.Shows("tap Conferma", "button: PasswordEditButton", "MODIFICA PROFILO");
			run.Do("tap PasswordEditButton");
			run.Do("type nuova1 into Nuova password");
			run.Do("type nuova2 into Conferma nuova password");
			run.Shows("tap Salva", "Le password che hai inserito non corrispondono");
			run.Do("tap OK");
			run.Do("tap PasswordEditButton");
			run.Do("type nuova1 into Nuova password");
			run.Do("type nuova1 into Conferma nuova password");
			run.Do("tap Salva");
			// Users[0] is the seed's first user, the one logged in here; Waits polls because the
			// save runs in the background.
			run.Waits(s => s.Users[0].Password == "nuova1", "the password change");
			// the page locks again: editing asks for the new password
			run.Do("tap MODIFICA ACCOUNT");
			run.Do("type nuova1 into Password");
			run.Do("tap Conferma");
			// The missing-fields page shows each picker with its current value, here preferenza
			// set to Caffetteria.
			run.Shows("tap MODIFICA PROFILO", "(User.MissingFieldsPage)", "preferenza | Caffetteria");
			run.Do("type 3339999999 into telefono");
			// A picker opens a list: tap the field, tap the choice, then back returns to the form.
			run.Do("tap preferenza");
			run.Do("tap Pasticceria");
			run.Do("back");
			run.Do("tap INVIA");
			run.Do("tap Conferma");
			// Fields "11" and "13" take what telefono and preferenza were set to above.
			run.Waits(s => s.Users[0].Fields["11"] == "3339999999" && s.Users[0].Fields["13"] == "Pasticceria", "the profile fields saved");
		}

		[Fact]
		public void AccountTabsListCardCreditPrizesGiftCardsAndBadgeAndCreditGoesToAnotherCustomer()
		{
			using var run = Profile();
			// Credit reads an iscritto's valore_credito by id with the invariant culture, and
			// gives 0 when the id is absent.
			double Credit(string id) { lock (run.State) return run.State.Iscritti.TryGetValue(id, out var m) ? double.Parse((string)m["valore_credito"], System.Globalization.CultureInfo.InvariantCulture) : 0; }
			// Laura's credit is read before the transfer, so the final check is relative to the
			// seed.
			var laura = Credit("3");
			run.Shows("tap TESSERA PUNTI", "120 punti", "Note: Colazioni di aprile", "Note: Aperitivo");
			run.Shows("tap CREDITI", "label: 40,00", "Credito di benvenuto", "Note: Pranzo");
			run.Shows("tap PREMI VINTI", "Note: Caffè omaggio", "Note: Cornetto omaggio");
			run.Shows("tap GIFT CARD", "Note: Buon compleanno", "Note: Grazie");
			run.Shows("tap LAVORO", "7,50 €", "Turno mattina");
			run.Shows("tap BUONO SPESA", "25,00 €", "Note: Ricarica in cassa", "Note: Cappuccino e cornetto");
			run.Do("tap TRASFERISCI TRAMITE QRCODE");
			run.Do("tap Prosegui");
			// A scanned code the backend does not know is refused; the customer code page shows
			// Mario's as C00001, and C00003 below finds Laura.
			run.Shows("scan C00099", "Cliente non trovato");
			run.Do("tap Chiudi");
			run.Do("tap TRASFERISCI TRAMITE QRCODE");
			run.Do("tap Prosegui");
			run.Shows("scan C00003", "Laura Verdi");
			run.Do("tap Continua");
			run.Do("type 3000 into ImportoEntry");
			// 3000 is refused as above the 25,00 € buono; after DelButton2, 1000 moves 10, as the
			// checks below show: Mario goes from 25 to 15 and Laura gains 10.
			run.Shows("tap NextStepButton", "superiore al valore del tuo Buono Spesa");
			run.Do("tap Chiudi");
			run.Do("tap DelButton2");
			run.Do("type 1000 into ImportoEntry");
			run.Do("type Buon caffe into NoteEntry");
			run.Do("tap NextStepButton");
			run.Shows("tap Si, confermo", "Buono spesa trasferito correttamente");
			run.Shows("tap Chiudi", "15,00 €", "Addebito a Laura Verdi");
			Assert.Equal(15, Credit("1"));
			Assert.Equal(laura + 10, Credit("3"));
		}

		[Fact]
		public void ProfilePictureFromTheGalleryThenTheAccountIsDeleted()
		{
			// A small file under a unique temp name, so parallel runs do not share it; it is
			// deleted at the end.
			var photo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "avatar-" + System.Guid.NewGuid().ToString("N") + ".jpg");
			System.IO.File.WriteAllBytes(photo, new byte[] { 0xff, 0xd8, 0xff, 0xe0, 1, 2, 3 });
			using var run = Profile();
			run.Do("tap ProfilePic");
			run.Do("answer Modifica");
			run.Do("answer Seleziona una foto dal rullino");
			run.Do("pick " + photo);
			run.Do("tap Invia");
			// After confirming, the profile shows the picture as a link under /public/profili by
			// the picked file's name.
			run.Shows("tap Si", "link: /public/profili/" + System.IO.Path.GetFileName(photo));
			lock (run.State) Assert.Equal(System.IO.Path.GetFileName(photo), run.State.ProfilePictures["1"]);
			run.Do("tap CANCELLA IL MIO ACCOUNT");
			// Annulla leaves the account and the page as they were.
			run.Shows("tap Annulla", "(User.NewAccountDetailPage)");
			run.Do("tap CANCELLA IL MIO ACCOUNT");
			run.Shows("tap Cancella", "Il tuo account è stato cancellato");
			run.Do("tap Chiudi");
			// Deleted, the user is gone from the backend and the menu offers Login again as to a
			// guest.
			lock (run.State) Assert.DoesNotContain(run.State.Users, u => u.Email == "mario.rossi@example.com");
			run.Menu("row: Login");
			System.IO.File.Delete(photo);
		}
		[Fact]
		public void CoHostingAsksAUserWithoutPropertiesForTheAddressByTheirPositionThenListsAndSavesANewProperty()
		{
			// the co-host service on; Laura has no property and no address yet (the community's invitation, a prompt of its own, is off)
			using var run = new AppRun(s => { s.Configuration["quatarel"] = "1"; s.Users.Single(u => u.Id == "3").Fields.Remove("14"); s.CommunityAvvisa.Clear(); });
			// The phone's position is set before the login, so LocationButton on the
			// missing-fields page can use it.
			run.Do("locate 41.9012,12.4991");
			run.LogIn("laura.verdi@example.com", "laura2024");
			run.Sees("(User.MissingFieldsPage)", "row: Indirizzo", "row: LocationButton");
			run.Do("tap LocationButton");
			run.Do("tap INVIA");
			run.Do("tap Conferma");
			// The address is not typed: it comes back from the backend's geocoding call on the
			// position.
			run.Waits(s => s.Users.Single(u => u.Id == "3").Fields.GetValueOrDefault("14") == "Via Roma 1, 00100 Roma" && s.Calls.Contains("api_geocoding.php:get_address"), "the address from the position");
			// the next start asks a user without properties for their first one
			run.Relaunch();
			run.Sees("Inserisci Immobile (User.NuovoImmobile)");
			run.Do("back");
			run.Menu("row: Profilo");
			run.Do("tap Profilo");
			run.Shows("tap IMMOBILI", "button: NUOVO IMMOBILE");
			run.Do("tap NUOVO IMMOBILE");
			run.Do("type Via Ostiense 8 into Indirizzo");
			run.Do("tap Provincia | ›");
			run.Do("tap Roma");
			// The Comune row shows once a province is chosen.
			run.Shows("back", "Comune | ›");
			run.Do("tap Comune | ›");
			run.Do("tap Fiumicino");
			run.Do("back");
			run.Do("tap CAP | ›");
			run.Do("tap 00054");
			run.Do("back");
			run.Do("type 2 into Numero camere");
			run.Do("type 1 into Numero bagni");
			// Without a Booking or Airbnb link the property is refused.
			run.Shows("tap SALVA", "Specifica almeno un link di Booking o di Airbnb");
			run.Do("tap CHIUDI");
			run.Do("type Airbnb into Sito 1 (Booking, Airbnb)");
			run.Do("type https://airbnb.example/rooms/8 into Link 1");
			run.Shows("tap SALVA", "Immobile inserito con successo");
			run.Shows("tap Chiudi", "Via Ostiense 8, 00054 Fiumicino (RM)", "Link 1: Airbnb");
			// The property is stored under Laura's id with the chosen CAP and link.
			lock (run.State) Assert.Contains(run.State.Immobili, i => i.IdUtente == "3" && i.IdCap == "00054" && i.Link1 == "https://airbnb.example/rooms/8");
		}

			[Fact]
		public void SettingsReadTheNotificationPreferencesAndSaveTheSwitchesChanged()
		{
			using var run = Profile();
			// The settings page lists each notification category as a switch row.
			run.Shows("tap IMPOSTAZIONI", "row: Caffetteria", "row: Pasticceria", "row: Aperitivi");
			run.Do("toggle Pasticceria");
			run.Shows("tap SALVA", "Operazione Completata con Successo");
			lock (run.State)
			{
				// Switching Pasticceria off changed categoria_2 only, while categoria_1 stayed on.
				Assert.False(run.State.Settings["1"]["categoria_2"]);
				Assert.True(run.State.Settings["1"]["categoria_1"]);
			}
			// read back: the switch stays off
			run.Do("tap Chiudi");
			run.Do("tap DATI PROFILO");
			run.Do("tap IMPOSTAZIONI");
			run.Do("toggle Pasticceria");
			run.Do("tap SALVA");
			// A second toggle turns it back on, which shows that the page read the saved off state
			// when it reopened.
			lock (run.State) Assert.True(run.State.Settings["1"]["categoria_2"]);
		}

		[Fact]
		public void CustomerCodeShowsTheCustomersCodeAndItsQrOnlyToACustomer()
		{
			// The seed turns gestione_credito on before the app starts.
			using var run = new AppRun(s => s.Configuration["gestione_credito"] = true);
			run.Do("tap menu");
			run.Do("tap Account");
			// A guest's Account group has no Scan me row.
			Assert.DoesNotContain("Scan me", run.Screen);
			run.LogIn("mario.rossi@example.com", "mario2024");
			// from the menu's row, or from the welcome back offer a customer with a card may get meanwhile
			for (var i = 0; i < 8 && !run.Screen.Contains("(User.CustomerCodePage)"); i++)
				run.Do(run.Screen.Contains("Bentornato Mario") ? "tap Scan Me" : run.Screen.Contains("row: Scan me") ? "tap Scan me"
					: run.Screen.Contains("(Navigation.MenuPage)") ? "tap Account" : "tap menu");
			// The loop above takes up to eight steps, each chosen from the current screen; the
			// page shows Mario's code as text and as a QR.
			run.Sees("(User.CustomerCodePage)", "qr: C00001", "il tuo codice:", "label: 1");
		}
			[Fact]
		public void FormBuildsEachFieldKindRefusesAnEmptyRequiredOneAndSendsItsFileAndComputedTotal()
		{
			var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "preventivo-" + System.Guid.NewGuid().ToString("N") + ".pdf");
			System.IO.File.WriteAllText(file, "preventivo");
			// the total field (30650) is computed under this white label; two forms of 16 fields, which may be saved as drafts
			static System.Text.Json.Nodes.JsonNode Long(string id, string testo) => System.Text.Json.Nodes.JsonNode.Parse("{\"id\":\"" + id + "\",\"titolo\":\"Ordine " + id + "\",\"testo\":\"" + testo + "\",\"campi\":["
				+ string.Join(",", Enumerable.Range(1, 16).Select(i => "{\"id\":\"" + id + i.ToString("00") + "\",\"campo\":\"voce" + i + "\",\"tipo\":\"text\",\"obbligatorio\":\"0\"}")) + "]}");
			// Under GARDARO the seed's total field is computed; forms 8 and 9 have sixteen text
			// fields whose ids join the form id and a two-digit index, so field 1 of form 8 is
			// "801".
			using var run = new AppRun(s => { s.Configuration["whitelabel"] = "GARDARO"; s.Forms.Add(Long("8", "Ordina per il tuo locale.")); s.Forms.Add(Long("9", "")); });
			run.LogIn("mario.rossi@example.com", "mario2024");
			// A link command opens the URL as a deep link, and the form's intro page shows its
			// title and text before APRI.
			run.Shows("link https://sampleapp.console.example/form/3", "Preventivo rinfresco", "lo calcoliamo mentre scrivi");
			run.Shows("tap APRI", "(User.MissingFieldsPage)", "row: referente *", "row: richieste", "menu * | ›", "extra | ›",
				"Seleziona una data...", "allegato | Allega un file...", "row: ospiti *", "row: totale", "LEGGI");
			// The required fields are still empty, so sending is refused.
			run.Shows("tap INVIA", "Compilare tutti i campi obbligatori");
			run.Do("tap OK");
			run.Do("type Mario into referente");
			run.Do("tap menu *");
			run.Do("tap Buffet");
			run.Shows("back", "menu * | Buffet");
			run.Do("tap extra | ›");
			run.Do("tap Torta");
			run.Shows("back", "extra | Torta");
			run.Do("type 40 into ospiti");
			// Typing the guest count asks the backend for the total; Waits polls for that call.
			run.Waits(s => s.Calls.Contains("api_user_fields_v2.php:calcola_totale"), "the total asked for");
			run.Do("tap attach.png");
			// The answer command picks an option of the action sheet the attach button opens.
			run.Do("answer Seleziona un file generico...");
			run.Shows("pick " + file, "allegato | " + System.IO.Path.GetFileName(file));
			run.Do("toggle Dichiaro");
			run.Do("tap INVIA");
			run.Shows("tap Conferma", "La tua richiesta è stata inviata");
			// The total arrives with the sent values as the backend computed it, written with a
			// dot decimal.
			run.Waits(s => s.FormsSent.Any(f => f.IdForm == "3" && f.Valori["51"] == "Mario" && f.Valori["53"] == "Buffet" && f.Valori["30650"] == "500.00"), "the form sent with its total");
			run.Waits(s => s.FormFiles.Values.Any(v => v.Contains(System.IO.Path.GetFileName(file))), "the file sent");
			System.IO.File.Delete(file);

			// a draft is saved by name, the same name on another form is a draft of its own, and the list reopens it
			run.Do("tap CHIUDI");
			run.Shows("link https://sampleapp.console.example/form/8", "Ordina per il tuo locale.");
			// Saves voce1 as a draft named Bozza; the same name is used on forms 8 and 9.
			void Save(string value)
			{
				run.Do("type " + value + " into voce1");
				run.Do("tap Salva");
				run.Shows("answer Bozza", "I dati sono stati salvati correttamente");
				run.Do("tap CHIUDI");
			}
			run.Do("tap APRI");
			Save("Cento cornetti");
			run.Do("link https://sampleapp.console.example/form/9");
			Save("Torta nuziale");
			run.Do("link https://sampleapp.console.example/form/8");
			run.Do("tap APRI");
			// Form 8's list links only its own Bozza, not form 9's.
			run.Shows("tap List", "link: Bozza");
			run.Do("tap Bozza");
			// back on the form's text, a new form starts empty
			run.Shows("back", "Ordina per il tuo locale.");
			// Accepts the declaration, sends the form, and closes the success message.
			void Send()
			{
				run.Do("toggle Dichiaro");
				run.Do("tap INVIA");
				run.Shows("tap Conferma", "La tua richiesta è stata inviata");
				run.Do("tap CHIUDI");
			}
			run.Do("tap APRI");
			Send();
			// A form opened from APRI starts empty: the draft's value does not carry over into
			// field 801.
			run.Waits(s => s.FormsSent.Any(f => f.IdForm == "8" && string.IsNullOrEmpty(f.Valori["801"])), "the new form sent empty");
			run.Do("link https://sampleapp.console.example/form/8");
			run.Do("tap APRI");
			run.Do("tap List");
			run.Do("tap Bozza");
			Send();
			// The draft reopened from the list is sent with its saved value.
			run.Waits(s => s.FormsSent.Any(f => f.IdForm == "8" && f.Valori["801"] == "Cento cornetti"), "the draft sent");
		}
			[Fact]
		public void MovementReasonsPutTheGiftCouponBeforeThePlainTransferAndCreditReadsEitherDecimalMark()
		{
			// Loads the app's texts with no host process, since the entities here are checked
			// directly.
			Boot.Host();
			string S(string key) => global::Prometheus.Resources.Strings.Get(key);
			// With a gift code the coupon reason comes before the transfer reason; with the code
			// cleared, the reason is "addebito a" and the name.
			var coupon = new global::Prometheus.Core.Entities.Movimento { causale = "SCARICO_USER", id_transfer = "0", gift_code = "GIFT1", name_modified = "Laura" };
			Assert.Equal(S("causale_coupon"), coupon.CausaleParsed);
			coupon.gift_code = "";
			Assert.Equal(S("causale_addebito_a") + " Laura", coupon.CausaleParsed);
			Assert.Equal(S("causale_addebito_da") + " Laura", new global::Prometheus.Core.Entities.Movimento { causale = "CARICO_USER", name_modified = "Laura" }.CausaleParsed);
			Assert.Equal("Credito di benvenuto", new global::Prometheus.Core.Entities.Movimento { causale = "CREDITO_INIZIALE" }.CausaleParsed);
			// A causale not handled falls back to the plain causale_ text.
			Assert.Equal(S("causale_"), new global::Prometheus.Core.Entities.Movimento { causale = "ALTRO" }.CausaleParsed);

			// ActualCredit reads either decimal mark and trims spaces: "12,50" gives 12.5 and "
			// 7.25 " gives 7.25, while unparsable text or null gives 0.
			var iscritto = new global::Prometheus.Core.Entities.IscrittoCorso { valore_credito = "12,50" };
			Assert.Equal(12.5, iscritto.ActualCredit);
			iscritto.valore_credito = " 7.25 ";
			Assert.Equal(7.25, iscritto.ActualCredit);
			iscritto.valore_credito = "n/d";
			Assert.Equal(0, iscritto.ActualCredit);
			iscritto.valore_credito = null;
			Assert.Equal(0, iscritto.ActualCredit);
		}
	}
}
