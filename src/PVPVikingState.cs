/// <summary>
/// Animation states of an arena viking.
/// </summary>
public enum PVPVikingState
{
    Fight,
    Win,
    Defeat,
    FlyAway
}
