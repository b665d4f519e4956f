/// <summary>
/// Animation states of an arena dragon.
/// </summary>
public enum PVPDragonState
{
    Default,
    Show,
    IdleLeft,
    IdleRight,
    FightLeft,
    FightRight,
    Win,
    Death,
    Hide
}
