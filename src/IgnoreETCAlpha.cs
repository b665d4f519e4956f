using UnityEngine;

/// <summary>
/// Marks a graphic that keeps the default material: FormManager.LinkSprites removes the atlas
/// material from the images and renderers on objects that carry it.
/// </summary>
internal class IgnoreETCAlpha : MonoBehaviour
{
}
