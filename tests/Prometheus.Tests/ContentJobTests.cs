/*
 * Drives content features end to end through an AppRun: each test sends text commands (links,
 * pushes, taps, typing, scans) and checks the texts that the resulting screen must contain. It
 * then reads the backend's recorded State to confirm what the app sent. Every read or write of
 * run.State happens under a lock on it. Relaunch starts the app again, optionally with a push
 * payload in JSON, so a test can change the backend's data first or open a page the way a
 * notification would. The Waits calls are used where the backend's record is checked through a
 * condition rather than read straight away.
 */
using System.Linq;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The jobs of the business's content (showcase parts, check-in, announcements, surveys, forms, galleries, web pages, CMS pages, records, business cards), each run through the host's commands as a user would.</summary>
	public class ContentJobTests
	{
		[Fact]
		public void ShowcasePhonePartDialsTheBusinessAndWarnsWithoutANumber()
		{
			using var run = new AppRun();
			run.Shows("link https://sampleapp.console.example/phone/", "» dial 06 1234567");
			// the business loses its number: the next launch loads the profile without it
			lock (run.State) run.State.Activity["attivita_dati_societa"]["telefono"] = "";
			run.Relaunch();
			run.Shows("link https://sampleapp.console.example/phone/", "nessun numero di telefono valido");
			// With the number emptied, the warning takes the place of the dial action, so no dial
			// line may remain on the screen.
			Assert.DoesNotContain("» dial", run.Screen);
		}

		[Fact]
		public void BeachCheckInFromTheMenuAsksForTheTermsThenChecksTheCodeIn()
		{
			using var run = new AppRun();
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Menu("row: Check-In Spiaggia");
			run.Shows("tap Check-In Spiaggia", "Esegui il Checkin");
			run.Shows("tap INVIA", "Devi inserire un codice per proseguire.");
			run.Do("tap CHIUDI");
			run.Do("type OMB99 into Inserisci il codice di checkin");
			run.Shows("tap INVIA", "Accetto il regolamento dello stabilimento");
			// The terms come before the code is checked, so an invalid code is reported only after
			// they are accepted.
			run.Shows("tap Accetta", "Codice di check-in non valido");
			run.Do("tap OK");
			// Lower-case omb12 is accepted, so the code is compared without regard to case.
			run.Do("type omb12 into Inserisci il codice di checkin");
			run.Shows("tap INVIA", "Check in effettuato con successo");
			run.Shows("tap OK", "Ombrellone 12");
			// The check-in is stored under a key joined with '|', and its object text matches what
			// the screen showed.
			lock (run.State) Assert.Equal("Ombrellone 12", run.State.Checkins["1|ombrellone"].Oggetto);
		}

		[Fact]
		public void CheckInTermsDeclinedSendNothingMoreAndAGuestIsAskedToLogIn()
		{
			using var run = new AppRun();
			run.Shows("link https://sampleapp.console.example/checkinpage/", "Devi essere loggato");
			run.Do("tap Annulla");
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Shows("link https://sampleapp.console.example/checkinpage/", "Esegui il Checkin");
			run.Do("type R101 into Inserisci il codice di checkin");
			run.Shows("tap INVIA", "Accetto il regolamento");
			// Refusing the terms stops the flow, so no check-in may be recorded at all.
			run.Shows("tap Rifiuta", "Devi accettare le condizioni");
			lock (run.State) Assert.Empty(run.State.Checkins);
		}

		[Fact]
		public void AnnouncementOpensFromItsPushWithItsDocumentAndAnotherUsersOneIsRefused()
		{
			using var run = new AppRun();
			// The payload's type comunicazione and comunicazione_id 1 make the launch open
			// announcement 1 directly.
			run.Relaunch("{\"type\":\"comunicazione\",\"comunicazione_id\":\"1\",\"title_it\":\"Ferie\",\"message_it\":\"Chiusura estiva\"}");
			run.Sees("Chiusura per ferie", "Il bar resterà chiuso dal 10 al 20 agosto.", "button: Orari estivi");
			run.Shows("tap Orari estivi", "» open https://baraurora.console.example/doc/orari_estivi.pdf");
			// announcement 2 is addressed to Mario only
			run.Shows("link https://sampleapp.console.example/comunicazioni/2", "Si è verificato un errore sconosciuto");
			run.Do("tap CHIUDI");
			// A push received while the app is running offers a prompt to open the announcement
			// rather than opening it.
			run.Shows("push {\"type\":\"comunicazione\",\"comunicazione_id\":\"2\",\"title_it\":\"Tavolo\",\"message_it\":\"Il tuo tavolo\"}", "Vai alla comunicazione");
			lock (run.State)
			{
				// Read records are matched on their last '|' segment: announcement 1 was opened
				// and recorded, while 2 was refused and pushed but never opened.
				Assert.Contains(run.State.ComunicazioniLette, r => r.EndsWith("|1"));
				Assert.DoesNotContain(run.State.ComunicazioniLette, r => r.EndsWith("|2"));
			}
		}

		[Fact]
		public void SurveyAsksAGuestToLogInThenCountsTheAnswersInItsResults()
		{
			using var run = new AppRun();
			run.Do("screen");
			run.Shows("link https://sampleapp.console.example/sondaggio/1", "Il nostro nuovo menu", "RISPONDI AL SONDAGGIO");
			run.Shows("tap RISPONDI AL SONDAGGIO", "Indirizzo e-mail");
			run.Do("type mario.rossi@example.com into Indirizzo e-mail");
			run.Do("type mario2024 into Password");
			// Logging in from the survey's prompt leads straight to the first question.
			run.Shows("tap LOGIN", "Cosa prendi a colazione?", "row: Caffè espresso");
			run.Shows("tap SUCCESSIVA", "Seleziona una risposta prima di proseguire");
			run.Do("tap CHIUDI");
			// Choosing Altro takes free text, which is typed into the field named after the
			// question.
			run.Do("tap Altro");
			run.Do("type Cioccolata calda into Cosa prendi a colazione?");
			run.Shows("tap SUCCESSIVA", "Proveresti un cornetto vegano?");
			run.Do("tap Sì");
			run.Shows("tap SUCCESSIVA", "Hai completato il sondaggio");
			run.Do("tap CHIUDI");
			// The results count the free answer under Altro and show the unchosen No with zero.
			run.Shows("tap VEDI I RISULTATI", "Cosa prendi a colazione? (1 Risposta)", "Altro (1)", "Sì (1)", "No (0)");
			lock (run.State)
			{
				// The free text is stored against question 11, in Libera rather than as a chosen
				// answer.
				Assert.Equal("Cioccolata calda", run.State.SurveyAnswers.Single(a => a.IdDomanda == "11").Libera);
				Assert.True(run.State.SurveysCompleted.ContainsKey("1|1"));
			}
			// A push of type push_sondaggio with sondaggio_id 2 opens the second survey on launch.
			run.Relaunch("{\"type\":\"push_sondaggio\",\"sondaggio_id\":\"2\",\"title_it\":\"Sondaggio\",\"message_it\":\"Musica dal vivo\"}");
			run.Sees("Quale sera preferisci per l'aperitivo con musica?");
		}

		[Fact]
		public void SurveyGoingBackReplacesTheAnswerAndACompletedSurveyIsNotAnsweredAgain()
		{
			using var run = new AppRun();
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Do("link https://sampleapp.console.example/sondaggio/1");
			run.Do("tap RISPONDI AL SONDAGGIO");
			run.Do("tap Cappuccino e cornetto");
			run.Shows("tap SUCCESSIVA", "Proveresti un cornetto vegano?");
			run.Shows("tap PRECEDENTE", "Cosa prendi a colazione?");
			run.Do("tap Caffè espresso");
			run.Do("tap SUCCESSIVA");
			run.Do("tap No");
			run.Do("tap SUCCESSIVA");
			run.Do("tap CHIUDI");
			// Exactly two answers remain, 112 and 122; the earlier Cappuccino e cornetto answer to
			// the first question was replaced when going back, not added to.
			lock (run.State) Assert.Equal(new[] { "112", "122" }, run.State.SurveyAnswers.Select(a => a.IdRisposta));
			// a later visit shows the survey as completed, without the answer button
			run.Shows("link https://sampleapp.console.example/sondaggio/1", "Il nostro nuovo menu");
			Assert.DoesNotContain("RISPONDI AL SONDAGGIO", run.Screen);
		}

		[Fact]
		public void FormOpensFromItsLinkIsFilledAndSentThenMailedToTheBusiness()
		{
			using var run = new AppRun();
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Shows("link https://sampleapp.console.example/form/1", "Ordina la tua torta per compleanni e feste");
			run.Shows("tap APRI", "Telefono", "INVIA");
			run.Shows("tap INVIA", "Compilare tutti i campi obbligatori");
			run.Do("tap OK");
			run.Do("type Mario into Nome");
			run.Do("type 3331234567 into Telefono");
			run.Do("toggle Dichiaro");
			run.Shows("tap INVIA", "Confermi l'invio?");
			run.Shows("tap Conferma", "La tua richiesta è stata inviata");
			// The form's mailing is checked through Waits, since the test requires the sent form
			// to be marked Mailed and not only stored.
			run.Waits(s => s.FormsSent.Count == 1 && s.FormsSent[0].Mailed, "mailing the form sent");
			lock (run.State)
			{
				// Values are keyed by field id: 31 holds the name and 32 the phone.
				Assert.Equal("Mario", run.State.FormsSent[0].Valori["31"]);
				Assert.Equal("3331234567", run.State.FormsSent[0].Valori["32"]);
			}
		}

		[Fact]
		public void GalleriesVideosCategoriesAndLiveOpenFromLinksAndPushes()
		{
			using var run = new AppRun();
			run.Do("screen");
			run.Shows("link https://sampleapp.console.example/gallery/1", "Il locale", "img/dehors_p.jpg");
			// The screen text names the open page's type in parentheses, here the modal viewer of
			// the gallery.
			run.Shows("tap dehors_p", "(Media.GalleryModalPage)", "Il dehors");
			run.Do("tap X");
			run.Shows("link https://sampleapp.console.example/video/1", "Caffetteria", "Latte art");
			run.Shows("tap Latte art", "web: https://baraurora.console.example/video/latteart.mp4");
			run.Shows("link https://sampleapp.console.example/video_category/1", "Ricette", "I video delle nostre ricette.", "Pasticceria");
			run.Shows("link https://sampleapp.console.example/videolive/1", "Aperitivo in diretta", "live/aperitivo.m3u8");
			run.Shows("link https://sampleapp.console.example/videoclip/22", "web: https://www.youtube.com/watch?v=aurora");
			// An unknown clip id gets the generic error and adds no view record.
			run.Shows("link https://sampleapp.console.example/videoclip/99", "Si è verificato un errore sconosciuto");
			// Each view record loses its last '|' segment, so "gallery|1|x" becomes "gallery|1";
			// the list must be exactly these five in order, with the video link recorded as
			// video_gallery and the clip as video.
			lock (run.State)
				Assert.Equal(new[] { "gallery|1", "video_gallery|1", "video_category|1", "videolive|1", "video|22" },
					run.State.Visualizzazioni.Select(v => v.Substring(0, v.LastIndexOf('|'))));
			// A gallery push with id_elemento 2 opens the second gallery on launch.
			run.Relaunch("{\"type\":\"gallery\",\"id_elemento\":\"2\",\"title_it\":\"Novità\",\"message_it\":\"Nuove foto\"}");
			run.Sees("I dolci", "img/torte_p.jpg");
		}

		[Fact]
		public void WebPagesOpenFromTheMenuBannersQrCodesAndLinksAndThePhoneGoesToTheDialer()
		{
			using var run = new AppRun();
			run.Do("tap menu");
			run.Shows("tap Il nostro sito", "(UtilityPages.WebViewPage)", "web: https://baraurora.console.example/");
			// Banner 1 sends its address to the browser, while banner 2 opens a gallery inside the
			// app.
			run.Shows("link https://sampleapp.console.example/banner/1", "» open https://baraurora.console.example/estate (browser)");
			run.Shows("link https://sampleapp.console.example/banner/2", "I dolci", "img/torte_p.jpg");
			run.Shows("link https://sampleapp.console.example/qr_code/tavolo4", "Prenota un tavolo", "web: https://baraurora.console.example/prenota");
			// An unknown QR code is refused and, per the assertion below, records no impression.
			run.Shows("link https://sampleapp.console.example/qr_code/nessuno", "Codice QR non valido");
			run.Do("tap CHIUDI");
			// Everything after open_uri_internal/ is taken as the address, query string included,
			// and shown in the app's own web view.
			run.Shows("link https://sampleapp.console.example/open_uri_internal/https://baraurora.console.example/Menu?Tavolo=A4", "web: https://baraurora.console.example/Menu?Tavolo=A4");
			// links inside the page go to the dialer, mail and messages
			run.Shows("web tel:061234567", "» dial 061234567");
			run.Shows("web mailto:info@baraurora.example.com", "» email info@baraurora.example.com");
			run.Shows("web sms:3331234567", "» sms 3331234567");
			run.Shows("web https://baraurora.console.example/contatti", "web: https://baraurora.console.example/contatti");
			// open_uri, unlike open_uri_internal, sends the address to the browser.
			run.Shows("link https://sampleapp.console.example/open_uri/https://baraurora.console.example/Eventi", "» open https://baraurora.console.example/Eventi (browser)");
			run.Shows("link https://sampleapp.console.example/call_phone/061234567", "» dial 061234567");
			// Only the two banners and the valid QR code add impressions, compared after dropping
			// each record's last '|' segment.
			lock (run.State)
				Assert.Equal(new[] { "banner|1", "banner|2", "qr|tavolo4" }, run.State.Impressions.Select(v => v.Substring(0, v.LastIndexOf('|'))));
		}

		[Fact]
		public void ReservedCmsPageOpensWithAnAccessCodeAndTheQuestionnaireUnlocksItsPage()
		{
			using var run = new AppRun();
			run.Do("screen");
			// Page 3 asks for an access code and offers the scanner for it.
			run.Shows("link https://sampleapp.console.example/dynamicpage/pagina/3", "Accesso Riservato", "scanner");
			run.Shows("scan NONVALE", "Codice di accesso non valido");
			// Closing the error returns to the scanner, so another code can be scanned.
			run.Shows("tap CHIUDI", "scanner");
			run.Shows("scan aurora-vip", "Il listino per i rivenditori.");
			run.Shows("link https://sampleapp.console.example/dynamicpage/pagina/4", "Questionario di benvenuto", "Bevanda preferita");
			run.Shows("tap INVIA", "Compilare tutti i campi obbligatori");
			run.Do("tap OK");
			run.Do("type Cappuccino into bevanda");
			run.Do("tap INVIA");
			// Confirming the questionnaire unlocks page 4's content.
			run.Shows("tap Conferma", "Le proposte scelte per te.");
			lock (run.State)
			{
				// Only one access is recorded, so the rejected scan NONVALE adds none.
				Assert.Single(run.State.AccessiRiservati);
				Assert.Equal("Cappuccino", run.State.QuestionariCompilati.Single().Valori["51"]);
			}
		}

		[Fact]
		public void CmsRoutesOfProductsCategoriesAndNewsAndAPageForUsersAsksForALogin()
		{
			using var run = new AppRun();
			run.Do("screen");
			run.Shows("link https://sampleapp.console.example/product/2", "Miscela arabica della casa");
			run.Shows("link https://sampleapp.console.example/category/1", "Caffè espresso");
			run.Shows("link https://sampleapp.console.example/news/1", "Granite e gelati artigianali da giugno.");
			// Page 2 needs a logged-in user; logging in from its prompt returns to the page's
			// content.
			run.Shows("link https://sampleapp.console.example/dynamicpage/pagina/2", "Per visualizzare questa pagina devi essere registrato");
			run.Do("tap Login");
			run.Do("type mario.rossi@example.com into Indirizzo e-mail");
			run.Do("type mario2024 into Password");
			run.Shows("tap LOGIN", "Le offerte riservate ai clienti registrati.");
		}

		[Fact]
		public void RecordsFromTheMenuAskForALoginThenSearchAndShowTheirDetails()
		{
			using var run = new AppRun();
			run.Do("tap menu");
			run.Shows("tap Schede auto", "Devi essere loggato");
			run.Do("tap Login");
			run.Do("type mario.rossi@example.com into Indirizzo e-mail");
			run.Do("type mario2024 into Password");
			run.Shows("tap LOGIN", "Cerca una scheda per cliente o targa.");
			// The search matches customer or plate text without regard to case: panda finds only
			// the Fiat, so the Vespa must be absent.
			run.Shows("type panda into Cliente o targa", "Mario Rossi", "Targa", "AB123CD", "Fiat Panda");
			Assert.DoesNotContain("Vespa 125", run.Screen);
			// rossi matches both of Mario's vehicles but not the Lancia.
			run.Shows("type rossi into Cliente o targa", "Fiat Panda", "Vespa 125");
			Assert.DoesNotContain("Lancia Ypsilon", run.Screen);
			// With no match the previous results are cleared and a notice shown.
			run.Shows("type zzz into Cliente o targa", "Nessun risultato");
			Assert.DoesNotContain("Fiat Panda", run.Screen);
		}
	}
}
