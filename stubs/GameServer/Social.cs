// Stand-in for the game's servers: friends, presents and invites, news and game bonuses, promo codes, and the rating and community flags.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Player
    {
        /// <summary>The player's friends, as the friend lists read them: playername, loginname, avatar, level.</summary>
        public List<JsonObject> Friends { get; } = new List<JsonObject>();

        /// <summary>The player's news, as the news list reads them: lastevent, eventtime, count, profile, revenged.</summary>
        public List<JsonObject> News { get; } = new List<JsonObject>();

        /// <summary>The bonuses waiting to be used, under the names the bonus box reads (goldCount, attackCount, ...).</summary>
        public Dictionary<string, int> GameBonuses { get; } = new Dictionary<string, int>();

        /// <summary>The present the player has to give a friend, a PresentType value (a drop prize's).</summary>
        public int Present { get; set; } = 6;

        /// <summary>When the player last collected the spins for inviting friends, in epoch seconds.</summary>
        public long InviteSpinsTime { get; set; }

        public HashSet<string> UsedPromocodes { get; } = new HashSet<string>();

        public bool RatedApp { get; set; }

        public bool JoinedCommunity { get; set; }
    }

    public partial class Server
    {
        /// <summary>The invite spins may be collected once a day.</summary>
        private const long InviteSpinsWait = 24 * 60 * 60;

        private const int InviteSpins = 10;

        /// <summary>The codes the stand-in knows, with the spins each gives.</summary>
        private static readonly Dictionary<string, int> Promocodes = new Dictionary<string, int> { ["FREESPINS"] = 10 };

        /// <summary>The count each kind of game bonus is kept under.</summary>
        private static readonly Dictionary<string, string> BonusCounts = new Dictionary<string, string>
        {
            ["gold"] = "goldCount", ["spin"] = "spinCount", ["egg"] = "eggCount",
            ["shieldred"] = "shieldRedCount", ["shieldyelow"] = "shieldYelowCount", ["shieldblue"] = "shieldBlueCount",
            ["stealgold"] = "stealGoldCount", ["stealspin"] = "stealSpinCount", ["attack"] = "attackCount"
        };

        /// <summary>What one game bonus of each kind adds; the other kinds are spent by the screens they open.</summary>
        private static readonly Dictionary<string, Action<Player>> BonusEffects = new Dictionary<string, Action<Player>>
        {
            ["gold"] = p => p.Gold += 1000,
            ["spin"] = p => p.Spins += 10,
            ["egg"] = p => p.Eggs += 1,
        };

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static string Text(JsonArray args, int index)
        {
            if (args.Count <= index || args[index] == null)
            {
                return string.Empty;
            }

            return args[index] is JsonValue value && value.TryGetValue(out string text) ? text : args[index].ToJsonString();
        }

        private static JsonObject Profile(Player player)
        {
            return new JsonObject { ["playername"] = player.Name, ["loginname"] = player.Id, ["avatar"] = player.Avatar, ["level"] = player.Level };
        }

        [Command("getfriends")]
        private JsonArray GetFriends(Player player, JsonArray args)
        {
            return Reply("getfriends", new JsonArray(player.Friends.Select(f => f.DeepClone()).ToArray()));
        }

        /// <summary>The present goes to the friend's news when the friend plays on this server.</summary>
        [Command("givegift")]
        private JsonArray GiveGift(Player player, JsonArray args)
        {
            var friend = Players.Values.FirstOrDefault(p => p.Id == Text(args, 0));
            if (friend != null)
            {
                friend.News.Add(new JsonObject { ["lastevent"] = 11, ["eventtime"] = Now(), ["count"] = player.Present, ["profile"] = Profile(player) });
            }

            return new JsonArray();
        }

        private JsonObject InviteTime(Player player)
        {
            var now = Now();
            return new JsonObject
            {
                ["invitetime"] = Math.Max(0, player.InviteSpinsTime + InviteSpinsWait - now),
                ["lastinvite"] = player.InviteSpinsTime,
                ["currenttime"] = now
            };
        }

        [Command("invitetime")]
        private JsonArray InviteTimeCommand(Player player, JsonArray args)
        {
            return Reply("invitetime", InviteTime(player));
        }

        [Command("invitespins")]
        private JsonArray InviteSpinsCommand(Player player, JsonArray args)
        {
            if (player.InviteSpinsTime + InviteSpinsWait <= Now())
            {
                player.Spins += InviteSpins;
                player.InviteSpinsTime = Now();
            }

            return Reply(("invitetime", InviteTime(player)), ("gameData", GameData(player)));
        }

        private JsonObject GameBonuses(Player player)
        {
            var bonuses = new JsonObject { ["abilityId"] = -1 };
            foreach (var bonus in player.GameBonuses)
            {
                bonuses[bonus.Key] = bonus.Value;
            }

            return bonuses;
        }

        /// <summary>The news, and the bonus counts with them: a revenge from the news spends an attack.</summary>
        [Command("newsinfo")]
        private JsonArray NewsInfo(Player player, JsonArray args)
        {
            return Reply(("newsinfo", new JsonArray(player.News.Select(n => n.DeepClone()).ToArray())), ("gamebonuses", GameBonuses(player)));
        }

        /// <summary>
        /// Uses one bonus of the kind named (gold, spin, egg, shieldred, ..., attack); an attack
        /// names its target, whose news entries count as revenged. Without such a bonus the result
        /// is an error.
        /// </summary>
        [Command("applygamebonuses")]
        private JsonArray ApplyGameBonuses(Player player, JsonArray args)
        {
            var kind = Text(args, 0);
            var count = 0;
            var result = BonusCounts.TryGetValue(kind, out var name) && player.GameBonuses.TryGetValue(name, out count) && count > 0 ? 0 : 1;
            var reply = Reply(("applygamebonuses", new JsonObject { ["result"] = result }));
            if (result == 0)
            {
                player.GameBonuses[name] = count - 1;
                if (BonusEffects.TryGetValue(kind, out var effect))
                {
                    effect(player);
                    reply.Add(new JsonObject { ["gameData"] = GameData(player) });
                }

                if (kind == "attack")
                {
                    foreach (var news in player.News.Where(n => (string)n["profile"]?["loginname"] == Text(args, 1)))
                    {
                        news["revenged"] = 1;
                    }
                }
            }

            reply.Add(new JsonObject { ["gamebonuses"] = GameBonuses(player) });
            return reply;
        }

        /// <summary>A known code gives its spins once; an empty, unknown or used code is an error.</summary>
        [Command("promocode")]
        private JsonArray Promocode(Player player, JsonArray args)
        {
            var code = Text(args, 0);
            if (!Promocodes.TryGetValue(code, out var spins) || !player.UsedPromocodes.Add(code))
            {
                return Reply("promocode", new JsonObject { ["result"] = 1 });
            }

            player.Spins += spins;
            return Reply(
                ("promocode", new JsonObject { ["result"] = 0, ["bonus"] = new JsonArray(new JsonObject { ["bonusType"] = 1, ["count"] = spins }) }),
                ("gameData", GameData(player)));
        }

        [Command("rateapp")]
        private JsonArray RateApp(Player player, JsonArray args)
        {
            player.RatedApp = true;
            return Reply("rateapp", new JsonObject { ["IsPlayerRate"] = player.RatedApp });
        }

        [Command("joinCommunity")]
        private JsonArray JoinCommunity(Player player, JsonArray args)
        {
            player.JoinedCommunity = true;
            return Reply("joinCommunity", new JsonObject { ["IsPlayerJoinToCommunity"] = player.JoinedCommunity });
        }
    }
}
