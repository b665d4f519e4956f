// Stand-in for the game's servers: the commands the client sends at start.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>The client's TutorialState.Complete: the first tutorial is over.</summary>
        private const int TutorialComplete = 41;

        [Command("ping")]
        private JsonArray Ping(Player player, JsonArray args)
        {
            return IslandPushes(player);
        }

        [Command("gameData")]
        private JsonArray GameDataCommand(Player player, JsonArray args)
        {
            var reply = Reply("gameData", GameData(player));
            AddEventReplies(player, reply);
            return reply;
        }

        [Command("login")]
        private JsonArray Login(Player player, JsonArray args)
        {
            player.IslandsPushed = false;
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
                ("getTutorialStates", new JsonObject { ["condList"] = new JsonArray(), ["initialState"] = player.DataSaved ? TutorialComplete : 0 }),
                ("ResourceUrls", new JsonArray(Prefix + "resources")),
                ("achievementsStatistics", Achievements(player)));
        }

        /// <summary>
        /// The achievements as the player's state stands, as GCAchievmentsManager reads them: the
        /// levels reached and the building levels bought, each with its steps done and the steps
        /// it takes, and the first building, done once one is bought.
        /// </summary>
        private static JsonObject Achievements(Player player)
        {
            var built = player.Islands.Sum(island => island.Levels.Sum());
            return new JsonObject
            {
                ["achievements"] = new JsonArray(
                    new JsonObject { ["id"] = "level_10", ["current"] = Math.Min(player.Level, 10), ["total"] = 10 },
                    new JsonObject { ["id"] = "first_building", ["current"] = Math.Min(built, 1), ["total"] = 1 },
                    new JsonObject { ["id"] = "builder_100", ["current"] = Math.Min(built, 100), ["total"] = 100 })
            };
        }

        /// <summary>
        /// The player's counters as the client's OnGameData handlers read them; each method marked
        /// with [GameData] adds the fields of its part of the game.
        /// </summary>
        private JsonObject GameData(Player player)
        {
            var data = new JsonObject
            {
                ["sgold"] = player.Gold.ToString(),
                ["spinCount"] = player.Spins,
                ["level"] = player.Level,
                ["eggs"] = player.Eggs
            };
            foreach (var add in gameDataParts)
            {
                add(player, data);
            }

            return data;
        }

        [Command("ppoints")]
        private JsonArray PaymentPoints(Player player, JsonArray args)
        {
            return Reply("ppoints", PaymentPointsList(player));
        }

        /// <summary>The game's pictures (banners, avatars) named by ResourceUrls: each is a blank file.</summary>
        [Route("resources")]
        private string Resources(string path, string body)
        {
            return string.Empty;
        }

        /// <summary>The payment server: it answers every receipt unverified; nothing here grants a purchase.</summary>
        [Route("payment")]
        private string Payment(string path, string body)
        {
            return new JsonObject { ["verified"] = false }.ToJsonString();
        }
    }
}
