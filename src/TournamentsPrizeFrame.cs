/*
 * Prize widgets for the tournaments prize list. TournamentPrize binds to the "Icon", "ValueText"
 * and "GoldText" children and shows one PrizeData. It picks the icon sprite by prize type. A gold
 * count goes to the gold label formatted as a price, and any other count goes to the value label
 * as a plain number. TournamentCupPrize pairs a place label with two TournamentPrize slots. It
 * shows either a single place or a range, fills the slots from the first two list entries, and
 * resets any slot the list does not reach.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class TournamentPrize
{
    Image icon;
    TextMeshProUGUI valueText;
    TextMeshProUGUI goldText;

    public TournamentPrize(GuiControl RootControl)
    {
        GuiControl icon = RootControl.Find("Icon");
        if (icon != null)
        {
            this.icon = icon.GetComponent<Image>();
        }

        GuiControl valueText = RootControl.Find("ValueText");
        if (valueText != null)
        {
            this.valueText = valueText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl goldText = RootControl.Find("GoldText");
        if (goldText != null)
        {
            this.goldText = goldText.GetComponent<TextMeshProUGUI>();
        }
    }

    public void SetPrize(PrizeData prize)
    {
        // A prize type not listed below leaves the sprite name empty.
        string sprite = string.Empty;
        switch (prize.Type)
        {
            case TournamentsPrizeType.Spins:
                sprite = "icon_roulette_spin";
                break;
            case TournamentsPrizeType.StealGold:
                sprite = "roulette_gold_steal";
                break;
            case TournamentsPrizeType.StealSpins:
                sprite = "roulette_spin_steal";
                break;
            case TournamentsPrizeType.Shield:
                sprite = "icon_roulette_shield";
                break;
            case TournamentsPrizeType.Eggs:
                sprite = "icon_roulette_egg";
                break;
            case TournamentsPrizeType.Gold:
                sprite = "icon_roulette_gold";
                break;
        }

        // Sprites come from the FormManager.Instance singleton, because this class is not given a
        // form manager.
        icon.sprite = FormManager.Instance.GetItemSprite(sprite);
        FormManager.Instance.CorrectAlphaMaterial(icon);
        // The icon is shown only when a sprite was found.
        icon.enabled = icon.sprite != null;

        // Only one of the two labels carries text, and the other is cleared so a reused slot shows
        // no stale value.
        if (prize.Type == TournamentsPrizeType.Gold)
        {
            goldText.text = Utils.GetFormattedPrice(prize.Count);
            valueText.text = string.Empty;
        }
        else
        {
            goldText.text = string.Empty;
            valueText.text = prize.Count.ToString();
        }
    }

    /// <summary>
    /// Empties the slot completely: no icon and both labels blank.
    /// </summary>
    public void Reset()
    {
        icon.sprite = null;
        icon.enabled = false;
        valueText.text = string.Empty;
        goldText.text = string.Empty;
    }
}

internal class TournamentCupPrize
{
    TextMeshProUGUI place;
    GuiControl prize1gui;
    GuiControl prize2gui;

    TournamentPrize prize1;
    TournamentPrize prize2;

    public TournamentCupPrize(GuiControl RootControl)
    {
        GuiControl place = RootControl.Find("Place");
        if (place != null)
        {
            this.place = place.GetComponent<TextMeshProUGUI>();
        }

        prize1gui = RootControl.Find("Prize1");
        prize2gui = RootControl.Find("Prize2");

        prize1 = new TournamentPrize(prize1gui);
        prize2 = new TournamentPrize(prize2gui);
    }

    /// <summary>
    /// Equal bounds give a single number (1, 1 gives "1"). Otherwise a range is shown, so 4 and 10
    /// give "4...10".
    /// </summary>
    public void SetPlace(int min, int max)
    {
        if (min == max)
        {
            place.text = min.ToString();
        }
        else
        {
            place.text = string.Format("{0}...{1}", min, max);
        }
    }

    /// <summary>
    /// An empty list resets both slots, and a one-entry list fills the first slot and resets the
    /// second. Entries past the second are ignored.
    /// </summary>
    public void SetPrizes(List<PrizeData> prizes)
    {
        if (prizes.Count > 0)
        {
            prize1.SetPrize(prizes[0]);
        }
        else
        {
            prize1.Reset();
        }
        if (prizes.Count > 1)
        {
            prize2.SetPrize(prizes[1]);
        }
        else
        {
            prize2.Reset();
        }
    }
}
