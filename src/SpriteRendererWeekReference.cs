using UnityEngine;

/// <summary>
/// Names the sprite and the atlas material of the SpriteRenderer on this object; FormManager.LinkSprites
/// sets them once the atlases are loaded.
/// </summary>
internal class SpriteRendererWeekReference : MonoBehaviour
{
    public string Sprite;
    public string SpriteSheet;
}
