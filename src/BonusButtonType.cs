/// <summary>
/// Kinds of bonus buttons on the scene selector and the attack screen.
/// </summary>
public enum BonusButtonType
{
    Ability,
    Gold,
    Spin,
    Egg,
    ShieldRed,
    ShieldYelow,
    ShieldBlue,
    StealGold,
    StealSpin,
    Attack
}
