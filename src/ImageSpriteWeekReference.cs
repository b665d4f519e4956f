using UnityEngine;

/// <summary>
/// Names the sprite and the atlas material of the Image on this object; FormManager.LinkSprites
/// sets them once the atlases are loaded.
/// </summary>
internal class ImageSpriteWeekReference : MonoBehaviour
{
    public string Sprite;
    public string SpriteSheet;
}
