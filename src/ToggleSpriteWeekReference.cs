using UnityEngine;

/// <summary>
/// Names the pressed, highlighted and disabled sprites of the Toggle on this object;
/// FormManager.LinkSprites sets them once the atlases are loaded.
/// </summary>
internal class ToggleSpriteWeekReference : MonoBehaviour
{
    public string pressedSprite;
    public string highlightedSprite;
    public string disabledSprite;
}
