// Stand-in of the app's backend for local runs and tests: the HTTP host, the api_*.php routing and the queue websocket.
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Backend;

public sealed class BackendServer
{
	internal static readonly JsonSerializerOptions Out = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static readonly Regex PaymentPage = new(@"^(braintree_|clearpay_|stripe_|satispay_checkout)\w*\.php$|^paypal/\w*payment_form\.php$", RegexOptions.IgnoreCase);

	readonly WebApplication _app;

	public string Url { get; }
	public BackendState State { get; }

	BackendServer(WebApplication app, BackendState state, string url)
	{
		_app = app; State = state; Url = url;
	}

	/// <summary>Loads the seed (default: seed.json beside the assembly) and listens on url (port 0 picks a free one).</summary>
	public static BackendServer Start(string url, string seedPath = null)
	{
		var state = BackendState.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
		var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
		builder.WebHost.UseUrls(url);
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		var app = builder.Build();
		app.UseWebSockets();
		app.Map("/ws/{**rest}", ctx => Socket(ctx, state, app.Lifetime.ApplicationStopping));
		app.MapPost("/_control/socket", ctx => Control(ctx, state));
		app.Map("/rtm", ctx => state.ServeRtm(ctx, app.Lifetime.ApplicationStopping));
		app.MapPost("/_control/rtm", ctx => state.RtmControl(ctx));
		app.MapPost("/_control/fail/{endpoint}", ctx => Fail(ctx, state, true));
		app.MapDelete("/_control/fail/{endpoint}", ctx => Fail(ctx, state, false));
		app.MapDelete("/_control/sessions", ctx => { lock (state) state.Sessions.Clear(); return Reply(ctx, new JsonObject { ["success"] = 1 }); });
		app.Map("/{host}/version_2/{**rest}", ctx => Dispatch(ctx, state));
		app.MapGet("/files/{name}", ctx => state.PublicFiles.TryGetValue((string)ctx.Request.RouteValues["name"], out var f) ? ctx.Response.Body.WriteAsync(Convert.FromBase64String(f)).AsTask() : Reply(ctx, Api.Error("file not found", "404"), 404));
		app.MapFallback(ctx => Reply(ctx, Api.Error("unknown endpoint " + ctx.Request.Path)));
		app.StartAsync().GetAwaiter().GetResult();
		var bound = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
		state.PublicUrl = bound;
		return new BackendServer(app, state, bound);
	}

	public async Task StopAsync()
	{
		await _app.StopAsync();
		await _app.DisposeAsync();
	}

	public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

	static Task Reply(HttpContext ctx, JsonObject body, int status = 200)
	{
		ctx.Response.StatusCode = status;
		ctx.Response.ContentType = "application/json; charset=utf-8";
		return ctx.Response.WriteAsync(body.ToJsonString(Out));
	}

	/// <summary>Keys from the query, then from a form, multipart or JSON body (as PHP's $_REQUEST).</summary>
	static async Task<Dictionary<string, string>> ReadParams(HttpRequest rq)
	{
		// Unlike PHP's $_REQUEST, which takes no keys from a JSON body and keeps uploaded files in
		// $_FILES, this map also gets the fields of a JSON object body, and for each file part its
		// file name under the part's name plus its bytes in base64 under "file:" and the file
		// name.
		var p = new Dictionary<string, string>();
		foreach (var kv in rq.Query) p[kv.Key] = kv.Value.ToString();
		try
		{
			if (rq.HasFormContentType)
			{
				var form = await rq.ReadFormAsync();
				foreach (var kv in form) p[kv.Key] = kv.Value.ToString();
				// a file part is known by its file name; its bytes (base64) under "file:" + its file name
				foreach (var f in form.Files)
				{
					p[f.Name] = f.FileName;
					using var ms = new MemoryStream();
					await f.CopyToAsync(ms);
					p["file:" + f.FileName] = Convert.ToBase64String(ms.ToArray());
				}
			}
			else if (rq.ContentType?.Contains("json") == true)
			{
				using var doc = await JsonDocument.ParseAsync(rq.Body);
				if (doc.RootElement.ValueKind == JsonValueKind.Object)
					foreach (var e in doc.RootElement.EnumerateObject())
						p[e.Name] = e.Value.ValueKind switch { JsonValueKind.String => e.Value.GetString(), JsonValueKind.Null => null, _ => e.Value.GetRawText() };
			}
		}
		catch (Exception ex) when (ex is JsonException or InvalidDataException) { }
		return p;
	}

