/// <summary>
/// Layer name constants; GroundMask returns bitmask 1, selecting layer zero.
/// </summary>
public static class LayerUtils
{
    public const string UI = "UI";
    public const string DEFAULT = "Default";
    public const string EFFECTS = "Effects";

    public static int GroundMask()
    {
        return 1;
    }
}
