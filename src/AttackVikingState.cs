/// <summary>
/// The viking's reaction after an attack.
/// </summary>
public enum AttackVikingState
{
    None,
    Win,
    Defeat
}
