/*
 * Drives the app through AppRun's text commands (link, tap, type, pick, push, relaunch) and checks
 * both the printed screen and the shared backend State. Each test mixes UI steps with direct edits
 * to run.State under lock. These edits add a reply from the business or a new chat message on the
 * server side, and a push then makes the app reload. Two helpers are shared by the tests. Thread
 * finds customer "1"'s conversation of a given type, and Community reaches a community page from
 * the side menu.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The business chat, the agents' chat, the project folders with their chat, and the community, run through the host's commands as a user would.</summary>
	public class MessagingJobTests
	{
		/// <summary>
		/// Starts a fresh app and logs in with a seeded customer account, so tests that need a
		/// logged-in customer skip the login screens.
		/// </summary>
		static AppRun Mario()
		{
			var run = new AppRun();
			run.LogIn("mario.rossi@example.com", "mario2024");
			return run;
		}

		/// <summary>Opens the menu's community group (a tap on it opens or closes it) and taps its row.</summary>
		static void Community(AppRun run, string row)
		{
			run.Do("tap menu");
			// The group may already be open from an earlier call, and each tap toggles it. So it
			// is tapped at most twice, stopping as soon as the row is visible. Tapping it without
			// checking would close an open group and hide the row.
			for (var i = 0; i < 2 && !run.Screen.Contains("row: " + row); i++)
				run.Do("tap Community");
			run.Do("tap " + row);
		}

		/// <summary>
		/// Single throws when customer "1" has no conversation of that type, or more than one, so
		/// the seed must hold exactly one per type.
		/// </summary>
		static Backend.ChatThread Thread(AppRun run, string tipo) => run.State.Chats.Single(c => c.Cliente == "1" && c.Tipo == tipo);

		[Fact]
		public void TheChatSendsATextAndAPictureItsPushesReloadOrOpenItAndTheChatLinksOpenTheSupportAndTheAgents()
		{
			using var run = new AppRun();
			// the chat_login link asks a guest to log in, then opens the chat
			run.Shows("link https://sampleapp.console.example/chat_login/", "Login");
			run.Do("tap Login");
			run.Do("type mario.rossi@example.com into Indirizzo e-mail");
			run.Do("type mario2024 into Password");
			run.Do("tap LOGIN");
			run.Shows("screen", "Bar Aurora (ChatWD.ChatPageWD)", "Sì, fino alle 11! | Giulia Bianchi");
			// an empty message is not sent
			run.Do("tap sendButton");
			// The empty send above checks no output of its own. If it had added a message, the
			// exact sequence asserted after the picture would not match.
			run.Do("type Avete il decaffeinato? into textView");
			run.Shows("tap sendButton", "Avete il decaffeinato? | Mario");
			// The file gets a fixed name in the temp folder, and that name is what the backend
			// stores, as the Messaggi and PublicFiles checks below show.
			var foto = Path.Combine(Path.GetTempPath(), "tazzina.jpg");
			// A few bytes are enough, since the test checks only the stored name and message type.
			File.WriteAllBytes(foto, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
			run.Shows("tap mediaButton", "Seleziona una foto dal rullino");
			run.Do("answer Seleziona una foto dal rullino");
			run.Shows("pick " + foto, "Sei sicuro di voler inviare questo file?");
			run.Do("tap Invia");
			// The upload completes asynchronously, so Waits polls the state for a message with
			// this file name and type "image" instead of asserting at once.
			run.Waits(s => Thread(run, "cliente").Messaggi.Any(m => m.File == "tazzina.jpg" && m.Tipo == "image"), "the picture sent");
			// The backend serving the app reads and writes the same State, so the assertions and
			// the added reply are made under its lock.
			lock (run.State)
			{
				// Skip(2) steps over the first two messages, and the rest must be exactly these
				// texts in this order.
				Assert.Equal(new[] { "Avete il decaffeinato?", "prova" }, Thread(run, "cliente").Messaggi.Skip(2).Select(m => m.Testo));
				Assert.True(run.State.PublicFiles.ContainsKey("tazzina.jpg"));
				// the business answers, and its push reloads the chat on screen
				Thread(run, "cliente").Messaggi.Add(new Backend.ChatMessage { Id = "90", Data = "2030-01-01 09:00:00.000", Mittente = "2", Recipient = "iscritto", Testo = "Sì, anche di soia" });
			}
			// The reply added to State is shown only once the push at the next step reloads the
			// chat on screen.
			run.Shows("screen", "row: image | Mario");
			run.Shows("push {\"type\":\"new_message\",\"id\":\"1\",\"nome_sede\":\"Bar Aurora\",\"title_it\":\"Bar Aurora\",\"message_it\":\"Sì, anche di soia\"}", "Sì, anche di soia | Giulia Bianchi");
			// the support chat and an agent's chat are other conversations
			run.Shows("link https://sampleapp.console.example/chatassistenza/", "Assistenza Console (ChatWD.ChatPageWD)", "Da Account, tocca la foto");
			// This agent's conversation is stored with Tipo "agente:4", which the check after
			// sending reads.
			run.Shows("link https://sampleapp.console.example/chat_agente/4", "Luca Neri (ChatWD.ChatPageWD)", "Sono Luca, il tuo agente");
			run.Do("type Mi mandi il listino? into textView");
			run.Shows("tap sendButton", "Mi mandi il listino? | Mario");
			lock (run.State) Assert.Equal("Mi mandi il listino?", Thread(run, "agente:4").Messaggi.Last().Testo);
			// An id with no agent gives an alert instead of a chat, and CHIUDI dismisses it before
			// the menu is used.
			run.Shows("link https://sampleapp.console.example/chat_agente/77", "Agente non trovato");
			run.Do("tap CHIUDI");
			run.Menu("row: Chatta Con Noi");
			run.Shows("tap Chatta Con Noi", "Bar Aurora (ChatWD.ChatPageWD)", "Sì, anche di soia");
			// a new message's push opens the chat when it launches the app
			run.Relaunch("{\"type\":\"new_message\",\"id\":\"1\",\"nome_sede\":\"Bar Aurora\",\"title_it\":\"Bar Aurora\",\"message_it\":\"Sì, anche di soia\"}");
			run.Shows("screen", "(ChatWD.ChatPageWD)", "Sì, anche di soia | Giulia Bianchi", "row: image | Mario");
		}

		[Fact]
		public void AProjectFolderShowsItsDocumentsItsChatSendsAndPushesOpenTheChatsAndTheFolders()
		{
			using var run = Mario();
			run.Menu("row: Area Riservata");
			run.Shows("tap Area Riservata", "row: Documenti", "row: Ristrutturazione bancone", "row: Festa di giugno", "row: Messaggi progetti");
			// Only this folder's documents are listed, and the assertion below makes sure a
			// document of the other folder is not.
			run.Shows("tap Ristrutturazione bancone", "(Documents.ProjectsFolderPage)", "row: Disegni", "row: Pianta del bancone | Versione 2 | 02/05/2024", "row: Preventivo falegname");
			Assert.DoesNotContain("Scaletta della serata", run.Screen);
			// A document opens in the browser at its file path, not inside the app.
			run.Shows("tap Pianta del bancone", "/files/pianta_bancone.pdf (browser)");
			run.Shows("tap Entra nella chat di progetto", "Ristrutturazione bancone (Chat.ProjectChatPage)", "Ecco il preventivo del falegname | Giulia Bianchi");
			// an empty message is not sent
			run.Do("tap sendButton");
			run.Do("type Quando iniziano i lavori? into textView");
			run.Shows("tap sendButton", "Quando iniziano i lavori? | Mario");
			lock (run.State)
			{
				// A folder's chat is kept on its project in Progetti, not in State.Chats. The
				// empty send earlier left only the seeded message and the typed one.
				var chat = run.State.Progetti.Single(p => p.Id == "1").Chat;
				Assert.Equal(new[] { "Ecco il preventivo del falegname", "Quando iniziano i lavori?" }, chat.Messaggi.Select(m => m.Testo));
				chat.Messaggi.Add(new Backend.ChatMessage { Id = "91", Data = "2030-01-01 09:00:00.000", Mittente = "2", Recipient = "iscritto", Testo = "Lunedì alle 8" });
			}
			// A new_project_messages push for project "1" reloads the open project chat, which
			// brings in the reply added just above.
			run.Shows("push {\"type\":\"new_project_messages\",\"id_progetto\":\"1\",\"title_it\":\"Ristrutturazione bancone\",\"message_it\":\"Lunedì alle 8\"}", "Lunedì alle 8 | Giulia Bianchi");
			// a picture sent to the chat with a name is published among the folder's documents too
			var foto = Path.Combine(Path.GetTempPath(), "bancone.jpg");
			// A few bytes suffice here too. Only the published attachment's name is checked, in
			// the folder at the end.
			File.WriteAllBytes(foto, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 4, 5, 6 });
			run.Do("tap mediaButton");
			run.Do("answer Seleziona una foto dal rullino");
			run.Do("pick " + foto);
			run.Do("tap Invia");
			// After Invia the app asks for a name for the attachment. Answering leads to the
			// publish prompt, and the name given is the one listed later under Allegati.
			run.Shows("answer Foto del bancone", "Vuoi pubblicare l'allegato Foto del bancone?");
			run.Shows("tap PUBBLICA", "row: image | Mario");
			// the list of project chats holds the folders whose chat is on
			run.Shows("link https://sampleapp.console.example/project_messages/", "(Documents.ProjectsChatList)", "row: Ristrutturazione bancone");
			Assert.DoesNotContain("Festa di giugno", run.Screen);
			run.Menu("row: Documenti");
			// The Documenti page lists documents from every folder, including the second folder's
			// document that the first folder's page left out.
			run.Shows("tap Documenti", "(Documents.DocumentsPage)", "row: Pianta del bancone", "row: Scaletta della serata | Musica dalle 21");
			// A new_project_access push at launch opens the folder named by id_progetto_cartella.
			run.Relaunch("{\"type\":\"new_project_access\",\"id_progetto_cartella\":\"2\",\"title_it\":\"Festa di giugno\",\"message_it\":\"Ora vedi la cartella\"}");
			run.Shows("screen", "Festa di giugno (Documents.ProjectsFolderPage)", "row: Scaletta della serata");
			// The folder now has an Allegati section that holds the picture under the name given
			// when it was published.
			run.Shows("link https://sampleapp.console.example/project/1", "Ristrutturazione bancone (Documents.ProjectsFolderPage)", "row: Allegati", "row: Foto del bancone");
		}

		[Fact]
		public void AUserJoinsTheCommunityAfterTheLoginWritesToAMemberAndOnTheBoardAndThePushesOpenItsPages()
		{
			using var run = new AppRun();
			run.LogIn("laura.verdi@example.com", "laura2024");
			// the login, then the start-up checks (in either order with the joining), invite to the community
			for (var i = 0; i < 10 && !run.Screen.Contains("Laura (Community.CommunityUserDetailPage)"); i++)
				run.Do(run.Screen.Contains("Vai alla Community") ? "tap Vai alla Community" : run.Screen.Contains("ADERISCI") ? "tap ADERISCI ALLA COMMUNITY" : "screen");
			run.Sees("Laura (Community.CommunityUserDetailPage)");
			// Joining adds the user id "3" to State.Community asynchronously, hence the wait.
			run.Waits(s => s.Community.ContainsKey("3"), "joining the community");
			Community(run, "Utenti");
			run.Sees("(Community.CommunityUsersListPage)", "Luca", "Mario", "Sara");
			run.Shows("tap Luca", "Luca (Community.CommunityUserDetailPage)", "Agente di zona");
			run.Do("tap Chatta subito");
			run.Do("type Ciao Luca, sono Laura into textView");
			run.Shows("tap sendButton", "Ciao Luca, sono Laura");
			// The first message creates a community chat whose Partecipanti are exactly "3" then
			// "4" and whose Amicizia is "2". The wait passes only when all of these hold.
			run.Waits(s => s.Chats.Any(c => c.Tipo == "community" && c.Partecipanti.SequenceEqual(new[] { "3", "4" }) && c.Amicizia == "2"), "asking Luca for friendship");
			Community(run, "Chat Private");
			run.Sees("row: Luca Neri", "row: Mario Rossi");
			Community(run, "Bacheca");
			run.Sees("(Community.CommunityPostPage)", "Da domani cornetti al pistacchio", "Che bella serata ieri");
			// an empty post is not sent
			run.Do("tap Nuovo Post");
			// Salva with an empty editor sends nothing, which the exact post list asserted below
			// confirms.
			run.Do("tap Salva");
			run.Do("type Ci vediamo sabato? into testoEditor");
			run.Shows("tap Salva", "Ci vediamo sabato?");
			// New posts are appended after the seeded ones, so the typed post comes last.
			lock (run.State) Assert.Equal(new[] { "Che bella serata ieri con la musica dal vivo!", "Da domani cornetti al pistacchio", "Ci vediamo sabato?" }, run.State.CommunityPosts.Select(p => p.Testo));
			// A community_post push on a running app shows an alert, and Apri opens the board.
			run.Shows("push {\"type\":\"community_post\",\"post_id\":\"1\",\"title_it\":\"Bacheca\",\"message_it\":\"Nuovo post di Luca\"}", "Nuovo post di Luca");
			run.Shows("tap Apri", "(Community.CommunityPostPage)");
			// Launched from a go_to_community_profile push, the users list is narrowed: the member
			// the push names is shown and another member is not.
			run.Relaunch("{\"type\":\"go_to_community_profile\",\"titolo_chat\":\"6\",\"title_it\":\"Community\",\"message_it\":\"Sara ti ha scritto\"}");
			run.Shows("screen", "(Community.CommunityUsersListPage)", "Sara");
			Assert.DoesNotContain("Luca", run.Screen);
			// A go_to_community push at launch opens the community's intro page.
			run.Relaunch("{\"type\":\"go_to_community\",\"title_it\":\"Community\",\"message_it\":\"Entra\"}");
			run.Shows("screen", "Community (Community.CommunityIntroPage)");
		}
	}
}
