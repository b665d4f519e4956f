using TMPro;
using UnityEngine;

/// <summary>
/// Sits on a form's text and translates it. The text that the prefab gives is its key, kept on the
/// first call, so a later call (after the language changed) translates the same key again.
/// </summary>
internal class TextControl : MonoBehaviour
{
    private string key;

    public void ApplyLocalization(LocalizationManager localizationManager)
    {
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
        if (key == null)
            key = text.text;

        text.text = localizationManager.Translate(key);
    }
}
