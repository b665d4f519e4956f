// Stand-in for the game's servers: dragons, eggs, abilities, the arena lock and dragon defense with friends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Player
    {
        /// <summary>A player's dragon; its place, id and element are the same number (0-9).</summary>
        public class DragonState
        {
            public int Element { get; set; }
            public int Level { get; set; } = 1;
            public int Attack { get; set; } = 1;
            public int Defence { get; set; } = 1;
            public DateTime LockedUntil { get; set; }
            public int IslandId { get; set; } = -1;
            public List<int> Abilities { get; } = new List<int>();
        }

        /// <summary>An evil dragon's attack on one of the player's islands, and the friends asked to help.</summary>
        public class DragonBattle
        {
            public string Id { get; set; }
            public int IslandId { get; set; }
            public DateTime AttackTime { get; set; }
            public HashSet<string> Invited { get; } = new HashSet<string>();
        }

        /// <summary>A water dragon, and a fire dragon locked for an hour after an arena fight.</summary>
        public Dictionary<int, DragonState> Dragons { get; } = new Dictionary<int, DragonState>
        {
            [0] = new DragonState { Element = 0 },
            [2] = new DragonState { Element = 2, Level = 3, Attack = 3, Defence = 3, LockedUntil = DateTime.UtcNow.AddHours(1) }
        };

        public int EggsOpened { get; set; }

        /// <summary>An evil water dragon attacks the first island in an hour.</summary>
        public List<DragonBattle> DragonBattles { get; } = new List<DragonBattle>
        {
            new DragonBattle { Id = "battle1", IslandId = 0, AttackTime = DateTime.UtcNow.AddHours(1) }
        };
    }

    public partial class Server
    {
        private const int MaxDragonStat = 10;

        /// <summary>The ability slots a dragon has at levels 1 to 10.</summary>
        private static readonly int[] AbilitySlots = { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5 };

        [Command("getdragonsinfo")]
        private JsonArray GetDragonsInfo(Player player, JsonArray args)
        {
            return Reply(
                ("abilitiesinfo", AbilitiesInfo(player)),
                ("requiredlevelsforability", RequiredLevelsForAbility()),
                ("dragonsinfo", DragonsInfo(player)),
                ("dragonpositioninfo", new JsonArray(player.Dragons.Values.Select(d => (JsonNode)new JsonObject { ["DragonType"] = d.Element, ["IslandId"] = d.IslandId }).ToArray())),
                ("battlelist", new JsonArray(player.DragonBattles.Where(b => b.AttackTime > DateTime.UtcNow).Select(b => (JsonNode)BattleInfo(player, b)).ToArray())),
                ("angrydragons", new JsonObject { ["angrydragons"] = "0", ["angrydragonsPrev"] = "0" }));
        }

        /// <summary>The client's copy of its dragons; the dragons kept here are the answer.</summary>
        [Command("senddragonsinfo")]
        private JsonArray SendDragonsInfo(Player player, JsonArray args)
        {
            return Reply("dragonsinfo", DragonsInfo(player));
        }

        [Command("abilitiesinfo")]
        private JsonArray AbilitiesInfoCommand(Player player, JsonArray args)
        {
            return Reply("abilitiesinfo", AbilitiesInfo(player));
        }

        /// <summary>
        /// Opens an egg: a dragon of the first element the player lacks, or, with all ten, the next
        /// dragon in turn eats it and gains a level (an attack point at level 10).
        /// </summary>
        [Command("egginfo")]
        private JsonArray EggInfo(Player player, JsonArray args)
        {
            if (player.Eggs <= 0)
            {
                return Reply("egginfo", new JsonObject { ["error"] = 2 });
            }

            var egg = OpenEgg(player);
            return Reply(("egginfo", egg), ("gameData", GameData(player)));
        }

        /// <summary>Opens all the player's eggs; the answer lists the elements that got one.</summary>
        [Command("alleggsinfo")]
        private JsonArray AllEggsInfo(Player player, JsonArray args)
        {
            var elements = new JsonArray();
            while (player.Eggs > 0)
            {
                elements.Add((int)OpenEgg(player)["Element"]);
            }

            return Reply(
                ("dragonsinfo", DragonsInfo(player)),
                ("alleggsinfo", new JsonObject { ["dragonstype"] = elements }),
                ("gameData", GameData(player)));
        }

        /// <summary>Teaches a dragon an ability for its price in gold; args: dragon id, ability type.</summary>
        [Command("dragonlearnability")]
        private JsonArray DragonLearnAbility(Player player, JsonArray args)
        {
            var dragonId = (int)args[0];
            var ability = (int)args[1];
            if (ability < 0 || ability >= AbilitySlots.Length || !player.Dragons.TryGetValue(dragonId, out var dragon) || dragon.Abilities.Contains(ability)
                || dragon.Abilities.Count >= AbilitySlots[dragon.Level - 1])
            {
                return Reply("dragonlearnability", new JsonObject { ["error"] = 2 });
            }

            if (player.Gold < AbilityPrice(ability))
            {
                return Reply("dragonlearnability", new JsonObject { ["error"] = 1 });
            }

            player.Gold -= AbilityPrice(ability);
            dragon.Abilities.Add(ability);
            return Reply(("dragonlearnability", new JsonObject { ["abilityType"] = ability }), ("gameData", GameData(player)));
        }

        /// <summary>A key ends a dragon's arena lock; args: dragon id.</summary>
        [Command("unlockdragon")]
        private JsonArray UnlockDragon(Player player, JsonArray args)
        {
            var dragonId = (int)args[0];
            if (player.Keys <= 0 || !player.Dragons.TryGetValue(dragonId, out var dragon) || dragon.LockedUntil <= DateTime.UtcNow)
            {
                return Reply("unlockdragon", new JsonObject { ["success"] = false, ["id"] = dragonId });
            }

            player.Keys--;
            dragon.LockedUntil = DateTime.UtcNow;
            player.Count("tc_unlocks");
            return Reply(("unlockdragon", new JsonObject { ["success"] = true, ["id"] = dragonId }), ("dailyBonusDataAnswer", DailyBonusData(player)));
        }

        /// <summary>The player's friends, who can help in a battle, and whether they were asked; args: battle id.</summary>
        [Command("pvefriendlist")]
        private JsonArray PveFriendList(Player player, JsonArray args)
        {
            var battle = player.DragonBattles.Find(b => b.Id == args[0]?.ToString());
            var list = new JsonArray();
            foreach (var friend in player.Friends)
            {
                list.Add(new JsonObject
                {
                    ["profile"] = friend.DeepClone(),
                    ["status"] = battle != null && battle.Invited.Contains(FriendLogin(friend)) ? 2 : 1
                });
            }

            return Reply("pvefriendlist", new JsonObject { ["battleId"] = args[0]?.ToString(), ["list"] = list });
        }

        /// <summary>Asks a friend to help in a battle; args: the friend's login, battle id.</summary>
        [Command("pveinvitefriend")]
        private JsonArray PveInviteFriend(Player player, JsonArray args)
        {
            var login = args[0]?.ToString();
            var battle = player.DragonBattles.Find(b => b.Id == args[1]?.ToString());
            if (battle == null || !player.Friends.Any(f => FriendLogin(f) == login))
            {
                return Reply("pveinvitefriend", new JsonObject { ["result"] = 1 });
            }

            battle.Invited.Add(login);
            return Reply("pveinvitefriend", new JsonObject { ["result"] = 0, ["login"] = login, ["battle"] = battle.Id });
        }

        /// <summary>Asks several friends to help in a battle; args: battle id, then the friends' logins.</summary>
        [Command("pveinviteallfriends")]
        private JsonArray PveInviteAllFriends(Player player, JsonArray args)
        {
            var battle = player.DragonBattles.Find(b => b.Id == args[0]?.ToString());
            if (battle == null)
            {
                return Reply("pveinviteallfriends", new JsonObject { ["result"] = 1 });
            }

            var logins = new JsonArray();
            foreach (var login in args.Skip(1).Select(a => a?.ToString()).Where(l => player.Friends.Any(f => FriendLogin(f) == l)))
            {
                battle.Invited.Add(login);
                logins.Add(login);
            }

            return Reply("pveinviteallfriends", new JsonObject { ["result"] = 0, ["login"] = logins, ["battle"] = battle.Id });
        }

        /// <summary>
        /// Sends a dragon to help in a friend's battle, so it leaves its own island; args: the
        /// invitation, dragon id.
        /// </summary>
        [Command("pverecievefriendinvite")]
        private JsonArray PveRecieveFriendInvite(Player player, JsonArray args)
        {
            var dragonId = (int)args[1];
            if (!player.Dragons.TryGetValue(dragonId, out var dragon))
            {
                return Reply("dragonpositionchange", new JsonObject { ["result"] = 1 });
            }

            dragon.IslandId = -1;
            return Reply("dragonpositionchange", new JsonObject { ["result"] = 0 });
        }

        private static string FriendLogin(JsonObject friend)
        {
            return friend["loginname"]?.ToString();
        }

        private static JsonObject OpenEgg(Player player)
        {
            player.Eggs--;
            var element = Enumerable.Range(0, 10).FirstOrDefault(e => !player.Dragons.ContainsKey(e), -1);
            if (element >= 0)
            {
                player.Dragons[element] = new Player.DragonState { Element = element };
                var egg = DragonInfo(player.Dragons[element]);
                return egg;
            }

            var eater = player.Dragons[player.EggsOpened++ % 10];
            var eatResult = eater.Level < 10 ? 1 : 2;
            if (eatResult == 1)
            {
                eater.Level++;
            }
            else
            {
                eater.Attack++;
            }

            var eaten = DragonInfo(new Player.DragonState { Element = eater.Element });
            eaten["eatResult"] = eatResult;
            return eaten;
        }

        private static JsonObject DragonsInfo(Player player)
        {
            var dragons = new JsonObject();
            foreach (var pair in player.Dragons)
            {
                dragons[pair.Key.ToString()] = DragonInfo(pair.Value);
            }

            return dragons;
        }

        private static JsonObject DragonInfo(Player.DragonState dragon)
        {
            return new JsonObject
            {
                ["Id"] = dragon.Element,
                ["Element"] = dragon.Element,
                ["ViewId"] = 0,
                ["Level"] = dragon.Level,
                ["Attack"] = dragon.Attack,
                ["Defence"] = dragon.Defence,
                ["MaxAttack"] = MaxDragonStat,
                ["MaxDefence"] = MaxDragonStat,
                ["MaxAbilitiesCount"] = AbilitySlots[dragon.Level - 1],
                ["lockTime"] = Math.Max(0, (int)Math.Ceiling((dragon.LockedUntil - DateTime.UtcNow).TotalSeconds)),
                ["Abilities"] = new JsonArray(dragon.Abilities.Select(a => (JsonNode)a).ToArray())
            };
        }

        /// <summary>Every ability, 0 to 9; totalValue adds its bonus for each dragon that has learnt it.</summary>
        private static JsonArray AbilitiesInfo(Player player)
        {
            var list = new JsonArray();
            for (var type = 0; type < AbilitySlots.Length; type++)
            {
                var learnt = player.Dragons.Values.Count(d => d.Abilities.Contains(type));
                list.Add(new JsonObject
                {
                    ["type"] = type,
                    ["value"] = AbilityValue(type),
                    ["price"] = AbilityPrice(type),
                    ["level"] = 1,
                    ["totalValue"] = AbilityValue(type) * learnt
                });
            }

            return list;
        }

        private static int AbilityValue(int type)
        {
            return 5 * (type + 1);
        }

        private static int AbilityPrice(int type)
        {
            return 500 * (type + 1);
        }

        /// <summary>For each element, the ability slots at levels 1 to 10.</summary>
        private static JsonObject RequiredLevelsForAbility()
        {
            var levels = new JsonObject();
            for (var element = 0; element < 10; element++)
            {
                levels[element.ToString()] = new JsonArray(AbilitySlots.Select(s => (JsonNode)s).ToArray());
            }

            return levels;
        }

        private static JsonObject BattleInfo(Player player, Player.DragonBattle battle)
        {
            var info = new JsonObject
            {
                ["battleId"] = battle.Id,
                ["timeleft"] = (int)(battle.AttackTime - DateTime.UtcNow).TotalSeconds,
                ["PveDragonId"] = 100,
                ["PveDragonViewId"] = 1,
                ["PveDragonElement"] = 12,
                ["targetIslandId"] = battle.IslandId,
                ["inviteCount"] = battle.Invited.Count,
                ["targetProfile"] = new JsonObject { ["loginname"] = player.Uid, ["playername"] = player.Name, ["avatar"] = player.Avatar, ["level"] = player.Level }.ToJsonString()
            };
            var defender = player.Dragons.Values.FirstOrDefault(d => d.IslandId == battle.IslandId);
            if (defender != null)
            {
                info["targetDragonProfile"] = DragonInfo(defender).ToJsonString();
            }

            return info;
        }
    }
}
