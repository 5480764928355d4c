/*
 * Runs one co-hosting scenario end to end on two app runs. The `laura` run applies for and manages
 * candidatures. The `mario` run confirms handing over the property. The two runs then take the
 * stay through keys, check-in, check-out, cleaning, votes, deactivation and chat. Backend changes
 * are made on the run's State under its lock, and Waits polls that State until its predicate
 * holds. Steps go in turn: the host's handover confirmation comes before the co-host's, and the
 * host's acceptance before the push that announces it.
 */
using System.Linq;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>Co-hosting (QuataRel): a host's property run by a co-host, each step through the host's commands on two phones.</summary>
	public class QuataRelJobTests
	{
		/// <summary>
		/// Opens the menu, expecting its candidatures row, then taps that row and checks that the
		/// candidature page opens. The host's run calls this twice: once to reach the management
		/// area and once to return to it after the chat.
		/// </summary>
		static void Candidature(AppRun run)
		{
			run.Menu("row: Le mie Candidature");
			run.Shows("tap Le mie Candidature", "(Product.NewCandidaturePage)");
		}

		[Fact]
		public void CoHostJoinsDeclinesIsAcceptedTakesTheKeysRunsTheStayVotesAndChatsWithTheHost()
		{
			// (the community's invitation, a prompt of its own, is off)
			using var laura = new AppRun(s => { s.Configuration["quatarel"] = "1"; s.CommunityAvvisa.Clear(); });
			laura.LogIn("laura.verdi@example.com", "laura2024");
			laura.Shows("link https://sampleapp.console.example/quatarel_join/103", "Confermi l'operazione?");
			laura.Shows("tap Conferma", "Abbiamo ricevuto la tua candidatura");
			laura.Do("tap LE MIE CANDIDATURE");
			var today = System.DateTime.Now.ToString("dd/MM/yyyy");
			// `today` is formatted dd/MM/yyyy because the candidature just sent prints its sending
			// date that way after "INVIATA IL".
			laura.Sees("#11-1-1", "ACCETTATA", "#13-1-1 | dal 01/02/2027 al 30/04/2027 | 00054 Fiumicino (RM) | INVIATA IL " + today, "#12-4-1");
			// the accepted one (first) cannot be declined; the waiting one's buttons follow its state
			laura.Do("tap RIFIUTA");
			laura.Shows("tap Conferma", "già stata accettata");
			laura.Do("tap CHIUDI");
			laura.Do("tap INVIATA IL 02/12/2026");
			laura.Do("tap Conferma");
			// Polls until job 102 has no candidatures left, which shows that the decline reached
			// the backend and not only the screen.
			laura.Waits(s => !s.Quatarel.Single(j => j.Id == "102").Candidature.Any(), "the candidature declined");
			laura.Do("tap GESTISCI");
			laura.Sees("Area di Gestione");
			laura.Do("back");

			// the host's console accepts her, the push tells her
			lock (laura.State) laura.State.Quatarel.Single(j => j.Id == "103").IdCohost1 = "3";
			laura.Shows("push {\"type\":\"cohost_accepted\",\"booking_id\":\"103\",\"title_it\":\"Candidatura accettata\",\"message_it\":\"Sei il co-host di Via del Mare 5\"}", "Candidatura accettata");
			laura.Shows("tap Vai alle tue candidature", "#13-1-1", "ACCETTATA");

			// Second run, built from `laura`. The chat message typed on `laura` is read on this
			// run further down, so both runs act on the same backend state.
			using var mario = new AppRun(laura);
			mario.LogIn("mario.rossi@example.com", "mario2024");
			Candidature(mario);
			mario.Shows("tap GESTISCI", "Area di Gestione", "#13 - 1 - 1 | Co-host affitti brevi", "Via del Mare 5", "Laura Verdi");
			mario.Do("tap Conferma messa in carico immobile");
			mario.Shows("tap Conferma", "In attesa che il COHOST confermi");

			laura.Shows("tap GESTISCI", "Area di Gestione", "06/02/2027 - 09/02/2027");
			laura.Do("tap Conferma presa in carico immobile");
			laura.Shows("tap Conferma", "Chiavi consegnate il", "CONFERMA CHECK-IN");
			laura.Do("tap CONFERMA CHECK-IN");
			laura.Shows("tap Conferma", "CONFERMA CHECK-OUT");
			laura.Do("tap CONFERMA CHECK-OUT");
			laura.Shows("tap Conferma", "Check-out effettuato", "CONFERMA PULIZIE");
			laura.Do("tap CONFERMA PULIZIE");
			laura.Shows("tap Conferma", "Pulizie effettuate", "DAI UN VOTO ALL'HOST", "Riconsegna le chiavi all'HOST");
			laura.Do("tap DAI UN VOTO ALL'HOST");
			laura.Do("type 3 into VotoEntry");
			// A vote of 3 is outside 5 to 10, so the popup appears and nothing is saved; the 9
			// typed after it is accepted.
			laura.Shows("tap Salva", "Specifica un numero da 5 a 10");
			laura.Do("tap OK");
			laura.Do("type 9 into VotoEntry");
			laura.Do("tap Salva");
			// The co-host's vote on the host is stored in VotoCohost of job 103.
			laura.Waits(s => s.Quatarel.Single(j => j.Id == "103").VotoCohost.Voto == "9", "the host voted");
			laura.Do("tap Riconsegna le chiavi all'HOST");
			laura.Shows("tap Conferma", "In attesa che l'HOST confermi");
			// she steps down from today: a date is needed first
			laura.Do("tap DISATTIVA");
			laura.Shows("tap Conferma", "Problemi di Disponibilità?");
			laura.Do("tap Seleziona...");
			// Today's day number is tapped first. The date finally scheduled is the later one,
			// checked in the confirmation text below.
			laura.Do("tap " + System.DateTime.Now.Day);
			laura.Do("tap SELEZIONA");
			// a later day, chosen once the picker shows one
			var later = System.DateTime.Now.AddDays(1);
			laura.Do("tap Data:");
			// When tomorrow is in the next month, the picker must be turned with its right arrow
			// before that day's number exists. For example, on the 31st `later` is the 1st, and
			// the arrow is tapped.
			if (later.Month != System.DateTime.Now.Month) laura.Do("tap rightArrow1.png");
			laura.Do("tap " + later.Day);
			laura.Do("tap SELEZIONA");
			laura.Shows("tap Conferma", "COHOST1: Disabilitazione programmata per il " + later.ToString("dd/MM/yyyy"));
			laura.Shows("tap APRI LA CHAT", "(Chat.QuatarelChatPage)");
			laura.Do("type Chiavi nella cassetta into Nuovo Messaggio");
			laura.Do("tap sendButton");
			// Checks the backend chat of job 103 for the message, with sender "3", the id the
			// co-host was given when accepted.
			laura.Waits(s => s.Quatarel.Single(j => j.Id == "103").Chat.Any(m => m.Mittente == "3" && m.Testo == "Chiavi nella cassetta"), "the chat message");

			mario.Shows("push {\"type\":\"new_quatarel_messages\",\"id_quatarel\":\"103\",\"title_it\":\"Nuovo messaggio\",\"message_it\":\"Laura Verdi\"}", "Nuovo messaggio");
			mario.Shows("tap Apri", "(Chat.QuatarelChatPage)", "Chiavi nella cassetta | Laura Verdi");
			// the host takes the keys back and votes the co-host
			Candidature(mario);
			mario.Do("tap GESTISCI");
			mario.Do("tap Conferma la riconsegna delle chiavi");
			mario.Shows("tap Conferma", "Chiavi riconsegnate il", "DAI UN VOTO AL COHOST");
			mario.Do("tap DAI UN VOTO AL COHOST");
			mario.Do("type 8 into VotoEntry");
			mario.Do("tap Salva");
			// The job ends only when Stato is "evasa" and the host's vote of 8 is in VotoHost;
			// both must hold in the same poll.
			mario.Waits(s => s.Quatarel.Single(j => j.Id == "103") is { Stato: "evasa" } j && j.VotoHost.Voto == "8", "the keys back and the co-host voted");
		}
	}
}
