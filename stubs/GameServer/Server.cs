// Stand-in for the game's backend (REST, API Platform style, HTTPS on 127.0.0.1:8000 with a self-signed certificate)
// and for Pusher (protocol 7 over a websocket on 127.0.0.1:6001), in memory; written from the game's callers
// (Request, Auth, Room, PusherService).
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer;

public class Server
{
    private class Room
    {
        public int Id;
        public string Token;
        public JsonNode Data;
    }

    private class Participation
    {
        public int Id;
        public Room Room;
        public JsonNode Data;
        public bool Left;
    }

    private record Connection(string SocketId, WebSocket Socket)
    {
        public readonly ConcurrentDictionary<string, bool> Channels = new();
        public readonly SemaphoreSlim Sending = new(1);
    }

    private readonly HashSet<string> _devices = new();
    private readonly List<Room> _rooms = new();
    private readonly List<Participation> _participations = new();
    private readonly ConcurrentDictionary<string, Connection> _connections = new();

    public static WebApplication Build()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, 8000, listen => listen.UseHttps(Certificate()));
            kestrel.Listen(IPAddress.Loopback, 6001);
        });
        var app = builder.Build();
        var server = new Server();
        app.UseWebSockets();
        app.Use(server.CheckDevice);
        app.MapPost("/api/devices", server.PostDevice);
        app.MapPost("/api/rooms", server.PostRoom);
        app.MapPost("/api/participations", server.PostParticipation);
        app.MapPost("/api/messages", server.PostMessage);
        // Any key in the path is accepted here, whereas Pusher refuses an unknown app key.
        app.Map("/app/{key}", server.Pusher);
        return app;
    }

    private static X509Certificate2 Certificate()
    {
        using var key = ECDsa.Create();
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    }

    /// Every route but /api/devices needs the X-AUTH-TOKEN of an issued device.
    private async Task CheckDevice(HttpContext context, Func<Task> next)
    {
        bool known;
        lock (_devices)
        {
            known = _devices.Contains(context.Request.Headers["X-AUTH-TOKEN"].ToString());
        }
        if (context.Request.Path.StartsWithSegments("/api") && context.Request.Path != "/api/devices" && !known)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        await next();
    }

    private IResult PostDevice()
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        lock (_devices)
        {
            _devices.Add(token);
            return Created(new JsonObject { ["id"] = _devices.Count, ["token"] = token });
        }
    }

    private IResult PostRoom(JsonObject body)
    {
        lock (_rooms)
        {
            string token;
            do
            {
                token = Random.Shared.Next(100000, 1000000).ToString();
            } while (_rooms.Any(room => room.Token == token));
            var room = new Room { Id = _rooms.Count + 1, Token = token, Data = body["data"]?.DeepClone() };
            _rooms.Add(room);
            return Created(new JsonObject { ["id"] = room.Id, ["token"] = int.Parse(token), ["data"] = room.Data?.DeepClone() });
        }
    }

    /// Joins the room of that token (404 when none), tells the room's players, and answers with the room and its players.
    private async Task<IResult> PostParticipation(JsonObject body)
    {
        Participation participation;
        JsonObject room;
        lock (_rooms)
        {
            var joined = _rooms.Find(candidate => candidate.Token == body["roomToken"]?.ToString());
            if (joined == null)
            {
                return Results.NotFound();
            }
            participation = new Participation { Id = _participations.Count + 1, Room = joined, Data = body["data"]?.DeepClone() };
            _participations.Add(participation);
            var players = _participations.Where(player => player.Room == joined && !player.Left).Select(Describe);
            room = new JsonObject
            {
                ["id"] = joined.Id, ["token"] = int.Parse(joined.Token), ["data"] = joined.Data?.DeepClone(),
                ["goodParticipations"] = new JsonArray(players.ToArray<JsonNode>())
            };
        }
        await Trigger(participation.Room, "event-newParticipation", Describe(participation), null);
        var answer = Describe(participation);
        answer["room"] = room;
        return Created(answer);
    }

    /// Keeps the state that the message carries and triggers its event on the room's channel (not to socketId's connection).
    private async Task<IResult> PostMessage(JsonObject body)
    {
        Participation participation;
        Room room;
        JsonNode payload;
        lock (_rooms)
        {
            participation = body["participation"] == null ? null : _participations.Find(player => player.Id == IdOf(body["participation"]));
            room = participation?.Room ?? _rooms.Find(candidate => body["room"] != null && candidate.Id == IdOf(body["room"]));
            if (room == null || body["participation"] != null && participation == null)
            {
                return Results.NotFound();
            }
            switch (body["event"]?.ToString())
            {
                case "event-room":
                    room.Data = body["data"]?.DeepClone();
                    payload = body["data"]?.DeepClone();
                    break;
                case "event-participation" or "event-finished":
                    participation.Data = body["data"]?.DeepClone();
                    payload = Describe(participation);
                    break;
                case "event-disconnect":
                    participation.Left = true;
                    payload = new JsonObject { ["id"] = participation.Id };
                    break;
                default:
                    payload = body["data"]?.DeepClone();
                    break;
            }
        }
        await Trigger(room, body["event"]?.ToString(), payload, body["socketId"]?.ToString());
        return Created(body.DeepClone());
    }

    private static int IdOf(JsonNode iri)
    {
        return int.Parse(iri.ToString().Split('/').Last());
    }

    private static JsonObject Describe(Participation participation)
    {
        return new JsonObject { ["id"] = participation.Id, ["data"] = participation.Data?.DeepClone() };
    }

    private static IResult Created(JsonNode content)
    {
        return Results.Json(content, statusCode: StatusCodes.Status201Created);
    }

    private async Task Trigger(Room room, string eventName, JsonNode data, string exceptSocketId)
    {
        var channel = $"channel-room-{room.Id}";
        foreach (var connection in _connections.Values.Where(c => c.Channels.ContainsKey(channel) && c.SocketId != exceptSocketId))
        {
            await Send(connection, eventName, channel, data?.ToJsonString() ?? "{}");
        }
    }

    private static async Task Send(Connection connection, string eventName, string channel, string data)
    {
        var message = new JsonObject { ["event"] = eventName, ["channel"] = channel, ["data"] = data };
        await connection.Sending.WaitAsync();
        try
        {
            await connection.Socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            connection.Sending.Release();
        }
    }

    /// Pusher protocol 7: connection_established, subscribe, ping.
    private async Task Pusher(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        var connection = new Connection($"{Random.Shared.Next()}.{Random.Shared.Next()}", await context.WebSockets.AcceptWebSocketAsync());
        _connections[connection.SocketId] = connection;
        await Send(connection, "pusher:connection_established", null, new JsonObject { ["socket_id"] = connection.SocketId, ["activity_timeout"] = 120 }.ToJsonString());
        var buffer = new byte[65536];
        try
        {
            while (true)
            {
                using var text = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await connection.Socket.ReceiveAsync(buffer, CancellationToken.None);
                    text.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await connection.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
                var message = JsonNode.Parse(text.ToArray());
                var data = message["data"] is JsonValue value ? JsonNode.Parse(value.ToString()) : message["data"];
                // Only pusher:subscribe and pusher:ping get an answer. pusher:unsubscribe is
                // ignored, so a connection keeps receiving a channel's events until it closes,
                // whereas Pusher stops sending them.
                if (message["event"]?.ToString() == "pusher:subscribe")
                {
                    // Any channel is joined without an auth step, whereas Pusher requires one for
                    // private and presence channels.
                    connection.Channels[data["channel"].ToString()] = true;
                    await Send(connection, "pusher_internal:subscription_succeeded", data["channel"].ToString(), "{}");
                }
                else if (message["event"]?.ToString() == "pusher:ping")
                {
                    await Send(connection, "pusher:pong", null, "{}");
                }
            }
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            _connections.TryRemove(connection.SocketId, out _);
        }
    }
}
