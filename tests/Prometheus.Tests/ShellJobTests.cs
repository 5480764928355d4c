/*
 * Drives the app's shell end to end: first and later launches, notifications, search, menu entries
 * by role, start-up prompts and popups, deep links, pushes, logout and the queue over the
 * websocket. Each test builds its own AppRun and can seed the backend State through the
 * constructor's lambda. It then sends text commands (tap, type, link, push, screen) and checks the
 * printed screen or the backend's recorded Calls, which Called matches as "endpoint" or
 * "endpoint:action".
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The jobs of the app's shell, each run through the host's commands as a user would.</summary>
	public class ShellJobTests
	{
		[Fact]
		public void FirstLaunchLoadsTheConfigurationAndTheBusinessThenRetryRecoversFromAServerError()
		{
			// Every call to the activity profile endpoint fails. Menu template 3 is what later
			// opens the third-theme menu page.
			using var run = new AppRun(s => { s.Failing.Add("api_activity_profile.php"); s.Configuration["id_template_menu_app"] = "3"; });
			run.Sees("FirstLoadPage");
			Assert.True(run.Called("api_app_configuration.php"));
			// a retry that fails too: the next one loads the business once
			run.Shows("tap " + global::Prometheus.Resources.Strings.Get("Retry", "it"), "FirstLoadPage");
			// Two calls: the one from the first launch and this failed retry.
			run.Waits(s => s.Calls.Count(c => c == "api_activity_profile.php") == 2, "the failed retry");
			// Clearing Failing lets the next retry succeed. Clearing Calls makes the following
			// Single count only that retry.
			lock (run.State) { run.State.Failing.Clear(); run.State.Calls.Clear(); }
			run.Shows("tap " + global::Prometheus.Resources.Strings.Get("Retry", "it"), "Bar Aurora", "Benvenuto al Bar Aurora");
			// Exactly one profile call: the successful retry loads the business once, not once per
			// attempt.
			lock (run.State) Assert.Single(run.State.Calls, c => c == "api_activity_profile.php");
			// the menu follows the configured menu theme
			run.Shows("tap menu", "(MenuThirdTheme.MenuPage)");
		}

		[Fact]
		public void LaterLaunchShowsTheHomeCmsPageStraightAway()
		{
			using var run = new AppRun();
			run.Sees("Benvenuto al Bar Aurora");
			// Calls are emptied so that the api_dynamic_page check below can only be met by the
			// relaunch.
			lock (run.State) run.State.Calls.Clear();
			Assert.DoesNotContain("FirstLoadPage", run.Relaunch());
			run.Sees("Benvenuto al Bar Aurora");
			Assert.True(run.Called("api_dynamic_page.php"));
		}
	
		[Fact]
		public void NotificationsListWithTheBadgeOpenOneAndDeleteOne()
		{
			using var run = new AppRun();
			// The seeded notifications are two, and both show in the list below.
			run.Sees("badge: 2");
			run.Shows("tap NotificationIcon", "row: Aperitivo Aurora", "row: Nuovo menu");
			// the notification's push replays: a go_to_home push while the app runs is an alert
			run.Shows("tap Aperitivo Aurora", "Vai alla Home");
			run.Do("tap Chiudi");
			run.Do("tap Cancella Nuovo menu");
			Assert.DoesNotContain("Nuovo menu", run.Screen);
			// The delete goes to the notification list endpoint with its delete_notification
			// action.
			Assert.True(run.Called("api_notification_list.php:delete_notification"));
		}

		[Fact]
		public void SearchListsCategoriesAndResultsThatOpen()
		{
			using var run = new AppRun();
			run.Shows("tap SearchIcon", "row: Caffetteria", "row: Pasticceria");
			run.Shows("type caffè into Cerca", "row: Caffè espresso", "row: Cappuccino");
			// Typing filters the results: an item of the same category whose name lacks the typed
			// text is gone.
			Assert.DoesNotContain("Cornetto", run.Screen);
			run.Shows("tap Caffè espresso", "Miscela arabica della casa");
		}
	
		[Fact]
		public void MenuEntriesOpenTheirPagesForGuestCustomerAndAdmin()
		{
			// The guest run is disposed at the end of this block, before the customer's and
			// admin's runs start.
			using (var guest = new AppRun())
			{
				guest.Shows("tap menu", "BAR AURORA", "row: Mettiti in Coda", "row: Il nostro menu");
				guest.Shows("tap Chi siamo", "Dal 1987 serviamo caffè");
			}

			using var run = new AppRun();
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Menu("row: Logout");
			run.Sees("MARIO ROSSI", "row: Profilo", "row: Logout");
			// A customer's menu has no management panel; only the admin's below opens one.
			Assert.DoesNotContain("Pannello di Gestione", run.Screen);

			using var admin = new AppRun();
			admin.LogIn("admin@example.com", "admin2024");
			// The admin first closes the welcome, which otherwise stays over the menu.
			admin.Shows("tap Continua la navigazione");
			admin.MenuHeader("GIULIA BIANCHI");
			admin.Shows("tap Pannello di Gestione", "Admin.AdminPage", "Coda Casse", "Lista Clienti");
		}

		[Fact]
		public void StartUpAsksForMissingFieldsAndQueuesTheServerPopups()
		{
			// `popups: true` lets the server popups show. Popups and InfoPopups are emptied, so
			// closing the first popup on screen brings up the promo added here.
			using (var popups = new AppRun(s =>
			{
				s.Popups.Clear(); s.InfoPopups.Clear();
				s.PromoPopups.Add(System.Text.Json.Nodes.JsonNode.Parse("{\"id\":\"2\",\"titolo\":\"Aperitivo\",\"testo\":\"Spritz a 4 euro\",\"url\":\"\",\"image\":\"\"}"));
			}, popups: true))
			{
				Assert.Contains("Cappuccino e cornetto a 3 euro", popups.Screen); // on the first screen, printed once the app is quiet
				popups.Shows("tap Chiudi", "Spritz a 4 euro");
				popups.Shows("tap Apri", "== "); // a promo without a link opens nothing
				Assert.DoesNotContain("popup", popups.Screen);
			}

			// The first user loses field "11", so after login the app asks for the phone number
			// before going on.
			using var run = new AppRun(s => s.Users[0].Fields.Remove("11"));
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Sees("Telefono");
			run.Do("type 3330001111 into Telefono");
			run.Shows("tap INVIA", "Conferma");
			run.Do("tap Conferma");
			// The phone number is saved back under the same field key "11".
			run.Waits(s => s.Users[0].Fields.GetValueOrDefault("11") == "3330001111", "saving the phone number");
		}

		[Fact]
		public void DeepLinksReachTheirPagesAndAnUnknownRouteChangesNothing()
		{
			using var run = new AppRun();
			run.Shows("link https://sampleapp.console.example/dynamicpage/pagina/1", "Dal 1987 serviamo caffè");
			run.Shows("link sampleapp://open?action=product&id=2", "Miscela arabica della casa");
			run.Shows("link https://sampleapp.console.example/app/AMICO1", "AMICO1");
			run.Do("tap OK");
			// Do returns the screen text. The unknown route must leave it exactly as the known
			// link left it.
			var before = run.Do("link https://sampleapp.console.example/dynamicpage/pagina/1");
			Assert.Equal(before, run.Do("link https://sampleapp.console.example/no_such_route/1"));
		}

		[Fact]
		public void PushMessagesShowTheirAlertWhileRunningAndOpenTheirPageOnLaunch()
		{
			using var run = new AppRun();
			run.Shows("push {\"type\":\"pagina\",\"element_id\":\"1\",\"title_it\":\"Novità\",\"message_it\":\"Leggi chi siamo\"}", "Leggi chi siamo");
			// While the app runs, a page push shows only its alert; the page itself is not opened.
			Assert.DoesNotContain("Dal 1987", run.Screen);
			run.Do("tap Chiudi");
			run.Shows("push {\"type\":\"simple_alert\",\"message\":\"Ciao a tutti\"}", "Ciao a tutti");

			// A run started with `push` launches as if opened from that notification, so the page
			// is shown straight away.
			using var launched = new AppRun(push: "{\"type\":\"pagina\",\"element_id\":\"1\",\"title_it\":\"Novità\",\"message_it\":\"Leggi chi siamo\"}");
			launched.Sees("Dal 1987 serviamo caffè");
		}

		[Fact]
		public void LogoutFromTheMenuAndForcedLogoutOnAnInvalidToken()
		{
			using var run = new AppRun();
			run.LogIn("mario.rossi@example.com", "mario2024");
			run.Menu("row: Logout");
			run.Shows("tap Logout", "Sei sicuro di voler eseguire il logout?");
			run.Do("tap Logout");
			// Logout ends the session on the backend as well, leaving no session at all.
			run.Waits(s => s.Sessions.Count == 0, "ending the session");
			run.MenuHeader("BAR AURORA");

			run.LogIn("mario.rossi@example.com", "mario2024");
			// Emptying Sessions invalidates the token on the server. The next request then gets
			// the invalid-session alert, and the menu goes back to the guest's header.
			lock (run.State) run.State.Sessions.Clear();
			run.Shows("link https://sampleapp.console.example/dynamicpage/pagina/2", "non è più valido");
			run.Do("tap OK");
			run.Do("tap OK");
			run.MenuHeader("BAR AURORA");
		}

		[Fact]
		public void QueueMessagesOverTheWebsocketReachTheQueuePage()
		{
			using var run = new AppRun();
			run.Shows("tap menu");
			run.Shows("tap Mettiti in Coda", "1");
			// Opening the queue page connects a websocket that has registered a device.
			lock (run.State) Assert.Contains(run.State.Sockets, c => !string.IsNullOrEmpty(c.Device));
			// CallNext advances the queue on the backend; the socket's message then shows the
			// user's turn and the till.
			lock (run.State) run.State.CallNext();
			run.Shows("screen", "tuo turno", "Cassa 1");
		}
	}
}
