/*
 * Binds one roulette sector's view: a title, a percent label and an icon chosen by sector type.
 * InitFormControls looks up the child controls and fills the sector-type-to-sprite-name map, and
 * it has to run before SetData, which writes all three and calls ShowIcon for the sprite. The
 * title's curve scale on VertexAttributeUIModifier grows with title length within fixed bounds.
 * Reset puts the root back at its local origin at unit scale, and Dispose hides and unparents it
 * before the base class cleans up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class RouletteSectorFrame : GuiFrame
{
    /// <summary>
    /// Titles shorter than this many characters get the minimum curve scale instead of their own
    /// length.
    /// </summary>
    private const float MIN_TITLE_CURVE_LENGHT = 4.0f;
    private const float MIN_CURVE_SCALE = 2.0f;
    private const float MAX_CURVE_SCALE = 7.0f;

    private GuiControl iconHolder;
    /// <summary>
    /// Maps each sector type to the sprite name that ShowIcon asks FormManager for. It is filled in
    /// InitFormControls.
    /// </summary>
    private Dictionary<SectorType, string> iconList = new Dictionary<SectorType, string>();
    
    private TMPro.TextMeshProUGUI titleText;
    private TMPro.TextMeshProUGUI percentText;
    private Image iconImage;
    private VertexAttributeUIModifier vertexAttributeUIModifier;

    public RouletteSectorFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
    {
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "RouletteSectorFrame";
        }
    }


    protected override void InitFormControls()
    {
        GuiControl titleTextControl =  RootControl.Find("TitleText");
        if(titleTextControl != null)
        {
            titleText = titleTextControl.GetComponent<TMPro.TextMeshProUGUI>();
            // The curve modifier sits on the same control as the title, so it exists only when
            // TitleText was found.
            vertexAttributeUIModifier = titleTextControl.GetComponent<VertexAttributeUIModifier>();
        }
        
        GuiControl percentControl = RootControl.Find("PercentText");
        if(percentControl != null)
        {
            percentText = percentControl.GetComponent<TMPro.TextMeshProUGUI>();
        }

        GuiControl iconIconControl = RootControl.Find("Icon");
        if(iconIconControl != null)
        {
            iconImage = iconIconControl.GetComponent<Image>();
        }
        
        iconList.Add(SectorType.Attack, "icon_roulette_attack");
        iconList.Add(SectorType.StealSpin, "icon_roulette_spin_steal");
        iconList.Add(SectorType.StealGold, "icon_roulette_gold_steal");
        iconList.Add(SectorType.Egg, "icon_roulette_egg");
        iconList.Add(SectorType.PvP, "icon_roulette_versus");
        iconList.Add(SectorType.Dragon, "icon_roulette_dragon");
        iconList.Add(SectorType.SpinBottle, "icon_roulette_spin_flame");
        iconList.Add(SectorType.Defence, "icon_roulette_shield");
        iconList.Add(SectorType.Gold, "icon_roulette_gold");
    }

    void ResetData()
    {
        if(titleText != null)
        {
            titleText.text = string.Empty;
        }
    }

    public void SetData(string title, SectorType sectorType, int percent)
    {
        if(formManager == null)
        {
            return;
        }

        if(titleText != null)
        {
            titleText.text = title;
            
            // Curve scale is the title length clamped to the bounds: "Egg" has 3 characters, below
            // 4, so it gets 2. "Dragon" keeps 6, and a 10-character title is cut to 7. The result
            // is 2 or a value from 4 to 7, never 3.
            if(!string.IsNullOrEmpty(title) && vertexAttributeUIModifier != null)
            {
                float curveScale = title.Length;
                if(curveScale < MIN_TITLE_CURVE_LENGHT)
                {
                    curveScale = MIN_CURVE_SCALE;
                }
                if(curveScale > MAX_CURVE_SCALE)
                {
                    curveScale = MAX_CURVE_SCALE;
                }
                vertexAttributeUIModifier.CurveScale = curveScale;
            }
        }
        
        if(percentText != null)
        {
            // A negative percent blanks the label, so a caller passes -1 to hide it. 25 shows as
            // "25%".
            if(percent < 0)
            {
                percentText.text = string.Empty;
            }
            else
            {
                percentText.text = percent + "%";
            }
        }

        // Only the nine types added in InitFormControls have an entry. For any other type the
        // dictionary indexer throws KeyNotFoundException.
        ShowIcon(sectorType);
    }
    
    public void Reset()
    {
        if(RootControl != null)
        {
            // Undoes any move or scale applied to the root, so a reused frame starts from its
            // default pose.
            RootControl.Transform.localPosition = Vector3.zero;
            RootControl.Transform.localScale = Vector3.one;
        }
    }

    void ShowIcon(SectorType sectorType)
    {
        iconImage.sprite = formManager.GetItemSprite(iconList[sectorType]);
    }

    public override void Dispose()
    {
        if(Root != null)
        {
            // Hides the root and detaches it from its parent before base.Dispose runs.
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }
        iconHolder = null;
        titleText = null;

        base.Dispose();
    }
}
