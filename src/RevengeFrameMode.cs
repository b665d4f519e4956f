/// <summary>
/// Which revenge a RevengeFrame offers.
/// </summary>
public enum RevengeFrameMode
{
    None,
    Attack,
    PVP
}
