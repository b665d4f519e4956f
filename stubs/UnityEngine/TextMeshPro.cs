// Stand-in for TextMesh Pro: TMPro's text components and font assets; values are kept, nothing is drawn.
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
    }

    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = "";

        public float fontSize { get; set; } = 36f;

        public TMP_FontAsset font { get; set; }

        public Material fontSharedMaterial { get; set; }

        public float preferredWidth
        {
            get { return TextEstimate.Width(text, fontSize); }
        }

        public float preferredHeight
        {
            get { return TextEstimate.Height(text, fontSize); }
        }

        public Vector2 GetPreferredValues()
        {
            return new Vector2(preferredWidth, preferredHeight);
        }

        public float GetPreferredWidth()
        {
            return preferredWidth;
        }

        /// <summary>Sets the text with {0} replaced by the number, or {0:n} by the number with n decimals.</summary>
        public void SetText(string text, float arg0)
        {
            this.text = Regex.Replace(text ?? "", @"\{0(?::(\d))?\}", m => arg0.ToString("F" + (m.Groups[1].Success ? m.Groups[1].Value : "0"), CultureInfo.InvariantCulture));
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
