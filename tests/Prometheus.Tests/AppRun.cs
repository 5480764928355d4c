using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Backend;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>
	/// The app on the host stand-in (its own process, a phone of its own) against a backend stand-in
	/// of its own, driven by the host's commands as a user types them.
	/// </summary>
	sealed class AppRun : IDisposable
	{
		public readonly BackendServer Backend;
		public BackendState State => Backend.State;
		public string Screen { get; private set; }
		readonly string data = Path.Combine(Path.GetTempPath(), "prometheus-run-" + Guid.NewGuid().ToString("N"));
		Process host;
		readonly StringBuilder log = new StringBuilder();

		/// <summary>A backend from the seed (server popups off unless asked); <paramref name="seed"/> may change it before the app starts.</summary>
		public AppRun(Action<BackendState> seed = null, bool popups = false, string push = null)
		{
			Boot.Host(); // the app's texts, read by the tests
			Backend = BackendServer.Start("http://127.0.0.1:0");
			if (!popups) { State.Popups.Clear(); State.PromoPopups.Clear(); State.InfoPopups.Clear(); }
			seed?.Invoke(State);
			Screen = Launch(push);
		}

		/// <summary>A second phone on the backend of <paramref name="first"/> (a fresh install; the backend stays the first run's).</summary>
		public AppRun(AppRun first)
		{
			Backend = first.Backend;
			shared = true;
			Screen = Launch();
		}
		readonly bool shared;

		/// <summary>Starts the host; a push given here launches the app, as a tap on a notification does.</summary>
		string Launch(string push = null)
		{
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			// the host runs on the tests' own dependency set (it references the host, and the backend's framework)
			var tests = Path.ChangeExtension(typeof(AppRun).Assembly.Location, null);
			foreach (var a in new[] { "exec", "--runtimeconfig", tests + ".runtimeconfig.json", "--depsfile", tests + ".deps.json",
				typeof(global::Host.HostApp).Assembly.Location, "--server", Backend.Url, "--data", data, "--lang", "it" })
				start.ArgumentList.Add(a);
			if (push != null) { start.ArgumentList.Add("--push"); start.ArgumentList.Add(push); }
			host = Process.Start(start);
			return Read();
		}

		/// <summary>One screen: the lines up to the empty line that ends it.</summary>
		string Read()
		{
			var sb = new StringBuilder();
			string line;
			while (!string.IsNullOrEmpty(line = host.StandardOutput.ReadLine())) sb.AppendLine(line);
			return sb.ToString();
		}

		/// <summary>Closes the app and starts it again on the same phone, as a later launch does (from a push, if given).</summary>
		public string Relaunch(string push = null)
		{
			Quit();
			return Screen = Launch(push);
		}

		public string Do(string command)
		{
			host.StandardInput.WriteLine(command);
			host.StandardOutput.ReadLine(); // the echo of the command
			Screen = Read();
			log.Append("> ").AppendLine(command).Append(Screen);
			return Screen;
		}

		/// <summary>Runs a command and asserts that the screen then shows each text.</summary>
		public string Shows(string command, params string[] texts)
		{
			Do(command);
			Sees(texts);
			return Screen;
		}

		public void Sees(params string[] texts)
		{
			foreach (var t in texts) Assert.True(Screen.Contains(t), "missing \"" + t + "\"; the run:\n" + log);
		}

		/// <summary>Logs in from the menu's Account row.</summary>
		public string LogIn(string email, string password)
		{
			Menu("row: Login");
			Do("tap Login");
			Do("type " + email + " into Indirizzo e-mail");
			Do("type " + password + " into Password");
			return Do("tap LOGIN");
		}

		/// <summary>The seed's admin logs in and opens the panel from the menu.</summary>
		public static AppRun Admin(Action<BackendState> seed = null)
		{
			var run = new AppRun(seed);
			run.LogIn("admin@example.com", "admin2024");
			run.Do("tap Continua la navigazione");
			run.MenuHeader("GIULIA BIANCHI");
			run.Do("tap Pannello di Gestione");
			return run;
		}

		/// <summary>Logs Mario in and passes the "Bentornato" offer if the login brings it.</summary>
		public void LogInMario()
		{
			LogIn("mario.rossi@example.com", "mario2024");
			for (var i = 0; i < 5 && !Screen.Contains("== Bentornato"); i++)
			{
				System.Threading.Thread.Sleep(1000);
				Do("screen");
			}
			if (Screen.Contains("== Bentornato")) Do("tap Continua la navigazione");
		}

		/// <summary>Opens the menu with the Account group expanded, until it shows <paramref name="row"/> (a tap on the group opens or closes it).</summary>
		public string Menu(string row)
		{
			for (var i = 0; i < 4 && !Screen.Contains(row); i++)
				Do(Screen.Contains("(Navigation.MenuPage)") ? "tap Account" : "tap menu");
			return Screen;
		}

		/// <summary>The menu's header, with the drawer opened if it is not open.</summary>
		public void MenuHeader(string header)
		{
			Do("screen");
			// a page the app is still opening may cover the drawer once
			for (var i = 0; i < 2 && !Screen.Contains("(Navigation.MenuPage)"); i++)
				Do(Screen.Contains("toolbar: menu") ? "tap menu" : "tap MenuIcon");
			Sees(header);
		}

		/// <summary>Waits (10 s at most) until the backend's state shows what the run should have done.</summary>
		public void Waits(Func<BackendState, bool> done, string what)
		{
			for (var i = 0; i < 50; i++)
			{
				lock (State) if (done(State)) return;
				System.Threading.Thread.Sleep(200);
			}
			Assert.Fail(what + " did not happen; the run:\n" + log);
		}

		public bool Called(string call) { lock (State) return State.Calls.Contains(call); }

		void Quit()
		{
			host.StandardInput.WriteLine("quit");
			if (!host.WaitForExit(10000)) host.Kill(true);
		}

		public void Dispose()
		{
			Quit();
			if (!shared) Backend.StopAsync().Wait();
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}
}
