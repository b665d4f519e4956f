// Stand-in for the game's servers: rewarded ads, the princess and the special (Halloween) event.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>
        /// What the lobby sends unasked along with the answer to the gameData command: the ads
        /// counters, the special event and the princess's progress.
        /// </summary>
        private void AddEventReplies(Player player, JsonArray reply)
        {
            reply.Add(new JsonObject { ["adsinfo"] = AdsInfo(player) });
            reply.Add(new JsonObject { ["specialEventInfo"] = SpecialEventInfo(player) });
            reply.Add(new JsonObject { ["freePrincess"] = new JsonObject { ["Id"] = player.PrincessProgress } });
        }

        /// <summary>
        /// The ads counters as the client's OnAdsInfo reads them; timers are seconds until the
        /// views are refilled.
        /// </summary>
        private static JsonObject AdsInfo(Player player)
        {
            return new JsonObject
            {
                ["spin_ads_available"] = player.AdsSpinViews,
                ["gold_ads_available"] = player.AdsGoldViews,
                ["views_for_reward_left"] = player.AdsViewsForBonus,
                ["ads_reward_type"] = player.AdsBonusType,
                ["ads_reward_count"] = player.AdsBonusCount,
                ["spin_ads_timer"] = 3600,
                ["gold_ads_timer"] = 3600,
                ["ads_spin_reward"] = player.AdsSpinReward,
                ["ads_gold_reward"] = player.AdsGoldReward
            };
        }

        /// <summary>
        /// A watched video: the argument is "Spins" or "Gold". The reward is added, one view is
        /// used, and every few views the bonus of the ads info is given too.
        /// </summary>
        [Command("getviewadsreward")]
        private JsonArray ViewAdsReward(Player player, JsonArray args)
        {
            var rewards = new JsonArray();
            if ((string)args[0] == "Gold")
            {
                player.AdsGoldViews--;
                player.Gold += player.AdsGoldReward;
                rewards.Add(new JsonObject { ["rewardType"] = 6, ["rewardAmount"] = player.AdsGoldReward });
            }
            else
            {
                player.AdsSpinViews--;
                player.Spins += player.AdsSpinReward;
                rewards.Add(new JsonObject { ["rewardType"] = 1, ["rewardAmount"] = player.AdsSpinReward });
            }

            if (--player.AdsViewsForBonus == 0)
            {
                player.AdsViewsForBonus = 3;
                rewards.Add(new JsonObject { ["rewardType"] = player.AdsBonusType, ["rewardAmount"] = player.AdsBonusCount });
            }

            return Reply(("getviewadsreward", rewards), ("adsinfo", AdsInfo(player)), ("gameData", GameData(player)));
        }

        /// <summary>
        /// The princess: the argument is the progress the client has just shown plus one or,
        /// before the story starts (-1), the player's last island less one. It becomes the
        /// player's progress, at least 0: 0 to 4 the runes found, 5 freed.
        /// </summary>
        [Command("freePrincess")]
        private JsonArray FreePrincess(Player player, JsonArray args)
        {
            player.PrincessProgress = Math.Max(0, (int)args[0]);
            return Reply("freePrincess", new JsonObject { ["Id"] = player.PrincessProgress });
        }

        /// <summary>
        /// The special event as SpecialEventManager reads it; the rewards are a JSON text of the
        /// tiers, each with the progress it needs and its prizes.
        /// </summary>
        private static JsonObject SpecialEventInfo(Player player)
        {
            var rewards = new JsonArray();
            foreach (var tier in new[] { 3, 5, 10, 20, 30 })
            {
                rewards.Add(new JsonObject
                {
                    ["Count"] = tier,
                    ["bonusList"] = new JsonArray(new JsonObject { ["bonusType"] = 1, ["count"] = tier * 10 })
                });
            }

            return new JsonObject
            {
                ["name"] = "halloween",
                ["id"] = 1,
                ["leftTime"] = 86400,
                ["isActive"] = player.EventJoined,
                ["rewards"] = rewards.ToJsonString()
            };
        }

        /// <summary>Joins the player to the event; the answer is the event with its progress.</summary>
        [Command("subscribeOnEvent")]
        private JsonArray SubscribeOnEvent(Player player, JsonArray args)
        {
            player.EventJoined = true;
            return Reply(("specialEventInfo", SpecialEventInfo(player)), ("specialEventProgress", new JsonObject { ["value"] = player.EventProgress }));
        }
    }

    public partial class Player
    {
        public int AdsSpinViews { get; set; } = 3;
        public int AdsGoldViews { get; set; } = 3;
        public int AdsSpinReward { get; set; } = 5;
        public int AdsGoldReward { get; set; } = 100;
        public int AdsViewsForBonus { get; set; } = 3;
        public int AdsBonusType { get; set; } = 2;
        public int AdsBonusCount { get; set; } = 1;
        public int PrincessProgress { get; set; } = -1;
        public bool EventJoined { get; set; }
        public int EventProgress { get; set; }
    }
}
