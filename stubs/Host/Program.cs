// Entry point of the host stand-in: starts the app as the Android activity would, then reads commands from standard input.
using System;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string data = "host-data", lang = null, push = null;
			for (var i = 0; i + 1 < args.Length; i += 2)
				switch (args[i])
				{
					case "--server": Prometheus.Core.Configs.Server = args[i + 1].TrimEnd('/'); break;
					case "--data": data = args[i + 1]; break;
					case "--lang": lang = args[i + 1]; break;
					case "--push": push = args[i + 1]; break;
					default: Console.Error.WriteLine("usage: Host [--server URL] [--data DIR] [--lang CODE] [--push JSON]"); return 2;
				}
			HostApp.Boot(data, lang);
			// each screen ends with an empty line
			Console.WriteLine(HostApp.Start(push));
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit") break;
				if (line.Trim().Length == 0) continue;
				Console.WriteLine("> " + line.Trim());
				Console.WriteLine(HostApp.Step(line));
			}
			return 0;
		}
	}
}
