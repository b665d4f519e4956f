/// <summary>
/// Visibility of a dragon or ability slot.
/// </summary>
public enum DragonItemVisibleState
{
    Default,
    SemiTransparent,
    Hidden
}
