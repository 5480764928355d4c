/*
 * Tests the app's HttpHelper against a real HTTP listener on loopback. Endpoint records each
 * request and replies through its replaceable Answer function. Call builds the helper on the main
 * thread, subscribes to OnResult and OnError, and blocks until either completes a
 * TaskCompletionSource. The tests point AppConfigs.Server at the listener and reset it in finally,
 * so other tests use the default address again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Valsaria.Utils;
using Valsaria.Errors;
using Xunit;
using AppHttpHelper = Prometheus.Core.Utils.HttpHelper;
using AppConfigs = Prometheus.Core.Configs;

namespace Prometheus.Tests
{
	/// <summary>A backend endpoint on 127.0.0.1 that records each request and answers with a given body.</summary>
	sealed class Endpoint : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly string Url;
		public readonly List<(string Method, string Path, string Query, string ContentType, string Body)> Requests = new();
		/// <summary>
		/// By default every path gets status 200 and a success of 1, which the helper parses into
		/// HttpResponse.Success.
		/// </summary>
		public Func<string, (int, string)> Answer = path => (200, "{\"success\":1}");

		public Endpoint()
		{
			// Binding to port 0 makes the system assign a free port. It is read and released, and
			// the HttpListener then takes it.
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			var port = ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();
			Url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			Task.Run(Serve);
		}

		async Task Serve()
		{
			// The loop ends when GetContextAsync throws, as it does once Dispose closes the
			// listener.
			while (listener.IsListening)
			{
				HttpListenerContext c;
				try { c = await listener.GetContextAsync(); } catch { return; }
				var body = new StreamReader(c.Request.InputStream).ReadToEnd();
				// Requests is locked because Serve runs on a thread-pool task while the tests read
				// the list.
				lock (Requests) Requests.Add((c.Request.HttpMethod, c.Request.Url.AbsolutePath, c.Request.Url.Query, c.Request.ContentType, body));
				var (status, text) = Answer(c.Request.Url.AbsolutePath);
				c.Response.StatusCode = status;
				var bytes = System.Text.Encoding.UTF8.GetBytes(text);
				c.Response.OutputStream.Write(bytes);
				c.Response.Close();
			}
		}

		public void Dispose() => listener.Close();
	}

	public class HttpHelperTests
	{
		/// <summary>Calls the app's helper and waits for OnResult (the parsed reply) or OnError.</summary>
		static (HttpResponse Response, Exception Error) Call(Action<AppHttpHelper> send)
		{
			var done = new TaskCompletionSource<(HttpResponse, Exception)>();
			Boot.OnMain(() =>
			{
				var h = new AppHttpHelper();
				// TrySetResult lets only the first of OnResult or OnError decide the outcome; a
				// later event is ignored.
				h.OnResult += (s, e) => done.TrySetResult((((HttpHelperEventArgs<HttpResponse>)e).response, null));
				h.OnError += (s, e) => done.TrySetResult((null, e));
				send(h);
			});
			return Boot.Wait(done.Task);
		}

		[Fact]
		public void EachCallReachesTheBackendWithTheStaticParamsAndParsesTheReply()
		{
			using var server = new Endpoint();
			AppConfigs.Server = server.Url;
			try
			{
				var q = new Dictionary<string, string> { ["action"] = "get" };
				Assert.Equal(1, Call(h => h.Get<HttpResponse>("api_test.php", q)).Response.Success);
				Assert.Equal(1, Call(h => h.Post<HttpResponse>("api_test.php", null, new Dictionary<string, string> { ["nome"] = "Anna" })).Response.Success);
				Assert.Equal(1, Call(h => h.JsonPost<HttpResponse>("api_test.php", null, new Dictionary<string, string> { ["nome"] = "Bruno" })).Response.Success);
				var file = new KeyValuePair<string, FileByteStream>("media", new FileByteStream { FileName = "a.jpg", ByteStream = new byte[] { 1, 2, 3 } });
				Assert.Equal(1, Call(h => h.MultipartPost<HttpResponse>("api_test.php", null, file)).Response.Success);

				var r = server.Requests;
				// All four calls share one path: the app's default segment and version placed
				// after the server, then the endpoint.
				Assert.All(r, x => Assert.Equal("/sampleapp/version_2/api_test.php", x.Path));
				Assert.Equal(new[] { "GET", "POST", "POST", "POST" }, r.Select(x => x.Method));
				// The GET carries the caller's action plus the static parameters the helper adds:
				// language, time, api_key and the device id.
				var query = System.Web.HttpUtility.ParseQueryString(r[0].Query);
				Assert.Equal("get", query["action"]);
				Assert.Equal("_it", query["language"]);
				Assert.False(string.IsNullOrEmpty(query["time"]));
				Assert.False(string.IsNullOrEmpty(query["api_key"]));
				Assert.Equal(Valsaria.Configs.DeviceId, query["device"]);
				// Post sends the fields form-encoded, JsonPost sends a JSON body, and
				// MultipartPost sends a multipart body naming the file field.
				Assert.Contains("nome=Anna", r[1].Body);
				Assert.Contains("\"nome\":\"Bruno\"", r[2].Body);
				Assert.StartsWith("multipart/form-data", r[3].ContentType);
				Assert.Contains("name=media", r[3].Body);
			}
			finally { AppConfigs.Server = null; }
		}

		[Fact]
		public void AReplyThatIsNotJsonOrNoServerAtAllGoesToOnError()
		{
			using var server = new Endpoint { Answer = path => (500, "<html>Internal Server Error</html>") };
			AppConfigs.Server = server.Url;
			try
			{
				// A 500 with an HTML body cannot be parsed as the reply, so it surfaces through
				// OnError as HttpResponseException.
				Assert.IsType<HttpResponseException>(Call(h => h.Get<HttpResponse>("api_test.php")).Error);
				// With the listener closed, the connection itself fails, and OnError still fires
				// with some error.
				server.Dispose();
				Assert.NotNull(Call(h => h.Post<HttpResponse>("api_test.php")).Error);
			}
			finally { AppConfigs.Server = null; }
		}
	}
}
