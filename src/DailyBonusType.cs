/// <summary>
/// Reward kinds sent as "bonusType" by the daily bonus, ads, promo codes and the Halloween
/// event. Unknown (0) is the value for a missing type.
/// </summary>
public enum DailyBonusType
{
    Unknown = 0,
    Spin = 1,
    Attack = 2,
    StealGold = 3,
    StealSpin = 4,
    DragonEgg = 5,
    Gold = 6,
    BlueShield = 7,
    GoldShield = 8,
    RedShield = 9,
    VioletEgg = 10,
    BlackEgg = 11
}
