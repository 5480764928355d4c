// Stand-in of the app's backend for local runs and tests: the live broadcasts and the one-to-one calls, and the stand-in of the video service's real-time messaging (RTM): it logs the apps in with the tokens the backend issued, joins them to channels and relays their messages to the other members.
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>The video service's account of the business (seed "video"): app id, titles, whether a viewer may write, the RTMP addresses of the broadcast.</summary>
public class VideoService
{
	public string AppId { get; set; }
	public string Titolo { get; set; }
	public string TitoloCall { get; set; }
	public bool Interactive { get; set; } = true;
	public List<string> RtmpUrl { get; set; } = new();
}

/// <summary>A live broadcast an admin started: its channels, the stream the host's phone reported, who watches it.</summary>
public class Diretta
{
	public string Id { get; set; }
	public string IdHost { get; set; }
	public string Token { get; set; }
	public string IdStream { get; set; }
	public string Quality { get; set; }
	public string Inizio { get; set; }
	public string UltimoStayUp { get; set; }
	public bool Chiusa { get; set; }
	/// <summary>RTM accounts of the viewers who opened it and have not left.</summary>
	public HashSet<string> Spettatori { get; } = new();
	/// <summary>The host's chat messages, as approved by the server.</summary>
	public List<string> Messaggi { get; } = new();
	public string Canale => "diretta_" + Id;
	public string CanaleRtm => "diretta_" + Id + "_rtm";
}

/// <summary>One app logged in to the messaging service, and the channels it joined.</summary>
public class RtmClient
{
	public string Account;
	public readonly HashSet<string> Channels = new();
	internal SocketClient Link;
}

public partial class BackendState
{
	public VideoService Video { get; set; } = new();
	public List<Diretta> Dirette { get; } = new();
	public Diretta DirettaInCorso => Dirette.LastOrDefault(d => !d.Chiusa);
	/// <summary>RTM account → the token issued to it (user_token), and → the user id it belongs to (null for a guest's device).</summary>
	public Dictionary<string, string> RtmTokens { get; } = new();
	public Dictionary<string, string> RtmOwners { get; } = new();
	/// <summary>Call id → the stream id the admin's phone reported (set_stream_call).</summary>
	public Dictionary<string, string> CallStreams { get; } = new();
	/// <summary>Pushes "send_push" sent to every customer: the live's title.</summary>
	public List<string> LivePushes { get; } = new();
	public List<RtmClient> RtmClients { get; } = new();
	/// <summary>Every message relayed: "channel|from|MESSAGE_TYPE".</summary>
	public List<string> RtmLog { get; } = new();
	int nextVideoId = 1;

	public string NewVideoId() => (nextVideoId++).ToString();

	static string Frame(JsonObject o) => o.ToJsonString(BackendServer.Out);

	/// <summary>Sends a message to the members of channel but the sender; returns how many got it.</summary>
	public int RtmRelay(string channel, string from, JsonObject message)
	{
		List<RtmClient> to;
		lock (this)
		{
			to = RtmClients.Where(c => c.Channels.Contains(channel) && c.Account != from).ToList();
			RtmLog.Add(channel + "|" + from + "|" + message?["MessageType"]);
		}
		var text = Frame(new JsonObject { ["op"] = "message", ["channel"] = channel, ["from"] = from, ["message"] = message?.DeepClone() });
		foreach (var c in to) _ = c.Link.SendAsync(text);
		return to.Count;
	}

	void RtmMembership(RtmClient client, string channel, string op)
	{
		List<RtmClient> to;
		lock (this) to = RtmClients.Where(c => c != client && c.Channels.Contains(channel)).ToList();
		var text = Frame(new JsonObject { ["op"] = op, ["channel"] = channel, ["account"] = client.Account });
		foreach (var c in to) _ = c.Link.SendAsync(text);
	}

	/// <summary>POST /_control/rtm {channel, message}: the service's console sends a message to a channel (as the account "console").</summary>
	public async Task RtmControl(HttpContext ctx)
	{
		JsonObject m;
		try { m = JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync()) as JsonObject; }
		catch (JsonException) { m = null; }
		var channel = (string)m?["channel"];
		var reply = channel == null || m["message"] is not JsonObject msg
			? Api.Error("channel and message missing")
			: new JsonObject { ["success"] = 1, ["sent"] = RtmRelay(channel, "console", msg) };
		ctx.Response.ContentType = "application/json; charset=utf-8";
		await ctx.Response.WriteAsync(reply.ToJsonString(BackendServer.Out));
	}

	/// <summary>
	/// The messaging service's socket (/rtm). The app sends {op: login (account, token), join, leave, members, send (channel, message)};
	/// the service answers login {ok}, joined, left, members {count: the members, the app among them}, and tells the other members
	/// member_joined, member_left and message {from, message}.
	/// </summary>
	public async Task ServeRtm(HttpContext ctx, CancellationToken stopping)
	{
		if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
		var client = new RtmClient { Link = new SocketClient { Socket = await ctx.WebSockets.AcceptWebSocketAsync() } };
		using var stop = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, stopping);
		var buffer = new byte[16384];
		try
		{
			while (client.Link.Socket.State == WebSocketState.Open)
			{
				var ms = new MemoryStream();
				WebSocketReceiveResult r;
				do
				{
					r = await client.Link.Socket.ReceiveAsync(buffer, stop.Token);
					ms.Write(buffer, 0, r.Count);
				} while (!r.EndOfMessage);
				if (r.MessageType == WebSocketMessageType.Close)
				{
					await client.Link.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
					break;
				}
				JsonObject o;
				try { o = JsonNode.Parse(Encoding.UTF8.GetString(ms.ToArray())) as JsonObject; }
				catch (JsonException) { continue; }
				string op = (string)o?["op"], channel = (string)o?["channel"];
				switch (op)
				{
					case "login":
						string account = (string)o["account"], token = (string)o["token"];
						bool ok;
						lock (this)
						{
							ok = account != null && RtmTokens.TryGetValue(account, out var issued) && issued == token;
							if (ok) { client.Account = account; RtmClients.Add(client); }
						}
						await client.Link.SendAsync(Frame(new JsonObject { ["op"] = "login", ["ok"] = ok }));
						break;
					case "join" when client.Account != null && channel != null:
						lock (this) client.Channels.Add(channel);
						await client.Link.SendAsync(Frame(new JsonObject { ["op"] = "joined", ["channel"] = channel }));
						RtmMembership(client, channel, "member_joined");
						break;
					case "leave" when client.Account != null && channel != null:
						bool was;
						lock (this) was = client.Channels.Remove(channel);
						await client.Link.SendAsync(Frame(new JsonObject { ["op"] = "left", ["channel"] = channel }));
						if (was) RtmMembership(client, channel, "member_left");
						break;
					case "members" when client.Account != null && channel != null:
						int count;
						lock (this) count = client.Channels.Contains(channel) ? RtmClients.Count(c => c.Channels.Contains(channel)) : 0;
						await client.Link.SendAsync(Frame(new JsonObject { ["op"] = "members", ["channel"] = channel, ["ok"] = count > 0, ["count"] = count }));
						break;
					case "send" when client.Account != null && channel != null && client.Channels.Contains(channel):
						RtmRelay(channel, client.Account, o["message"] as JsonObject);
						break;
				}
			}
		}
		catch (Exception ex) when (ex is WebSocketException or OperationCanceledException) { }
		finally
		{
			List<string> channels;
			lock (this) { RtmClients.Remove(client); channels = client.Channels.ToList(); client.Channels.Clear(); }
			foreach (var ch in channels) RtmMembership(client, ch, "member_left");
		}
	}
}
