// Stand-in for the game's servers: the profile, settings and social connect commands.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Player
    {
        public string FacebookId { get; set; }
        public bool GeneralNotification { get; set; }
        public bool AttackNotification { get; set; }
        public bool NotificationDialogShowed { get; set; }

        /// <summary>The counts the profile's statistics show, by their names; one not counted yet is 0.</summary>
        public Dictionary<string, long> Statistics { get; } = new Dictionary<string, long>();

        public void Count(string name, long amount = 1)
        {
            Statistics[name] = Statistics.GetValueOrDefault(name) + amount;
        }
    }

    public partial class Server
    {
        private static readonly string[] StatisticsNames =
        {
            "totalcash", "my_blocked", "my_damaged", "my_destroyed", "friendsattacked", "totaldamage", "blocked_me", "damage_me",
            "destroy_me", "my_steal", "my_steal_blocked", "my_stealgold", "my_stealspin", "steal_me", "steal_blocked_me",
            "stealgold_me", "stealspin_me", "db_total", "db_gold", "tc_unlocks"
        };

        /// <summary>The player's avatar, shield and dragon colour, as chosen: [avatar, shield, color].</summary>
        [Command("editprofile")]
        private JsonArray EditProfile(Player player, JsonArray args)
        {
            player.Avatar = args[0].ToString();
            player.Shield = int.Parse(args[1].ToString());
            player.Color = int.Parse(args[2].ToString());
            return Reply("editprofile", new JsonObject { ["avatar"] = player.Avatar, ["shield"] = player.Shield, ["color"] = player.Color });
        }

        /// <summary>
        /// What the player's attacks, thefts, daily bonuses and dragon unlocks have counted, and
        /// the attacks and thefts on the player; nothing is paid here, so totalcash stays 0.
        /// </summary>
        [Command("statistics")]
        private JsonArray Statistics(Player player, JsonArray args)
        {
            var statistics = new JsonObject();
            foreach (var name in StatisticsNames)
            {
                statistics[name] = player.Statistics.GetValueOrDefault(name);
            }

            return Reply("statistics", statistics);
        }

        /// <summary>[general, attack] as "True"/"False"; the saved flags are synced back.</summary>
        [Command("saveNotificationSettings")]
        private JsonArray SaveNotificationSettings(Player player, JsonArray args)
        {
            player.GeneralNotification = bool.Parse(args[0].ToString());
            player.AttackNotification = bool.Parse(args[1].ToString());
            return Reply("syncNotificationSettings", new JsonObject { ["GeneralNotification"] = player.GeneralNotification, ["AttackNotification"] = player.AttackNotification });
        }

        /// <summary>The dialog that asks to turn the notices on has been shown to the player.</summary>
        [Command("notificationDialogShowed")]
        private JsonArray NotificationDialog(Player player, JsonArray args)
        {
            player.NotificationDialogShowed = true;
            return Reply("notificationDialogShowed", new JsonObject { ["IsDialogShowed"] = player.NotificationDialogShowed });
        }

        /// <summary>
        /// Links the player's social id, if one is sent; "connected" tells whether the account was
        /// linked before this command.
        /// </summary>
        [Command("fblogin")]
        private JsonArray FbLogin(Player player, JsonArray args)
        {
            var connected = player.FacebookId != null;
            if (args.Count > 0 && args[0].ToString().Length > 0)
            {
                player.FacebookId = args[0].ToString();
            }

            return Reply("fblogin", new JsonObject { ["connected"] = connected });
        }
    }
}
