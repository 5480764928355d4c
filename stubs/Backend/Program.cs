// Stand-in of the app's backend for local runs and tests: `dotnet run -- [--urls http://127.0.0.1:5080] [--seed seed.json]`.
namespace Backend;

public static class Program
{
	public static async Task Main(string[] args)
	{
		string Arg(string name, string def) => Array.IndexOf(args, name) is var i && i >= 0 && i + 1 < args.Length ? args[i + 1] : def;
		var server = BackendServer.Start(Arg("--urls", "http://127.0.0.1:5080"), Arg("--seed", null));
		Console.WriteLine("Backend stand-in listening on " + server.Url);
		await server.WaitForShutdownAsync();
	}
}
