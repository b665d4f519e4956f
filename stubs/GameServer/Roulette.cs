// Stand-in for the game's servers: the roulette commands (spin, its reward, abilities, new-island spins).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Player
    {
        /// <summary>The sectors the wheel stops on, in turn: 0..11 as the client's SectorType numbers them.</summary>
        public List<int> RouletteSlots { get; set; } = new List<int> { 7, 1, 9, 4, 11, 5, 10, 0, 3, 2, 6, 8 };

        /// <summary>The spins made so far; the client reports it as the rotation number.</summary>
        public int RotateCount { get; set; }

        /// <summary>The gold of the wheel's gold sectors in the order the client reads them: sectors 7, 1, 4 and 10.</summary>
        public long[] RouletteGoldCounts { get; set; } = { 5000, 25000, 250000, 500000 };

        /// <summary>The last spin's reward, credited when the client collects it.</summary>
        public JsonObject RouletteReward { get; set; }

        public int MaxFreeSpinCount { get; set; } = 50;

        /// <summary>Seconds until the next free spin.</summary>
        public int SpinTimeout { get; set; } = 600;
    }

    public partial class Server
    {
        private const int SpinBottleSpins = 10;
        private const int NewIslandSpins = 15;

        [GameData]
        private void RouletteGameData(Player player, JsonObject data)
        {
            data["maxFreeSpinCount"] = player.MaxFreeSpinCount;
            data["spinTimeout"] = player.SpinTimeout;
            data["infinitySpinEndTime"] = 0;
            data["infinitySpinCounter"] = 0;
            data["infinityTimerActive"] = false;
        }

        /// <summary>
        /// A spin: one spin is spent and the wheel's sector comes back with the reward it will
        /// give, so the client knows it while the wheel still turns.
        /// </summary>
        [Command("rotate")]
        private JsonArray Rotate(Player player, JsonArray args)
        {
            var slot = player.RouletteSlots[player.RotateCount % player.RouletteSlots.Count];
            player.RotateCount++;
            player.Spins = Math.Max(0, player.Spins - 1);

            var reward = new JsonObject { ["slot"] = slot };
            var gold = Array.IndexOf(new[] { 7, 1, 4, 10 }, slot);
            if (gold >= 0)
            {
                reward["addGold"] = player.RouletteGoldCounts[gold];
            }
            else if (slot == 9)
            {
                reward["addSpin"] = SpinBottleSpins;
            }
            else if (slot == 11)
            {
                reward["defType"] = 1;
                reward["addDef"] = true;
            }

            player.RouletteReward = reward;
            var reply = Reply(
                ("rotate", new JsonObject { ["slot"] = slot, ["rotateCount"] = player.RotateCount }),
                ("getRouletteRewardInfo", reward.DeepClone()),
                ("gameData", GameData(player)));
            foreach (var target in SectorTarget(player, slot).ToArray())
            {
                reply.Add(target.DeepClone());
            }

            return reply;
        }

        /// <summary>The wheel has stopped: the spin's reward is credited.</summary>
        [Command("getroulettereward")]
        private JsonArray GetRouletteReward(Player player, JsonArray args)
        {
            var reward = player.RouletteReward;
            player.RouletteReward = null;
            if (reward != null)
            {
                player.Gold += (long?)reward["addGold"] ?? 0;
                player.Spins += (int?)reward["addSpin"] ?? 0;
                if ((int)reward["slot"] == 5)
                {
                    player.Eggs++;
                }
            }

            var counts = new JsonArray();
            foreach (var count in player.RouletteGoldCounts)
            {
                counts.Add(count);
            }

            return Reply(
                ("getroulettereward", new JsonObject()),
                ("roulettegoldcounts", counts),
                ("gameData", GameData(player)));
        }

        /// <summary>
        /// A dragon ability used on the wheel. The shield ability (2) acts once its shield is
        /// chosen; any other gives spins.
        /// </summary>
        [Command("useability")]
        private JsonArray UseAbility(Player player, JsonArray args)
        {
            var ability = (int)args[0];
            if (ability == 2)
            {
                if (args.Count < 2)
                {
                    return new JsonArray();
                }

                return Reply("useability", new JsonObject { ["slot"] = 11, ["defType"] = (int)args[1], ["addDef"] = true });
            }

            player.Spins += SpinBottleSpins;
            return Reply(
                ("useability", new JsonObject { ["slot"] = 9, ["addSpin"] = SpinBottleSpins }),
                ("gameData", GameData(player)));
        }

        /// <summary>The spins given for reaching a new island.</summary>
        [Command("newIslandSpins")]
        private JsonArray NewIslandSpinsCommand(Player player, JsonArray args)
        {
            player.Spins += NewIslandSpins;
            return Reply("gameData", GameData(player));
        }

        [Command("repeatSectorEffect")]
        private JsonArray RepeatSectorEffect(Player player, JsonArray args)
        {
            return Reply("repeatSectorEffect", new JsonObject());
        }
    }
}
