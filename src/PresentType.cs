/// <summary>
/// Presents between friends. The value picks the "present_N" text (keys 1 to 9) and is sent
/// as a gift news event's count.
/// </summary>
public enum PresentType
{
    None = 0,
    Gold1 = 1,
    Gold2 = 2,
    DefendFromAttack = 3,
    DefendFromStealGold = 4,
    DefendFromStealSpins = 5,
    Spins1 = 6,
    Spins2 = 7,
    Spins3 = 8,
    Egg = 9
}
