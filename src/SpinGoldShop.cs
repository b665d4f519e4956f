/// <summary>
/// Spin gold shop.
/// </summary>
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A lobby form with three tabs: gold, spins and eggs. Show calls SetData for the current ShopType,
/// and a toggle change goes through MakeTransition and UpdateTransition before SetData runs again.
/// Server replies to "ppoints" may start the sale timer, and when that timer ends it sends the same
/// request again.
/// </summary>
class SpinGoldShop : GuiForm
{
    /// <summary>
    /// SetData indexes frames directly by payment-point position, so it relies on each list having
    /// at most this many entries.
    /// </summary>
    const int FRAMES_POOL_COUNT = 5;

    const uint RIBBON_COLOR_GOLD = 0xffaf02;
    const uint RIBBON_COLOR_SPINS = 0xff0202;
    const uint RIBBON_COLOR_EGGS = 0x9dff02;

    const uint BALANCE_TEXT_COLOR_GOLD = 0xffdb08;
    const uint BALANCE_TEXT_COLOR_SPINS = 0xffffff;
    const uint BALANCE_TEXT_COLOR_EGGS = 0xffffff;

    private AppConfig cfg;

    private Button CloseButton = null;

    private Toggle GoldToggle = null;
    private Toggle SpinToggle = null;
    private Toggle EggToggle = null;

    private Image Ribbon = null;
    private TextMeshProUGUI RibbonText = null;

    private TextMeshProUGUI ValueText = null;

    private Image GoldIcon = null;
    private Image SpinsIcon = null;
    private Image EggIcon = null;

    private ContentAligner BalanceAligner = null;

    private GuiControl ShopItemsRoot = null;
    
    private TimerController SaleTimer = null;

    /// <summary>
    /// Defaults to Gold in the constructor. SetShopType changes it without touching the UI, so a
    /// new value shows at the next Show or SetData.
    /// </summary>
    public ShopType ShopType { get; private set; }
    private ScaleControlEffect closeButtonScaleEffect = null;

