// Stand-in for the app's backend and for the playback device: a small server on 127.0.0.1.
// Start: dotnet run --project stubs/Server -- --port 5080 [--sync-port 80] [--data DIR] [--device-ip 127.0.0.1]
// (or CHARTBUILDER_SERVER_PORT, CHARTBUILDER_SYNC_PORT, CHARTBUILDER_SERVER_DATA, CHARTBUILDER_DEVICE_IP); in a test: Program.Start(port).
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ChartBuilder.Server
{
    public class Program
    {
        static readonly JsonSerializerOptions _json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly ConcurrentDictionary<string, byte[]> _files = new ConcurrentDictionary<string, byte[]>();

        public static async Task Main(string[] args)
        {
            var app = Build(args);
            await app.RunAsync();
        }

        /// <summary>Starts a server in this process (port 0 picks a free one) and answers its base address.</summary>
        public static async Task<(WebApplication App, string BaseAddress)> Start(int port = 0, string dataFolder = null, int syncPort = 0)
        {
            var args = new List<string> { "--port", port.ToString(), "--sync-port", syncPort.ToString() };
            if (dataFolder != null)
                args.AddRange(new[] { "--data", dataFolder });
            var app = Build(args.ToArray());
            await app.StartAsync();
            return (app, app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(args);
            var config = builder.Configuration;
            string Setting(string name, string variable, string fallback) => config[name] ?? Environment.GetEnvironmentVariable(variable) ?? fallback;
            var port = int.Parse(Setting("port", "CHARTBUILDER_SERVER_PORT", "5080"));
            var syncPort = int.Parse(Setting("sync-port", "CHARTBUILDER_SYNC_PORT", "80"));
            if (syncPort > 0 && syncPort != port && !IsFree(syncPort))
            {
                Console.Error.WriteLine($"Port {syncPort} is taken: the playback device answers on port {port} only.");
                syncPort = 0;
            }
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, port);
                if (syncPort > 0 && syncPort != port)
                    k.Listen(IPAddress.Loopback, syncPort);
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            var catalogFile = Path.Combine(AppContext.BaseDirectory, "Data", "catalog.json");
            var catalog = Catalog.Load(catalogFile);
            var store = new Store(Setting("data", "CHARTBUILDER_SERVER_DATA", null));
            lock (store.Lock)
            {
                if (!store.Data.Setlists.Any(s => s.IsDemo))
                {
                    var demo = new Setlist
                    {
                        ID = store.NewID(), IsDemo = true, Title = catalog.DemoSetlist.Title, Date = DateTime.UtcNow.Date, Comment = "",
                        Songs = catalog.DemoSetlist.Songs.Select((id, i) => new SetlistSong { ContentID = id, Order = i + 1 }).ToList()
                    };
                    store.AssignIDs(demo, catalog);
                    store.Data.Setlists.Add(demo);
                }
            }
            var api = new Api(store, catalog, Setting("device-ip", "CHARTBUILDER_DEVICE_IP", "127.0.0.1"), syncPort);
            var routes = api.Routes();

            var app = builder.Build();
            app.UseWebSockets();
            app.MapMethods("/public/alive.json", new[] { "GET", "HEAD" }, () => Results.Text("{\"alive\":true}", "application/json"));
            app.MapPost("/chartbuilder/{**path}", async (HttpContext context, string path) =>
            {
                if (!routes.TryGetValue("/" + path.TrimEnd('/'), out var route))
                    return Results.NotFound();
                var request = await Req.ReadAsync(context.Request);
                lock (store.Lock)
                {
                    var call = CallFor(store, store.FindSession(request.Str("hash")));
                    call.R = request;
                    call.Base = $"{context.Request.Scheme}://{context.Request.Host}";
                    if (route.Auth && call.User == null)
                        return Reply(Fail(0, "Your session has ended. Please log in again.", 2));
                    var result = route.Handle(call);
                    store.Save();
                    return result is IResult r ? r : Reply((JsonObject)result);
                }
            });
            app.MapGet("/media/{**path}", (HttpContext context, string path) =>
            {
                byte[] bytes;
                lock (store.Lock)
                    bytes = MediaFile(api, catalog, "/media/" + path, context.Request.Query["sig"]);
                if (bytes == null)
                    return Results.NotFound();
                var type = path.EndsWith(".wav") ? "audio/wav" : path.EndsWith(".pdf") ? "application/pdf" : "image/png";
                return Results.Bytes(bytes, type);
            });
            app.Map("/", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    await context.Response.WriteAsync("Stand-in server for the chart app's backend and playback device.\n");
                    return;
                }
                var protocol = context.WebSockets.WebSocketRequestedProtocols.Contains("ps-protocol") ? "ps-protocol" : null;
                using var socket = await context.WebSockets.AcceptWebSocketAsync(protocol);
                await PlayAsync(socket, store, context.RequestAborted);
            });
            return app;
        }

        static bool IsFree(int port)
        {
            try
            {
                var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        public static Call CallFor(Store store, Session session)
        {
            var call = new Call { Session = session };
            if (session != null)
            {
                call.User = store.UserByID(session.UserID);
                call.Member = store.Membership(session.UserID, session.CustomerID);
                call.Org = store.Org(session.CustomerID);
            }
            return call;
        }

        // Replies: JSON objects with the result type beside the payload

        public static JsonNode Node(object value) => JsonSerializer.SerializeToNode(value, _json);

        public static JsonObject Ok(object payload = null)
        {
            var reply = payload == null ? new JsonObject() : payload as JsonObject ?? Node(payload).AsObject();
            reply["type"] = 1;
            return reply;
        }

        /// <summary>Type 0 not authenticated, 3 validation, 4 unauthorized, 6 no content subscription; error code 1 missing field, 2 invalid hash, 3 setlist not found.</summary>
        public static JsonObject Fail(int type, string message, int errorCode = 0) =>
            new JsonObject { ["type"] = type, ["message"] = message, ["messageTitle"] = type == 6 ? "Subscription required" : "", ["errorCode"] = errorCode };

        static IResult Reply(JsonObject reply) => Results.Text(reply.ToJsonString(_json), "application/json", Encoding.UTF8);

        /// <summary>One page (numbered from 1) of a list, with the page count and the total.</summary>
        public static JsonObject Page(Req r, int defaultSize, string listName, IEnumerable<object> items)
        {
            var all = items.ToList();
            var size = r.Int("pageSize", defaultSize);
            size = size > 0 ? size : defaultSize;
            var page = Math.Max(1, r.Int("pageNumber", "page"));
            return Ok(new JsonObject
            {
                ["pageNumber"] = page, ["totalPages"] = (all.Count + size - 1) / size, ["totalRecords"] = all.Count,
                [listName] = Node(all.Skip((page - 1) * size).Take(size).ToList())
            });
        }

        // Files: made on first request and kept

        static byte[] MediaFile(Api api, Catalog catalog, string path, string sig)
        {
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var name = Path.GetFileNameWithoutExtension(parts[^1]).Split('-');
            switch (parts[1])
            {
                case "image" when name.Length == 3 && int.TryParse(name[2], out var size):
                    return _files.GetOrAdd(path, _ => Media.Cover(name[0] + name[1], Math.Clamp(size, 16, 600)));
                case "waveform" when int.TryParse(name[0], out var stemID):
                    var stem = api.Stem(stemID);
                    return stem.Song == null ? null : _files.GetOrAdd(path, _ => Media.Waveform(Media.Mix(stem.Song, stem.KeyIndex, catalog.Parts.SelectMany(p => p.Parts),
                        stem.Part.ID, "up", Enumerable.Range(0, stem.Song.Sections.Count).ToList())));
                case "pdf" when int.TryParse(name[0], out var pdfID) && Api.IsSigned(path, sig):
                    var song = catalog.Song(pdfID / 10);
                    return song == null || !song.Pdf || pdfID % 10 < 1 || pdfID % 10 > song.Charts.Count ? null
                        : _files.GetOrAdd(path, _ => Media.LeadSheet(song, pdfID % 10 - 1, catalog.ArtistOf(song).Name));
                case "mix" when name.Length >= 3 && int.TryParse(name[0], out var mixStemID) && int.TryParse(name[1], out var keyID):
                    var preview = name.Length == 4 && name[3] == "preview";
                    if (!preview && !Api.IsSigned(path, sig))
                        return null;
                    var mix = api.Stem(mixStemID);
                    if (mix.Song == null || keyID < 1 || keyID > mix.Song.Charts.Count)
                        return null;
                    var arranged = parts[2] == "Arrangements" && int.TryParse(parts[3], out var setlistSongID) ? api.SectionOrder(mix.Song, setlistSongID) : null;
                    var order = arranged ?? Enumerable.Range(0, mix.Song.Sections.Count).ToList();
                    var (start, end) = preview ? Api.PreviewWindow(mix.Song) : (0, 0);
                    byte[] Make() => Media.Mix(mix.Song, keyID - 1, catalog.Parts.SelectMany(p => p.Parts), mix.Part.ID, name[2], order, start, end);
                    return arranged == null ? _files.GetOrAdd(path, _ => Make()) : Make();
            }
            return null;
        }

        // The playback device: sends the setlist it plays, a heartbeat every 2 s and the next section every 4 s

        static async Task PlayAsync(WebSocket socket, Store store, CancellationToken cancel)
        {
            var receive = Task.Run(async () =>
            {
                var buffer = new byte[256];
                while (socket.State == WebSocketState.Open && (await socket.ReceiveAsync(buffer, cancel)).MessageType != WebSocketMessageType.Close)
                {
                }
            });
            int setlistID = 0, version = 0, position = 0;
            for (var tick = 0; socket.State == WebSocketState.Open && !receive.IsCompleted && !cancel.IsCancellationRequested; tick++)
            {
                var messages = new List<object>();
                lock (store.Lock)
                {
                    var setlist = store.DeviceSetlist();
                    var sections = setlist.Songs.OrderBy(s => s.Order)
                        .SelectMany(s => s.Sections.OrderBy(x => x.Order).Select(x => (Song: s.ID, Section: x.SetlistSongSectionID, SongSection: x.SongSectionID))).ToList();
                    if (setlist.ID != setlistID || setlist.Version != version)
                    {
                        (setlistID, version, position) = (setlist.ID, setlist.Version, 0);
                        messages.Add(new { type = "newSetlist", setlistID, setlistVersion = version, isDemo = setlist.IsDemo });
                    }
                    else if (tick % 2 == 0 && sections.Count > 0)
                    {
                        position = (position + 1) % sections.Count;
                        messages.Add(new { type = "nextSection", setlistSongID = sections[position].Song, setlistSongSectionID = sections[position].Section, songSectionID = sections[position].SongSection });
                    }
                    var at = sections.Count > 0 ? sections[position] : default;
                    messages.Add(new { type = "heartbeat", setlistSongID = at.Song, setlistSongSectionID = at.Section, songSectionID = at.SongSection, setlistID, setlistVersion = version, isDemo = setlist.IsDemo });
                }
                try
                {
                    foreach (var message in messages)
                        await socket.SendAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message, _json)), WebSocketMessageType.Text, true, cancel);
                    await Task.WhenAny(Task.Delay(2000, cancel), receive);
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is WebSocketException)
                {
                    break;
                }
            }
            if (socket.State == WebSocketState.CloseReceived)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
    }

    /// <summary>
    /// A request's fields, from a form post (the client's flattened body: a.b, list[0].field, list[0]) or a JSON
    /// body flattened the same way; names match case-insensitively.
    /// </summary>
    public class Req
    {
        readonly Dictionary<string, string> _fields;

        public Req(Dictionary<string, string> fields)
        {
            _fields = new Dictionary<string, string>(fields, StringComparer.OrdinalIgnoreCase);
        }

        public static async Task<Req> ReadAsync(HttpRequest request)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (request.HasFormContentType)
            {
                foreach (var field in await request.ReadFormAsync())
                    fields[field.Key] = field.Value.ToString();
            }
            else if (request.ContentType?.Contains("json") == true)
            {
                var node = await JsonNode.ParseAsync(request.Body);
                Flatten(node, "", fields);
            }
            return new Req(fields);
        }

        static void Flatten(JsonNode node, string path, Dictionary<string, string> fields)
        {
            switch (node)
            {
                case JsonObject o:
                    foreach (var p in o)
                        Flatten(p.Value, path == "" ? p.Key : $"{path}.{p.Key}", fields);
                    break;
                case JsonArray a:
                    if (a.Count == 0)
                        fields[path] = "[]";
                    for (var i = 0; i < a.Count; i++)
                        Flatten(a[i], $"{path}[{i}]", fields);
                    break;
                case JsonValue v:
                    fields[path] = v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
                    break;
            }
        }

        string Raw(string[] names) => names.Select(n => _fields.TryGetValue(n, out var v) ? v : null).FirstOrDefault(v => v != null);

        public bool Has(string name) => _fields.Keys.Any(k => k.Equals(name, StringComparison.OrdinalIgnoreCase) || k.StartsWith(name + "[", StringComparison.OrdinalIgnoreCase));
        public string Str(params string[] names) => Raw(names);
        public int Int(params string[] names) => IntOrNull(names) ?? 0;
        public int Int(string name, int fallback) => IntOrNull(name) ?? fallback;
        public int? IntOrNull(params string[] names) => int.TryParse(Raw(names), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
        public decimal Decimal(params string[] names) => decimal.TryParse(Raw(names), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : 0;
        public bool Bool(params string[] names) => bool.TryParse(Raw(names), out var v) && v;

        /// <summary>Dates as the client's forms send them (MM/dd/yyyy HH:mm:ss, UTC) or ISO 8601; always UTC.</summary>
        public DateTime? Date(params string[] names)
        {
            var raw = Raw(names);
            const DateTimeStyles utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            if (DateTime.TryParseExact(raw, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, utc, out var date)
                || DateTime.TryParse(raw, CultureInfo.InvariantCulture, utc, out date))
                return date;
            return null;
        }

        /// <summary>The items of list[i] in index order, each a Req of its fields ("" for a plain value).</summary>
        public List<Req> List(string name)
        {
            var prefix = name + "[";
            return _fields.Where(f => f.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Select(f =>
                {
                    var close = f.Key.IndexOf(']', prefix.Length);
                    var rest = f.Key.Substring(close + 1).TrimStart('.');
                    return (Index: int.Parse(f.Key.Substring(prefix.Length, close - prefix.Length)), Field: rest, f.Value);
                })
                .GroupBy(f => f.Index).OrderBy(g => g.Key)
                .Select(g => new Req(g.GroupBy(f => f.Field).ToDictionary(f => f.Key, f => f.First().Value))).ToList();
        }
    }
}
