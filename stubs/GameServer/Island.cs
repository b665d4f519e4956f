// Stand-in for the game's servers: the player's islands, buying and repairing their buildings, and the dragons that defend them.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>One island's five buildings, by the client's building number 0..4.</summary>
    public class PlayerIsland
    {
        public int[] Levels { get; } = new int[5];
        public bool[] Broken { get; } = new bool[5];
    }

    public partial class Player
    {
        /// <summary>The islands reached so far; the last one is the one being built.</summary>
        public List<PlayerIsland> Islands { get; } = new List<PlayerIsland> { new PlayerIsland() };

        /// <summary>Whether the island list has been pushed to the client since its login.</summary>
        public bool IslandsPushed { get; set; }
    }

    public partial class Server
    {
        private const int MaxBuildingLevel = 5;
        private const int IslandCount = 21;
        /// <summary>A repair costs this percentage of the price paid for the building's level.</summary>
        private const int RepairPercent = 50;
        private const int BuildErrorNotAllowed = 1;
        private const int BuildErrorNotEnoughGold = 5;

        /// <summary>The price of each level 1..5 of a building on island 0; island n costs n + 1 times as much.</summary>
        private static readonly int[] BuildingPrices = { 100, 300, 1000, 3000, 10000 };

        /// <summary>
        /// What the lobby pushes unasked, in its answer to a ping: the island list and the shop's
        /// island info, once after login.
        /// </summary>
        private JsonArray IslandPushes(Player player)
        {
            if (player.IslandsPushed)
            {
                return new JsonArray();
            }

            player.IslandsPushed = true;
            return Reply(("islands", IslandList(player)), ("islandshopinfo", IslandList(player)));
        }

        /// <summary>
        /// Buys the next level of a building: its price is taken from the gold. Completing the last
        /// island gives the next one, and the new island list comes with the answer.
        /// </summary>
        [Command("buyitem")]
        private JsonArray BuyItem(Player player, JsonArray args)
        {
            int islandId = (int)args[0];
            int type = (int)args[1];
            var island = player.Islands[islandId];
            var level = island.Levels[type];
            var answer = new JsonObject { ["buildingtype"] = type };
            if (level >= MaxBuildingLevel || island.Broken[type] && level > 0)
            {
                answer["error"] = BuildErrorNotAllowed;
                return Reply("buyitemanswer", answer);
            }

            var price = LevelPrices(islandId)[level];
            if (player.Gold < price)
            {
                answer["error"] = BuildErrorNotEnoughGold;
                return Reply("buyitemanswer", answer);
            }

            player.Gold -= price;
            island.Levels[type] = level + 1;
            island.Broken[type] = false;
            answer["error"] = 0;
            answer["islandinfo"] = IslandInfo(player, islandId);
            var reply = Reply(("gameData", GameData(player)), ("buyitemanswer", answer));
            if (islandId == player.Islands.Count - 1 && player.Islands.Count < IslandCount && Array.TrueForAll(island.Levels, l => l == MaxBuildingLevel))
            {
                player.Islands.Add(new PlayerIsland());
                reply.Add(new JsonObject { ["islands"] = IslandList(player) });
                reply.Add(new JsonObject { ["islandshopinfo"] = IslandList(player) });
            }

            return reply;
        }

        /// <summary>Repairs a broken building for its share of the price paid for its level.</summary>
        [Command("repairitem")]
        private JsonArray RepairItem(Player player, JsonArray args)
        {
            int islandId = (int)args[0];
            int type = (int)args[1];
            var island = player.Islands[islandId];
            var level = island.Levels[type];
            var answer = new JsonObject { ["buildingtype"] = type };
            if (!island.Broken[type] || level == 0)
            {
                answer["error"] = BuildErrorNotAllowed;
                return Reply("repairitemanswer", answer);
            }

            var price = LevelPrices(islandId)[level - 1] * RepairPercent / 100;
            if (player.Gold < price)
            {
                answer["error"] = BuildErrorNotEnoughGold;
                return Reply("repairitemanswer", answer);
            }

            player.Gold -= price;
            island.Broken[type] = false;
            answer["error"] = 0;
            answer["islandinfo"] = IslandInfo(player, islandId);
            return Reply(("gameData", GameData(player)), ("repairitemanswer", answer));
        }

        /// <summary>
        /// Puts a dragon on an island to defend it, in place of the dragon that was there; args:
        /// dragon id, island id.
        /// </summary>
        [Command("dragonpositionchange")]
        private JsonArray DragonPositionChange(Player player, JsonArray args)
        {
            int dragonId = (int)args[0];
            int islandId = (int)args[1];
            if (!player.Dragons.TryGetValue(dragonId, out var dragon) || islandId < 0 || islandId >= player.Islands.Count)
            {
                return Reply("dragonpositionchange", new JsonObject { ["result"] = 1 });
            }

            foreach (var other in player.Dragons.Values)
            {
                if (other.IslandId == islandId)
                {
                    other.IslandId = -1;
                }
            }

            dragon.IslandId = islandId;
            return Reply("dragonpositionchange", new JsonObject { ["result"] = 0 });
        }

        private static int[] LevelPrices(int islandId)
        {
            return Array.ConvertAll(BuildingPrices, p => p * (islandId + 1));
        }

        /// <summary>The islands as IslandCollection and the shop read them: "count" and each island under its id.</summary>
        private JsonObject IslandList(Player player)
        {
            var list = new JsonObject { ["count"] = player.Islands.Count };
            for (var i = 0; i < player.Islands.Count; i++)
            {
                list[i.ToString()] = IslandInfo(player, i);
            }

            return list;
        }

        /// <summary>One island as IslandData.Read reads it: levels and broken flags as comma-separated text, and the prices.</summary>
        private JsonObject IslandInfo(Player player, int islandId)
        {
            var island = player.Islands[islandId];
            var prices = new JsonObject { ["repairKoefficient"] = RepairPercent };
            for (var type = 0; type < island.Levels.Length; type++)
            {
                var levelPrices = new JsonArray();
                foreach (var price in LevelPrices(islandId))
                {
                    levelPrices.Add(price);
                }

                prices[type.ToString()] = levelPrices;
            }

            return new JsonObject
            {
                ["id"] = islandId,
                ["levels"] = string.Join(",", island.Levels),
                ["broken"] = string.Join(",", Array.ConvertAll(island.Broken, b => b ? 1 : 0)),
                ["prices"] = prices
            };
        }
    }
}
