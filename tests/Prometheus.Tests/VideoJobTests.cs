using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The video jobs: the live room, the admin's broadcast, one-to-one calls and their pushes, each run through two phones on one backend.</summary>
	public class VideoJobTests
	{
		/// <summary>The live's messages come every 2 s: a few screens until one shows the text.</summary>
		static void Until(AppRun run, string text)
		{
			for (var i = 0; i < 12 && !run.Screen.Contains(text); i++) run.Do("screen");
			run.Sees(text);
		}

		/// <summary>The push that tells the staff of Mario's call <paramref name="id"/>.</summary>
		static string CallPush(string id) => "push {\"type\":\"new_call\",\"call_id\":\"" + id + "\",\"mode\":\"start\",\"title_it\":\"Videochiamata\",\"message_it\":\"Mario Rossi ti sta chiamando\"}";

		static AppRun Admin(System.Action<Backend.BackendState> seed = null)
		{
			var run = new AppRun(seed);
			run.LogIn("admin@example.com", "admin2024");
			run.Do("tap Vai al pannello");
			return run;
		}

		[Fact]
		public void AnAdminsLiveIsWatchedAViewerAsksToSpeakIsTakenFromTheQueueAndChatsThenTheLiveEnds()
		{
			using var host = Admin(s => s.Users[1].DisponibileChiamate = true);
			using var viewer = new AppRun(host);
			// no live on air: the room does not open, the live's home page does
			viewer.Do("tap menu");
			viewer.Shows("tap Diretta", "Diretta");
			viewer.Shows("back", "Le nostre dirette");
			Assert.True(viewer.Called("api_videocall_utils.php:get_variables"));
			// the on_air push only marks the menu's live row (it blinks): the page stays
			viewer.Shows("push {\"type\":\"on_air\"}", "Le nostre dirette");

			// the panel opened at login brings the admin's menu
			host.MenuHeader("GIULIA BIANCHI");
			host.Shows("tap Trasmetti in Diretta", "Avvia la diretta");
			host.Shows("tap Avvia la diretta", "Views.LiveVideo", "call: joined diretta_1");
			host.Waits(s => s.DirettaInCorso?.IdStream == "1" && s.DirettaInCorso.Quality == "480p", "set_stream");
			host.Do("tap Impostazioni");
			host.Do("toggle Richieste di partecipazione");
			host.Do("type Parla con noi into Testo del pulsante Partecipa");
			host.Do("toggle Call to action");
			host.Do("type Prenota un tavolo into Testo della call to action");
			host.Do("type https://baraurora.example/prenota into Link");
			host.Do("toggle Trasmetti in RTMP");
			host.Shows("tap Salva", "0 in attesa", "call: broadcast started");
			// a customer is looked up from the settings
			host.Do("tap Impostazioni");
			host.Shows("tap Cerca cliente", "Views.LiveVideoSearchPage");
			host.Shows("type Verdi into Cerca", "row: Laura | laura.verdi@example.com");
			host.Shows("tap Laura", "Views.LiveVideoSettingsPage", "Cliente: 3");
			host.Shows("tap Invia notifica a tutti", "Notifica inviata a tutti");
			host.Waits(s => s.LivePushes.Count == 1, "send_push");
			host.Shows("tap Chiudi", "Views.LiveVideo");

			viewer.LogIn("mario.rossi@example.com", "mario2024");
			// a call during the live reaches the host, who declines it
			viewer.MenuHeader("MARIO ROSSI");
			viewer.Shows("tap Chiamaci", "Stai chiamando Giulia Bianchi");
			string call;
			lock (host.State) call = host.State.VideoCalls.Last().Id;
			host.Shows(CallPush(call), "Mario Rossi ti sta chiamando");
			host.Do("tap Rifiuta");
			viewer.Waits(s => s.VideoCalls.Single(c => c.Id == call).Stato == "annullata", "the busy call hung up");
			Until(viewer, "MARIO ROSSI");
			viewer.MenuHeader("MARIO ROSSI");
			viewer.Shows("tap Diretta", "Views.RoomPage", "Aperitivo in diretta");
			// the host's pings bring the request and call-to-action buttons
			Until(viewer, "Parla con noi");
			viewer.Sees("Prenota un tavolo");
			Until(host, "1 online");
			viewer.Shows("tap Parla con noi", "Vuoi parlare in diretta?");
			viewer.Shows("tap Conferma", "Richiesta Inviata - Annulla", "live message ENQUEUE");

			// the request waits in the host's queue and is accepted there
			Until(host, "Hai Clienti in coda");
			host.Shows("tap No, chiudi", "1 in attesa");
			host.Shows("tap 1 in attesa", "row: Mario Rossi");
			host.Shows("tap Mario Rossi", "Vuoi far parlare in diretta Mario Rossi?");
			host.Shows("answer Accetta", "live message START_CALL");
			Until(viewer, "Richiesta accettata");
			viewer.Shows("tap Accetta", "Abbandona", "call: partecipa True");
			Until(host, "Chiudi chiamata");
			host.Sees("label: Mario Rossi");

			// a viewer's message is shown to everybody once the host approves it; an empty one is not sent
			viewer.Do("tap Invia");
			viewer.Do("type Ciao a tutti into Scrivi un messaggio");
			viewer.Shows("tap Invia", "live message MESSAGE_SEND: Ciao a tutti");
			Until(host, "Approva");
			host.Shows("tap Approva", "live message MESSAGE_APPROVED: Ciao a tutti");
			Until(viewer, "row: Ciao a tutti");
			lock (host.State) Assert.Single(host.State.RtmLog, l => l.EndsWith("|MESSAGE_SEND"));

			// the call's turn, sent by the service's console to both phones, while the viewer's app is in the background: a local notification
			viewer.Do("sleep");
			lock (host.State) Assert.Equal(2, host.State.RtmRelay(host.State.DirettaInCorso.CanaleRtm, "console", new JsonObject { ["MessageType"] = "DEQUEUE", ["UserAccountName"] = "utente_1" }));
			Until(viewer, "notification: Ora puoi parlare! | La tua chiamata è stata approvata e ora puoi parlare.");
			viewer.Do("resume");

			// the host closes the live: the room ends
			host.Shows("tap Chiudi", "Sei sicuro di chiudere la Diretta?");
			host.Shows("tap Confermo", "Views.LiveVideoPreferencesPage", "call: left");
			host.Waits(s => s.DirettaInCorso == null, "stop_live");
			Until(viewer, "La diretta video è terminata");
		}

		[Fact]
		public void ACustomerCallsTheStaffTheAdminAnswersFromThePushDeclinesAnotherAndMissesAThird()
		{
			using var admin = Admin();
			using var customer = new AppRun(admin);
			customer.LogIn("mario.rossi@example.com", "mario2024");
			// nobody available to answer
			customer.MenuHeader("MARIO ROSSI");
			customer.Shows("tap Chiamaci", "Nessun utente disponile");
			customer.Do("tap CHIUDI");
			admin.Do("toggle Disponibile per le chiamate");
			admin.Waits(s => s.Users[1].DisponibileChiamate, "the admin becoming available");

			string Call()
			{
				// the end of a call may be told twice (the closing message, then the ended call's keep-alive)
				customer.Do("screen");
				for (var i = 0; i < 3 && customer.Screen.Contains("button: CHIUDI"); i++) customer.Do("tap CHIUDI");
				customer.MenuHeader("MARIO ROSSI");
				customer.Shows("tap Chiamaci", "Views.CallPage", "Stai chiamando Giulia Bianchi");
				lock (admin.State) return admin.State.VideoCalls.Last().Id;
			}

			var first = Call();
			admin.Shows(CallPush(first), "Mario Rossi ti sta chiamando", "Apri", "Rifiuta");
			admin.Shows("tap Apri", "Views.AdminCall", "call: joined chiamata_" + first);
			admin.Waits(s => s.CallStreams.ContainsKey(first), "set_stream_call");
			Assert.True(admin.Called("api_videocall_utils.php:check_call"));
			Until(customer, "Views.UserCall");
			admin.Shows("tap Chiudi", "Sei sicuro di chiudere la Chiamata?");
			admin.Shows("tap Confermo", "Admin.AdminPage");
			admin.Waits(s => s.VideoCalls.Single(c => c.Id == first).Stato == "conclusa", "stop_call");
			Until(customer, "La chiamata è terminata");
			customer.Waits(s => s.Calls.Count(c => c == "api_videocall_utils.php:stop_call") == 2, "both ends stopping the call");
			// a push of the ended call shows nothing
			admin.Do(CallPush(first));
			Assert.DoesNotContain("Mario Rossi ti sta chiamando", admin.Screen);

			// declined: the customer's call page hangs up
			var second = Call();
			admin.Shows(CallPush(second), "Rifiuta");
			admin.Do("tap Rifiuta");
			Assert.True(admin.Called("api_videocall_utils.php:call_busy"));
			customer.Waits(s => s.VideoCalls.Single(c => c.Id == second).Stato == "annullata", "the busy call hung up");
			Until(customer, "MARIO ROSSI");

			// missed: the customer hangs up while the admin's popup is open; end_call offers to call back
			var third = Call();
			admin.Shows(CallPush(third), "Rifiuta");
			customer.Do("tap Riaggancia");
			admin.Shows("push {\"type\":\"end_call\",\"call_id\":\"" + third + "\",\"id_utente\":\"1\",\"device\":\"\",\"title_it\":\"Chiamata persa\",\"message_it\":\"Mario Rossi ha riagganciato\"}", "Chiamata persa", "Richiama");
			admin.Shows("tap Richiama", "Views.CallPage", "Stai chiamando Mario Rossi");

			// the call link opens the call page; its Chiudi hangs up
			customer.Shows("link https://sampleapp.console.example/call/", "Views.CallPage");
			customer.Do("tap Chiudi");
			customer.Waits(s => s.VideoCalls.Last().Chiamante == "1" && s.VideoCalls.Last().Stato == "annullata", "hanging up from the link's page");
		}
	}
}
