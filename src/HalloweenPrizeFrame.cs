/*
 * Shows a lobby panel for a special-event prize: a progress counter against a target, a check mark
 * once the target is reached, and one or two prize slots with an icon and a count.
 * InitFormControls finds the child controls by name, and the Data setter then fills them from the
 * prize list and SpecialEventManager's current progress, so Data must be set only after the
 * controls exist. SetProgress later rewrites just the counter from a given value, and
 * ActivateContent shows or hides the content panel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class HalloweenPrizeFrame : GuiFrame
{
    private TextMeshProUGUI ProgressText;
    private TextMeshProUGUI PrizeText;
    private TextMeshProUGUI AdditionalPrizeText;
    private GuiControl PrizePanel;
    private GuiControl AdditionalPrizePanel;
    private GuiControl CheckMarkIcon;
    private Image PrizeIcon;
    private Image AdditionalPrizeIcon;
    private GuiControl ContentPanel;
    /// <summary>
    /// Backing field for Data; SetProgress also reads its MaxProgress, so it expects Data to have
    /// been assigned first.
    /// </summary>
    private HalloweenPrizeData data;

	public HalloweenPrizeFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager) {
	}

	public Transform RootTransform
	{
		get
		{
			if (Root != null)
			{
				return Root.transform;
			}
			return null;
		}
	}

	public HalloweenPrizeData Data
	{
		get
		{
			return data;
		}
		set
		{
			// A null value is stored but leaves the panel exactly as it was.
			data = value;
			if (data != null)
			{
				// Exactly two prizes show both slots. Any other count, including zero or three or
				// more, takes the single-slot branch, where icons are filled only when the count
				// is one, so earlier icons and texts stay in place.
				if (data.prizeList.Count == 2)
				{
                    PrizePanel.gameObject.SetActive(true);
                    AdditionalPrizePanel.gameObject.SetActive(true);
                    // With Progress 3 and MaxProgress 5 the text reads "3/5" and the check mark is
                    // hidden; at 5 or more it is shown.
                    bool questCondition = SpecialEventManager.Instance.Progress >= data.MaxProgress;
					CheckMarkIcon.gameObject.SetActive(questCondition);
					ProgressText.text = SpecialEventManager.Instance.Progress + "/" + data.MaxProgress;
					// Icons and counts are filled in for each prize in the list.
					if (data.prizeList.Count > 1)
					{
						foreach (KeyValuePair<DailyBonusType, int> keyPair in data.prizeList)
						{
							// In the two-prize layout a spin goes to the additional slot and a
							// violet or black egg goes to the main slot; any other key is ignored.
							if (keyPair.Key == DailyBonusType.Spin)
							{
								AdditionalPrizeIcon.sprite = formManager.GetItemSprite("icon_roulette_spin");
								formManager.CorrectAlphaMaterial(AdditionalPrizeIcon);
								AdditionalPrizeText.text = keyPair.Value.ToString();
							}
							else if (keyPair.Key == DailyBonusType.VioletEgg)
							{
								PrizeIcon.sprite = formManager.GetItemSprite("roulette_egg_violet");
								formManager.CorrectAlphaMaterial(PrizeIcon);
								PrizeText.text = keyPair.Value.ToString();
							}
							else if (keyPair.Key == DailyBonusType.BlackEgg)
							{
								PrizeIcon.sprite = formManager.GetItemSprite("roulette_egg_black");
								formManager.CorrectAlphaMaterial(PrizeIcon);
								PrizeText.text = keyPair.Value.ToString();
							}
						}
					}
				}
				else
				{
					PrizePanel.gameObject.SetActive(true);
					AdditionalPrizePanel.gameObject.SetActive(false);
					bool questCondition2 = SpecialEventManager.Instance.Progress >= data.MaxProgress;
					CheckMarkIcon.gameObject.SetActive(questCondition2);
					ProgressText.text = SpecialEventManager.Instance.Progress + "/" + data.MaxProgress;
					if (data.prizeList.Count == 1)
					{
						foreach (KeyValuePair<DailyBonusType, int> keyPair2 in data.prizeList)
						{
							// Only a spin is mapped in the single-prize layout, and it uses the
							// main slot.
							if (keyPair2.Key == DailyBonusType.Spin)
							{
								PrizeIcon.sprite = formManager.GetItemSprite("icon_roulette_spin");
								formManager.CorrectAlphaMaterial(PrizeIcon);
								PrizeText.text = keyPair2.Value.ToString();
							}
						}
					}
				}
			}
		}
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
			return "HalloweenPrizeFrame";
		}
    }

    protected override void InitFormControls()
    {
        // A name that is not found leaves its field null; only the text and icon lookups are
        // guarded before their components are read.
        ContentPanel = RootControl.Find("Content");
        PrizePanel = RootControl.Find("PrizePanel");
        AdditionalPrizePanel = RootControl.Find("AdditionalPrizePanel");
        CheckMarkIcon = RootControl.Find("CheckMarkIcon");
        GuiControl progressText = RootControl.Find("ProgressText");
        if (progressText != null)
        {
            ProgressText = progressText.GetComponent<TextMeshProUGUI>();
        }
        GuiControl prizeText = RootControl.Find("PrizeText");
        if (prizeText != null)
        {
            PrizeText = prizeText.GetComponent<TextMeshProUGUI>();
        }
        GuiControl additionalprizeText = RootControl.Find("AdditionalPrizeText");
        if (additionalprizeText != null)
        {
            AdditionalPrizeText = additionalprizeText.GetComponent<TextMeshProUGUI>();
        }
        GuiControl prizeIcon = RootControl.Find("PrizeIcon");
        if (prizeIcon != null)
        {
            PrizeIcon = prizeIcon.GetComponent<Image>();
        }
        GuiControl additionalPrizeIcon = RootControl.Find("AdditionalPrizeIcon");
        if (additionalPrizeIcon != null)
        {
            AdditionalPrizeIcon = additionalPrizeIcon.GetComponent<Image>();
        }
    }

    public void ActivateContent(bool isActive)
    {
        if (ContentPanel == null) return;
        // SetActive is called only when the panel's own active flag differs from the requested
        // state, and the call does nothing at all when the panel was not found.
        if (isActive) 
        {
            if (!ContentPanel.gameObject.activeSelf)
            {
                ContentPanel.gameObject.SetActive(true);
            }
        }
        else
        {
            if (ContentPanel.gameObject.activeSelf)
            {
                ContentPanel.gameObject.SetActive(false);
            }
        }
	}

    public void SetProgress(int progress)
    {
        if (ProgressText != null) 
        {
            // The shown value comes from the argument rather than from SpecialEventManager, so it
            // can differ from what the Data setter wrote.
            ProgressText.text = progress + "/" + data.MaxProgress;
        }
    }
}
