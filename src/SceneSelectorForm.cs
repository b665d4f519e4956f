/*
 * Runs the lobby overlay that shows scene buttons (wheel, island, daily bonus, dragon, map, shop
 * map, sale timer, tournaments, special event), a pop-out box of game-bonus buttons, an attack
 * result panel and a falling prize box. Init registers server command callbacks and event
 * subscriptions, then InitControls looks up child controls and fills scaleEffects and
 * hoverEffects, keyed by SceneSelectorType. SetState picks which buttons are active for the given
 * FormType and stores it in prevState, so Show and UpdateState can replay it. A scene click either
 * opens a form at once or hides every visible button and counts the animation callbacks; when the
 * last one finishes, OnOnScaleFinish moves the camera or switches forms. Per-frame update handlers
 * refresh the tournament and special event countdowns and the sale button idle animation, and
 * Dispose removes the registrations.
 */
using UnityEngine;
using UnityEngine.UI;
using Events;
using System.Collections.Generic;
using System.Collections;
using TMPro;

/// <summary>
/// Form built on GuiForm; base.Init supplies Root and RootControl, and all lookups below are made
/// under RootControl.
/// </summary>
class SceneSelectorForm : GuiForm
{
    /// <summary>
    /// Seconds between sale button idle animations: PlaySaleButtonIdleAnimation sets waitTime to
    /// Time.time plus this, and OnSaleUpdate replays the animation once Time.time passes it.
    /// </summary>
    private const float ANIMATION_WAIT = 5.0f;
    /// <summary>
    /// Compared with SaleManager.SaleType: when equal, a sale click hides scene forms to
    /// SpinGoldShop and the icon sprite is "icon_sale"; any other type opens the Sale message box
    /// and uses "icon_roulette_" plus the type.
    /// </summary>
    private const string SALE_TYPE = "sale";

    /// <summary>
    /// Keys for scaleEffects and hoverEffects and the value routed through OnButtonClick. None
    /// means nothing is selected, and OnOnScaleFinish resets the form for it; UseAbility only keys
    /// the bonus button's effects and no click handler passes it.
    /// </summary>
    public enum SceneSelectorType
    {
        None,
        FortuneWheel,
        Island,
        DailyBonus,
        Dragon,
        Map,
        SaleTimer,
        UseAbility,
        Tournaments,
        ShopMap,
        Halloween
    }

    #region Sceme SelectorView

    #region Controls

    private GuiControl FortuneWheelControl = null;
    private GuiControl IslandControl = null;
    private GuiControl DailyBonusControl = null;
    private GuiControl DragonControl = null;
    private GuiControl MapControl = null;
    private GuiControl ShopMapControl = null;
    private GuiControl SaleTimerControl = null;
    private GuiControl TournamentsControl = null;
    private GuiControl HalloweenControl = null;
    private GuiControl backs = null;

    /// <summary>
    /// One scale effect per selector type, used for both the show animation (ShowEffect) and the
    /// hide animation (OnButtonClick). Dictionary.Add throws on a duplicate key, so InitControls
    /// may run only once per instance.
    /// </summary>
    private Dictionary<SceneSelectorType, ScaleControlEffect> scaleEffects =
        new Dictionary<SceneSelectorType, ScaleControlEffect>();

    /// <summary>
    /// Hover effects for the same keys; read with TryGetValue, so a type with no entry is simply
    /// skipped.
    /// </summary>
    private Dictionary<SceneSelectorType, HoverEffect> hoverEffects =
        new Dictionary<SceneSelectorType, HoverEffect>();

    private Button FortuneWheelButton = null;
    private Button IslandButton = null;
    private Button DailyBonusButton = null;
    private Button DragonButton = null;
    private Button MapButton = null;
    private Button ShopMapButton = null;
    private Image saleType = null;
    /// <summary>
    /// Glow behind the sale label, faded in during each idle animation.
    /// </summary>
    private FadeSpriteEffect backlightFade = null;
    private ScaleControlEffect gameBonusScaleEffect = null;
    private ScaleControlEffect saleScaleEffect = null;
    /// <summary>
    /// TimerController taken from the root object; OnSaleInfoReceived starts it and its OnTimerEnd
    /// event calls OnSaleTimerEnd.
    /// </summary>
    private TimerController saleTimer = null;
    /// <summary>
    /// Localized unit suffixes, filled at the end of InitControls and appended to both countdown
    /// labels.
    /// </summary>
    private string hour = string.Empty;
    private string minute = string.Empty;
    private Image vikingIcon = null;
    private Image timerIcon = null;

    private Button HalloweenButton = null;
    private TextMeshProUGUI HalloweenText = null;
    private Image HalloweenVikingIcon = null;
    private Image HalloweenTimerIcon = null;

    #endregion

    private AppConfig config = null;

    /// <summary>
    /// Target chosen by the last scene click; OnOnScaleFinish reads it after the hide animations
    /// finish, and Reset restores None.
    /// </summary>
    private SceneSelectorType SelectorType = SceneSelectorType.None;

    /// <summary>
    /// Last FormType given to SetState. Show and UpdateState replay it, and the daily bonus answer
    /// and ShowGameBonusesButton act only when it is RouletteForm.
    /// </summary>
    private FormType prevState = FormType.None;
    /// <summary>
    /// Present kind from the "dropprize" command, passed to the PresentList message box when the
    /// prize box is opened.
    /// </summary>
    private PresentType presentType = PresentType.None;

    /// <summary>
    /// Set from "newbonus" in the game bonuses answer; ShowGameBonusesButton starts the light fade
    /// once for it and then clears it.
    /// </summary>
    private bool haveNewBonus = false;

    private Button closeClicker = null;
    private Button SaleTimerButton = null;

    Button RevengeButton;

    /// <summary>
    /// True while the bonus button's click hide animation runs, so an empty SetDataButtonBox does
    /// not deactivate the button during the animation; cleared in GameBonusClickScaleFinish.
    /// </summary>
    private bool gameBonusScaleEfffectPlay = false;

    /// <summary>
    /// The "Ability" control: the main bonus button shown on the roulette screen.
    /// </summary>
    private GuiControl RulleteButtonGui = null;
    /// <summary>
    /// Parent for frames in showList; frames returned to the pool are moved under hideRootGui.
    /// </summary>
    private GuiControl itemsRootGui = null;
    private GuiControl hideRootGui = null;

    /// <summary>
    /// Pool of bonus buttons: SetDataButtonBox moves every shown frame to hiddenList, and GetButton
    /// takes frames back from its front before creating new ones.
    /// </summary>
    private List<BonusButtonFrame>
        showList = new List<BonusButtonFrame>();
    private List<BonusButtonFrame>
        hiddenList = new List<BonusButtonFrame>();

    /// <summary>
    /// CenterBox rect whose width ResetSize sets from the number of shown buttons.
    /// </summary>
    private RectTransform contentRect = null;

    private Button TournamentsButton = null;

    /// <summary>
    /// Per-kind bonus counts from the "gamebonuses" command; a zero count gives no button in
    /// SetDataButtonBox.
    /// </summary>
    private int goldCount = 0;
    private int spinCount = 0;
    private int eggCount = 0;
    private int shieldRedCount = 0;
    private int shieldYelowCount = 0;
    private int shieldBlueCount = 0;
    private int stealGoldCount = 0;
    private int stealSpinCount = 0;

    /// <summary>
    /// Current ability, -1 for none. Value 2 opens the shield choice in ApplyAbility, and value 6
    /// is cleared again by HideAbilityIcon after three seconds.
    /// </summary>
    private int abilityId = -1;
    /// <summary>
    /// Frame on the main bonus button that shows a single bonus or the ability directly; when it is
    /// disabled, the BaseButton group button is shown.
    /// </summary>
    private BonusButtonFrame RulleteButtonFrame = null;
    private GuiControl BaseButtonGui = null;

    /// <summary>
    /// "Light" glow on the bonus button; faded out when the popup opens or the ability disappears,
    /// faded in for a new bonus.
    /// </summary>
    private FadeSpriteEffect fadeEffect = null;
    private GuiControl CenterBox = null;
    /// <summary>
    /// Set when a game bonuses answer arrives; ShowGameBonusesButton does nothing until it is set
    /// and clears it after use.
    /// </summary>
    private bool getBonusData = false;
    /// <summary>
    /// Set by OnAttackNotify, read through NeedShowAttackNotification and cleared by
    /// ShowAttackNotification, which shows the panel.
    /// </summary>
    private bool needShowAttackNotification = false;
    private bool needUpdateShields = false;

    private TextMeshProUGUI attackResultText = null;
    private TextMeshProUGUI TournamentsText = null;
    private AvatarFrame EnemyAvatarFrame = null;

    private GuiControl AvatarHolder = null;
    private GuiControl ResultPanel = null;

    private MoveControlEffect ResultPanelMoveEffect = null;
    /// <summary>
    /// The pair guards HideAttackNotification: it only slides the panel away when it is open and
    /// not already moving.
    /// </summary>
    bool isResultPanelMoving = false;
    bool isResultPanelOpen = false;

    GuiControl ParachuteStartHolder = null;
    GuiControl ParachuteEndHolder = null;
    GuiControl ParachuteClickHolder = null;

    FlyPrizeBoxeFxBehaviour prizeBoxeFxBehaviour = null;
    /// <summary>
    /// True from the prize box click until its completion event fires; exposed through
    /// GiftEffectPlaying.
    /// </summary>
    bool giftEffectPlaying = false;
    bool isTrickAbilityActive = false;

    ShieldChoiceFrame shieldChoiceFrame = null;

    UnityEngine.UI.Button autoSpinEndClicker = null;

    FxManager fxManager = null;

