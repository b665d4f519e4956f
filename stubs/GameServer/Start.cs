// Stand-in for the game's servers: the commands the client sends at start.
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        private void RegisterCommands()
        {
            commands["login"] = Login;
            commands["ping"] = (player, args) => new JsonArray();
            commands["gameData"] = (player, args) => Reply("gameData", GameData(player));
            commands["ppoints"] = PaymentPoints;
        }

        private JsonArray Login(Player player, JsonArray args)
        {
            return Reply(
                ("login", new JsonObject
                {
                    ["playerName"] = player.Name,
                    ["avatar"] = player.Avatar,
                    ["shield"] = player.Shield,
                    ["color"] = player.Color,
                    ["id"] = player.Id,
                    ["uid"] = player.Uid
                }),
                ("getTutorialStates", new JsonObject { ["condList"] = new JsonArray(), ["initialState"] = 0 }),
                ("ResourceUrls", new JsonArray()));
        }

        /// <summary>The player's counters as the client's OnGameData handlers read them.</summary>
        private static JsonObject GameData(Player player)
        {
            return new JsonObject
            {
                ["sgold"] = player.Gold.ToString(),
                ["spinCount"] = player.Spins,
                ["level"] = player.Level,
                ["eggs"] = player.Eggs
            };
        }

        private JsonArray PaymentPoints(Player player, JsonArray args)
        {
            return Reply("ppoints", new JsonObject { ["points"] = new JsonArray() });
        }

        /// <summary>The rating and payment servers.</summary>
        private string Other(string path, string body)
        {
            switch (path)
            {
                case "payment":
                    return new JsonObject { ["verified"] = false }.ToJsonString();
                default:
                    return "{}";
            }
        }
    }
}
