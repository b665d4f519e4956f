/// <summary>
/// Outline of a dragon or ability slot.
/// </summary>
public enum DragonItemFrameState
{
    DefaultFrame,
    GreenFrame,
    SelectedYellowFrame,
    SelectedRedFrame
}
