/*
 * Shows one text value on one of two sibling labels found under a root by name suffix: a
 * TextMeshPro label and a legacy Unity UI label. The text setter checks each character against a
 * fixed character set. It activates the TextMeshPro label only when every character is in that
 * set, and the Unity label otherwise. Reads and size queries then go to whichever label is
 * current.
 */
using UnityEngine;
using Text = UnityEngine.UI.Text;

internal class SmartNick
{
    const string POSTFIX_TM = "_tmpro";
    const string POSTFIX_UT = "_text";

    private enum TypeText
    {
        TmProText,
        UnityText
    }

    /// <summary>
    /// Character set the TextMeshPro label is used for; a single character outside it sends the
    /// whole string to the Unity label.
    /// </summary>
    const string elementsTmPro =
        "АаБбВвГгДдЕеЁёЖжЗзИиЙйКкЛлМмНнОоПпРрСсТтУуФфХхЦцЧчШшЩщЪъЫыЬьЭэЮюЯяAaBbCcDdEeFfGgHhIiJjKkLlMmNnOoPpQqRrSsTtUuVvWwXxYyZzÄäÖöÜüßÑñÉéÀàÈèÙùÂâÊêÎîÔôÛûÇçËëÏïÜüŸÿÆæŒœĄąĆćĘęŁłŃńÓóŚśŹźŻżÁáÂâÃãÀàÇçÉéÊêÍíÓóÔôÕõÚú _+-.,:?!%^#№$`1234567890";

    private TypeText currentType;
    private TypeText CurrentType
    {
        get { return currentType; }
        set
        {
            currentType = value;
            if (currentType == TypeText.TmProText)
            {
                TmText.gameObject.SetActive(true);
                UtText.gameObject.SetActive(false);
            }
            else
            {
                TmText.gameObject.SetActive(false);
                UtText.gameObject.SetActive(true);
            }
        }
    }

    private TMPro.TextMeshProUGUI TmText;
    private Text UtText;

    private string lastText = string.Empty;
    public string text
    {
        get
        {
            // An empty cache is refilled from the current label; before any set, currentType is
            // its default TmProText, so the TextMeshPro label is read.
            if (lastText == string.Empty)
            {
                if (currentType == TypeText.TmProText)
                    lastText = TmText.text;
                else
                    lastText = UtText.text;
            }
            return lastText;
        }
        set
        {
            lastText = value;

            bool hasNotContain = false;
            for (int i = 0; i < lastText.Length; i++)
            {
                if (elementsTmPro.IndexOf(lastText[i]) < 0)
                {
                    hasNotContain = true;
                    break;
                }
            }

            // Assigns through CurrentType, so the matching label is activated and the other
            // deactivated here.
            CurrentType = hasNotContain ? TypeText.UnityText : TypeText.TmProText;

            if (currentType == TypeText.TmProText)
                TmText.text = lastText;
            else
                UtText.text = lastText;
        }
    }
    /// <summary>
    /// Looks up objName plus "_tmpro" and objName plus "_text"; the other members dereference both
    /// fields, so both labels are expected to exist.
    /// </summary>
    public SmartNick(string objName, AppConfig cfg, GuiControl root)
    {
        GuiControl go = root.Find(objName + POSTFIX_TM);
        if (go != null)
        {
            TmText = go.GetComponent<TMPro.TextMeshProUGUI>();
        }

        go = root.Find(objName + POSTFIX_UT);
        if (go != null)
        {
            UtText = go.GetComponent<Text>();
        }
    }

    /// <summary>
    /// Returns the width and height the current label needs for its text, as each label type
    /// reports them.
    /// </summary>
    public Vector2 GetPreferredValues()
    {
        if (currentType == TypeText.TmProText)
            return TmText.GetPreferredValues();
        else 
            return new Vector2(UtText.preferredWidth, UtText.preferredHeight);
    }
}
