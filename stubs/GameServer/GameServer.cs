// Stand-in for the game's servers: auth, the lobby (game) server, rating, payment and analytics,
// over HTTP on this machine. It keeps each player's state in memory and answers each command with
// the fields that the client's handler for it reads. It is not the game's server logic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    /// <summary>Marks the method that answers the requests whose path starts with this name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RouteAttribute : Attribute
    {
        public RouteAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>Marks a method that adds its fields to the game data the lobby sends.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class GameDataAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public partial class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Player> playersByTicket = new Dictionary<string, Player>();
        private readonly Dictionary<string, Func<Player, JsonArray, JsonArray>> commands = new Dictionary<string, Func<Player, JsonArray, JsonArray>>();
        private readonly Dictionary<string, Func<string, string, string>> routes = new Dictionary<string, Func<string, string, string>>();
        private readonly List<Action<Player, JsonObject>> gameDataParts = new List<Action<Player, JsonObject>>();
        private readonly object sync = new object();
        private Thread thread;
        private int nextPlayer;

        /// <summary>Listens at the address of the auth server that the game's settings file names.</summary>
        public Server()
            : this(AddressFromSettings())
        {
        }

        public Server(string prefix)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            listener.Prefixes.Add(Prefix);
            RegisterCommands();
        }

        public string Prefix { get; }

        /// <summary>The command names the lobby received, in order.</summary>
        public List<string> Received { get; } = new List<string>();

        /// <summary>What the analytics collector was sent.</summary>
        public List<string> Analytics { get; } = new List<string>();

        /// <summary>The players, by login name; one command's effect shows in the next reply.</summary>
        public Dictionary<string, Player> Players { get; } = new Dictionary<string, Player>();

        public static string AddressFromSettings()
        {
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(RepositoryRoot(), "src", "Resources", "app_config.json")));
            var auth = new Uri((string)settings["AuthServerUrl"]);
            return auth.GetLeftPart(UriPartial.Authority) + "/";
        }

        private static string RepositoryRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj")))
                {
                    return dir.FullName;
                }
            }

            throw new DirectoryNotFoundException("src/Game.csproj not found above " + AppContext.BaseDirectory);
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }

                    string reply;
                    lock (sync)
                    {
                        reply = Answer(context.Request.Url, context.Request.Headers, body);
                    }

                    if (reply == null)
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        var bytes = Encoding.UTF8.GetBytes(reply);
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("GameServer: " + e);
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private string Answer(Uri url, System.Collections.Specialized.NameValueCollection headers, string body)
        {
            var path = url.AbsolutePath.Trim('/');
            var server = path.Split('/')[0];
            switch (server)
            {
                case "auth":
                    return Auth(JsonNode.Parse(body));
                case "lobby":
                    return Lobby(headers["ticket"], headers["command"], body);
                case "analytics":
                    // The collector keeps each session, event and ping it is sent, and names the session.
                    Analytics.Add(url.PathAndQuery + body);
                    return new JsonObject { ["sessionId"] = "session1" }.ToJsonString();
                default:
                    // A request that names its list in the command header gets it as the path's last part.
                    var route = headers["command"] == null ? path : path + "/" + headers["command"];
                    return routes.TryGetValue(server, out var handler) ? handler(route, body) : null;
            }
        }

        /// <summary>Answers auth with the lobby's URL and a ticket for the device's player.</summary>
        private string Auth(JsonNode request)
        {
            var deviceId = (string)request["deviceId"];
            if (string.IsNullOrEmpty(deviceId))
            {
                return new JsonObject { ["error"] = "auth_server_logic_error" }.ToJsonString();
            }

            if (!Players.TryGetValue(deviceId, out var player))
            {
                player = new Player(deviceId, ++nextPlayer);
                Players[deviceId] = player;
            }

            var ticket = Guid.NewGuid().ToString("N");
            playersByTicket[ticket] = player;
            return new JsonObject
            {
                ["serverUrl"] = Prefix + "lobby",
                ["lobbyTicket"] = ticket,
                ["instanceTicket"] = Guid.NewGuid().ToString("N")
            }.ToJsonString();
        }

        /// <summary>
        /// A lobby command: the ticket names the player, the body is the list of arguments, and the
        /// reply is a list of objects whose keys are the commands for the client's callbacks.
        /// </summary>
        private string Lobby(string ticket, string command, string body)
        {
            Received.Add(command);
            if (ticket == null || !playersByTicket.TryGetValue(ticket, out var player))
            {
                return new JsonArray(new JsonObject { ["errorCommand"] = new JsonObject { ["info"] = "login by ticket not found" } }).ToJsonString();
            }

            if (!commands.TryGetValue(command ?? string.Empty, out var handler))
            {
                return new JsonArray(new JsonObject { ["errorCommand"] = new JsonObject { ["info"] = "unknown command " + command } }).ToJsonString();
            }

            return handler(player, Arguments(body)).ToJsonString();
        }

        /// <summary>
        /// The client joins its arguments with commas inside brackets without quoting strings, so
        /// each top-level item is read as JSON where it is JSON and as plain text otherwise.
        /// </summary>
        public static JsonArray Arguments(string body)
        {
            var result = new JsonArray();
            var text = (body ?? string.Empty).Trim();
            if (text.StartsWith("[") && text.EndsWith("]"))
            {
                text = text.Substring(1, text.Length - 2);
            }

            var depth = 0;
            var inString = false;
            var start = 0;
            for (var i = 0; i <= text.Length; i++)
            {
                if (i < text.Length)
                {
                    var c = text[i];
                    if (c == '"' && (i == 0 || text[i - 1] != '\\'))
                    {
                        inString = !inString;
                    }

                    if (inString)
                    {
                        continue;
                    }

                    if (c == '[' || c == '{')
                    {
                        depth++;
                    }
                    else if (c == ']' || c == '}')
                    {
                        depth--;
                    }

                    if (c != ',' || depth > 0)
                    {
                        continue;
                    }
                }

                var item = text.Substring(start, i - start).Trim();
                start = i + 1;
                if (item.Length == 0 && i == text.Length && result.Count == 0)
                {
                    break;
                }

                JsonNode node;
                try
                {
                    node = JsonNode.Parse(item);
                }
                catch (JsonException)
                {
                    node = JsonValue.Create(item);
                }

                result.Add(node);
            }

            return result;
        }

        /// <summary>
        /// Each method marked with [Command] answers the lobby command of that name, each one
        /// marked with [Route] the requests to that path, and each one marked with [GameData] adds
        /// to the game data.
        /// </summary>
        private void RegisterCommands()
        {
            foreach (var method in GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                if (method.IsDefined(typeof(GameDataAttribute), false))
                {
                    gameDataParts.Add((Action<Player, JsonObject>)method.CreateDelegate(typeof(Action<Player, JsonObject>), this));
                }

                foreach (RouteAttribute attribute in method.GetCustomAttributes(typeof(RouteAttribute), false))
                {
                    routes[attribute.Name] = (Func<string, string, string>)method.CreateDelegate(typeof(Func<string, string, string>), this);
                }

                foreach (CommandAttribute attribute in method.GetCustomAttributes(typeof(CommandAttribute), false))
                {
                    commands[attribute.Name] = (Func<Player, JsonArray, JsonArray>)method.CreateDelegate(typeof(Func<Player, JsonArray, JsonArray>), this);
                }
            }
        }

        private static JsonArray Reply(string name, JsonNode body)
        {
            return new JsonArray(new JsonObject { [name] = body });
        }

        private static JsonArray Reply(params (string name, JsonNode body)[] items)
        {
            var array = new JsonArray();
            foreach (var item in items)
            {
                array.Add(new JsonObject { [item.name] = item.body });
            }

            return array;
        }
    }
}
