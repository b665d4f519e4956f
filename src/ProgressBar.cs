using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the image "Fill" under this object by a share from 0 to 1.
/// </summary>
internal class ProgressBar : MonoBehaviour
{
    private Image fill;

    public void Init()
    {
        Transform child = transform.Find("Fill");
        if (child != null)
        {
            fill = child.GetComponent<Image>();
        }
    }

    public void SetPercent(float value)
    {
        if (fill != null)
        {
            fill.fillAmount = Mathf.Clamp01(value);
        }
    }
}
