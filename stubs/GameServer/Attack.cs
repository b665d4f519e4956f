// Stand-in for the game's servers: attacking, stealing from and fighting in the arena with other players.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>Another player as the attack, steal and arena screens read them: profile, island, gold, spins, dragon.</summary>
    public sealed class Rival
    {
        public Rival(string login, string name, int islandId, int[] levels, long gold, int spins)
        {
            Login = login;
            Name = name;
            IslandId = islandId;
            Levels = levels;
            Gold = gold;
            Spins = spins;
        }

        public string Login { get; }
        public string Name { get; }
        public string Avatar { get; set; } = "1";
        public int Level { get; set; } = 3;

        /// <summary>0 without a shield; a shield stops one attack or theft and is used up.</summary>
        public int Shield { get; set; }

        public int IslandId { get; }

        /// <summary>The levels of the island's buildings, by the client's BuildingType (0..4).</summary>
        public int[] Levels { get; }

        public bool[] Broken { get; } = new bool[5];
        public long Gold { get; set; }
        public int Spins { get; set; }

        /// <summary>What this player last did to the player (a NewsMessageType value), 0 for nothing.</summary>
        public int LastEvent { get; set; }

        public bool Revenged { get; set; }

        /// <summary>The dragon it sends to the arena.</summary>
        public Player.DragonState Dragon { get; set; }
    }

    public partial class Player
    {
        /// <summary>The other players the attack, steal and arena screens offer.</summary>
        public List<Rival> Rivals { get; } = new List<Rival>
        {
            new Rival("ann", "Ann", 2, new[] { 3, 2, 2, 1, 1 }, 90000, 40)
            {
                Dragon = new Player.DragonState { Element = 1 }
            },
            new Rival("bob", "Bob", 1, new[] { 2, 1, 1, 1, 0 }, 50000, 25) { LastEvent = 2 },
            new Rival("cid", "Cid", 0, new[] { 1, 1, 0, 0, 0 }, 20000, 60)
        };

        /// <summary>The player whose island is being attacked.</summary>
        public Rival AttackTarget { get; set; }

        /// <summary>The three players whose islands a theft offers.</summary>
        public Rival[] StealTargets { get; set; }

        /// <summary>The kind of theft: the SectorType value of gold (3) or spins (2).</summary>
        public int StealSlot { get; set; }

        /// <summary>The player whose dragon the player's dragon fights in the arena, and the player's dragon.</summary>
        public Rival ArenaTarget { get; set; }

        public DragonState ArenaDragon { get; set; }

        /// <summary>The extra strikes at the same island the player has, which the attack result offers.</summary>
        public int ExtraAttacks { get; set; }
    }

    public partial class Server
    {
        private const int AttackGoldPerLevel = 5000;
        private const int ArenaGold = 10000;

        private static JsonObject RivalProfile(Rival rival)
        {
            return new JsonObject
            {
                ["loginname"] = rival.Login,
                ["playername"] = rival.Name,
                ["avatar"] = rival.Avatar,
                ["shield"] = rival.Shield,
                ["level"] = rival.Level,
                ["IslandId"] = rival.IslandId,
                ["lastevent"] = rival.LastEvent,
                ["eventtime"] = 3600,
                ["bRevenge"] = rival.Revenged
            };
        }

        private static JsonObject RivalIsland(Rival rival)
        {
            return new JsonObject
            {
                ["id"] = rival.IslandId,
                ["levels"] = string.Join(",", rival.Levels),
                ["broken"] = string.Join(",", rival.Broken.Select(b => b ? 1 : 0))
            };
        }

        /// <summary>The player of this server that a rival is, if any, whose statistics count what is done to them.</summary>
        private Player Victim(Rival rival)
        {
            return Players.Values.FirstOrDefault(p => p.Id == rival.Login);
        }

        /// <summary>The player named by the login: one of the rivals, or a friend, who then becomes one.</summary>
        private static Rival FindRival(Player player, string login)
        {
            var rival = player.Rivals.FirstOrDefault(r => r.Login == login);
            if (rival == null)
            {
                var friend = player.Friends.FirstOrDefault(f => f["loginname"]?.ToString() == login);
                rival = new Rival(login, friend != null ? friend["playername"]?.ToString() : login, 0, new[] { 1, 1, 1, 1, 1 }, 10000, 10);
                player.Rivals.Add(rival);
            }

            return rival;
        }

        /// <summary>
        /// The target that a spin stopping on an attack, theft or arena sector brings with the
        /// "rotate" reply: the island and profile to attack, the three islands to steal from, or
        /// nothing for the arena, where the player first picks a dragon.
        /// </summary>
        public JsonArray SectorTarget(Player player, int slot)
        {
            switch (slot)
            {
                case 0:
                    player.AttackTarget = player.Rivals[0];
                    return Reply("attackislandinfo", new JsonObject
                    {
                        ["islandinfo"] = RivalIsland(player.AttackTarget),
                        ["targetinfo"] = RivalProfile(player.AttackTarget)
                    });
                case 2:
                case 3:
                    player.StealSlot = slot;
                    player.StealTargets = player.Rivals.Take(3).ToArray();
                    var richest = player.StealTargets.OrderByDescending(r => StealCount(player, r)).First();
                    return Reply("stealislandinfo", new JsonObject
                    {
                        ["slot"] = slot,
                        ["count"] = StealCount(player, richest),
                        ["islandsinfo"] = new JsonArray(player.StealTargets.Select(r => (JsonNode)RivalIsland(r)).ToArray()),
                        ["targetinfo"] = RivalProfile(richest)
                    });
                default:
                    return new JsonArray();
            }
        }

        private static long StealCount(Player player, Rival rival)
        {
            return player.StealSlot == 3 ? rival.Gold : rival.Spins;
        }

        /// <summary>
        /// A strike on a building of the target's island: a shield stops it, an intact building is
        /// damaged and a damaged one destroyed, and the player gets gold for the building's level.
        /// </summary>
        [Command("attackbuildingtype")]
        private JsonArray AttackBuildingType(Player player, JsonArray args)
        {
            var target = player.AttackTarget ?? player.Rivals[0];
            var building = (int)args[0];
            var result = target.Shield == 0 ? 1 : 0;
            var victim = Victim(target);
            long money = 0;
            if (result == 1)
            {
                money = AttackGoldPerLevel * target.Levels[building];
                if (target.Broken[building])
                {
                    money *= 2;
                    target.Levels[building] = 0;
                    target.Broken[building] = false;
                    player.Count("my_destroyed");
                    victim?.Count("destroy_me");
                }
                else
                {
                    target.Broken[building] = true;
                    player.Count("my_damaged");
                    victim?.Count("damage_me");
                }

                player.Count("totaldamage", money);
            }
            else
            {
                player.Count("my_blocked");
                victim?.Count("blocked_me");
            }

            if (player.Friends.Any(f => f["loginname"]?.ToString() == target.Login))
            {
                player.Count("friendsattacked");
            }

            target.Shield = 0;
            target.Gold = Math.Max(0, target.Gold - money);
            player.Gold += money;
            return Reply(
                ("attackbuildingtype", new JsonObject
                {
                    ["targetname"] = target.Name,
                    ["buildingtype"] = building,
                    ["money"] = money,
                    ["result"] = result,
                    ["targetinfo"] = RivalProfile(target),
                    ["additionalAttacks"] = player.ExtraAttacks,
                    ["source"] = "roulette"
                }),
                ("gameData", GameData(player)));
        }

        /// <summary>Another strike at the same island spends an extra one; without one the result is 1.</summary>
        [Command("repeatAttack")]
        private JsonArray RepeatAttack(Player player, JsonArray args)
        {
            if (player.ExtraAttacks == 0)
            {
                return Reply("repeatAttack", new JsonObject { ["result"] = 1 });
            }

            player.ExtraAttacks--;
            return Reply("repeatAttack", new JsonObject { ["result"] = 0 });
        }

        /// <summary>
        /// The targets the attack screen lists: a random one first, the players who attacked or
        /// robbed the player, and the player's friends.
        /// </summary>
        [Command("revengelistinfo")]
        private JsonArray RevengeListInfo(Player player, JsonArray args)
        {
            return Reply("revengelistinfo", new JsonObject
            {
                ["random"] = RivalProfile(player.Rivals[0]),
                ["revenge"] = new JsonArray(player.Rivals.Where(r => r.LastEvent != 0).Select(r => (JsonNode)RivalProfile(r)).ToArray()),
                ["friends"] = new JsonArray(player.Friends.Select(f => f.DeepClone()).ToArray())
            });
        }

        /// <summary>The island and profile of the player named, who becomes the target: [login].</summary>
        [Command("revengetargetinfo")]
        private JsonArray RevengeTargetInfo(Player player, JsonArray args)
        {
            player.AttackTarget = FindRival(player, args[0].ToString());
            player.AttackTarget.Revenged = true;
            return Reply("revengetargetinfo", new JsonObject
            {
                ["islandinfo"] = RivalIsland(player.AttackTarget),
                ["targetinfo"] = RivalProfile(player.AttackTarget)
            });
        }

        /// <summary>
        /// A theft from the island picked (0..2): a shield stops it, otherwise a tenth of the
        /// owner's gold or spins goes to the player. The richest of the three is the cash king.
        /// </summary>
        [Command("stealisland")]
        private JsonArray StealIsland(Player player, JsonArray args)
        {
            var targets = player.StealTargets ?? player.Rivals.Take(3).ToArray();
            var target = targets[(int)args[0]];
            var cashKing = targets.OrderByDescending(r => StealCount(player, r)).First();
            var result = target.Shield == 0 ? 1 : 0;
            var reward = result == 1 ? StealCount(player, target) / 10 : 0;
            var victim = Victim(target);
            target.Shield = 0;
            if (player.StealSlot == 3)
            {
                target.Gold -= reward;
                player.Gold += reward;
                player.Count("my_stealgold", reward);
                victim?.Count("stealgold_me", reward);
            }
            else
            {
                target.Spins -= (int)reward;
                player.Spins += (int)reward;
                player.Count("my_stealspin", reward);
                victim?.Count("stealspin_me", reward);
            }

            player.Count(result == 1 ? "my_steal" : "my_steal_blocked");
            victim?.Count(result == 1 ? "steal_me" : "steal_blocked_me");

            var list = new JsonArray();
            foreach (var rival in targets)
            {
                var profile = RivalProfile(rival);
                profile["count"] = StealCount(player, rival);
                list.Add(profile);
            }

            return Reply(
                ("stealisland", new JsonObject
                {
                    ["targetname"] = target.Name,
                    ["loginname"] = target.Login,
                    ["cashking"] = cashKing.Login,
                    ["reward"] = reward,
                    ["result"] = result,
                    ["source"] = "roulette",
                    ["targets"] = list
                }),
                ("gameData", GameData(player)));
        }

        /// <summary>The two players and their dragons; a target without a dragon has no targetdragoninfo.</summary>
        private JsonArray ArenaInfo(Player player)
        {
            var target = player.ArenaTarget;
            var info = new JsonObject
            {
                ["error"] = 0,
                ["selfinfo"] = new JsonObject
                {
                    ["loginname"] = player.Id,
                    ["playername"] = player.Name,
                    ["avatar"] = player.Avatar,
                    ["shield"] = player.Shield,
                    ["level"] = player.Level
                },
                ["targetinfo"] = RivalProfile(target),
                ["selfdragoninfo"] = DragonInfo(player.ArenaDragon),
                ["setDragonColor"] = 0
            };
            if (target.Dragon != null)
            {
                info["targetdragoninfo"] = DragonInfo(target.Dragon);
            }

            return Reply("pvpattackinfo", info);
        }

        /// <summary>The opponent for the player's dragon picked: [dragon id].</summary>
        [Command("pvpgetargetinfo")]
        private JsonArray PvpGetTargetInfo(Player player, JsonArray args)
        {
            player.ArenaDragon = player.Dragons[(int)args[0]];
            player.ArenaTarget = player.Rivals.First(r => r.Dragon != null);
            return ArenaInfo(player);
        }

        /// <summary>Another opponent, the player named: [login].</summary>
        [Command("pvprevengetargetinfo")]
        private JsonArray PvpRevengeTargetInfo(Player player, JsonArray args)
        {
            player.ArenaTarget = FindRival(player, args[0].ToString());
            return ArenaInfo(player);
        }

        /// <summary>The fight: the stronger dragon (attack against defence) wins, and a win pays gold.</summary>
        [Command("pvpattack")]
        private JsonArray PvpAttack(Player player, JsonArray args)
        {
            var enemy = player.ArenaTarget?.Dragon;
            var win = enemy == null || player.ArenaDragon.Attack >= enemy.Defence;
            var gold = win ? ArenaGold : 0;
            player.Gold += gold;
            return Reply(
                ("pvpattackresult", new JsonObject { ["fightResult"] = win, ["goldReward"] = gold, ["source"] = "roulette" }),
                ("gameData", GameData(player)));
        }
    }
}