    /// <summary>
    /// Hide animations started by OnButtonClick and how many have finished; OnOnScaleFinish acts
    /// when the finish count reaches the start count. While effectCallbackCount is above zero
    /// further clicks are ignored, and only Reset zeroes both.
    /// </summary>
    private int effectCallbackCount = 0;
    private int effectCallbackFinish = 0;

    /// <summary>
    /// Result panel local y offset: it rests at -200 when hidden and moves to +200 when shown.
    /// </summary>
    const float RESULT_POSITION = 200.0f;
    const float RESULT_SHOW_TIME = 0.3f;
    const float RESULT_HIDE_TIME = 0.3f;
    /// <summary>
    /// Seconds the result panel stays up before OnAttackNotifyUpdate hides it.
    /// </summary>
    const float RESULT_WAIT_TIME = 4.5f;

    #endregion

    public SceneSelectorForm(FormManager formManager, LocalizationManager localizationManager,
        AppConfig config, FxManager fxManager) : base(formManager, localizationManager)
    {
        this.config = config;
        this.fxManager = fxManager;
    }

    #region Init

    /// <summary>
    /// When base.Init leaves Root or RootControl unset, nothing is registered and no controls are
    /// looked up. The seven transport callbacks registered here are removed again in Dispose.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }

        ClientTransportManager.Instance.Transport.AddCallback("dailyBonusDataAnswer", OnDailyBonusDataAnswer);
        ClientTransportManager.Instance.Transport.AddCallback("gamebonuses", OnGameBonuses);
        ClientTransportManager.Instance.Transport.AddCallback("attacknotify", OnAttackNotify);
        ClientTransportManager.Instance.Transport.AddCallback("dropprize", OnDropprize);
        ClientTransportManager.Instance.Transport.AddCallback("engageTournament", OnEngageTournament);
        ClientTransportManager.Instance.Transport.AddCallback("applygamebonuses", OnApplyBonusAbility);
        ClientTransportManager.Instance.Transport.AddCallback("specialEventInfo", OnSpecialEventInfo);

        EventDispatcher.Subscribe(EventId.SaleInfoReceived, OnSaleInfoReceived);
        // Static event on SaleManager; Dispose unsubscribes it, otherwise the handler would keep
        // this form reachable.
        SaleManager.OnPaymentPointParsed += OnPaymentPointParsed;