    public SpinGoldShop(FormManager formManager, LocalizationManager localizationManager, AppConfig cfg)
        : base(formManager, localizationManager)
    {
        this.cfg = cfg;

        ShopType = ShopType.Gold;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.SpinGoldShop; }
    }

    public override string PrefabName
    {
        get { return "SpinGoldShop"; }
    }

    List<ShopItemFrame> frames = new List<ShopItemFrame>();

    /// <summary>
    /// If the base leaves Root or RootControl null, no controls, pool, server callback or
    /// shop-points handler is set up.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
        
        // Replies to the "ppoints" command arrive here, including the request that OnTimerEnd
        // sends.
        ClientTransportManager.Instance.Transport.AddCallback("ppoints", OnPaymentPoints);

        formManager.InAppManager.OnShopPoints += OnShopPoints;
    }

    public void InitControls()
    {
        GuiControl goButton = RootControl.Find("CloseButton");
        if (goButton != null)
        {
            CloseButton = goButton.GetComponent<Button>();
            if (CloseButton != null)
            {
                CloseButton.onClick.AddListener(OnCloseAnimClick);
            }
        }

        GuiControl goldToggle = RootControl.Find("GoldToggle");
        if (goldToggle != null)
        {
            GoldToggle = goldToggle.GetComponent<Toggle>();
            if (GoldToggle != null)
            {
                // SetData writes isOn on all three toggles, which fires these listeners too. The
                // ShopType check keeps those writes from starting another transition.
                GoldToggle.onValueChanged.AddListener((value) =>
                {
                    // A transition starts only when the toggle turns on, names a different tab and
                    // the form is open.
                    if (value && ShopType != ShopType.Gold && IsOpen)
                    {
                        MakeTransition(ShopType.Gold);
                    }

                    formManager.PlaySound("tap");
                });
            }
        }

        GuiControl spinToggle = RootControl.Find("SpinToggle");
        if (spinToggle != null)
        {
            SpinToggle = spinToggle.GetComponent<Toggle>();
            if (SpinToggle != null)
            {
                SpinToggle.onValueChanged.AddListener((value) =>
                {
                    if (value && ShopType != ShopType.Spin && IsOpen)
                    {
                        MakeTransition(ShopType.Spin);
                    }

                    formManager.PlaySound("tap");
                });
            }
        }

        GuiControl eggToggle = RootControl.Find("EggToggle");
        if (eggToggle != null)
        {
            EggToggle = eggToggle.GetComponent<Toggle>();
            if (EggToggle != null)
            {
                EggToggle.onValueChanged.AddListener((value) =>
                {
                    if (value && ShopType != ShopType.Egg && IsOpen)
                    {
                        MakeTransition(ShopType.Egg);
                    }
                });
            }
        }

        GuiControl closeImageRoot = RootControl.Find("CloseImage");
        if (closeImageRoot != null)
        {
            closeButtonScaleEffect = closeImageRoot.GetComponent<ScaleControlEffect>();
        }

        GuiControl goRibbon = RootControl.Find("Ribbon");
        if (goRibbon != null)
        {
            Ribbon = goRibbon.GetComponent<Image>();
        }

        GuiControl goRibbonText = RootControl.Find("RibbonText");
        if (goRibbonText != null)
        {
            RibbonText = goRibbonText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl goValueText = RootControl.Find("ValueText");
        if (goValueText != null)
        {
            ValueText = goValueText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl goGoldIcon = RootControl.Find("Gold");
        if (goGoldIcon != null)
        {
            GoldIcon = goGoldIcon.GetComponent<Image>();
        }

        GuiControl goSpinsIcon = RootControl.Find("Spins");
        if (goSpinsIcon != null)
        {
            SpinsIcon = goSpinsIcon.GetComponent<Image>();
        }

        GuiControl goEggIcon = RootControl.Find("Egg");
        if (goEggIcon != null)
        {
            EggIcon = goEggIcon.GetComponent<Image>();
        }

        GuiControl goBalanceAligner = RootControl.Find("BalancePanel");
        if (goBalanceAligner != null)
        {
            BalanceAligner = goBalanceAligner.GetComponent<ContentAligner>();
        }

        ShopItemsRoot = RootControl.Find("ShopItemsRoot");

        // Init uses this component without a null check, so the shop prefab must carry a
        // TimerController. The timer text comes from the "sale_ends" key.
        SaleTimer = RootControl.GetComponent<TimerController>();
        SaleTimer.FormatedText = localizationManager.Translate("sale_ends");
        SaleTimer.OnTimerEnd += OnTimerEnd;

        //create a pool of item frames under the shop items root
        for (int i = 0; i < FRAMES_POOL_COUNT; i++)
        {
            // Each pooled frame is parented under ShopItemsRoot once, here, and is later only
            // enabled, disabled or given new data.
            frames.Add(new ShopItemFrame(formManager, localizationManager, cfg));
            frames[i].SetItemFrame(ShopItemsRoot.Transform);
        }
    }

    public void SetShopType(ShopType shopType)
    {
        this.ShopType = shopType;
    }

    /// <summary>
    /// When the sale countdown ends, this clears the sale flag and asks the server for payment
    /// points again, passing the OS and "usd". The reply lands in OnPaymentPoints.
    /// </summary>
    void OnTimerEnd()
    {
        ClientTransportManager.SendCommand("ppoints", formManager.AppConfig.OS, "usd");
        SaleManager.SetSale(false);
    }

    /// <summary>
    /// With an animator, the tab switch plays "Collapse", turns off the event system so no input
    /// arrives mid-switch, and defers SetData to UpdateTransition. Without an animator, the content
    /// swaps at once.
    /// </summary>
    private void MakeTransition(ShopType type)
    {
        ShopType = type;

        if (formAnimator != null)
        {
            // Clearing pending Show and Hide triggers keeps either from firing after Collapse and
            // cutting the switch short.
            formAnimator.ResetTrigger("Show");
            formAnimator.ResetTrigger("Hide");

            formAnimator.SetTrigger("Collapse");
            // UpdateTransition ignores the animator until this flag goes false again.
            IsAnimationTriggered = true;

            FormManager.GetEventSystem().enabled = false;
            
            RootGuiControl.OnUpdate += UpdateTransition;
        }
        else
        {
            SetData();
        }
    }

    /// <summary>
    /// Runs every frame during a tab switch. It waits until IsAnimationTriggered is false again and
    /// normalizedTime of layer 0 reaches 1, meaning the state has played through once, whatever
    /// its length.
    /// </summary>
    private void UpdateTransition(object sender, System.EventArgs e)
    {
        if (!IsAnimationTriggered)
        {
            if (formAnimator != null)
            {
                if (formAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                {
                    // The handler unsubscribes before doing its work, so SetData runs once per
                    // transition.
                    RootGuiControl.OnUpdate -= UpdateTransition;
                    SetData();

                    // Input returns only after the new tab's content is in place.
                    FormManager.GetEventSystem().enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Game data only refreshes the balance text, and only while the form is open. The balance
    /// shown is for the current tab.
    /// </summary>
    public override void OnGameData(Command cmd)
    {
        if (!IsOpen)
        {
            return;
        }

        SetBalance();
    }

    /// <summary>
    /// Writes the balance for the current tab. The egg balance is Eggs plus every BonusEggs entry:
    /// for example, Eggs 3 with BonusEggs [2, 5] shows 10.
    /// </summary>
    void SetBalance()
    {
        switch(ShopType)
        {
            case ShopType.Gold:
                if (ValueText != null)
                {
                    ValueText.text = Utils.GetFormattedPrice(formManager.Gold);
                }
            break;
            case ShopType.Spin:
                if (ValueText != null)
                {
                    ValueText.text = Utils.GetFormattedPrice(formManager.Spins);
                }
            break;
            case ShopType.Egg:
                if (ValueText != null)
                {
                    int eggsCount = formManager.Eggs;
                    for (int i = 0; i < formManager.BonusEggs.Count; i++)
                    {
                        eggsCount += formManager.BonusEggs[i];
                    }

                    ValueText.text = Utils.GetFormattedPrice(eggsCount);
                }
            break;
        }

        if (BalanceAligner != null)
        {
            // The text width may have changed, so the aligner is flagged to lay the balance panel
            // out again.
            BalanceAligner.Refresh = true;
        }
    }

    /// <summary>
    /// Sets the toggles, ribbon colour and title, balance colour and the visible icon for ShopType.
    /// It then calls SetBalance, refills the item frames and reports the shown items to analytics.
    /// </summary>
    private void SetData()
    {
        switch(ShopType)
        {
            case ShopType.Gold:
            {
                if (GoldToggle != null)
                {
                    GoldToggle.isOn = true;
                }

                if (SpinToggle != null)
                {
                    SpinToggle.isOn = false;
                }

                if (EggToggle != null)
                {
                    EggToggle.isOn = false;
                }

                if (Ribbon != null)
                {
                    Ribbon.color = Utils.HexToColor(RIBBON_COLOR_GOLD);
                }

                if (RibbonText != null)
                {
                    RibbonText.text = localizationManager.Translate("gold_shop");
                }

                if (ValueText != null)
                {
                    ValueText.text = Utils.GetFormattedPrice(formManager.Gold);
                }

                if (ValueText != null)
                {
                    ValueText.color = Utils.HexToColor(BALANCE_TEXT_COLOR_GOLD);
                }

                if (GoldIcon != null)
                {
                    GoldIcon.gameObject.SetActive(true);
                }

                if (SpinsIcon != null)
                {
                    SpinsIcon.gameObject.SetActive(false);
                }                

                if (EggIcon != null)
                {
                    EggIcon.gameObject.SetActive(false);
                }
            }
            break;
            case ShopType.Spin:
            {
                if (GoldToggle != null)
                {
                    GoldToggle.isOn = false;
                }

                if (SpinToggle != null)
                {
                    SpinToggle.isOn = true;
                }

                if (EggToggle != null)
                {
                    EggToggle.isOn = false;
                }
                
                if (Ribbon != null)
                {
                    Ribbon.color = Utils.HexToColor(RIBBON_COLOR_SPINS);
                }
                
                if (RibbonText != null)
                {
                    RibbonText.text = localizationManager.Translate("spin_shop");
                }

                if (ValueText != null)
                {
                    ValueText.text = Utils.GetFormattedPrice(formManager.Spins);
                }

                if (ValueText != null)
                {
                    ValueText.color = Utils.HexToColor(BALANCE_TEXT_COLOR_SPINS);
                }

                if (GoldIcon != null)
                {
                    GoldIcon.gameObject.SetActive(false);
                }

                if (SpinsIcon != null)
                {
                    SpinsIcon.gameObject.SetActive(true);
                }

                if (EggIcon != null)
                {
                    EggIcon.gameObject.SetActive(false);
                }
            }
            break;
            case ShopType.Egg:
            {
                if (GoldToggle != null)
                {
                    GoldToggle.isOn = false;
                }

                if (SpinToggle != null)
                {
                    SpinToggle.isOn = false;
                }

                if (EggToggle != null)
                {
                    EggToggle.isOn = true;
                }
                
                if (Ribbon != null)
                {
                    Ribbon.color = Utils.HexToColor(RIBBON_COLOR_EGGS);
                }
                
                if (RibbonText != null)
                {
                    RibbonText.text = localizationManager.Translate("egg_shop");
                }

                if (ValueText != null)
                {
                    int eggsCount = formManager.Eggs;
                    for (int i = 0; i < formManager.BonusEggs.Count; i++)
                    {
                        eggsCount += formManager.BonusEggs[i];
                    }

                    ValueText.text = Utils.GetFormattedPrice(eggsCount);
                }

                if (ValueText != null)
                {
                    ValueText.color = Utils.HexToColor(BALANCE_TEXT_COLOR_EGGS);
                }

                if (GoldIcon != null)
                {
                    GoldIcon.gameObject.SetActive(false);
                }

                if (SpinsIcon != null)
                {
                    SpinsIcon.gameObject.SetActive(false);
                }

                if (EggIcon != null)
                {
                    EggIcon.gameObject.SetActive(true);
                }
            }
            break;
        }

        // This rewrites the balance text the switch already set, and also flags the aligner.
        SetBalance();

        // After this loop i1 equals the list's count, so the next loop starts at the first unused
        // frame. For example, with 3 points frames 0 to 2 get data and are enabled, and frames 3
        // and 4 are disabled.
        List<ShopPointItem> paymentPoints = formManager.InAppManager.GetPaymentPointList(ShopType);
        int i1 = 0;

        for (i1 = 0; i1 < paymentPoints.Count; i1++)
        {
            frames[i1].ShopType = ShopType;
            frames[i1].Data = paymentPoints[i1];
            frames[i1].Enable();
        }

        for (int i = i1; i < frames.Count; i++)
        {
            frames[i].Disable();
        }

        // One label per shown item, built from the enum name and a 1-based index. For example, two
        // gold points give "GoldBtn1" and "GoldBtn2", sent as JSON under "GoldStore".
        ArrayList shopRealItems = new ArrayList(paymentPoints.Count);

        for (i1 = 0; i1 < paymentPoints.Count; i1++)
        {
            shopRealItems.Add(ShopType.ToString() + "Btn" + (i1 + 1));
        }

        string json = JSON.JsonEncode(shopRealItems);
        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, ShopType.ToString() + "Store", json);
    }

    /// <summary>
    /// New payment-point lists rebuild the tab only while the form is open. A closed form picks
    /// them up at its next Show.
    /// </summary>
    private void OnShopPoints(List<ShopPointItem> shopPointsList)
    {
        if (IsOpen)
        {
            SetData();
        }
    }

    /// <summary>
    /// Replies with empty JSON are ignored. A "result" other than "success" stops processing, while
    /// a reply with no "result" is accepted.
    /// </summary>
    private void OnPaymentPoints(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable data = cmd.Body as Hashtable;

            if (data.ContainsKey("result"))
            {
                string res = data["result"].ToString();
                if (res != "success")
                {
                    return;
                }
            }

            if (data.Contains("offer"))
            {
                Hashtable sale = data["offer"] as Hashtable;
                if (sale != null)
                {
                    // PointId defaults to -1 when absent. The timer starts only for an offer whose
                    // PointId is absent or not positive and that carries TimeSec.
                    int offerId = sale.TryGet("PointId", -1);
                    if (offerId <= 0 && sale.Contains("TimeSec"))
                    {
                        object shopTime = sale["TimeSec"];
                        // Only a double TimeSec is used, truncated to whole seconds, so 90.7
                        // starts a 90-second timer. Any other type leaves the timer as it was.
                        if (shopTime is double)
                        {
                            int time = (int)((double)shopTime);
                            if (SaleTimer != null)
                            {
                                SaleTimer.StartTimer(time);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The close button and the back button both end here. Closing goes through
    /// formManager.ShowSceneForms with this form's type rather than calling Hide directly.
    /// </summary>
    private void OnCloseAnimClick()
    {
        if (formManager != null)
        {
            formManager.PlaySound("tap");
            formManager.ShowSceneForms(Type);
        }
    }

    /// <summary>
    /// These paired flags make a repeated Show or Hide a no-op. A second Show before any Hide
    /// neither replays the sound nor rebuilds the data.
    /// </summary>
    bool showingActive = false;
    bool closingActive = false;

    public override void Show()
    {
        if (!showingActive)
        {
            formManager.PlaySound("open_money_shop");

            // Data is filled in before base.Show, so the form opens already showing the current
            // tab.
            SetData();

            showingActive = true;
            closingActive = false;

            base.Show();
        }
    }

    public override void Hide()
    {
        if (!closingActive)
        {
            closingActive = true;
            showingActive = false;

            base.Hide();
        }
    }

    /// <summary>
    /// The back button closes the form only when no animation is running, and returns true when it
    /// does so.
    /// </summary>
    public override bool OnExitButton()
    {
        if (!IsInAnimation)
        {
            OnCloseAnimClick();
            return true;
        }

        return false;
    }
}
