// Stand-in for the game's server. It is not the real server: it serves, from the JSON data file it is
// started with, what the scripts ask of it, on 127.0.0.1:
//   GET  /sectors/{key}/objects  and  GET /sectors/{key}/spawns   (bare arrays from the file; 404 if absent)
//   POST /player/faction  {"factionId": n} with "Authorization: Bearer <token>": the faction's home sector
//        for a token the file lists, 401 for any other.
// Data file: { "sectors": { "<key>": { "objects": [...], "spawns": [...] } },
//              "tokens": ["..."], "homeSectors": { "1": "alpha-prime", ... } }
// Run: dotnet run --project stubs/GameServer -- data.json [port]   (port 0 = a free one)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class StandInServer : IDisposable
    {
        readonly JObject _data;
        readonly HttpListener _listener = new HttpListener();

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}";

        public StandInServer(string dataFile, int port = 0)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile));
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            int status = 404;
            JToken body = new JObject { ["error"] = "not found" };

            if (request.HttpMethod == "GET" && path.Length == 3 && path[0] == "sectors" && (path[2] == "objects" || path[2] == "spawns"))
            {
                if (_data["sectors"]?[path[1]] is JObject sector)
                {
                    status = 200;
                    body = sector[path[2]] ?? new JArray();
                }
            }
            else if (request.HttpMethod == "POST" && string.Join("/", path) == "player/faction")
            {
                (status, body) = SetFaction(request);
            }

            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { /* the client went away */ }
        }

        (int, JToken) SetFaction(HttpListenerRequest request)
        {
            var auth = request.Headers["Authorization"] ?? "";
            var token = auth.StartsWith("Bearer ") ? auth.Substring(7) : "";
            var tokens = (_data["tokens"] as JArray)?.Select(t => (string)t) ?? Enumerable.Empty<string>();
            if (token == "" || !tokens.Contains(token))
                return (401, new JObject { ["error"] = "invalid token" });

            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            var factionId = (string)JObject.Parse(reader.ReadToEnd())["factionId"];
            var home = (string)_data["homeSectors"]?[factionId ?? ""];
            if (home == null)
                return (400, new JObject { ["error"] = "unknown faction" });
            return (200, new JObject { ["success"] = true, ["homeSector"] = home });
        }

        public void Dispose() => _listener.Close();

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: GameServer <data.json> [port]");
                return;
            }
            using var server = new StandInServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 7800);
            Console.WriteLine($"[GameServer] Stand-in listening on {server.BaseUrl}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
