/*
 * Shows one row of the ability shop. The Data setter fills the name and description from
 * localization keys built from the ability type, fills the price text, and shows the icon and
 * level in a nested DragonItemFrame under AvatarRoot. The buy button passes the row's current data
 * to OnBuyClick. ActivateContent lets the list hide the row's inner Content panel while the row
 * keeps its place. The controls found in InitFormControls must exist before Data is assigned,
 * because the setter writes to them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Dragon;
using TMPro;

internal class AbilityShopItemFrame : GuiFrame
{
    /// <summary>
    /// Public delegate field, assigned with += by the list; invoked with the row's data when the
    /// buy button is clicked.
    /// </summary>
    public Action<AbilityData> OnBuyClick;

    private TextMeshProUGUI NameText;
    private TextMeshProUGUI DescriptionText;
    private TextMeshProUGUI PriceText;
    private AppConfig cfg;
    private Button BuyButton;

    private GuiControl AvatarRoot;
    private TextMeshProUGUI AbilityValuelText;

    private DragonItemFrame DragonItemFrame;
    private GuiControl contentPanel;

    private AbilityData data;

    public AbilityShopItemFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig cfg)
        : base(formManager, localizationManager)
    {
        this.cfg = cfg;
    }

    public AbilityData Data
    {
        get { return data; }
        set
        {
            data = value;
            // Assigning null keeps the old texts and avatar on screen unchanged.
            if (data != null)
            {
                // The avatar frame is created once per row and reused on every later assignment.
                if (DragonItemFrame == null)
                {
                    DragonItemFrame = new DragonItemFrame(formManager, localizationManager);
                    DragonItemFrame.SetItemFrame(AvatarRoot.Transform);
                    DragonItemFrame.ShowAbiityValueText(true);
                }

                DragonItemFrame.Data = new DragonsFrameItemData(data, -1);
                DragonItemFrame.ShowAbilityLevel(data.Level);
                DragonItemFrame.Enable();

                // Keys are "ability_" or "ability_description_" followed by the enum member's
                // name.
                NameText.text = localizationManager.Translate("ability_" + data.AbilityType.ToString());
                DescriptionText.text = localizationManager.Translate("ability_description_" + data.AbilityType.ToString());
                PriceText.text = Utils.GetFormattedPrice(data.Price);
            }
        }
    }

    public Transform RootTransform
    {
        get { return Root != null ? Root.transform : null; }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "AbilityShopItemFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl ctrl = null;

        // There are no null checks here, so the prefab must contain BuyButton, NameText,
        // DescriptionText and PriceText.
        ctrl = RootControl.Find("BuyButton");
        BuyButton = ctrl.GetComponent<Button>();
        BuyButton.onClick.AddListener(OnBuyClickEvent);

        ctrl = RootControl.Find("NameText");
        NameText = ctrl.GetComponent<TextMeshProUGUI>();

        ctrl = RootControl.Find("DescriptionText");
        DescriptionText = ctrl.GetComponent<TextMeshProUGUI>();

        ctrl = RootControl.Find("PriceText");
        PriceText = ctrl.GetComponent<TextMeshProUGUI>();

        AvatarRoot = RootControl.Find("AvatarRoot");
        contentPanel = RootControl.Find("Content");
    }

    private void OnBuyClickEvent()
    {
        if (OnBuyClick != null)
        {
            // Passes null if Data was never assigned.
            OnBuyClick(data);
        }
    }

    public void ActivateContent(bool isActive)
    {
        if (contentPanel == null)
            return;

        if (isActive)
        {
            // SetActive is called only when the state actually changes.
            if (!contentPanel.gameObject.activeSelf)
                contentPanel.gameObject.SetActive(true);
        }
        else
        {
            if (contentPanel.gameObject.activeSelf)
                contentPanel.gameObject.SetActive(false);
        }
    }
}
