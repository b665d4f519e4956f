/// <summary>
/// Outcome of an arena fight.
/// </summary>
public enum PvPFightResult
{
    None,
    Win,
    WinAttack,
    WinDefence,
    Lose
}
