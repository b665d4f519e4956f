// Stand-in for the game's servers: the payment points the shop and the sale offers list.
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        private const int AttackOfferBaseId = 20;
        private const int SpinOfferBaseId = 21;
        private const int StarterPackBaseId = 22;
        private const int DailyBonusKeysBaseId = 31;

        /// <summary>
        /// The "ppoints" answer as InAppPurchaseManager reads it: the points (gold, spin and egg
        /// packs for the shop's tabs, the attack and spin offers, the starter pack and the daily
        /// bonus keys) and the base ids of the offers. Each point's store product is its
        /// "externPoint"; buying one is up to the store, which here answers unpaid. So no player has
        /// bought the starter pack, which is offered to each.
        /// </summary>
        private JsonObject PaymentPointsList(Player player)
        {
            return new JsonObject
            {
                ["points"] = new JsonArray(
                    PaymentPoint(1, "gold", 5000, "0.99"),
                    PaymentPoint(2, "gold", 30000, "4.99"),
                    PaymentPoint(3, "gold", 100000, "9.99"),
                    PaymentPoint(4, "spin", 50, "0.99"),
                    PaymentPoint(5, "spin", 300, "4.99"),
                    PaymentPoint(6, "egg", 1, "1.99"),
                    PaymentPoint(AttackOfferBaseId, "attack", 10, "1.99"),
                    PaymentPoint(SpinOfferBaseId, "spinoffer", 100, "0.99"),
                    PaymentPoint(StarterPackBaseId, "starterpack", 1, "2.99"),
                    PaymentPoint(DailyBonusKeysBaseId, "keys", 3, "0.99")),
                ["attackOfferBaseId"] = AttackOfferBaseId,
                ["spinOfferBaseId"] = SpinOfferBaseId,
                ["starterPackBaseId"] = StarterPackBaseId,
                ["starterPack"] = true
            };
        }

        private static JsonObject PaymentPoint(int baseId, string item, int amount, string price)
        {
            return new JsonObject
            {
                ["pointId"] = baseId,
                ["pointBase"] = baseId,
                ["pointSumm"] = amount,
                ["pointItem"] = item,
                ["pointPrice"] = price,
                ["pointCurrency"] = "usd",
                ["pointName"] = item + "_" + baseId,
                ["externPoint"] = item + "_" + baseId
            };
        }
    }
}
