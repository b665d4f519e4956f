/// <summary>
/// What a building's button on the attack screen does.
/// </summary>
public enum AttackButtonType
{
    Unset,
    Attack,
    Repair
}