	static async Task Dispatch(HttpContext ctx, BackendState state)
	{
		var endpoint = ((string)ctx.Request.RouteValues["rest"] ?? "").ToLowerInvariant();
		if (PaymentPage.IsMatch(endpoint))
		{
			// Billing service: the payment is never made, so the page never goes on to success.php.
			ctx.Response.ContentType = "text/html; charset=utf-8";
			await ctx.Response.WriteAsync("<html><body><h1>Pagamento non effettuato</h1><p>Il servizio di pagamento non è disponibile.</p></body></html>");
			return;
		}
		var p = await ReadParams(ctx.Request);
		JsonObject body;
		int status = 200;
		lock (state)
		{
			p.TryGetValue("action", out var action);
			state.Calls.Add(string.IsNullOrEmpty(action) ? endpoint : endpoint + ":" + action);
			if (state.Failing.Contains(endpoint))
			{
				body = Api.Error("server_error", "500");
				status = 500;
			}
			else
				body = new Api(state, p).Handle(endpoint);
		}
		await Reply(ctx, body, status);
	}

	/// <summary>POST /_control/fail/{endpoint}: the endpoint answers with a server error until the DELETE of the same path.</summary>
	static Task Fail(HttpContext ctx, BackendState state, bool on)
	{
		var endpoint = ((string)ctx.Request.RouteValues["endpoint"]).ToLowerInvariant();
		lock (state)
			if (on) state.Failing.Add(endpoint); else state.Failing.Remove(endpoint);
		return Reply(ctx, new JsonObject { ["success"] = 1 });
	}

	/// <summary>POST {type, id_coda_next, title, message}: tuo_turno without id_coda_next calls the next ticket, in_gestione takes id_coda_next in hand.</summary>
	static async Task Control(HttpContext ctx, BackendState state)
	{
		JsonObject m;
		try { m = JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync()) as JsonObject; }
		catch (JsonException) { m = null; }
		var type = (string)m?["type"];
		if (type == null) { await Reply(ctx, Api.Error("type missing")); return; }
		string id = (string)m["id_coda_next"], title = (string)m["title"], message = (string)m["message"];
		int sent = state.Sockets.Count;
		if (type == "tuo_turno" && id == null)
			id = state.CallNext(title: title, message: message)?.Id;
		else if (type != "in_gestione" || state.StartHandling(id, title, message) == null)
			sent = state.PushSocket(type, id, title, message);
		await Reply(ctx, new JsonObject { ["success"] = 1, ["sent"] = sent, ["id_coda_next"] = id });
	}

	/// <summary>Each message the app sends is its identity {id_attivita, device, id_cliente}; a keep-alive goes out every 5 s (the app reconnects after 10 s of silence).</summary>
	static async Task Socket(HttpContext ctx, BackendState state, CancellationToken stopping)
	{
		if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
		var client = new SocketClient { Socket = await ctx.WebSockets.AcceptWebSocketAsync() };
		lock (state) state.Sockets.Add(client);
		using var stop = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, stopping);
		_ = Task.Run(async () =>
		{
			while (client.Socket.State == WebSocketState.Open && !stopping.IsCancellationRequested)
			{
				await Task.Delay(5000);
				await client.SendAsync("{\"type\":\"keepalive\"}");
			}
		});
		var buffer = new byte[8192];
		try
		{
			while (client.Socket.State == WebSocketState.Open)
			{
				var ms = new MemoryStream();
				WebSocketReceiveResult r;
				do
				{
					r = await client.Socket.ReceiveAsync(buffer, stop.Token);
					ms.Write(buffer, 0, r.Count);
				} while (!r.EndOfMessage);
				if (r.MessageType == WebSocketMessageType.Close)
				{
					await client.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
					break;
				}
				try
				{
					if (JsonNode.Parse(Encoding.UTF8.GetString(ms.ToArray())) is JsonObject o)
						lock (state)
						{
							client.IdAttivita = o["id_attivita"]?.ToString();
							client.Device = o["device"]?.ToString();
							client.IdCliente = o["id_cliente"]?.ToString();
						}
				}
				catch (JsonException) { }
			}
		}
		catch (Exception ex) when (ex is WebSocketException or OperationCanceledException) { }
		finally
		{
			lock (state) state.Sockets.Remove(client);
		}
	}
}
