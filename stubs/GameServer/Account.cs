// Stand-in for the game's servers: the player's account (savePlayerData), the auth server's version check, and the servers going down.
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>
        /// The name, avatar, emblem and dragon colour that the player chose; the next login answers
        /// them, and the first tutorial counts as done. The arguments are the name, the avatar id, the
        /// emblem id and the colour id.
        /// </summary>
        [Command("savePlayerData")]
        private JsonArray SavePlayerData(Player player, JsonArray args)
        {
            player.Name = args[0]?.ToString() ?? string.Empty;
            player.Avatar = args[1]?.ToString() ?? "0";
            player.Shield = int.Parse(args[2]?.ToString() ?? "0");
            player.Color = int.Parse(args[3]?.ToString() ?? "0");
            player.DataSaved = true;
            return Reply("savePlayerData", new JsonObject { ["respCode"] = 0 });
        }

        /// <summary>
        /// An auth server whose game servers are all down: a client whose apiVersion is older than
        /// the ApiVersion in the game's settings file is asked to update, any other is told that no
        /// game server is available.
        /// </summary>
        [Route("authdown")]
        private string AuthDown(string path, string body)
        {
            var request = JsonNode.Parse(body);
            var old = double.Parse((string)request["apiVersion"], CultureInfo.InvariantCulture) < double.Parse(RequiredApiVersion(), CultureInfo.InvariantCulture);
            var error = old ? "old_api_version" : "no_game_servers";
            return new JsonObject { ["error"] = error }.ToJsonString();
        }

        private static string RequiredApiVersion()
        {
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(RepositoryRoot(), "src", "Resources", "app_config.json")));
            return (string)settings["ApiVersion"];
        }

        /// <summary>The servers stop answering, as in a network outage; Start brings them back.</summary>
        public void Stop()
        {
            listener.Stop();
        }
    }
}