        InitControls();
    }

    /// <summary>
    /// False on Android and Web, true elsewhere and when config is null; decides whether the
    /// fortune wheel and island buttons may appear.
    /// </summary>
    private bool IsVisible
    {
        get
        {
            if (config != null)
            {
                if (config.Platform == TargetPlatform.Android ||
                config.Platform == TargetPlatform.Web)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.SceneSelectorForm; }
    }

    public override string PrefabName
    {
        get { return "SceneSelectorForm"; }
    }

    /// <summary>
    /// Each scene block finds a container, then its button, and skips it when missing. CenterBox,
    /// Backs, Ability with IconHolder, BaseButton, GroupButton and Light are used without null
    /// checks, so those children are required in the prefab.
    /// </summary>
    public void InitControls()
    {
        FortuneWheelControl = RootControl.Find(name: "FortuneWheel");
        if (FortuneWheelControl != null)
        {
            GuiControl fortuneWheelBtnControl = FortuneWheelControl.Find(name: "FortuneWheelButton");
            if (fortuneWheelBtnControl != null)
            {
                FortuneWheelButton = fortuneWheelBtnControl.GetComponent<Button>();
                if (FortuneWheelButton != null)
                {
                    // Unlike the other scene buttons, no tap sound is played here.
                    FortuneWheelButton.onClick.AddListener(() =>
                    {
                        OnButtonClick(SceneSelectorType.FortuneWheel);
                    });
                }
            }
            // Effects are registered under the container even when its button is missing.
            scaleEffects.Add(SceneSelectorType.FortuneWheel, FortuneWheelControl.GetComponent<ScaleControlEffect>());
            hoverEffects.Add(SceneSelectorType.FortuneWheel, FortuneWheelControl.GetComponent<HoverEffect>());
        }

        IslandControl = RootControl.Find(name: "Island");
        if (IslandControl != null)
        {
            GuiControl islandBtnControl = IslandControl.Find(name: "IslandButton");
            if (islandBtnControl != null)
            {
                IslandButton = islandBtnControl.GetComponent<Button>();
                if (IslandButton != null)
                {
                    IslandButton.onClick.AddListener(() =>
                    {
                        formManager.PlaySound("tap");
                        OnButtonClick(SceneSelectorType.Island);
                    });
                }
            }

            scaleEffects.Add(SceneSelectorType.Island, IslandControl.GetComponent<ScaleControlEffect>());
            hoverEffects.Add(SceneSelectorType.Island, IslandControl.GetComponent<HoverEffect>());
        }

        DragonControl = RootControl.Find(name: "Dragon");
        if (DragonControl != null)
        {
            GuiControl dragonBtnControl = DragonControl.Find(name: "DragonButton");
            if (dragonBtnControl != null)
            {
                DragonButton = dragonBtnControl.GetComponent<Button>();
                if (DragonButton != null)
                {
                    DragonButton.onClick.AddListener(() =>
                    {
                        formManager.PlaySound("tap");
                        OnButtonClick(SceneSelectorType.Dragon);
                    });
                }
            }

            scaleEffects.Add(SceneSelectorType.Dragon, DragonControl.GetComponent<ScaleControlEffect>());
            hoverEffects.Add(SceneSelectorType.Dragon, DragonControl.GetComponent<HoverEffect>());
        }

        MapControl = RootControl.Find(name: "Map");
        if (MapControl != null)
        {
            GuiControl mapBtnControl = MapControl.Find(name: "MapButton");
            if (mapBtnControl != null)
            {
                MapButton = mapBtnControl.GetComponent<Button>();
                if (MapButton != null)
                {
                    MapButton.onClick.AddListener(() =>
                    {
                        formManager.PlaySound("tap");
                        OnButtonClick(SceneSelectorType.Map);
                    });
                }
            }

            scaleEffects.Add(SceneSelectorType.Map, MapControl.GetComponent<ScaleControlEffect>());
            hoverEffects.Add(SceneSelectorType.Map, MapControl.GetComponent<HoverEffect>());
        }

        ShopMapControl = RootControl.Find(name: "ShopMap");
        if (ShopMapControl != null)
        {
            // The shop map container's button child is also named "MapButton"; it is found inside
            // ShopMapControl, so it does not collide with the map button.
            GuiControl shopMapBtnControl = ShopMapControl.Find(name: "MapButton");
            if (shopMapBtnControl != null)
            {
                ShopMapButton = shopMapBtnControl.GetComponent<Button>();
                if (ShopMapButton != null)
                {
                    ShopMapButton.onClick.AddListener(() =>
                    {
                        formManager.PlaySound("tap");
                        OnButtonClick(SceneSelectorType.ShopMap);
                    });
                }
            }

            scaleEffects.Add(SceneSelectorType.ShopMap, ShopMapControl.GetComponent<ScaleControlEffect>());
            hoverEffects.Add(SceneSelectorType.ShopMap, ShopMapControl.GetComponent<HoverEffect>());
        }

        DailyBonusControl = RootControl.Find(name: "DailyBonus");
        if (DailyBonusControl != null)
        {
            GuiControl dailyBonusBtnControl = DailyBonusControl.Find(name: "DailyBonusButton");
            if (dailyBonusBtnControl != null)
            {
                DailyBonusButton = dailyBonusBtnControl.GetComponent<Button>();
                if (DailyBonusButton != null)
                {
                    DailyBonusButton.onClick.AddListener(() =>
                    {
                        formManager.PlaySound("tap");
                        OnButtonClick(SceneSelectorType.DailyBonus);
                        // Analytics call-to-action report, sent after the click has been handled.
                        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "WheelFortune", "DailyBonus");
                    });
                }
            }

            scaleEffects.Add(SceneSelectorType.DailyBonus, DailyBonusControl.GetComponent<ScaleControlEffect>());
            hoverEffects.Add(SceneSelectorType.DailyBonus, DailyBonusControl.GetComponent<HoverEffect>());
        }

        SaleTimerControl = RootControl.Find(name: "SaleTimer");
        if (SaleTimerControl != null)
        {
            GuiControl saleTimerBtnControl = SaleTimerControl.Find(name: "SaleTimerButton");
            if (saleTimerBtnControl != null)
            {
                SaleTimerButton = saleTimerBtnControl.GetComponent<Button>();
                if (SaleTimerButton != null)
                {
                    SaleTimerButton.onClick.AddListener(() =>
                    {
                        formManager.PlaySound("tap");
                        OnButtonClick(SceneSelectorType.SaleTimer);
                    });
                }
            }

            // Sale extras: the backlight fade, the label scale effect and the image whose sprite
            // SetSaleIconSprite sets.
            GuiControl saleBackLight = SaleTimerControl.Find(name: "backlight");
            if (saleBackLight != null)
            {
                backlightFade = saleBackLight.GetComponent<FadeSpriteEffect>();
            }

            GuiControl saleLbl = SaleTimerControl.Find(name: "lblSale");
            if (saleLbl != null)
            {
                saleScaleEffect = saleLbl.GetComponent<ScaleControlEffect>();
            }
            GuiControl saleTypeControl = SaleTimerControl.Find(name: "saleTypeImage");
            if (saleTypeControl != null)
            {
                saleType = saleTypeControl.GetComponent<Image>();
            }

            scaleEffects.Add(SceneSelectorType.SaleTimer, SaleTimerControl.GetComponent<ScaleControlEffect>());
            hoverEffects.Add(SceneSelectorType.SaleTimer, SaleTimerControl.GetComponent<HoverEffect>());
        }

        // The root object must carry a TimerController; its end event hides the sale button.
        saleTimer = RootControl.gameObject.GetComponent<TimerController>();
        saleTimer.OnTimerEnd += OnSaleTimerEnd;

        TournamentsControl = RootControl.Find(name: "Tournaments");
        if (TournamentsControl != null)
        {
            GuiControl tournamentsBtnControl = TournamentsControl.Find(name: "TournamentsButton");
            if (tournamentsBtnControl != null)
            {
                TournamentsButton = tournamentsBtnControl.GetComponent<Button>();
                if (TournamentsButton != null)
                {
                    TournamentsButton.onClick.AddListener(() =>
                    {
                        formManager.PlaySound("tap");
                        OnButtonClick(SceneSelectorType.Tournaments);
                        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "WheelFortune", "Tournaments");
                    });
                }
            }

            // Countdown or participant text and the two icons that OnEngageTournament and
            // ShowTournamentTimer switch between.
            GuiControl tournamentsText = TournamentsControl.Find(name: "Text");
            if (tournamentsText != null)
            {
                TournamentsText = tournamentsText.GetComponent<TextMeshProUGUI>();
            }

            GuiControl vikingIconControl = TournamentsControl.Find(name: "VikingIcon");
            if (vikingIconControl != null)
            {
                vikingIcon = vikingIconControl.GetComponent<Image>();
            }

            GuiControl timerIconControl = TournamentsControl.Find(name: "TimerIcon");
            if (timerIconControl != null)
            {
                timerIcon = timerIconControl.GetComponent<Image>();
            }

            scaleEffects.Add(SceneSelectorType.Tournaments, TournamentsControl.GetComponent<ScaleControlEffect>());
            hoverEffects.Add(SceneSelectorType.Tournaments, TournamentsControl.GetComponent<HoverEffect>());
        }

        HalloweenControl = RootControl.Find(name: "HalloweenEvent");
        if (HalloweenControl != null)
        {
            GuiControl halloweenBtnControl = HalloweenControl.Find(name: "HalloweenButton");
            if (halloweenBtnControl != null)
            {
                HalloweenButton = halloweenBtnControl.GetComponent<Button>();
                if (HalloweenButton != null)
                {
                    HalloweenButton.onClick.AddListener(() =>
                    {
                        formManager.PlaySound("tap");
                        OnButtonClick(SceneSelectorType.Halloween);
                        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "WheelFortune", "Halloween");
                    });
                }
            }

            // Same layout as the tournament button, driven by OnSpecialEventInfo and
            // ShowSpecialEventTimer.
            GuiControl halloweenText = HalloweenControl.Find(name: "Text");
            if (halloweenText != null)
            {
                HalloweenText = halloweenText.GetComponent<TextMeshProUGUI>();
            }

            GuiControl halloweenVikingIconControl = HalloweenControl.Find(name: "VikingIcon");
            if (halloweenVikingIconControl != null)
            {
                HalloweenVikingIcon = halloweenVikingIconControl.GetComponent<Image>();
            }

            GuiControl halloweenTimerIconControl = HalloweenControl.Find(name: "TimerIcon");
            if (halloweenTimerIconControl != null)
            {
                HalloweenTimerIcon = halloweenTimerIconControl.GetComponent<Image>();
            }

            scaleEffects.Add(SceneSelectorType.Halloween, HalloweenControl.GetComponent<ScaleControlEffect>());
            hoverEffects.Add(SceneSelectorType.Halloween, HalloweenControl.GetComponent<HoverEffect>());
        }

        // Invisible clicker that closes the bonus popup.
        GuiControl closeClickerControl = RootControl.Find(name: "closeClicker");
        if (closeClickerControl != null)
        {
            closeClicker = closeClickerControl.GetComponent<Button>();
            if (closeClicker != null)
            {
                closeClicker.onClick.AddListener(OnCloseClick);
            }
        }

        // CenterBox is the bonus popup and Backs its backdrop; both start hidden, open from the
        // group button and close from the close clicker or after a bonus is applied.
        CenterBox = RootControl.Find(name: "CenterBox");
        CenterBox.gameObject.SetActive(false);
        contentRect = CenterBox.RectTransform;
        backs = RootControl.Find(name: "Backs");
        backs.gameObject.SetActive(false);

        itemsRootGui = RootControl.Find(name: "ItemsRoot");
        hideRootGui = RootControl.Find(name: "HideRoot");

        RulleteButtonGui = RootControl.Find(name: "Ability");

        // RulleteButtonFrame is attached to IconHolder on the main button.
        GuiControl ButtonIconGui = RulleteButtonGui.Find("IconHolder");
        RulleteButtonFrame = new BonusButtonFrame(formManager, localizationManager);
        RulleteButtonFrame.SetItemFrame(ButtonIconGui.transform);

        BaseButtonGui = RulleteButtonGui.Find("BaseButton");

        GuiControl GroupButtonGui = BaseButtonGui.Find("GroupButton");
        Button GroupButton = GroupButtonGui.GetComponent<Button>();
        // Opening the popup is ignored while the roulette animates or while an advanced tutorial
        // step cannot be closed; otherwise it shows the box and backdrop and fades the light.
        GroupButton.onClick.AddListener(() =>
        {
            if ((formManager != null && formManager.IsRouletFormInAnimation()) ||
                (formManager.isAdvTutorialActive && !formManager.CanCloseAdvEvent(AdvancedTutorialStates.None)))
            {
                return;
            }

            CenterBox.gameObject.SetActive(true);
            backs.gameObject.SetActive(true);
            fadeEffect.AlphaShow(false, 0.3f);
        });

        GuiControl LightGui = RulleteButtonGui.Find("Light");
        // fadeEffect is assigned after the click lambda above, which reads it only when clicked.
        fadeEffect = LightGui.GetComponent<FadeSpriteEffect>();
        fadeEffect.AlphaShow(false, 0.3f);

        // The bonus button's effects sit under UseAbility, so ShowEffect and OnButtonClick animate
        // it with the scene buttons.
        gameBonusScaleEffect = RulleteButtonGui.GetComponent<ScaleControlEffect>();
        scaleEffects.Add(SceneSelectorType.UseAbility, gameBonusScaleEffect);
        hoverEffects.Add(SceneSelectorType.UseAbility, RulleteButtonGui.GetComponent<HoverEffect>());

        GuiControl attackResultTextControl = RootControl.Find(name: "ResultText");
        if (attackResultTextControl != null)
        {
            attackResultText = attackResultTextControl.GetComponent<TextMeshProUGUI>();
        }

        AvatarHolder = RootControl.Find("AvatarHolder");

        if (AvatarHolder != null)
        {
            // Shows the attacker's avatar; OnAttackNotify replaces its data, and the revenge
            // attack uses its Login.
            EnemyAvatarFrame = new AvatarFrame(formManager, localizationManager);
            EnemyAvatarFrame.SetItemFrame(AvatarHolder.Transform);
            EnemyAvatarFrame.Enable();
            EnemyAvatarFrame.ShowNameEnabled = false;
        }

        ResultPanel = RootControl.Find(name: "ResultContent");
        if (ResultPanel != null)
        {
            // Panel starts off-screen at -200, and each finished move clears isResultPanelMoving.
            ResultPanelMoveEffect = ResultPanel.GetComponent<MoveControlEffect>();
            ResultPanelMoveEffect.OnMoveFinish += OnResultPanelMoveFinish;
            ResultPanel.transform.localPosition = new Vector3(0.0f, -RESULT_POSITION, 0.0f);
        }

        GuiControl revengeControl = RootControl.Find(name: "OkButton");
        if (revengeControl != null)
        {
            RevengeButton = revengeControl.GetComponent<Button>();
            RevengeButton.onClick.AddListener(OnRevengeButtonClick);
        }
            
        GuiControl autoSpinControl = RootControl.Find(name: "AutoSpinEndButton");
        if (autoSpinControl != null)
        {
            autoSpinEndClicker = autoSpinControl.GetComponent<UnityEngine.UI.Button>();
            if (autoSpinEndClicker != null)
            {
                // Stops auto spin; the button starts hidden and EnableAutoSpinEndClicker toggles
                // it.
                autoSpinEndClicker.onClick.AddListener(() =>
                {
                    formManager.StopAutoSpin();
                });
                autoSpinEndClicker.gameObject.SetActive(false);
            }
        }

        // With breathing animations off, the Content animator is stopped and the daily bonus
        // icon's scale is set back to 1; DailyBonusControl must exist on this path.
        if (!formManager.BreathEnable)
        {
            GuiControl ContentGui = RootControl.Find("Content");
            if (ContentGui != null)
            {
                Animator animator = ContentGui.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.enabled = false;
                }

                GuiControl dailyBonusIcon = DailyBonusControl.Find(name: "Icon");
                if (dailyBonusIcon != null)
                {
                    dailyBonusIcon.transform.localScale = Vector3.one;
                }
            }
        }

        // Start and end holders give the prize box's flight path in world space; the click holder
        // is passed to the effect in OnDropprize.
        ParachuteStartHolder = RootControl.Find("ParachuteStartHolder");
        ParachuteEndHolder = RootControl.Find("ParachuteEndHolder");
        ParachuteClickHolder = RootControl.Find("ParachuteClickHolder");
        if (ParachuteClickHolder != null)
        {
            Button buttonClick = ParachuteClickHolder.GetComponent<Button>();
            buttonClick.onClick.AddListener(() =>
            {
                // Clicks during the roulette animation are ignored; otherwise the box opens and
                // giftEffectPlaying stays true until PrizeBoxeAnimationFinish.
                if (formManager.IsRouletFormInAnimation())
                {
                    return;
                }

                formManager.PlaySound("take_bonus");
                prizeBoxeFxBehaviour.Open();
                prizeBoxeFxBehaviour.onBehaviorComplete += PrizeBoxeAnimationFinish;
                giftEffectPlaying = true;
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.GiftPepareEvent, true);
            });
            // The click holder starts inactive.
            ParachuteClickHolder.gameObject.SetActive(false);
        }

        GuiControl shieldChoiseControl = RootControl.Find("ShieldChoicePanel");
        if (shieldChoiseControl != null)
        {
            shieldChoiceFrame = new ShieldChoiceFrame(formManager, localizationManager);
            shieldChoiceFrame.SetItemFrame(shieldChoiseControl.transform);
            // A picked shield is sent to the server by OnShieldChoice.
            shieldChoiceFrame.OnShieldClick += OnShieldChoice;
        }

        hour = localizationManager.Translate("hour");
        minute = localizationManager.Translate("minute");

        // OnSaleUpdate drives the sale idle animation, and OnUpdate refreshes both countdown
        // labels every frame.
        this.RootGuiControl.OnUpdate += OnSaleUpdate;
        this.RootGuiControl.OnUpdate += OnUpdate;
    }

    #endregion

    /// <summary>
    /// Each timer method returns at once when it has no end time set.
    /// </summary>
    private void OnUpdate(object sender, System.EventArgs e)
    {
        ShowTournamentTimer();
        ShowSpecialEventTimer();
    }

    /// <summary>
    /// waitTime starts at 0, so the first update after Init plays the animation; each play pushes
    /// waitTime forward by ANIMATION_WAIT.
    /// </summary>
    private void OnSaleUpdate(object sender, System.EventArgs e)
    {
        if (Time.time > waitTime)
        {
            PlaySaleButtonIdleAnimation();
        }
    }

    /// <summary>
    /// Sends "useability" with the value 2, which matches the ability id that opens the shield
    /// choice in ApplyAbility, and the shield as an int.
    /// </summary>
    private void OnShieldChoice(DefendType shield)
    {
        ClientTransportManager.SendCommand("useability", 2, (int)shield);
    }

    /// <summary>
    /// Parameter 0 is unboxed as int, so it must be a boxed int. A negative value is ignored; zero
    /// or more starts the countdown.
    /// </summary>
    void OnSaleInfoReceived(EventInfo ei)
    {
        int secondsLeft = (int)ei.GetParameter(0);
        if (secondsLeft < 0) return;

        saleTimer.StartTimer(secondsLeft);
    }

    /// <summary>
    /// Turns the sale off in SaleManager and locally, then plays the hide animation on the sale
    /// button when it has a scale effect.
    /// </summary>
    void OnSaleTimerEnd()
    {
        SaleManager.SetSale(false);
        saleActive = false;

        ScaleControlEffect control;
        if (!scaleEffects.TryGetValue(SceneSelectorType.SaleTimer, out control)) return;

        control.SimpleHideAnimation();
    }

    /// <summary>
    /// Time.time after which OnSaleUpdate plays the next sale idle animation.
    /// </summary>
    float waitTime = 0;

    /// <summary>
    /// First the tutorial gate: while the advanced tutorial locks buttons, a click passes only for
    /// the dragon during the three-egg event, or when the step can close (DayliBonusShowHand for
    /// daily bonus, None otherwise), or when CanUseInWeb allows it. Clicks are also dropped during
    /// roulette animation and while hide animations are running.
    /// </summary>
    void OnButtonClick(SceneSelectorType type)
    {
        AdvancedTutorialStates state = AdvancedTutorialStates.None;
        if (type == SceneSelectorType.DailyBonus)
        {
            state = AdvancedTutorialStates.DayliBonusShowHand;
        }

        if (type != SceneSelectorType.None && formManager.isAdvTutorialActive && !formManager.CanAdvUseBtn)
        {
            if (formManager.IsEventForThreeEgg == false || type != SceneSelectorType.Dragon)
            {
                if (!formManager.CanCloseAdvEvent(state) && !formManager.CanUseInWeb(type)) return;
            }
        }

        if (type != SceneSelectorType.None && formManager != null && formManager.IsRouletFormInAnimation())
        {
            return;
        }

        if (effectCallbackCount > 0) return;
        
        // Dragon, Tournaments, Halloween and SaleTimer open their target at once and return
        // without hiding the buttons.
        if (type == SceneSelectorType.Dragon)
        {
            if (formManager.isAdvTutorialActive && formManager.IsEventForThreeEgg)
            {
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ThirdEggHideMsg);
            }

            // The return value is not used here.
            formManager.CanCloseAdvEvent(AdvancedTutorialStates.None);

            if (formManager != null)
            {
                formManager.OpenMessageBox(MessageBoxType.Dragons, false);
            }
            return;
        }
        else if (type == SceneSelectorType.Tournaments)
        {
            if (formManager != null)
            {
                formManager.ShowTournamentForm();
            }

            return;
        }
        else if (type == SceneSelectorType.Halloween)
        {
            if (formManager != null)
            {
                formManager.OpenMessageBox(MessageBoxType.Halloween);
            }

            SpecialEventRatingManager.Instance.RefreshData();
            return;
        }
        else if (type == SceneSelectorType.SaleTimer)
        {
            // Example: SaleType "sale" goes to the SpinGoldShop forms, and any other type opens
            // the Sale message box.
            if (SaleManager.SaleType != SALE_TYPE)
            {               
                FormManager.Instance.OpenMessageBox(MessageBoxType.Sale);
            }
            else
            {
                FormManager.Instance.HideSceneForms(FormType.SpinGoldShop);
            }

            return;
        }
        
        // Other types are navigated only after every visible button has played its hide animation.
        SelectorType = type;

        // OnOnScaleFinish is added for each animated control; Reset is where these handlers are
        // removed again.
        foreach (var effect in scaleEffects.Keys)
        {
            ScaleControlEffect control = scaleEffects[effect];

            HoverEffect hover;
            hoverEffects.TryGetValue(effect, out hover);

            // Inactive buttons and buttons already at zero scale would not animate, so they are
            // not counted.
            if (!control.gameObject.activeSelf || control.transform.localScale == Vector3.zero)
            {
                continue;
            }

            if (hover != null)
            {
                hover.SkipAnimation();
            }

            control.OnScaleFinish += OnOnScaleFinish;

            effectCallbackCount++;
            control.SimpleHideAnimation();           
        }

        // With nothing to animate no finish callback arrives, so the form resets at once and no
        // navigation happens.
        if (effectCallbackCount == 0)
        {
            Reset();
        }
    }

    /// <summary>
    /// Runs once per finished hide animation. Example: three visible buttons give a count of 3, and
    /// only the third callback reaches the switch. The camera and map cases do not reset the
    /// counters, so clicks stay blocked until Reset runs, for example from Hide or SetState's
    /// default branch.
    /// </summary>
    private void OnOnScaleFinish(object sender, System.EventArgs eventArgs)
    {
        if (++effectCallbackFinish < effectCallbackCount) return;

        switch (SelectorType)
        {
            case SceneSelectorType.FortuneWheel:
                if (formManager != null)
                {
                    formManager.MoveToScene(CameraPositions.Roulette);
                }
                break;

            case SceneSelectorType.Island:
                if (formManager != null)
                {
                    formManager.MoveToScene(CameraPositions.Island);
                }
                break;

            case SceneSelectorType.Map:
            case SceneSelectorType.ShopMap:
                if (formManager != null)
                {
                    formManager.HideSceneForms(FormType.MapForm);
                }
                break;

            case SceneSelectorType.DailyBonus:

                if (formManager != null)
                {
                    formManager.MoveToScene(CameraPositions.Bonus);
                }
                break;

            case SceneSelectorType.None:
                Reset();
                break;
        }
    }

    #region Open SceneSelector

    /// <summary>
    /// Requests daily bonus data on every call; the answer later updates the daily bonus button.
    /// RouletteForm shows the lobby set, ShopForm shows the wheel and shop map, DailyBonusForm
    /// shows the wheel and island, and any other type clears everything.
    /// </summary>
    public void SetState(FormType type)
    {
        ClientTransportManager.SendCommand("dailyBonusDataRequest");

        switch (type)
        {
            case FormType.RouletteForm:

                if (FortuneWheelControl != null)
                {
                    FortuneWheelControl.gameObject.SetActive(false);
                }


                if (IslandControl != null)
                {
                    IslandControl.gameObject.SetActive(IsVisible);
                }

                // Before the tutorial is complete the daily bonus button keeps whatever active
                // state it already had.
                if (DailyBonusControl != null && formManager.isTutorialComplete)
                {
                    DailyBonusControl.gameObject.SetActive(CanDailyBonusShow);
                }

                if (DragonControl != null)
                {
                    DragonControl.gameObject.SetActive(true);
                }

                if (MapControl != null)
                {
                    MapControl.gameObject.SetActive(true);
                }

                if (ShopMapControl != null)
                {
                    ShopMapControl.gameObject.SetActive(false);
                }

                // Rebuilds the bonus buttons, which also decides whether the main bonus button is
                // active.
                SetDataButtonBox();

                if (SaleTimerControl != null)
                {
                    SaleTimerControl.gameObject.SetActive(IsSaleActive());
                }

                // Example: with tournamentEndTime at -1 the difference is negative, so no
                // tournament is shown and the special event may take its place.
                bool showTournaments = (int)tournamentEndTime - (int)Time.time > 0;

                var showSpecialEvent = !showTournaments && SpecialEventManager.Instance.EventTime > 0;

                if (TournamentsControl != null)
                {
                    // Tournaments needs LastIslandId above 1 and no special event, and the special
                    // event control needs showSpecialEvent, so this path never activates both.
                    TournamentsControl.gameObject.SetActive(IslandCollection.Instance.LastIslandId > 1 && !showSpecialEvent);
                }

                if (HalloweenControl != null)
                {
                    HalloweenControl.gameObject.SetActive(showSpecialEvent);
                }

                // These overwrite the dragon and map states set above with the tutorial's
                // decision; MapButton.IsActive() reflects the MapControl just activated.
                UpdateDragonBtn();
                UpdateMapBtn();
                ShowEffect();
                break;

            case FormType.ShopForm:
                if (FortuneWheelControl != null)
                {
                    FortuneWheelControl.gameObject.SetActive(IsVisible);
                }

                if (IslandControl != null)
                {
                    IslandControl.gameObject.SetActive(false);
                }

                if (DailyBonusControl != null)
                {
                    DailyBonusControl.gameObject.SetActive(false);
                }

                if (DragonControl != null)
                {
                    DragonControl.gameObject.SetActive(false);
                }

                if (MapControl != null)
                {
                    MapControl.gameObject.SetActive(false);
                }

                if (ShopMapControl != null)
                {
                    ShopMapControl.gameObject.SetActive(true);
                }

                RulleteButtonGui.gameObject.SetActive(false);
                
                if (SaleTimerControl != null)
                {
                    SaleTimerControl.gameObject.SetActive(false);
                }

                if (TournamentsControl != null)
                {
                    TournamentsControl.gameObject.SetActive(false);
                }

                if (HalloweenControl != null)
                {
                    HalloweenControl.gameObject.SetActive(false);
                }

                UpdateShopMapBtn();
                ShowEffect();
                break;

            case FormType.DailyBonusForm:
                if (FortuneWheelControl != null)
                {
                    FortuneWheelControl.gameObject.SetActive(IsVisible);
                }

                if (IslandControl != null)
                {
                    IslandControl.gameObject.SetActive(IsVisible);
                }

                if (DailyBonusControl != null)
                {
                    DailyBonusControl.gameObject.SetActive(false);
                }

                if (DragonControl != null)
                {
                    DragonControl.gameObject.SetActive(false);
                }

                if (MapControl != null)
                {
                    MapControl.gameObject.SetActive(false);
                }

                if (ShopMapControl != null)
                {
                    ShopMapControl.gameObject.SetActive(false);
                }

                RulleteButtonGui.gameObject.SetActive(false);
                
                if (SaleTimerControl != null)
                {
                    SaleTimerControl.gameObject.SetActive(false);
                }

                if (TournamentsControl != null)
                {
                    TournamentsControl.gameObject.SetActive(false);
                }

                if (HalloweenControl != null)
                {
                    HalloweenControl.gameObject.SetActive(false);
                }

                ShowEffect();
                break;

            default:

                // With nothing selected and the lobby form shown, OnButtonClick(None) hides the
                // visible buttons and resets once their animations finish. Otherwise every button
                // is deactivated and the form resets at once.
                if (SelectorType == SceneSelectorType.None && formManager.IsLobbyFormShown)
                {
                    OnButtonClick(SelectorType);
                }
                else
                {
                    if (FortuneWheelControl != null)
                    {
                        FortuneWheelControl.gameObject.SetActive(false);
                    }

                    if (IslandControl != null)
                    {
                        IslandControl.gameObject.SetActive(false);
                    }

                    if (DailyBonusControl != null)
                    {
                        DailyBonusControl.gameObject.SetActive(false);
                    }

                    if (DragonControl != null)
                    {
                        DragonControl.gameObject.SetActive(false);
                    }

                    if (MapControl != null)
                    {
                        MapControl.gameObject.SetActive(false);
                    }

                    if (ShopMapControl != null)
                    {
                        ShopMapControl.gameObject.SetActive(false);
                    }

                    if (SaleTimerControl != null)
                    {
                        SaleTimerControl.gameObject.SetActive(false);
                    }

                    if (TournamentsControl != null)
                    {
                        TournamentsControl.gameObject.SetActive(false);
                    }

                    if (HalloweenControl != null)
                    {
                        HalloweenControl.gameObject.SetActive(false);
                    }

                    RulleteButtonGui.gameObject.SetActive(false);

                    Reset();
                }

                break;
        }

        prevState = type;
    }

    /// <summary>
    /// Reports whether the special event button is currently active.
    /// </summary>
    public bool IsSpecialEventActive()
    {
        return HalloweenControl != null ? HalloweenControl.gameObject.activeSelf : false;
    }

    /// <summary>
    /// Needs DragonControl; the tutorial alone decides its visibility.
    /// </summary>
    public void UpdateDragonBtn()
    {
        DragonControl.gameObject.SetActive(TutorialManager.Instance.CanShowDragonBtn());
    }

    public void UpdateMapBtn()
    {
        // The map button appears only when its button is active in the hierarchy and the tutorial
        // allows it.
        MapControl.gameObject.SetActive(MapButton.IsActive() && TutorialManager.Instance.CanShowMapBtn());
    }

    public void UpdateShopMapBtn()
    {
        ShopMapControl.gameObject.SetActive(ShopMapButton.IsActive() && TutorialManager.Instance.CanShowMapBtn());
    }

    /// <summary>
    /// Re-applies the last state, for example after tutorial or sale data changed.
    /// </summary>
    public void UpdateState()
    {
        SetState(prevState);
    }

    /// <summary>
    /// Plays the show animation on each active button that is not already scaling. Show can call
    /// this twice in a row, and the second pass skips buttons still animating.
    /// </summary>
    void ShowEffect()
    {
        foreach (var control in scaleEffects.Values)
        {
            if (!control.gameObject.activeSelf)
            {
                continue;
            }

            if (control.IsScaleActive())
            {
                continue;
            }

            control.SimpleShowAnimation();
            control.OnScaleFinish += OnShowButtonScaleFinish;
        }
    }

    /// <summary>
    /// The first show animation to finish snaps every active button to full scale and removes this
    /// handler from all controls, so later finishes do not run it again.
    /// </summary>
    private void OnShowButtonScaleFinish(object sender, System.EventArgs e)
    {
        foreach (ScaleControlEffect control in scaleEffects.Values)
        {
            if (control.gameObject.activeSelf)
            {
                control.transform.localScale = Vector3.one;
            }
            control.OnScaleFinish -= OnShowButtonScaleFinish;
        }              
    }

    #endregion

    #region Hide SceneSelector

    /// <summary>
    /// Clears the selection and callback counters, moves the result panel back down almost
    /// instantly, and collapses every button to zero scale so the next ShowEffect starts from
    /// nothing.
    /// </summary>
    private void Reset()
    {
        SelectorType = SceneSelectorType.None;

        effectCallbackCount = 0;
        effectCallbackFinish = 0;

        isResultPanelOpen = false;
        isResultPanelMoving = false;
        ResultPanelMoveEffect.Move(new Vector3(0.0f, -RESULT_POSITION, 0.0f), 0.01f);

        foreach (var control in scaleEffects.Values)
        {
            control.Reset();
            control.OnScaleFinish -= OnOnScaleFinish;
            control.transform.localScale = Vector3.zero;
        }
    }

    #endregion

    #region DailyBonus

    /// <summary>
    /// Last daily bonus availability from the server; false until the first answer.
    /// </summary>
    bool dailyBonusAvailable = false;

    /// <summary>
    /// Available when getKeySeconds is 0, keyCount is above 0, or openSafeSeconds is at most 0; a
    /// missing openSafeSeconds reads as -1 and counts as available. Example: 120, 0, 3600 gives
    /// false. The button is updated at once only in the roulette state.
    /// </summary>
    void OnDailyBonusDataAnswer(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as System.Collections.Hashtable;
            var getSeconds = data.TryGet("getKeySeconds", 0);
            var keyCount = data.TryGet("keyCount", 0);
            var openSafeSeconds = data.TryGet("openSafeSeconds", -1);

            dailyBonusAvailable = getSeconds == 0 || keyCount > 0 || openSafeSeconds <= 0;

            if (prevState == FormType.RouletteForm && DailyBonusControl != null && formManager.isTutorialComplete)
            {
                DailyBonusControl.gameObject.SetActive(CanDailyBonusShow);
            }
        }
    }

    /// <summary>
    /// Also needs the tutorial to allow the daily bonus button.
    /// </summary>
    bool CanDailyBonusShow
    {
        get
        {
            return dailyBonusAvailable && TutorialManager.Instance.CanShowDailyBonusBtn();
        }
    }

    #endregion

    #region SaleButton

    /// <summary>
    /// Runs after SaleManager parses payment points: updates the icon and mirrors SaleEnabled into
    /// saleActive.
    /// </summary>
    void OnPaymentPointParsed()
    {
        SetSaleIconSprite();
        saleActive = SaleManager.SaleEnabled;
    }

    /// <summary>
    /// Example: a SaleType of "x" yields the sprite name "icon_roulette_x". saleType must have been
    /// found in InitControls.
    /// </summary>
    void SetSaleIconSprite()
    {
        string spriteName = string.Empty;
        if (SaleManager.SaleType == SALE_TYPE)
        {
            spriteName = "icon_" + SaleManager.SaleType;
        }
        else
        {
            spriteName = "icon_roulette_" + SaleManager.SaleType;
        }
        saleType.sprite = formManager.GetItemSprite(spriteName);
        formManager.CorrectAlphaMaterial(saleType);
    }

    /// <summary>
    /// Example: with 15 spins an enabled sale shows, and with 16 it does not.
    /// </summary>
    bool IsSaleActive()
    {
        return SaleManager.SaleEnabled && !(formManager.Spins > 15);
    }

    /// <summary>
    /// With breathing off, the sale update handler unsubscribes itself, so idle animations stop
    /// until a later Show calls this again.
    /// </summary>
    void PlaySaleButtonIdleAnimation()
    {
        if (formManager.BreathEnable)
        {
            saleScaleEffect.PlayButtonIdleAnimation();
            backlightFade.AlphaShow(true, 0.15f, 4);
            waitTime = Time.time + ANIMATION_WAIT;
        }
        else
        {
            this.RootGuiControl.OnUpdate -= OnSaleUpdate;
        }
    }

    /// <summary>
    /// Order matters: the base form shows first, then the idle animation, then the last state is
    /// replayed so the right buttons exist before ShowEffect runs.
    /// </summary>
    public override void Show()
    {
        base.Show();
        PlaySaleButtonIdleAnimation();
        SetState(prevState);
        
        if (prevState != FormType.None)
        {
            ShowEffect();
        }

        string analyticText = string.Join(",", new string[] { "DailyBonus", "EnterStoreBtn", "BallonsVsBottle"});
        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "WheelFortune", analyticText);
    }

    /// <summary>
    /// Hides the result panel if it is open and still, resets and collapses the buttons, then hides
    /// the base form.
    /// </summary>
    public override void Hide()
    {
        HideAttackNotification();
        Reset();
        base.Hide();
    }

    /// <summary>
    /// Mirror of the sale state; set on payment parsing, cleared when the sale timer ends, exposed
    /// through SaleActive.
    /// </summary>
    private bool saleActive = false;

    #endregion

    #region ButtonBox

    /// <summary>
    /// Undoes Init's registrations and the update subscriptions, empties the button pool and hides
    /// the popup before the base form disposes.
    /// </summary>
    public override void Dispose()
    {
        this.RootGuiControl.OnUpdate -= OnSaleUpdate;
        this.RootGuiControl.OnUpdate -= OnAttackNotifyUpdate;
        SaleManager.OnPaymentPointParsed -= OnPaymentPointParsed;
        EventDispatcher.Unsubscribe(EventId.SaleInfoReceived, OnSaleInfoReceived);
        ClientTransportManager.Instance.Transport.RemoveCallback("dailyBonusDataAnswer", OnDailyBonusDataAnswer);
        ClientTransportManager.Instance.Transport.RemoveCallback("gamebonuses", OnGameBonuses);
        ClientTransportManager.Instance.Transport.RemoveCallback("attacknotify", OnAttackNotify);
        ClientTransportManager.Instance.Transport.RemoveCallback("dropprize", OnDropprize);
        ClientTransportManager.Instance.Transport.RemoveCallback("engageTournament", OnEngageTournament);
        ClientTransportManager.Instance.Transport.RemoveCallback("applygamebonuses", OnApplyBonusAbility);
        ClientTransportManager.Instance.Transport.RemoveCallback("specialEventInfo", OnSpecialEventInfo);

        showList.Clear();
        hiddenList.Clear();

        CenterBox.gameObject.SetActive(false);
        backs.gameObject.SetActive(false);
        RulleteButtonGui.gameObject.SetActive(false);

        ParachuteStartHolder = null;
        ParachuteEndHolder = null;
        ParachuteClickHolder = null;

        base.Dispose();
    }

    /// <summary>
    /// (count + 1) / 2 rounds up, so width grows by 208 for each pair of buttons plus 60. Example:
    /// 3 buttons give 2 * 208 + 60 = 476; 0 buttons give 60.
    /// </summary>
    void ResetSize()
    {
        int count = showList.Count;
        int half = (count + 1) / 2;
        int size = half * 208 + 60;
        contentRect.sizeDelta = new Vector2(size, contentRect.sizeDelta.y);
    }

    /// <summary>
    /// Reuses the oldest pooled frame and moves it back under ItemsRoot; only when the pool is
    /// empty is a new frame created.
    /// </summary>
    private BonusButtonFrame GetButton()
    {
        if (hiddenList.Count > 0)
        {
            BonusButtonFrame frame = hiddenList[0];
            hiddenList.RemoveAt(0);
            frame.SetParent(itemsRootGui.transform);
            return frame;
        }

        BonusButtonFrame newFrame = new BonusButtonFrame(formManager, localizationManager);
        newFrame.SetItemFrame(itemsRootGui.transform);
        return newFrame;
    }

    /// <summary>
    /// Returns every shown frame to the pool, then adds the ability first and one button per
    /// nonzero count, with the attack count read from formManager. Example: gold 5 and spin 2 give
    /// two buttons and the group button on the main control.
    /// </summary>
    private void SetDataButtonBox()
    {
        foreach(BonusButtonFrame item in showList)
        {
            item.Disable();
            item.SetParent(hideRootGui.transform);
        }

        hiddenList.AddRange(showList);
        showList.Clear();

        if (abilityId != -1)
        {
            ShowButton(BonusButtonType.Ability, abilityId, ApplyAbility);
        }

        if (goldCount != 0)
        {
            ShowButton(BonusButtonType.Gold, goldCount, () =>
            {
                ApplyGameBonuses("gold");
            });
        }

        if (spinCount != 0)
        {
            ShowButton(BonusButtonType.Spin, spinCount, () =>
            {
                ApplyGameBonuses("spin");
            });
        }

        if (eggCount != 0)
        {
            ShowButton(BonusButtonType.Egg, eggCount, () =>
            {
                ApplyGameBonuses("egg");
            });
        }

        if (shieldRedCount != 0)
        {
            ShowButton(BonusButtonType.ShieldRed, shieldRedCount, () =>
            {
                ApplyGameBonuses("shieldred");
            });
        }

        if (shieldYelowCount != 0)
        {
            ShowButton(BonusButtonType.ShieldYelow, shieldYelowCount, () =>
            {
                ApplyGameBonuses("shieldyelow");
            });
        }

        if (shieldBlueCount != 0)
        {
            ShowButton(BonusButtonType.ShieldBlue, shieldBlueCount, () =>
            {
                ApplyGameBonuses("shieldblue");
            });
        }

        if (stealGoldCount != 0)
        {
            ShowButton(BonusButtonType.StealGold, stealGoldCount, () =>
            {
                ApplyGameBonuses("stealgold");
            });
        }

        if (stealSpinCount != 0)
        {
            ShowButton(BonusButtonType.StealSpin, stealSpinCount, () =>
            {
                ApplyGameBonuses("stealspin");
            });
        }

        if (formManager.AttackCount != 0)
        {
            ShowButton(BonusButtonType.Attack, formManager.AttackCount, () =>
            {
                ApplyGameBonuses("attack");
            });
        }                    

        // An empty list leaves the main button active while its click animation is still playing.
        if (showList.Count != 0)
        {
            RulleteButtonGui.gameObject.SetActive(true);
            ShowEffect();
        }
        else if (!gameBonusScaleEfffectPlay)
        {
            RulleteButtonGui.gameObject.SetActive(false);
        }

        // One button is shown directly on the main button. When there are more, the ability takes
        // that place; its frame exists because it was added above whenever abilityId is not -1.
        if (showList.Count == 1)
        {
            RulleteButtonFrame.SetData(showList[0].Data);
            RulleteButtonFrame.Enable();
            BaseButtonGui.gameObject.SetActive(false);
        }
        else if (abilityId != -1)
        {
            BonusButtonFrame buttonFrame = showList.Find(d => d.Data.type == BonusButtonType.Ability);
            RulleteButtonFrame.SetData(buttonFrame.Data);
            RulleteButtonFrame.Enable();
            BaseButtonGui.gameObject.SetActive(false);
        }
        else
        {
            RulleteButtonFrame.Disable();
            BaseButtonGui.gameObject.SetActive(true);
        }

        ResetSize();
    }

    /// <summary>
    /// Blocks a second apply while one is pending; set by ApplyGameBonuses, ApplyAbility and the
    /// revenge path, and cleared only through BonusButtonClicked.
    /// </summary>
    private bool isSkillButtonClicked = false;
    public void BonusButtonClicked(bool enable)
    {
        isSkillButtonClicked = enable;
    }

    /// <summary>
    /// Disables the button and marks the panel as closing; one coroutine slides the panel down
    /// after 0.2 s while the other waits for the roulette to stop before attacking.
    /// </summary>
    void OnRevengeButtonClick()
    {
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.RevengeStart);
        formManager.PlaySound("tap");
        RevengeButton.interactable = false;
        isResultPanelOpen = false;
        isResultPanelMoving = true;
        RootControl.StartCoroutine(WaitForButtonAnimation());
        RootControl.StartCoroutine(WaitForRouletteToStop());
    }

    IEnumerator WaitForButtonAnimation()
    {
        yield return new WaitForSeconds(0.2f);
        ResultPanelMoveEffect.Move(new Vector3(0.0f, -RESULT_POSITION, 0.0f), RESULT_HIDE_TIME);
    }

    /// <summary>
    /// yield return 0 waits one frame; the loop polls each frame until the roulette animation ends,
    /// then sends a revenge attack against the shown avatar's login or opens the attack sale box
    /// when no attacks are left.
    /// </summary>
    IEnumerator WaitForRouletteToStop()
    {
        yield return 0;

        if (formManager != null)
        {
            while (formManager.IsRouletFormInAnimation())
            {
                yield return 0;
            }

            if (formManager != null)
            {
                if (formManager.AttackCount > 0)
                {
                    if (EnemyAvatarFrame != null)
                    {
                        isSkillButtonClicked = true;
                        ClientTransportManager.SendCommand("applygamebonuses", "attack", EnemyAvatarFrame.Data.Login);
                    }
                }
                else
                {
                    formManager.OpenMessageBox(MessageBoxType.SaleAttacks);
                    formManager.ResetAdvencedStates();
                }
            }
        }
    }

    /// <summary>
    /// Also forces scale 1, because Reset may have collapsed the control to zero.
    /// </summary>
    public void SaleButtonEnable(bool enable)
    {
        if (SaleTimerControl != null)
        {
            SaleTimerControl.gameObject.SetActive(enable);
            SaleTimerControl.transform.localScale = Vector3.one;
        }
    }

    public bool SaleButtonActive()
    {
        if (SaleTimerControl != null)
        {
            return SaleTimerControl.gameObject.activeSelf;
        }

        return false;
    }

    public bool SaleActive()
    {
        return saleActive;
    }

    /// <summary>
    /// Plays the click hide animation once, and GameBonusClickScaleFinish unsubscribes itself when
    /// it finishes.
    /// </summary>
    private void PlayGameBonusClickAnimation()
    {
        if (formManager != null)
        {
            formManager.PlaySound("select_pop");
        }

        if (gameBonusScaleEffect != null)
        {
            gameBonusScaleEffect.PlayButtonScaleHideAnimation();
            gameBonusScaleEffect.OnScaleFinish += GameBonusClickScaleFinish;
        }

        gameBonusScaleEfffectPlay = true;
    }

    /// <summary>
    /// arg names the bonus kind, such as "gold" or "attack". Clicks are ignored during roulette
    /// animation, during a tutorial step that cannot close, or while a previous apply is pending.
    /// </summary>
    void ApplyGameBonuses(string arg)
    {
        if ((formManager != null && formManager.IsRouletFormInAnimation()) ||
            (formManager.isAdvTutorialActive && !formManager.CanCloseAdvEvent(AdvancedTutorialStates.None)) || isSkillButtonClicked)
        {
            return;
        }

        isSkillButtonClicked = true;
        ClientTransportManager.SendCommand("applygamebonuses", arg);
        PlayGameBonusClickAnimation();
    }

    /// <summary>
    /// Stricter than ApplyGameBonuses: any active advanced tutorial blocks it. Ability 2 turns on
    /// the trick state and opens the shield choice, whose pick OnShieldChoice sends.
    /// </summary>
    void ApplyAbility()
    {
        if ((formManager != null && formManager.IsRouletFormInAnimation()) ||
           (formManager.isAdvTutorialActive) || isSkillButtonClicked)
        {
            return;
        }

        isSkillButtonClicked = true;

        if(abilityId == 2)
        {
            SetTrickAbilityActive(true);
            formManager.UseAbilityEffect(true);
            shieldChoiceFrame.Enable();
        }

        formManager.OnAbilityButtonClick(abilityId);
        PlayGameBonusClickAnimation();
        // Cleared after formManager is told, so GameBonusClickScaleFinish rebuilds the button box.
        abilityId = -1;
    }

    /// <summary>
    /// Closes the popup and glow. abilityId is -1 after ApplyAbility, so the box is rebuilt here;
    /// it can differ only if a game bonuses answer set a new ability in the meantime, and then
    /// formManager is asked to show the buttons.
    /// </summary>
    void GameBonusClickScaleFinish(object sender, System.EventArgs e)
    {
        gameBonusScaleEffect.OnScaleFinish -= GameBonusClickScaleFinish;

        RulleteButtonGui.gameObject.SetActive(false);
        CenterBox.gameObject.SetActive(false);
        backs.gameObject.SetActive(false);
        fadeEffect.AlphaShow(false, 0.3f);

        gameBonusScaleEfffectPlay = false;
        if(abilityId == -1)
        {
            SetDataButtonBox();
        }
        else
        {
            formManager.ShowGameBonusButtons();
        }
        
    }

    /// <summary>
    /// Takes a pooled or new frame, fills it and appends it to showList, which sets the display
    /// order.
    /// </summary>
    private void ShowButton(BonusButtonType type, int value, System.Action onClick)
    {
        BonusButtonData data = new BonusButtonData
        {
            type = type,
            value = value,
            onClick = onClick
        };

        BonusButtonFrame frame = GetButton();
        frame.SetData(data);
        frame.Enable();
        showList.Add(frame);
    }

    /// <summary>
    /// Closes the popup and backdrop but leaves the main bonus button as it is.
    /// </summary>
    private void OnCloseClick()
    {
        formManager.PlaySound("tap");

        CenterBox.gameObject.SetActive(false);
        backs.gameObject.SetActive(false);
    }

    /// <summary>
    /// A result above 0 in the apply answer moves the tutorial to its RevengeError state.
    /// </summary>
    void OnApplyBonusAbility(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as System.Collections.Hashtable;
            var result = data.TryGet("result", 0);

            if (result > 0)
            {
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.RevengeError);
                
            }
        }
    }

    /// <summary>
    /// Missing counts read as 0, and a missing abilityId also reads as 0, which is not the -1
    /// "none" marker. When a held ability disappears the glow fades out, and a pending
    /// CheckGameBonusesButton request is served here.
    /// </summary>
    void OnGameBonuses(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as System.Collections.Hashtable;
            var ability = data.TryGet("abilityId", 0);
            goldCount = data.TryGet("goldCount", 0);
            spinCount = data.TryGet("spinCount", 0);
            eggCount = data.TryGet("eggCount", 0);
            shieldRedCount = data.TryGet("shieldRedCount", 0);
            shieldYelowCount = data.TryGet("shieldYelowCount", 0);
            shieldBlueCount = data.TryGet("shieldBlueCount", 0);
            stealGoldCount = data.TryGet("stealGoldCount", 0);
            stealSpinCount = data.TryGet("stealSpinCount", 0);

            formManager.AttackCount = data.TryGet("attackCount", 0);
            haveNewBonus = data.TryGet("newbonus", false);

            if (abilityId != -1 && ability == -1)
            {
                fadeEffect.AlphaShow(false, 0.3f);
            }

            SetAbility(ability);
            getBonusData = true;
            if (checkGameBonusesButton)
            {
                checkGameBonusesButton = false;
                formManager.ShowGameBonusButtons();
            }
        }
    }

    /// <summary>
    /// Three seconds after ability 6 arrives, it is cleared, reported to formManager and the button
    /// box is rebuilt.
    /// </summary>
    IEnumerator HideAbilityIcon()
    {
        yield return new WaitForSeconds(3f);
        abilityId = -1;
        formManager.OnAbilityButtonClick(abilityId);
        SetDataButtonBox();
    }

    /// <summary>
    /// Each call with 6 starts its own three-second coroutine.
    /// </summary>
    internal void SetAbility(int ability)
    {
        abilityId = ability;
        if(abilityId == 6)
        {
            RootControl.StartCoroutine(HideAbilityIcon());
        }
    }

    /// <summary>
    /// Acts once per game bonuses answer; the box is rebuilt only in the roulette state, and a new
    /// bonus starts the glow with a count argument of -1.
    /// </summary>
    public void ShowGameBonusesButton()
    {
        if (!getBonusData) return;

        if (prevState == FormType.RouletteForm)
        {
            SetDataButtonBox();
        }

        if (haveNewBonus)
        {
            fadeEffect.AlphaShow(true, 0.4f, -1);
            haveNewBonus = false;
        }

        getBonusData = false;
    }

    bool checkGameBonusesButton = false;

    /// <summary>
    /// Marks a request that the next game bonuses answer will serve through
    /// formManager.ShowGameBonusButtons.
    /// </summary>
    public void CheckGameBonusesButton()
    {
        checkGameBonusesButton = true;
    }

    #endregion

    #region DragonButton

    /// <summary>
    /// Random.Range with ints excludes 100, so the first point falls between 0 and 0.495; for
    /// example, a roll of 50 gives 0.25. Scales 1 to 1.2 to 1 on x and y.
    /// </summary>
    public void PlayDragonBreathAnimation()
    {
        ScaleControlEffect control;
        if (!scaleEffects.TryGetValue(SceneSelectorType.Dragon, out control))
        {
            return;
        }

        float third = Random.Range(0, 100) / 200.0f;
        control.transform.localScale = Vector3.one;

        List<Vector3> scale = new List<Vector3>
        {
            Vector3.one,
            new Vector3(1.2f, 1.2f, 1.0f),
            Vector3.one,
        };

        List<float> point = new List<float>
        {
            third, 1.0f, 1.0f
        };

        control.Scale(scale, point);
    }

    /// <summary>
    /// Needs DragonButton from InitControls; the world position is converted with the app config.
    /// </summary>
    public Vector3 GetDragonBtnWorldCoords()
    {
        return Utils.GetGuiWorldPosition(DragonButton.gameObject.transform, config);
    }

    public Transform GetDragonBtnTransform()
    {
        return DragonButton.gameObject.transform;
    }

    /// <summary>
    /// Needs DailyBonusButton from InitControls.
    /// </summary>
    public Vector3 GetDailyBonusBtnWorldCoords()
    {
        return Utils.GetGuiWorldPosition(DailyBonusButton.gameObject.transform, config);
    }

    public Transform GetDailyBonusBtnTransform()
    {
        return DailyBonusButton.gameObject.transform;
    }
    #endregion

    #region AttackNotify

    /// <summary>
    /// A result of None and a missing profile are ignored. The avatar data is replaced before the
    /// switch, so unknown types still change it but return before the text or flag is set. Steal
    /// attempts only request a shield update and leave the title empty.
    /// </summary>
    void OnAttackNotify(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as System.Collections.Hashtable;

            if (data != null)
            {
                int result = data.TryGet("result", 0);
                int buildingType = data.TryGet("buildingtype", 0);
                
                if (result != (int)NewsMessageType.None)
                {
                    var profile = data["profile"] as System.Collections.Hashtable;
                    if (profile != null)
                    {
                        NewsMessageType messageType = (NewsMessageType)result;
                        BuildingType building = (BuildingType)buildingType;
                        EnemyAvatarFrame.Data = new AvatarFrameData(profile);
                        string title = string.Empty;
                        switch (messageType)
                        {
                            case NewsMessageType.TryAttack:
                                {
                                    title = localizationManager.Translate("attack_notify_try");
                                    title = string.Format(title, EnemyAvatarFrame.Data.Name);
                                    needUpdateShields = true;
                                }
                                break;

                            case NewsMessageType.TryStealGold:
                                {
                                    needUpdateShields = true;
                                }
                                break;

                            case NewsMessageType.TryStealSpin:
                                {
                                    needUpdateShields = true;
                                }
                                break;

                            case NewsMessageType.DamageBuilding:
                                {
                                    title = localizationManager.Translate("attack_notify_damage");
                                    title = string.Format(title, EnemyAvatarFrame.Data.Name);
                                }
                                break;

                            case NewsMessageType.DestroyBuilding:
                                {
                                    title = localizationManager.Translate("attack_notify_destroy");
                                    title = string.Format(title, EnemyAvatarFrame.Data.Name);
                                }
                                break;

                            default:
                                return;
                        }

                        if (attackResultText != null)
                        {
                            attackResultText.text = title;
                        }

                        if (needUpdateShields)
                        {
                            needUpdateShields = false;
                            formManager.UpdateShields(true);
                        }

                        // The panel is not shown here; ShowAttackNotification shows it when
                        // called.
                        needShowAttackNotification = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Callback given to the prize box; players not logged in to the social network get the connect
    /// box instead of the present list.
    /// </summary>
    void ShowPresentForm()
    {
        if (SocialNetworkManager.Instance.IsLoginned)
        {
            formManager.OpenMessageBox(MessageBoxType.PresentList, presentType);
        }
        else
        {
            formManager.OpenMessageBox(MessageBoxType.FacebookConnect);
        }
    }

    /// <summary>
    /// The box effect starts at the start holder's world position and flies to the end holder; the
    /// click holder and ShowPresentForm go with it through SetTarget.
    /// </summary>
    void OnDropprize(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as System.Collections.Hashtable;

            presentType = (PresentType)data.TryGet("value", 0);

            Vector3 startPositions = Utils.GetGuiWorldPosition(ParachuteStartHolder.Transform, config);
            Vector3 endPositions = Utils.GetGuiWorldPosition(ParachuteEndHolder.Transform, config);
            prizeBoxeFxBehaviour = fxManager.CreateEffect("Prize_box", startPositions) as FlyPrizeBoxeFxBehaviour;
            if (prizeBoxeFxBehaviour != null)
            {
                prizeBoxeFxBehaviour.SetTarget(endPositions, 60, ParachuteClickHolder, ShowPresentForm);
            }
        }
    }

    void PrizeBoxeAnimationFinish(object sender, System.EventArgs e)
    {
        giftEffectPlaying = false;
    }

    public bool GiftEffectPlaying()
    {
        return giftEffectPlaying;
    }

    /// <summary>
    /// Lets HideAttackNotification run again once the slide has finished.
    /// </summary>
    void OnResultPanelMoveFinish(object sender, System.EventArgs e)
    {
        isResultPanelMoving = false;
    }

    /// <summary>
    /// The update handler is added only when the panel was closed, so it is never added twice. Each
    /// call resets the deadline, so a second notice keeps the panel up another 4.5 s.
    /// </summary>
    public void ShowAttackNotification()
    {
        formManager.StopAutoSpin();
        needShowAttackNotification = false;
        formManager.PlaySound("arena_battle_explosion");
        formManager.ShakeRoulette();

        if (ResultPanelMoveEffect != null)
        {
            if (!isResultPanelOpen)
            {
                this.RootGuiControl.OnUpdate += OnAttackNotifyUpdate;
            }
            ResultPanelMoveEffect.Move(new Vector3(0.0f, RESULT_POSITION, 0.0f), RESULT_SHOW_TIME);
            isResultPanelMoving = true;
            isResultPanelOpen = true;
            attackNotifyWaitTime = Time.time + RESULT_WAIT_TIME;
        }

        RevengeButton.interactable = true;

        Handheld.Vibrate();
    }

    /// <summary>
    /// Ignored while closed or still sliding, so a hide cannot cut into a show.
    /// </summary>
    public void HideAttackNotification()
    {
        if (!isResultPanelOpen || isResultPanelMoving)
        {
            return;
        }

        isResultPanelOpen = false;
        isResultPanelMoving = true;
        ResultPanelMoveEffect.Move(new Vector3(0.0f, -RESULT_POSITION, 0.0f), RESULT_HIDE_TIME);
    }

    float attackNotifyWaitTime = 0.0f;

    /// <summary>
    /// Once the deadline passes, the handler removes itself before hiding the panel.
    /// </summary>
    void OnAttackNotifyUpdate(object sender, System.EventArgs e)
    {
        if (Time.time >    attackNotifyWaitTime)
        {
            this.RootGuiControl.OnUpdate -= OnAttackNotifyUpdate;
            HideAttackNotification();
        }
    }
    #endregion

    public bool NeedShowAttackNotification()
    {
        return needShowAttackNotification;
    }

    #region Tournaments

    /// <summary>
    /// An endSeconds value starts a countdown in Time.time seconds with the timer icon. Without it,
    /// an active tournament shows "size/max" (for example 12/50) with the viking icon, and an
    /// inactive one shows nothing.
    /// </summary>
    void OnEngageTournament(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as System.Collections.Hashtable;
            if (data != null)
            {
                var size = data.TryGet("size", 0);
                var max = data.TryGet("max", 0);
                var endSeconds = data.TryGet("endSeconds", -1);
                var status = data.TryGet("status", false);

                if (endSeconds != -1)
                {
                    tournamentEndTime = Time.time + endSeconds;
                    vikingIcon.enabled = false;
                    timerIcon.enabled = true;
                }
                else
                {
                    TournamentsText.text = status ? string.Format("{0}/{1}", size, max) : string.Empty;
                    vikingIcon.enabled = status;
                    timerIcon.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Last shown hours and minutes, so the label is rewritten only when one of them changes.
    /// </summary>
    private int prevElapsedHours = -1;
    private int prevElapsedMinutes = -1;
    private float tournamentEndTime = -1.0f;

    /// <summary>
    /// Example: 3725 s left gives 1 hour and 2 minutes, shown as 1 + hour + ":02" + minute; 45 s
    /// gives 0 and 0 and shows "&lt; 1" + minute. At zero the label and icons clear and the timer
    /// stops.
    /// </summary>
    private void ShowTournamentTimer()
    {
        if (tournamentEndTime < 0.0f)
        {
            return;
        }

        int timeRemainSeconds = (int)tournamentEndTime - (int)Time.time;
        if (timeRemainSeconds <= 0)
        {
            TournamentsText.text = string.Empty;
            tournamentEndTime = -1.0f;
            vikingIcon.enabled = false;
            timerIcon.enabled = false;
            return;
        }

        int elapsedHours = timeRemainSeconds / 3600;
        int elapsedMinutes = (timeRemainSeconds / 60) % 60;

        if (elapsedHours != prevElapsedHours || elapsedMinutes != prevElapsedMinutes)
        {
            prevElapsedHours = elapsedHours;
            prevElapsedMinutes = elapsedMinutes;

            if (elapsedHours <= 0 && elapsedMinutes <= 0)
            {
                TournamentsText.text = "< 1" + minute;
            }
            else
            {
                TournamentsText.text = elapsedHours + hour + ":" + (elapsedMinutes < 10 ? "0" : string.Empty) + elapsedMinutes + minute;
            }
        }
    }

    #endregion

    #region Halloween Event

    /// <summary>
    /// A leftTime above 0 starts the countdown, with the timer icon following isActive. Zero, a
    /// negative value or a missing leftTime clears the label and deactivates the special event
    /// button.
    /// </summary>
    void OnSpecialEventInfo(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as System.Collections.Hashtable;

            if (data != null)
            {
                var endTime = data.TryGet("leftTime", -1);
                var status = data.TryGet("isActive", false);

                if (endTime > 0)
                {
                    specialEventEndTime = Time.time + endTime;
                    HalloweenVikingIcon.enabled = false;
                    HalloweenTimerIcon.enabled = status;
                }
                else
                {
                    HalloweenText.text = string.Empty;
                    HalloweenVikingIcon.enabled = status;
                    HalloweenTimerIcon.enabled = false;
                    HalloweenControl.gameObject.SetActive(false);
                }
            }
        }
    }

    private int prevSpecialEventElapsedHours = -1;
    private int prevSpecialEventElapsedMinutes = -1;
    private float specialEventEndTime = -1.0f;

    /// <summary>
    /// Same formatting as the tournament timer, but it also pauses while the special event manager
    /// reports the event inactive.
    /// </summary>
    private void ShowSpecialEventTimer()
    {
        if (specialEventEndTime < 0.0f || !SpecialEventManager.Instance.IsEventActive)
        {
            return;
        }

        int timeRemainSeconds = (int)specialEventEndTime - (int)Time.time;
        if (timeRemainSeconds <= 0)
        {
            HalloweenText.text = string.Empty;
            specialEventEndTime = -1.0f;
            HalloweenVikingIcon.enabled = false;
            HalloweenTimerIcon.enabled = false;
            return;
        }

        int elapsedHours = timeRemainSeconds / 3600;
        int elapsedMinutes = (timeRemainSeconds / 60) % 60;

        if (elapsedHours != prevSpecialEventElapsedHours || elapsedMinutes != prevSpecialEventElapsedMinutes)
        {
            prevSpecialEventElapsedHours = elapsedHours;
            prevSpecialEventElapsedMinutes = elapsedMinutes;

            if (elapsedHours <= 0 && elapsedMinutes <= 0)
            {
                HalloweenText.text = "< 1" + minute;
            }
            else
            {
                HalloweenText.text = elapsedHours + hour + ":" + (elapsedMinutes < 10 ? "0" : string.Empty) + elapsedMinutes + minute;
            }
        }
    }

    #endregion

    public void EnableAutoSpinEndClicker(bool isEnable)
    {
        if (autoSpinEndClicker != null)
        {
            autoSpinEndClicker.gameObject.SetActive(isEnable);
        } 
    }
    /// <summary>
    /// Set by ApplyAbility for ability 2; nothing in this form clears it except
    /// SetTrickAbilityActive.
    /// </summary>
    public bool IsTrickAbilityActive()
    {
        return isTrickAbilityActive;
    }
    public void SetTrickAbilityActive(bool active)
    {
        isTrickAbilityActive = active;
    }
}
