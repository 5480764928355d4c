/*
 * Covers invitation links and codes, shared invites, the agent's business card and demo projects
 * through an AppRun, changing the backend's configuration in the AppRun constructor where a
 * feature must be enabled. Links with a code show the code before leading to registration or
 * login, and the backend's records are checked through Waits. The demo test finishes by stopping
 * the backend so that a failing request can be checked.
 */
using System.Linq;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>Invitations, friend and agent codes, the business card and the demo codes, run through the host's commands as a user would.</summary>
	public class InvitesJobTests
	{
		[Fact]
		public void AFriendLinkOpensTheRegistrationAndTheBackendRecordsWhoInvitedTheNewUser()
		{
			using var run = new AppRun(s => s.Configuration["has_cashback"] = true);
			var home = run.Screen;
			// Do returns the screen, and an unchanged screen shows that a link without a code is
			// ignored.
			Assert.Equal(home, run.Do("link https://sampleapp.console.example/app/")); // no code: nothing happens
			// The code in the link is shown in upper case, mario01 becoming MARIO01.
			run.Shows("link https://sampleapp.console.example/app/mario01", "codice amico: MARIO01");
			run.Shows("tap OK", "(User.RegistrationPage)", "Codice amico");
			foreach (var (text, field) in new[] { ("Anna", "Nome"), ("Bruni", "Cognome"), ("anna@example.com", "Indirizzo e-mail"), ("pw123", "Password"), ("pw123", "Conferma password") })
				run.Do("type " + text + " into " + field);
			run.Do("toggle Dichiaro");
			run.Do("tap REGISTRATI");
			// The backend must store the new user with the inviting code it came from.
			run.Waits(s => s.Users.Any(u => u.Email == "anna@example.com" && u.FromCodiceAmico == "MARIO01"), "the new user invited by MARIO01");
		}

		[Fact]
		public void AnAgentLinkKeepsItsCodeAndALoginOfThatAgentsCustomerIsCongratulated()
		{
			using var run = new AppRun(s => s.Configuration["gestione_agenti"] = true);
			var home = run.Screen;
			// The codeagente prefix with nothing after it is ignored like the bare friend link.
			Assert.Equal(home, run.Do("link https://sampleapp.console.example/app/codeagente")); // no code: nothing happens
			// The inviteagente prefix is stripped and the rest upper-cased, giving AG01.
			run.Shows("link https://sampleapp.console.example/app/inviteagenteag01", "codice agente: AG01");
			run.Do("tap OK");
			run.Do("tap Annulla");
			run.Shows("link https://sampleapp.console.example/app/codeagenteag01", "codice agente: AG01");
			// Accepting a customer code as a guest asks for a login first, and logging in keeps
			// the code, shown in the congratulation.
			run.Shows("tap OK", "Devi essere loggato");
			run.Do("tap Login");
			run.Do("type mario.rossi@example.com into Indirizzo e-mail");
			run.Do("type mario2024 into Password");
			run.Shows("tap LOGIN", "Complimenti", "associata all'agente con: codice agente: AG01");
		}

		[Fact]
		public void InvitesFromTheMenuShareTheAppLinkWithTheCodeAndAnAgentSharesItsBusinessCard()
		{
			// The friend's run is disposed at the end of this block, before the agent's run
			// starts.
			using (var friend = new AppRun())
			{
				friend.LogIn("mario.rossi@example.com", "mario2024");
				friend.Menu("row: Invita un amico");
				friend.Shows("tap Invita un amico", "» share Bar Aurora", "/app/MARIO01");
				// Menu returns the screen, where a user who is not an agent has no business card
				// entry.
				Assert.DoesNotContain("Biglietto da visita", friend.Menu("row: Profilo"));
			}

			using var agent = new AppRun();
			agent.LogIn("luca.neri@example.com", "luca2024");
			agent.Menu("row: Invita un cliente");
			agent.Shows("tap Invita un cliente", "/app/codeagenteAG01");
			agent.Shows("tap Invita un agente", "/app/inviteagenteAG01");
			agent.Menu("row: Biglietto da visita");
			// Sharing the card produces a vCard file named after the agent, holding name, company,
			// work phone and email.
			agent.Shows("tap Biglietto da visita", "» share file ", "Luca Neri.vcf", "FN:Luca Neri", "ORG:Aurora S.r.l.", "TEL;TYPE=WORK:3471112222", "EMAIL;TYPE=INTERNET:luca.neri@example.com");
		}

		[Fact]
		public void ADemoCodeOpensItsDemoUntilTheAppGoesBackAndAnAgentCreatesListsAndDeletesDemos()
		{
			// Both settings are needed for the project entry to appear in the menu.
			using var run = new AppRun(s => { s.Configuration["can_manage_demos"] = "1"; s.Activity["has_codice_progetto"] = true; });
			run.Menu("row: Entra nel tuo progetto");
			run.Do("tap Entra nel tuo progetto");
			run.Do("type NOPE into Codice demo");
			run.Shows("tap VAI", "Codice demo non valido");
			run.Do("tap OK");
			run.Do("type vesuvio1 into Codice demo");
			run.Shows("tap VAI", "Pizzeria Vesuvio", "Vuoi aprire questo progetto?");
			run.Do("tap Apri");
			// Inside the demo the menu header carries the demo's name, and a way back is offered.
			run.MenuHeader("PIZZERIA VESUVIO");
			run.Sees("Torna a Bar Aurora");
			// While a demo is open, entering another demo code is refused.
			run.Shows("link https://sampleapp.console.example/insert_demo_code/", "Non ti è consentito");
			run.Do("tap CHIUDI");
			run.MenuHeader("PIZZERIA VESUVIO");
			run.Do("tap Torna a Bar Aurora");
			run.Do("tap Ok");
			run.MenuHeader("BAR AURORA");
			// After going back no return entry remains.
			Assert.DoesNotContain("Torna a", run.Screen);

			run.LogIn("luca.neri@example.com", "luca2024");
			run.Shows("link https://sampleapp.console.example/new_demo/", "(DemoCode.NewDemoPage)");
			// Creating with an empty form asks for the fields to be filled.
			run.Shows("tap CREA DEMO", "Compila");
			run.Do("tap Ok");
			run.Do("type Trattoria Sole into Nome");
			run.Do("pick Ristorante in Tipo Attività");
			run.Do("type sole@example.com into Email");
			run.Do("pick Moderno in Template App");
			run.Do("pick Negozio in Template Sito Web");
			run.Shows("tap CREA DEMO", "DEMO103");
			// The stored demo must carry the name, creator id 4 and app template 2 picked above.
			run.Waits(s => s.Demos.Any(d => d.Codice == "DEMO103" && d.Nome == "Trattoria Sole" && d.IdCreatore == "4" && d.IdTemplateApp == "2"), "the new demo");
			run.Do("tap Ok");
			run.Do("link https://sampleapp.console.example/insert_demo_code/");
			run.Do("tap ...");
			// The actions sheet lists each demo as name and code.
			run.Shows("answer Tutte le tue Demo", "Trattoria Sole | DEMO103");
			run.Do("tap Cancella");
			run.Waits(s => s.Demos.All(d => d.Codice != "DEMO103"), "the demo deleted");
			// with the server gone, a new demo shows the error and leaves no loader
			run.Do("link https://sampleapp.console.example/new_demo/");
			run.Do("type Trattoria Luna into Nome");
			run.Do("pick Ristorante in Tipo Attività");
			run.Do("type luna@example.com into Email");
			run.Do("pick Moderno in Template App");
			run.Do("pick Negozio in Template Sito Web");
			// The backend is stopped before sending, so creation fails; the error must appear and
			// no loading indicator remain.
			run.Backend.StopAsync().Wait();
			run.Shows("tap CREA DEMO", "Si è verificato un errore sconosciuto");
			Assert.DoesNotContain("loading:", run.Screen);
		}
	}
}
