/// <summary>
/// Which role an island is loaded for.
/// </summary>
public enum IslandType
{
    None,
    Main,
    Attack,
    Steal,
    Bonus,
    PvP
}
