// Stand-in for the game's servers: the daily bonus island (keys, chests, safe) and the daily bonus.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Player
    {
        public int Keys { get; set; }
        public DateTime NextFreeKey { get; set; }
        public bool[] ChestsOpened { get; } = new bool[3];
        public DateTime SafeOpens { get; set; }
        public int BonusDay { get; set; } = 1;
        public bool BonusTaken { get; set; }
        public DateTime NextBonus { get; set; }
    }

    public partial class Server
    {
        /// <summary>The daily bonus of each day in turn: bonusType (1 spins, 5 eggs, 6 gold) and count.</summary>
        private static readonly (int type, int count)[] DailyBonuses =
        {
            (6, 1000), (1, 10), (6, 2000), (5, 1), (1, 20), (6, 5000), (5, 2)
        };

        /// <summary>What each chest (gold, silver, bronze) and the safe hold: bonusType and count.</summary>
        private static readonly (int type, int count)[] ChestRewards = { (6, 3000), (1, 10), (6, 1000) };
        private static readonly (int type, int count) SafeReward = (5, 1);

        [Command("dailyBonusDataRequest")]
        private JsonArray DailyBonusDataRequest(Player player, JsonArray args)
        {
            return Reply(("dailyBonusDataAnswer", DailyBonusData(player)), ("dailybonusinfo", DailyBonusInfo(player)));
        }

        /// <summary>A free key once a day.</summary>
        [Command("getDailyBonusKey")]
        private JsonArray GetDailyBonusKey(Player player, JsonArray args)
        {
            if (DateTime.UtcNow >= player.NextFreeKey)
            {
                player.Keys++;
                player.NextFreeKey = DateTime.UtcNow.AddDays(1);
            }

            return Reply("dailyBonusDataAnswer", DailyBonusData(player));
        }

        /// <summary>A key opens a chest that is not open yet, and the keys left are sent; args: the chest type.</summary>
        [Command("getDailyBonusChest")]
        private JsonArray GetDailyBonusChest(Player player, JsonArray args)
        {
            var chest = (int)args[0];
            if (player.Keys <= 0 || chest < 0 || chest > 2 || player.ChestsOpened[chest])
            {
                return Reply("getDailyBonusChest", new JsonObject { ["result"] = false });
            }

            player.Keys--;
            player.ChestsOpened[chest] = true;
            var reward = ChestRewards[chest];
            GrantDailyBonus(player, reward.type, reward.count);
            return Reply(
                ("getDailyBonusChest", new JsonObject { ["result"] = true, ["bonusType"] = reward.type, ["count"] = reward.count, ["chestType"] = chest }),
                ("dailyBonusDataAnswer", DailyBonusData(player)),
                ("gameData", GameData(player)));
        }

        /// <summary>The safe opens once a day.</summary>
        [Command("getDailyBonusSafe")]
        private JsonArray GetDailyBonusSafe(Player player, JsonArray args)
        {
            if (DateTime.UtcNow < player.SafeOpens)
            {
                return Reply("getDailyBonusSafe", new JsonObject { ["result"] = false });
            }

            player.SafeOpens = DateTime.UtcNow.AddDays(1);
            GrantDailyBonus(player, SafeReward.type, SafeReward.count);
            return Reply(
                ("getDailyBonusSafe", new JsonObject { ["result"] = true, ["bonusType"] = SafeReward.type, ["count"] = SafeReward.count }),
                ("gameData", GameData(player)));
        }

        /// <summary>Takes today's daily bonus, once.</summary>
        [Command("getdailybonus")]
        private JsonArray GetDailyBonus(Player player, JsonArray args)
        {
            DailyBonusInfo(player);
            if (player.BonusTaken)
            {
                return Reply("getdailybonus", new JsonObject { ["success"] = false });
            }

            var bonus = DailyBonuses[player.BonusDay - 1];
            GrantDailyBonus(player, bonus.type, bonus.count);
            player.BonusTaken = true;
            player.NextBonus = DateTime.UtcNow.AddDays(1);
            return Reply(("getdailybonus", new JsonObject { ["success"] = true }), ("gameData", GameData(player)));
        }

        private static JsonObject DailyBonusData(Player player)
        {
            return new JsonObject
            {
                ["keyCount"] = player.Keys,
                ["getKeySeconds"] = DailyBonusSecondsTo(player.NextFreeKey),
                ["openSafeSeconds"] = DailyBonusSecondsTo(player.SafeOpens),
                ["canBuyKey"] = true,
                ["chests"] = string.Join(",", player.ChestsOpened.Select(open => open ? "1" : "0"))
            };
        }

        /// <summary>
        /// Today's bonus and the days' bonuses; "bonuses" is a JSON text of day number to a list of
        /// bonuses. Once the taken bonus's day has passed, the next day's bonus is today's.
        /// </summary>
        private static JsonObject DailyBonusInfo(Player player)
        {
            if (player.BonusTaken && DateTime.UtcNow >= player.NextBonus)
            {
                player.BonusTaken = false;
                player.BonusDay = player.BonusDay % DailyBonuses.Length + 1;
            }

            var bonuses = new JsonObject();
            for (var day = 1; day <= DailyBonuses.Length; day++)
            {
                var bonus = DailyBonuses[day - 1];
                bonuses[day.ToString()] = new JsonArray(new JsonObject { ["bonusType"] = bonus.type, ["count"] = bonus.count });
            }

            return new JsonObject
            {
                ["secondsToNext"] = DailyBonusSecondsTo(player.NextBonus),
                ["currentBonus"] = player.BonusDay,
                ["available"] = !player.BonusTaken,
                ["bonuses"] = bonuses.ToJsonString()
            };
        }

        /// <summary>Adds a bonus of the kinds the player's counters hold (spins, eggs or gold), and counts it.</summary>
        private static void GrantDailyBonus(Player player, int type, int count)
        {
            player.Count("db_total");
            switch (type)
            {
                case 1:
                    player.Spins += count;
                    break;
                case 5:
                    player.Eggs += count;
                    break;
                case 6:
                    player.Gold += count;
                    player.Count("db_gold", count);
                    break;
            }
        }

        private static int DailyBonusSecondsTo(DateTime time)
        {
            return Math.Max(0, (int)Math.Ceiling((time - DateTime.UtcNow).TotalSeconds));
        }
    }
}
