/*
 * A lobby button that shows one bonus and runs its action. SetData keeps the data, sets the icon
 * (an ability sprite for Ability, otherwise an item sprite named by the kind) and writes the
 * count. The icon and count controls are found in InitFormControls; if SetData comes first, it
 * only stores the data. A click plays the tap sound and runs the data's action, and does nothing
 * while there is no data or no action.
 */
using TMPro;
using UnityEngine.UI;

/// <summary>
/// A bonus button: the icon of its kind and the count on it. A click runs the action of its data.
/// </summary>
internal class BonusButtonFrame : GuiFrame
{
    private Image icon;
    private TextMeshProUGUI countText;

    public BonusButtonFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "BonusButtonFrame"; }
    }

    public BonusButtonData Data { get; private set; }

    protected override void InitFormControls()
    {
        Button button = RootControl.GetComponent<Button>();
        if (button != null)
        {
            // The listener reads Data when the click happens, so a later SetData changes the
            // action without adding another listener.
            button.onClick.AddListener(() =>
            {
                if (Data != null && Data.onClick != null)
                {
                    formManager.PlaySound("tap");
                    Data.onClick();
                }
            });
        }

        icon = RootControl.FindComponent<Image>("Icon");
        countText = RootControl.FindComponent<TextMeshProUGUI>("Count");
    }

    public void SetData(BonusButtonData data)
    {
        Data = data;
        if (icon != null)
        {
            // For Ability the value is cast to an ability id: 6 gives Dragon.Ability.Auto.
            icon.sprite = data.type == BonusButtonType.Ability
                ? formManager.GetAbilitySprite((Dragon.Ability)data.value)
                : formManager.GetItemSprite(GetIconName(data.type));
            // With no sprite found, the image is hidden.
            icon.enabled = icon.sprite != null;
        }

        if (countText != null)
        {
            // An ability button carries the ability's id, not a count.
            countText.text = data.type == BonusButtonType.Ability ? string.Empty : data.value.ToString();
        }
    }

    private static string GetIconName(BonusButtonType type)
    {
        switch (type)
        {
            case BonusButtonType.Gold:
                return "icon_roulette_gold";
            case BonusButtonType.Spin:
                return "icon_roulette_spin";
            case BonusButtonType.Egg:
                return "roulette_egg";
            case BonusButtonType.ShieldRed:
                return "shield_icon_spins";
            case BonusButtonType.ShieldYelow:
                return "shield_icon_gold";
            case BonusButtonType.ShieldBlue:
                return "shield_icon_attack";
            case BonusButtonType.StealGold:
                return "icon_roulette_gold_steal";
            case BonusButtonType.StealSpin:
                return "icon_roulette_spin_steal";
        }

        // Attack, and any kind not listed above, gets the attack icon; SetData never sends Ability
        // here.
        return "icon_roulette_attack";
    }
}
