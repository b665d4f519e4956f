using TMPro;
using UnityEngine;

/// <summary>
/// Lays the active children of this object out side by side, centred, each as wide as its text or
/// its rectangle. Setting Refresh asks for a new layout, done in the next LateUpdate, after the
/// texts have changed.
/// </summary>
internal class ContentAligner : MonoBehaviour
{
    public bool Refresh;

    private void LateUpdate()
    {
        if (!Refresh)
        {
            return;
        }

        Refresh = false;
        float total = 0f;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                total += Width(child);
            }
        }

        float x = -total / 2f;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                float width = Width(child);
                child.localPosition = new Vector3(x + width / 2f, child.localPosition.y, child.localPosition.z);
                x += width;
            }
        }
    }

    private static float Width(Transform child)
    {
        TextMeshProUGUI text = child.GetComponent<TextMeshProUGUI>();
        if (text != null)
        {
            return text.preferredWidth;
        }

        RectTransform rect = child as RectTransform;
        return rect != null ? rect.rect.width : 0f;
    }
}
