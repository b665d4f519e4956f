using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Holds the fonts and font materials loaded with a scene, so texts can be linked to them by name
/// (FormManager.LinkFonts). Every catcher alive is searched.
/// </summary>
internal class TMPFontCatcher : MonoBehaviour
{
    private static readonly List<TMPFontCatcher> catchers = new List<TMPFontCatcher>();

    public TMP_FontAsset[] fonts = new TMP_FontAsset[0];

    public Material[] materials = new Material[0];

    private void Awake()
    {
        catchers.Add(this);
    }

    private void OnDestroy()
    {
        catchers.Remove(this);
    }

    public static TMP_FontAsset GetFont(string fontName)
    {
        foreach (TMPFontCatcher catcher in catchers)
        {
            foreach (TMP_FontAsset font in catcher.fonts)
            {
                if (font.name == fontName)
                {
                    return font;
                }
            }
        }

        return null;
    }

    public static Material GetMaterial(string materialName)
    {
        foreach (TMPFontCatcher catcher in catchers)
        {
            foreach (Material material in catcher.materials)
            {
                if (material.name == materialName)
                {
                    return material;
                }
            }
        }

        return null;
    }
}
