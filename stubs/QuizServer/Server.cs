// Stand-in for the quiz API server: answers POST /Api/Api2.ashx?AuthCode=... with JSON-RPC 2.0.
// Quiz content comes from its data file; players, games and feedback live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace QuizServer
{
    public class Server : IDisposable
    {
        /// <summary>The error code the app reads as "outdated app".</summary>
        public const int OutdatedApp = 1003;

        class Player
        {
            public int Id;
            public string DeviceId;
            public string Name;
            public long LastLogon;
        }

        class Game
        {
            public int Id, User1, User2, ProfId;
            public short Result1;
            public short? Result2;
            public long Time1, Time2;
        }

        readonly HttpListener listener = new HttpListener();
        readonly string authCode;
        readonly JObject data;
        readonly object gate = new object();
        readonly List<Player> players = new List<Player>();
        readonly List<Game> games = new List<Game>();
        readonly List<string> calls = new List<string>();
        readonly List<JArray> feedback = new List<JArray>();

        public Server(int port, string authCode, string dataPath)
        {
            this.authCode = authCode;
            data = JObject.Parse(File.ReadAllText(dataPath));
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>Each call that came, as "Method params".</summary>
        public IReadOnlyList<string> Calls
        {
            get { lock (gate) return calls.ToList(); }
        }

        /// <summary>Each feedback that came: app, name, email, message.</summary>
        public IReadOnlyList<JArray> Feedback
        {
            get { lock (gate) return feedback.ToList(); }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        void Answer(HttpListenerContext context)
        {
            JObject response;
            JToken id = null;
            try
            {
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.Equals("/Api/Api2.ashx", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject request = JObject.Parse(body);
                id = request["id"];
                string method = (string)request["method"];
                JArray args = request["params"] as JArray ?? new JArray();
                Console.WriteLine("[quiz server] " + method + " " + args.ToString(Newtonsoft.Json.Formatting.None));
                lock (gate) calls.Add(method + " " + args.ToString(Newtonsoft.Json.Formatting.None));

                if (context.Request.QueryString["AuthCode"] != authCode)
                    response = Error(OutdatedApp, "App outdated: unknown AuthCode");
                else
                    response = new JObject { ["jsonrpc"] = "2.0", ["result"] = Call(method, args) };
            }
            catch (RpcException e)
            {
                response = Error(e.Code, e.Message);
            }
            catch (Exception e)
            {
                response = Error(-32603, e.Message);
            }
            response["id"] = id;
            byte[] bytes = Encoding.UTF8.GetBytes(response.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static JObject Error(int code, string message) =>
            new JObject { ["jsonrpc"] = "2.0", ["error"] = new JObject { ["code"] = code, ["message"] = message } };

        class RpcException : Exception
        {
            public RpcException(int code, string message) : base(message) { Code = code; }
            public int Code { get; }
        }

        JToken Call(string method, JArray args)
        {
            switch (method)
            {
                case "GetDataIDs":
                    return new JArray(Stamps("Professions"), Stamps("MainTopics"), Stamps("Questions"),
                        new JArray(Rows("ProfessionQuestions").Select(r => r["ID"])), Stamps("Topics"));
                case "GetProfs": return ByIds("Professions", "ID", args);
                case "GetMainTops": return ByIds("MainTopics", "ID", args);
                case "GetTops": return ByIds("Topics", "ID", args);
                case "GetQues": return ByIds("Questions", "ID", args);
                case "GetPQs": return ByIds("ProfessionQuestions", "ID", args);
                case "GetAnsw": return ByIds("Answers", "Qid", args);
                case "GetImg":
                    return new JArray(ByIds("Questions", "ID", args).Where(q => (int)q["ImgId"] > 0)
                        .Select(q => new JObject { ["ID"] = q["ImgId"], ["B64"] = data["Images"][(string)q["ImgId"]] }));
                case "SendFeedback":
                    lock (gate) feedback.Add(args);
                    Console.WriteLine("[quiz server] feedback: " + string.Join(" | ", args.Select(a => (string)a)));
                    return true;
                case "SetUsername":
                    return new JObject { ["ID"] = SetUsername((string)args[0], (string)args[1]) };
                case "FindUser":
                    lock (gate)
                    {
                        return new JArray(players.Where(p => p.Id != (int)args[0]
                                && p.Name.IndexOf((string)args[1] ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                            .Select(p => new JObject { ["ID"] = p.Id, ["Name"] = p.Name, ["LLogon"] = p.LastLogon }));
                    }
                case "GetGames":
                    lock (gate)
                    {
                        bool finished = (bool)args[2];
                        return new JArray(games.Where(g => g.ProfId == (int)args[0] && g.User2 == (int)args[1]
                                && g.Result2.HasValue == finished)
                            .Select(g => new JObject
                            {
                                ["ID"] = g.Id,
                                ["U1"] = NameOf(g.User1),
                                ["U2"] = NameOf(g.User2),
                                ["T1"] = g.Time1,
                                ["T2"] = g.Time2,
                                ["R1"] = g.Result1.ToString(),
                                ["R2"] = g.Result2?.ToString(),
                            }));
                    }
                case "SaveGame1":
                    lock (gate)
                    {
                        var game = new Game
                        {
                            Id = games.Count + 1,
                            User1 = (int)args[0],
                            User2 = (int)args[1],
                            ProfId = (int)args[2],
                            Result1 = (short)args[3],
                            Time1 = DateTime.Now.Ticks,
                        };
                        games.Add(game);
                        return game.Id;
                    }
                case "SaveResult2":
                    lock (gate)
                    {
                        var game = games.FirstOrDefault(g => g.Id == (int)args[0]) ?? throw new RpcException(-32602, "Unknown game");
                        game.Result2 = (short)args[1];
                        game.Time2 = DateTime.Now.Ticks;
                        return true;
                    }
                default:
                    throw new RpcException(-32601, "Method not found: " + method);
            }
        }

        IEnumerable<JObject> Rows(string table) => data[table].Cast<JObject>();

        JArray Stamps(string table) => new JArray(Rows(table).Select(r => new JArray(r["ID"], r["LastModified"])));

        JArray ByIds(string table, string key, JArray args)
        {
            var ids = args[0].Select(i => (int)i).ToList();
            return new JArray(Rows(table).Where(r => ids.Contains((int)r[key])));
        }

        int SetUsername(string deviceId, string name)
        {
            lock (gate)
            {
                if (players.Any(p => p.DeviceId != deviceId && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                    return -1;
                var player = players.FirstOrDefault(p => p.DeviceId == deviceId);
                if (player == null)
                {
                    player = new Player { Id = players.Count + 1, DeviceId = deviceId };
                    players.Add(player);
                }
                player.Name = name;
                player.LastLogon = DateTime.Now.Ticks;
                return player.Id;
            }
        }

        string NameOf(int playerId) => players.FirstOrDefault(p => p.Id == playerId)?.Name;

        public void Dispose()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }
    }
}
