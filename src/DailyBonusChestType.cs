/// <summary>
/// The daily bonus island's chests. Values 0 to 2 are the positions in the server's "chests"
/// flags and the "chestType" sent to and from the server; None is a reward from the safe.
/// </summary>
public enum DailyBonusChestType
{
    None = -1,
    Gold = 0,
    Silver = 1,
    Bronze = 2
}
