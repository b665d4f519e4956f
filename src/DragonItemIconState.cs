/// <summary>
/// What a dragon or ability slot shows.
/// </summary>
public enum DragonItemIconState
{
    EmptyIcon,
    PlusIcon,
    LockIcon,
    YellowEmptyIcon,
    YellowPlusIcon,
    DragonIcon,
    EmptyDragon,
    LockDragonIcon,
    EvilDragon,
    AbilityIcon,
    EmptyAbility,
    LockAbilityIcon
}
