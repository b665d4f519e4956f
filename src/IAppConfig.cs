using UnityEngine;

/// <summary>
/// The GUI is laid out for a screen MaxHeight pixels tall; ScreenCoef scales it to the real screen.
/// </summary>
internal abstract class IAppConfig
{
    public const float MaxHeight = 1080f;

    public static float ScreenCoef
    {
        get { return Screen.height / MaxHeight; }
    }
}
