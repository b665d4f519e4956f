/*
 * Runs the lobby daily-bonus form. It wires the prefab's buttons and timers, asks the server for
 * key, chest and safe state through named transport callbacks, and turns the answers into reward
 * effects and a sliding result panel. A chest or safe click sets isEffectStarted, plays an open
 * animation on the bonus island at once and sends a request. The answer handlers then queue
 * DailyBonusInfo entries with a show time, and OnUpdate plays them one at a time, gated by
 * isEffectPlaying and isResultPanelMoving. When an effect completes, the form asks for fresh data,
 * and that answer refreshes key count, timers, panels and multiplier labels. Show and Hide both
 * work in two phases that OnUpdate finishes once the camera is no longer animating, and Init must
 * run first, since it registers the callbacks and caches the controls that many later methods use
 * directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// A lobby GuiForm; the constructor passes formManager and localizationManager to the base and
/// keeps config for the network-type checks that pick the buy-button text and the icon.
/// </summary>
internal class DailyBonusForm : GuiForm
{
    /// <summary>
    /// Delay in seconds between a chest answer and the start of its reward effect:
    /// OnGetDailyBonusChest stores Time.time plus this value, giving the open animation started in
    /// OnChestClick a head start.
    /// </summary>
    private const float EFFECT_WAIT_TIME = 0.8f;
    /// <summary>
    /// The same delay for a safe reward, added to Time.time in OnGetDailyBonusSafe.
    /// </summary>
    private const float SAFE_EFFECT_WAIT_TIME = 2f;
    /// <summary>
    /// Y rotation in degrees given to the coin effect in OnUpdate, only when the reward came from
    /// the gold chest; the effect's x and z rotation are kept.
    /// </summary>
    private const float GOLD_CHEST_ANGLE = 347f;
    private const float BRONZE_CHEST_ANGLE = 12f;
    private const int SAFE_HIT_COUNT = 2;

    /// <summary>
    /// The result panel slides between local y = -190 (parked below) and y = +190 (shown);
    /// InitControls and OnFormHideReady park it, while ShowResultPanel and OnResultButtonClick move
    /// it.
    /// </summary>
    private const float RESULT_POSITION = 190f;
    /// <summary>
    /// Duration in seconds of each result-panel slide, up or down.
    /// </summary>
    private const float RESULT_SHOW_TIME = 0.2f;

    /// <summary>
    /// Fade durations for the button panel: the fade-in in the second phase of Show and the
    /// fade-out in Hide.
    /// </summary>
    private const float ANIMATION_SHOW_TIME = 0.3f;
    private const float ANIMATION_HIDE_TIME = 0.4f;

    /// <summary>
    /// Purchase point id passed to InAppManager.BuyPPoint when the buy-key button is clicked.
    /// </summary>
    private const int KEYS_BASE_POINT_ID = 31; 

    /// <summary>
    /// Localized unit suffixes filled in InitControls and appended to the numbers in SetSafeTimer.
    /// </summary>
    private string day = string.Empty;
    private string hour =string.Empty;
    private string minute = string.Empty;

    private Button        buyKeyButton;
    private Button        freeKeyButton;
    private Button        dailyBonusButton;
    private TextMeshProUGUI buyButtonText;
    private TextMeshProUGUI keysCountText;
    private TextMeshProUGUI timerText;
    private TextMeshProUGUI safeTimerText;
    private TextMeshProUGUI centerTimerText;
    private TextMeshProUGUI safeOpenText;
    private TimerController timerCtrl;
    private TimerController safeTimerCtrl;
    private TimerController centerTimerCtrl;
    private TimerController dailyTimerCtrl;

    private Button safeFakeButton;
    private Button goldFakeButton;
    private Button silverFakeButton;
    private Button bronzeFakeButton;

    private GuiControl buttonPanel;
    private GuiControl keyCountPanel;
    private GuiControl safeTimerPanel;
    private GuiControl dailyTimerPanel;
    private GuiControl buyKeysPanel;
    private GuiControl freeKeysPanel;
    private GuiControl cetnerTimerPanel;
    private GuiControl dailyBonusPanel;
    private Hashtable          data;

    private ScaleControlEffect buyKeyButtonScaleEffect;
    private ScaleControlEffect freeKeyButtonScaleEffect;

    private int buyKeyCount = 2;
    private ScaleControlEffect buttonPanelScaleEffect;
    private FadeSpriteEffect   buttonPanelFadeEffect;
    private ScaleControlEffect keyPanelScaleEffect;
    private FadeSpriteEffect keyPanelFadeEffect;
    private ScaleControlEffect safePanelScaleEffect;
    private FadeSpriteEffect safePanelFadeEffect;
    private GuiControl SafePrizePanel;
    private ScaleControlEffect SafePrizeScaleEffect;
    private FadeSpriteEffect SafePrizeFadeEffectPanel;
    private TextMeshProUGUI SafePrizeCountText;

    /// <summary>
    /// Key count from the last data answer; at zero or below, a chest click only shakes the chest
    /// and sends nothing.
    /// </summary>
    private int currentKeyCount;
    /// <summary>
    /// Seconds until the next free key, from the server; 0 shows the free-key panel and blanks all
    /// multiplier labels.
    /// </summary>
    private int getKeySeconds;
    /// <summary>
    /// Holds the whole-second Time.time at which the safe opens, not a remaining count:
    /// OnDailyBonusDataAnswer adds the current time to the server's value. 0 or -1 means the safe
    /// can be opened, and SetSafeTimer sets it to 0 once the time is reached.
    /// </summary>
    private int timeToOpenSafe;
    private bool canBuyKey;
    private bool safeActivated;

    private GuiControl ResultPanel;
    private MoveControlEffect ResultPanelMoveEffect;
    private Button ResultOkButton;
    private TextMeshProUGUI ResultText;

    private GuiControl multyplierPanel;
    private TextMeshProUGUI GoldText;
    private TextMeshProUGUI SilverText;
    private TextMeshProUGUI BronzeText;
    private ScaleControlEffect multyplierPanelScale;
    /// <summary>
    /// Set by the first Show call; OnUpdate calls Show again to finish opening once the camera
    /// stops animating, and IsInAnimation reports true meanwhile.
    /// </summary>
    private bool isShowTriggered;
    /// <summary>
    /// True from the start of a reward effect until OnPlayEffectComplete; while set, OnUpdate
    /// returns early and chest and safe clicks are refused.
    /// </summary>
    private bool isEffectPlaying;
    /// <summary>
    /// Set when a chest or safe open is requested, before the answer arrives; cleared by a failed
    /// answer, by a safe answer with nothing to show, or by effect completion.
    /// </summary>
    private bool isEffectStarted;
    /// <summary>
    /// True while the result panel slides; OnUpdate does nothing past the show and hide checks
    /// until OnResultPanelMoveFinish clears it.
    /// </summary>
    private bool isResultPanelMoving;
    private bool isResultPanelOpen;
    /// <summary>
    /// Pending safe reward, built by OnGetDailyBonusSafe and consumed (set to null) by OnUpdate
    /// once its show time has passed.
    /// </summary>
    private DailyBonusInfo safeReward;
    /// <summary>
    /// isDataReady and isFormScaleReady mark the data answer and the end of the show fade;
    /// whichever of the two arrives second calls ShowSafeTimer, and Hide clears both so the next
    /// opening waits for both again.
    /// </summary>
    private bool isDataReady;
    private bool isFormScaleReady;

    /// <summary>
    /// True until ShowSafeTimer plays its pop-in, and set back to true by the first Show call;
    /// while false, OnUpdate refreshes the countdown every frame.
    /// </summary>
    private bool needShowSafeTimer = true;
    /// <summary>
    /// Opened flag per chest, taken from the "chests" field of the data answer; all three entries
    /// are written together, which SetMultypiliers relies on when it reads them by key.
    /// </summary>
    private Dictionary<DailyBonusChestType, bool> dailyBonusChestStatus = new Dictionary<DailyBonusChestType,bool>();

    /// <summary>
    /// First-in, first-out queue of chest rewards; OnUpdate plays the head entry once Time.time
    /// passes its effectShowTime, then removes it.
    /// </summary>
    private List<DailyBonusInfo> dailyBonusInfoList = new List<DailyBonusInfo>();
    private AppConfig config;
    private bool tutorialShow;
    private string tutorialKey = string.Empty;
    /// <summary>
    /// Last days, hours and minutes shown by SetSafeTimer, so the text is rebuilt only when one of
    /// them changes; -1 forces a rebuild on the next tick.
    /// </summary>
    private int prevElapsedDays = -1;
    private int prevElapsedHours = -1;
    private int prevElapsedMinutes = -1;
    /// <summary>
    /// showingActive runs from the second phase of Show to the end of the fade; closingActive runs
    /// from Hide until OnUpdate calls OnFormHideReady, and while set SetMultypiliers does nothing.
    /// </summary>
    private bool showingActive;
    private bool closingActive;

    public DailyBonusForm( FormManager formManager,LocalizationManager localizationManager, AppConfig config)
        : base(formManager, localizationManager)
    {
        this.config = config;
    }

    /// <summary>
    /// Set in the second phase of Show and cleared in OnFormHideReady; it is kept apart from the
    /// base class's IsOpen.
    /// </summary>
    public bool IsOpened { get; private set; }
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override FormType Type { get { return FormType.DailyBonusForm; } }
    public override string PrefabName { get { return "DailyBonusForm"; } }
    
    //---------------------------------------------------------------------------------
    public override void Init( GameObject sceneRoot )
    {
        // If the base load leaves no Root or RootControl, the method returns before any callback
        // is registered or any control is looked up, so the rest of the form stays unwired.
        base.Init( sceneRoot );
        if( Root == null || RootControl == null )
        {
            return;
        }
        // Each server message name is bound to its handler; Dispose removes these same five
        // bindings.
        ClientTransportManager.Instance.Transport.AddCallback( "dailyBonusDataAnswer",  OnDailyBonusDataAnswer);
        ClientTransportManager.Instance.Transport.AddCallback( "getDailyBonusChest",    OnGetDailyBonusChest);
        ClientTransportManager.Instance.Transport.AddCallback( "getDailyBonusSafe",     OnGetDailyBonusSafe);
        ClientTransportManager.Instance.Transport.AddCallback( "dailybonusinfo",        OnDailyBonusInfo);
        ClientTransportManager.Instance.Transport.AddCallback( "getdailybonus",         OnGetDailyBonus);

        // Purchases whose product id contains "attack" open the safe locally through
        // OnPurchaseSucceed.
        formManager.InAppManager.OnPurchaseSucceeded += OnPurchaseSucceed;

        InitControls();
    }

    /// <summary>
    /// Finds children of RootControl by name, caches their components and subscribes handlers. Most
    /// lookups tolerate a missing object, but buyKeysPanel, freeKeysPanel and cetnerTimerPanel are
    /// deactivated without a check, so those three must exist in the prefab.
    /// </summary>
    public void InitControls()
    {
        GuiControl buyButtonObj = RootControl.Find( "BuyKeyButton" );
        if( buyButtonObj != null )
        {
            buyKeyButton = buyButtonObj.GetComponent<Button>();
            if(buyKeyButton != null)
            {
                buyKeyButton.onClick.AddListener(OnBuyKeyButtonClick);
            }
            buyKeyButtonScaleEffect = buyButtonObj.GetComponent<ScaleControlEffect>();
            if(buyKeyButtonScaleEffect != null)
            {
                buyKeyButtonScaleEffect.OnScaleFinish += OnBuyKeyButtonScaleFinish;
                // Calling the finish handler directly starts the first breathing cycle; it
                // subscribes to its own finish event, so the cycle restarts every time it ends.
                OnBuyKeyButtonScaleFinish(buyKeyButtonScaleEffect, EventArgs.Empty);
            }
        }

        GuiControl mixiIconObj = RootControl.Find( "MixiIcon" );
        // The icon is switched on only for one configured network type; otherwise the prefab's
        // active state stays as it was.
        if (mixiIconObj != null && this.config.NetworkType == SocialNetworks.Mixi)
        {
            mixiIconObj.gameObject.SetActive(true);
        }

        GuiControl buyButtonTextObj = RootControl.Find( "buyButtonText" );
        if( buyButtonTextObj!=null )
        {
            buyButtonText = buyButtonTextObj.GetComponent<TextMeshProUGUI>();
        }

        GuiControl timerTextObj = RootControl.Find( "timerText" );
        if( timerTextObj!=null )
        {
            timerText = timerTextObj.GetComponent<TextMeshProUGUI>();
            timerCtrl = timerTextObj.GetComponent<TimerController>();
            // The TimerController is assumed to sit on the same object as the text, since it is
            // subscribed to without a null check.
            timerCtrl.OnTimerEnd +=onEndTimer;
        }

        buttonPanel = RootControl.Find("ButtonPanel");
        if (buttonPanel != null)
        {
            buttonPanelFadeEffect = buttonPanel.GetComponent<FadeSpriteEffect>();
            buttonPanelScaleEffect = buttonPanel.GetComponent<ScaleControlEffect>();
        }

        keyCountPanel = RootControl.Find( "KeyCountPanel" );
        if( keyCountPanel!=null )
        {
            keyPanelFadeEffect   = keyCountPanel.GetComponent<FadeSpriteEffect>();
            keyPanelScaleEffect  = keyCountPanel.GetComponent<ScaleControlEffect>();

            GuiControl keyCountObj = keyCountPanel.Find( "keyCountText" );
            if( keyCountObj!=null )
            {
                keysCountText = keyCountObj.GetComponent<TextMeshProUGUI>();
            }
        }

        safeTimerPanel = RootControl.Find( "SafeTimerPanel" );
        if( safeTimerPanel!=null )
        {
            safePanelFadeEffect = safeTimerPanel.GetComponent<FadeSpriteEffect>();
            safePanelScaleEffect = safeTimerPanel.GetComponent<ScaleControlEffect>();

            GuiControl safeTimerObj = safeTimerPanel.Find( "safeTimer" );
            if( safeTimerObj!=null )
            {
                safeTimerText = safeTimerObj.GetComponent<TextMeshProUGUI>();
                safeTimerCtrl = safeTimerObj.GetComponent<TimerController>();
                safeTimerCtrl.OnTimerEnd +=onSafeEndTimer;
            }

            GuiControl safeOpenTextObj = safeTimerPanel.Find( "safeOpenText" );
            if( safeOpenTextObj!=null )
            {
                safeOpenText = safeOpenTextObj.GetComponent<TextMeshProUGUI>();
                // The "safe open" label starts hidden; SetSafeTimer enables it once the countdown
                // reaches zero.
                safeOpenText.enabled = false;
            }
        }
        buyKeysPanel  = RootControl.Find("buyKeysPanel");
        freeKeysPanel = RootControl.Find("freeKeysPanel");
        if( freeKeysPanel!=null )
        {
            GuiControl freeKeysObj = freeKeysPanel.Find( "GetFreeKeyButton" );
            if( freeKeysObj!=null )
            {
                freeKeyButton = freeKeysObj.GetComponent<Button>();
                if( freeKeyButton!=null )
                {
                    freeKeyButton.onClick.AddListener(OnFreeKeyButtonClick);      
                }

                freeKeyButtonScaleEffect = freeKeysObj.GetComponent<ScaleControlEffect>();
                if( freeKeyButtonScaleEffect!=null )
                { 
                    freeKeyButtonScaleEffect.OnScaleFinish += OnFreeKeyButtonScaleFinish;
                    OnFreeKeyButtonScaleFinish(freeKeyButtonScaleEffect, EventArgs.Empty);
                }
            }
        }
        dailyBonusPanel = RootControl.Find("dailyBonusPanel");
        if(dailyBonusPanel != null)
        {
            GuiControl dailyBonusObj = dailyBonusPanel.Find( "DailyBonusButton" );
            if( dailyBonusObj!=null )
            {
                dailyBonusButton = dailyBonusObj.GetComponent<Button>();
                if( dailyBonusButton != null )
                {
                    dailyBonusButton.onClick.AddListener(OnDailyBonusButtonClick);      
                }
            }
        }

        dailyTimerPanel = RootControl.Find("dailyTimerPanel");
        GuiControl dailyTimerObj = RootControl.Find( "dailyBonusTimerText" );
        if( dailyTimerObj!=null )
        {
            dailyTimerCtrl = dailyTimerObj.GetComponent<TimerController>();
            dailyTimerCtrl.OnTimerEnd += onEndBonusTimer;
        }

        cetnerTimerPanel = RootControl.Find("cetnerTimerPanel");
        GuiControl centerTimerObj = RootControl.Find( "cetnerTimerText" );
        if( centerTimerObj!=null )
        {
            centerTimerText = centerTimerObj.GetComponent<TextMeshProUGUI>();
            centerTimerCtrl = centerTimerObj.GetComponent<TimerController>();
            centerTimerCtrl.OnTimerEnd +=onEndTimer;
        }
        // All three key panels start hidden, and OnDailyBonusDataAnswer chooses which one to show.
        buyKeysPanel.gameObject.SetActive(false);
        freeKeysPanel.gameObject.SetActive(false);
        cetnerTimerPanel.gameObject.SetActive(false);

        ResultPanel = RootControl.Find("ResultContent");
        if(ResultPanel != null)
        {
            ResultPanelMoveEffect = ResultPanel.GetComponent<MoveControlEffect>();
            ResultPanelMoveEffect.OnMoveFinish += OnResultPanelMoveFinish;
            // The result panel starts parked below at y = -190 until ShowResultPanel slides it up.
            ResultPanel.transform.localPosition = new Vector3(0, -RESULT_POSITION, 0);
        }
        GuiControl okButtonObj = RootControl.Find( "OkButton" );
        if( okButtonObj!=null )
        {
            ResultOkButton = okButtonObj.GetComponent<Button>();
            ResultOkButton.onClick.AddListener(OnResultButtonClick);
        }
        GuiControl resultTextObj = RootControl.Find( "ResultText" );
        if( resultTextObj!=null )
        {
            ResultText = resultTextObj.GetComponent<TextMeshProUGUI>();
        }

        SafePrizePanel = RootControl.Find("SafePrizePanel");
        if(SafePrizePanel != null)
        {
            // The count text is searched from RootControl rather than from SafePrizePanel.
            GuiControl safeCountTextObj = RootControl.Find( "safePrizeCountText" );
            if( safeCountTextObj != null )
            {
                SafePrizeCountText = safeCountTextObj.GetComponent<TextMeshProUGUI>();
            }

            SafePrizeScaleEffect = SafePrizePanel.GetComponent<ScaleControlEffect>();
            SafePrizeFadeEffectPanel = SafePrizePanel.GetComponent<FadeSpriteEffect>();
            // The prize panel stays inactive until ShowSafeCountText turns it on for a safe
            // reward.
            SafePrizePanel.gameObject.SetActive(false);
        }

        GuiControl safeFakeObj = RootControl.Find( "SafeFakeButton" );
        if( safeFakeObj!=null )
        {
            safeFakeButton = safeFakeObj.GetComponent<Button>();
            safeFakeButton.onClick.AddListener(OnDailyBonusSafeClick);
        }

        GuiControl goldFakeObj = RootControl.Find( "GoldFakeButton" );
        if( goldFakeObj!=null )
        {
            goldFakeButton = goldFakeObj.GetComponent<Button>();
            // Each chest button passes its own chest type to the shared OnChestClick through a
            // small delegate.
            goldFakeButton.onClick.AddListener(delegate() { OnChestClick(DailyBonusChestType.Gold); });
        }

        GuiControl silverFakeObj = RootControl.Find( "SilverFakeButton" );
        if( silverFakeObj!=null )
        {
            silverFakeButton = silverFakeObj.GetComponent<Button>();
            silverFakeButton.onClick.AddListener(delegate() { OnChestClick(DailyBonusChestType.Silver); });
        }

        GuiControl bronzeFakeObj = RootControl.Find( "BronzeFakeButton" );
        if( bronzeFakeObj!=null )
        {
            bronzeFakeButton = bronzeFakeObj.GetComponent<Button>();
            bronzeFakeButton.onClick.AddListener(delegate() { OnChestClick(DailyBonusChestType.Bronze); });
        }

        multyplierPanel = RootControl.Find("MultyplierPanel");
        if(multyplierPanel != null)
        {
            GuiControl GoldTextObj = multyplierPanel.Find( "GoldText" );
            if(GoldTextObj != null)
            {
                GoldText = GoldTextObj.GetComponent<TextMeshProUGUI>();
            }
            GuiControl SilverTextObj = multyplierPanel.Find( "SilverText" );
            if(SilverTextObj != null)
            {
                SilverText = SilverTextObj.GetComponent<TextMeshProUGUI>();
            }
            GuiControl BronzeTextObj = multyplierPanel.Find( "BronzeText" );
            if(BronzeTextObj != null)
            {
                BronzeText = BronzeTextObj.GetComponent<TextMeshProUGUI>();
            }
            multyplierPanelScale = multyplierPanel.GetComponent<ScaleControlEffect>();
        }

        // The handler is subscribed before the load request so it can receive the ready event; it
        // unsubscribes itself the first time it runs.
        IslandCollection.Instance.onUniqueIslandLoadReady += OnBonusIslandLoadReady;
        IslandCollection.Instance.LoadUniqueIsland("island_daily_prize", IslandType.Bonus);

        if (formManager != null && formManager.InAppManager != null)
        {
            formManager.InAppManager.OnPurchaseFailed += OnBuyCancelled;
        }

        // Unit words are translated once here, and SetSafeTimer reuses them for every tick.
        day = localizationManager.Translate("day");
        hour = localizationManager.Translate("hour");
        minute = localizationManager.Translate("minute");

        // OnUpdate runs each frame through the root control's update event and drives the deferred
        // show, the deferred hide and the reward playback.
        this.RootGuiControl.OnUpdate += OnUpdate;
    }

    /// <summary>
    /// Keeps the command body in data when the command carries JSON and its body is a Hashtable;
    /// any other body type leaves data null.
    /// </summary>
    public override void OnGameData( Command cmd )
    {
        if( cmd!=null && !string.IsNullOrEmpty(cmd.Json) )
        {
            data = cmd.Body as Hashtable;
            if( data==null )
            {
                return;
            }
        }
    }

    /// <summary>
    /// The per-frame order matters: finish a pending show, finish a pending hide, stop while an
    /// effect plays or the panel moves, then show any tutorial text, refresh the safe timer, and
    /// finally start at most one reward effect.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        // This is the second phase of opening: Show runs again only once the form is still closed
        // and the camera has stopped animating.
        if (isShowTriggered && !IsOpen && !CameraBehaviour.Instance.IsInAnimation)
        {
            Show();
        }

        // The second phase of closing waits the same way before OnFormHideReady calls the base
        // Hide.
        if (closingActive && IsOpen && !CameraBehaviour.Instance.IsInAnimation)
        {
            closingActive = false;
            OnFormHideReady(this, EventArgs.Empty);
        }

        if (isEffectPlaying || isResultPanelMoving)
        {
            return;
        }

        if (tutorialShow)
        {
            // Tutorial text is shown without a count and only after effects and panel motion have
            // settled, since the early return above blocks it until then.
            ShowResultPanel(tutorialKey, 0, false);
            tutorialShow = false;
        }

        // The countdown is refreshed only after ShowSafeTimer has played its pop-in and while the
        // safe is still locked.
        if (timeToOpenSafe > 0 && !needShowSafeTimer)
        {
            SetSafeTimer();
        }

        // Queued chest rewards come first; the safe reward is handled only once the chest queue is
        // empty.
        if (dailyBonusInfoList.Count > 0)
        {
            // For example, a chest answer at Time.time 100.0 stores 100.8 here, so its effect
            // starts on the first frame after 100.8.
            if (Time.time > dailyBonusInfoList[0].effectShowTime)
            {
                // Set before the effect is created, so later frames return early until a
                // completion callback clears it.
                isEffectPlaying = true;
                switch (dailyBonusInfoList[0].bonusType)
                {
                    case DailyBonusType.Gold:
                        // Raises the coin effect 0.5 units above the chest root position stored in
                        // the entry.
                        dailyBonusInfoList[0].effectPos += new Vector3(0f, 0.5f, 0f);
                        FxBehaviour fxBehavior = formManager.CreateEffect(dailyBonusInfoList[0].effectName, dailyBonusInfoList[0].effectPos);
                        fxBehavior.onBehaviorComplete += OnPlayEffectComplete;
                        var fxAngle = fxBehavior.transform.localRotation.eulerAngles;
                        if (dailyBonusInfoList[0].chestType == DailyBonusChestType.Gold)
                        {
                            fxBehavior.transform.localRotation = Quaternion.Euler(fxAngle.x, GOLD_CHEST_ANGLE, fxAngle.z);
                        }
                        FormManager.Instance.PlaySound("money_chest");
                        break;
                    case DailyBonusType.DragonEgg:
                    case DailyBonusType.Spin:
                        // Moves the roulette effect 7 units along negative z from the chest
                        // position before both the shine and the sector effect are created there.
                        dailyBonusInfoList[0].effectPos += new Vector3(0, 0, -7);
                        formManager.CreateEffect("bonus_roulette_shine", dailyBonusInfoList[0].effectPos);
                        // The sector effect gets its reward effect name and the completion handler
                        // only when the created behaviour is a RouletteSectorFxBehavior.
                        RouletteSectorFxBehavior rfxb = formManager.CreateEffect("bonus_roulette", dailyBonusInfoList[0].effectPos) as RouletteSectorFxBehavior;
                        if (rfxb != null)
                        {
                            rfxb.SetParams(dailyBonusInfoList[0].effectName, DefendType.None);
                            rfxb.onBehaviorComplete += OnPlayEffectComplete;
                        }
                        FormManager.Instance.PlaySound(dailyBonusInfoList[0].soundName);
                        break;
                    // Uses the same effects as Spin and DragonEgg, except that the sector effect
                    // gets DefendType.Attack.
                    case DailyBonusType.BlueShield:
                        dailyBonusInfoList[0].effectPos += new Vector3(0, 0, -7);
                        formManager.CreateEffect("bonus_roulette_shine", dailyBonusInfoList[0].effectPos);
                        RouletteSectorFxBehavior rfxb2 = formManager.CreateEffect("bonus_roulette", dailyBonusInfoList[0].effectPos) as RouletteSectorFxBehavior;
                        if (rfxb2 != null)
                        {
                            rfxb2.SetParams(dailyBonusInfoList[0].effectName, DefendType.Attack);
                            rfxb2.onBehaviorComplete += OnPlayEffectComplete;
                        }
                        FormManager.Instance.PlaySound(dailyBonusInfoList[0].soundName);
                        break;
                }
                // The entry's localization key acts as a format string with the count at {0}, and
                // the head entry is removed once it has been handed to the panel.
                ShowResultPanel(dailyBonusInfoList[0].bonusLocKey, dailyBonusInfoList[0].bonusCount, true);
                dailyBonusInfoList.RemoveAt(0);
            }
        }
        else if (safeReward != null && safeActivated)
        {
            // The safe reward's show time is its answer time plus 2 seconds; for example, an
            // answer at 40.0 plays after 42.0.
            if (Time.time > safeReward.effectShowTime)
            {
                ShowResultPanel(safeReward.bonusLocKey, safeReward.bonusCount, true);
                // Besides the result panel, a "xN" pop-up above the safe shows the count.
                ShowSafeCountText(safeReward.bonusCount);
                formManager.CreateEffect("bonus_roulette_shine", safeReward.effectPos);
                RouletteSectorFxBehavior rfxb = formManager.CreateEffect("bonus_roulette", safeReward.effectPos) as RouletteSectorFxBehavior;
                DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
                if (island != null)
                {
                    if(timeToOpenSafe > 0  ||  isEffectPlaying)
                        formManager.CreateEffect("building_shine", island.GetSafePos());
                }
                if (rfxb != null)
                {
                    rfxb.SetParams(safeReward.effectName, safeReward.bonusType == DailyBonusType.BlueShield ? DefendType.Attack : DefendType.None);
                    rfxb.onBehaviorComplete += OnPlayEffectComplete;
                }
                FormManager.Instance.PlaySound(safeReward.soundName);
                // The flag blocks the next frames, and clearing safeReward ends this branch, so
                // the safe reward plays once.
                isEffectPlaying = true;
                safeReward = null;
                safeActivated = true;

            }
        }
    }

    /// <summary>
    /// Runs when a reward effect ends. It clears both effect flags so clicks work again and
    /// requests fresh data, whose answer arrives at OnDailyBonusDataAnswer and refreshes keys,
    /// chests and the safe timer.
    /// </summary>
    private void OnPlayEffectComplete(object sender, EventArgs e)
    {
        isEffectPlaying  = false;
        isEffectStarted = false;
        ClientTransportManager.SendCommand("dailyBonusDataRequest");
    }

    /// <summary>
    /// Breathing loop for the free-key button: it scales to 1.1 over 1 second and back to 1 over 1
    /// second, and restarts on every finish. With BreathEnable off, both targets become 1, so the
    /// loop keeps running with no visible change.
    /// </summary>
    private void OnFreeKeyButtonScaleFinish(object sender, EventArgs e)
    {
        if( freeKeyButtonScaleEffect != null )
        {
            List<Vector3> values = new List<Vector3>();
            values.Add(new Vector3(1.1f, 1.1f, 1.0f));
            values.Add(Vector3.one);

            List<float> times = new List<float>();
            times.Add(1.0f);
            times.Add(1.0f);
            if (!formManager.BreathEnable)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    values[i] = Vector3.one;
                }
            }
            freeKeyButtonScaleEffect.Scale( values, times );
        }

    }
    //---------------------------------------------------------------------------------
    private void OnBuyKeyButtonScaleFinish(object sender, EventArgs e)
    {
        if( buyKeyButtonScaleEffect != null )
        {
            List<Vector3> values = new List<Vector3>();
            values.Add(new Vector3(1.1f, 1.1f, 1.0f));
            values.Add(Vector3.one);

            List<float> times = new List<float>();
            times.Add(1.0f);
            times.Add(1.0f);
            if (!formManager.BreathEnable)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    values[i] = Vector3.one;
                }
            }

            buyKeyButtonScaleEffect.Scale( values, times );
        }
    }

    /// <summary>
    /// Refused while the advanced tutorial is active. It plays the press animation, starts the
    /// purchase with KEYS_BASE_POINT_ID and logs a call-to-action. The panel swap waits for the
    /// press animation, and OnBuyCancelled undoes it if the purchase fails.
    /// </summary>
    private void OnBuyKeyButtonClick()
    {
        if (formManager.isAdvTutorialActive) return;
        formManager.PlaySound("buy");
        buyKeyButtonScaleEffect.DefaultScaleAnim();
        // Subscribed on each click and removed either when the animation finishes or when the
        // purchase fails, so the panels swap at most once per click.
        buyKeyButtonScaleEffect.OnScaleFinish += OnButtonAnimationScaleFinish;
        formManager.InAppManager.BuyPPoint(KEYS_BASE_POINT_ID);
        var analytics = AnalyticsManager.instance;
        analytics.SendCallToAction(false, "DailyReward", "BuyKeys");
    }

    /// <summary>
    /// After the press animation, both key panels are hidden and the center timer is shown while
    /// the purchase runs.
    /// </summary>
    private void OnButtonAnimationScaleFinish(object sender, EventArgs e)
    {
        buyKeyButtonScaleEffect.OnScaleFinish -= OnButtonAnimationScaleFinish;
        buyKeysPanel.gameObject.SetActive(false);
        freeKeysPanel.gameObject.SetActive(false);
        cetnerTimerPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// During the advanced tutorial, this is allowed only when CanDailyBonusClick permits it. The
    /// key request waits until the press animation finishes.
    /// </summary>
    private void OnFreeKeyButtonClick()
    {
        if (formManager.isAdvTutorialActive && !formManager.CanDailyBonusClick()) return;
        formManager.PlaySound("get_key");
        freeKeyButtonScaleEffect.DefaultScaleAnim();
        freeKeyButtonScaleEffect.OnScaleFinish += OnFreeKeyButtonHideScaleFinish;
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DayliBonusWaitMessage, false);
    }

    private void OnFreeKeyButtonHideScaleFinish(object sender, EventArgs e)
    {
        freeKeyButtonScaleEffect.OnScaleFinish -= OnFreeKeyButtonHideScaleFinish;
        // The handler removes itself first, so a later scale finish of the same button does not
        // send a second request.
        ClientTransportManager.SendCommand("getDailyBonusKey");
    }

    /// <summary>
    /// During the advanced tutorial, the click only goes through when the last tutorial state is
    /// DailySecondClick; it then opens the daily-bonus message box.
    /// </summary>
    private void OnDailyBonusButtonClick()
    {
        if (formManager.isAdvTutorialActive && TutorialManager.Instance.LastAdvTutorialState != (AdvancedTutorialStates.DailySecondClick)) return; 
        formManager.OpenMessageBox(MessageBoxType.DailyBonus);
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DailySecondWait, false);
    }

    /// <summary>
    /// Runs on a failed purchase. It removes the pending press-finish handler so the panels do not
    /// swap, resets the button scale and shows the buy-key panel again.
    /// </summary>
    private void OnBuyCancelled()
    {
        buyKeyButtonScaleEffect.OnScaleFinish -= OnButtonAnimationScaleFinish;
        buyKeyButtonScaleEffect.Reset();
        buyKeysPanel.gameObject.SetActive(true);
        freeKeysPanel.gameObject.SetActive(false);
        cetnerTimerPanel.gameObject.SetActive(false);
    }

    private void onEndTimer()
    {
    }

    private void onSafeEndTimer()
    {
    }

    /// <summary>
    /// Hides the daily-bonus countdown panel when its timer runs out.
    /// </summary>
    private void onEndBonusTimer()
    {
        dailyTimerPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Translates the key and, when useCount is set, formats the count into {0}; for example, a
    /// translation "Gold x{0}" with count 500 gives "Gold x500". string.Format throws a
    /// FormatException if the translated text has malformed braces. The panel then slides up and
    /// flags itself as moving, so OnUpdate pauses until the move finishes.
    /// </summary>
    private void ShowResultPanel(string key, int count, bool useCount)
    {
        string format = localizationManager.Translate(key);
        string ResultString = string.Empty;
        if (useCount)
        {
            ResultString = string.Format(format, count);
        }
        else
        {
            ResultString = format;
        }

        if(ResultPanelMoveEffect != null)
        {
            // The OK button is enabled again here because OnResultButtonClick disables it when the
            // panel slides away.
            ResultOkButton.interactable = true;
            ResultPanelMoveEffect.Move(new Vector3(0, RESULT_POSITION, 0), RESULT_SHOW_TIME);
            isResultPanelMoving = true;
            isResultPanelOpen = true;
        }

        if(ResultText != null)
        {
            ResultText.text = ResultString;
        }

    }

    /// <summary>
    /// Only stores the key; OnUpdate shows the text later, once no effect is playing and the result
    /// panel is still.
    /// </summary>
    public void ShowTutorialText( string key )
    {
        tutorialKey = key;
        tutorialShow = true;
    }

    private void OnResultPanelMoveFinish(object sender, EventArgs e)
    {
        isResultPanelMoving = false;
    }

    /// <summary>
    /// Last stage of closing: resets the key panel scale, parks the result panel below, clears
    /// IsOpened and hands over to the base Hide.
    /// </summary>
    private void OnFormHideReady(object sender, EventArgs e)
    {
        keyPanelScaleEffect.Reset();
        ResultPanel.transform.localPosition = new Vector3(0, -RESULT_POSITION, 0);
        IsOpened = false;

        base.Hide();
    }

    /// <summary>
    /// End of the show fade. It unsubscribes itself, because every second-phase Show subscribes
    /// again. If data has already arrived it shows the safe timer now; otherwise
    /// OnDailyBonusDataAnswer does so once it sees isFormScaleReady.
    /// </summary>
    private void OnFadeEffectFinish( object sender, EventArgs e )
    {
        buyKeyButton.interactable = true;
        ResultOkButton.interactable = true;
        buttonPanelFadeEffect.OnFadeFinish -= OnFadeEffectFinish;
        showingActive = false;
        if (isDataReady)
        {
            ShowSafeTimer();
        }
        isFormScaleReady = true;
    }

    /// <summary>
    /// Converts a world position to a screen point through the main camera, then to GUI coordinates
    /// through Utils.
    /// </summary>
    private Vector3 GetGuiScreenPosition( Vector3 position )
    {
        Vector3 screenPosition = FormManager.GetMainCamera().WorldToScreenPoint( position );
        return Utils.GetGuiScreenPosition( screenPosition );
    }

    /// <summary>
    /// Plays at most once per opening, guarded by needShowSafeTimer. It hides the panel, fills the
    /// text, then pops the panel in. If the island is missing, it logs a warning and the panel
    /// stays at alpha 0, with needShowSafeTimer already false.
    /// </summary>
    private void ShowSafeTimer()
    {
        if (!needShowSafeTimer)
        {
            return;
        }

        needShowSafeTimer = false;
        safePanelFadeEffect.SetAlpha(0f);
        SetSafeTimer();

        DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
        if (island == null)
        {
            ILogger.Instance.Send("ERROR: Daily bonus island == NULL", ErrorLevel.warning);
            return;
        }

        // Starts at scale 12 and settles at 1, with bounces to 1.1 and 1.05; the steps take 0.4 +
        // 4 × 0.08 = 0.72 seconds, while the alpha fades in over 0.04 seconds.
        safePanelScaleEffect.transform.localScale = new Vector3(12, 12, 12);
        List<Vector3> scaleValues = new List<Vector3>();
        scaleValues.Add(Vector3.one);
        scaleValues.Add(new Vector3(1.1f, 1.1f, 1.1f));
        scaleValues.Add(Vector3.one);
        scaleValues.Add(new Vector3(1.05f, 1.05f, 1.05f));
        scaleValues.Add(Vector3.one);
        List<float> scaleTimes = new List<float>();
        scaleTimes.Add(0.4f);
        scaleTimes.Add(0.08f);
        scaleTimes.Add(0.08f);
        scaleTimes.Add(0.08f);
        scaleTimes.Add(0.08f);
        safePanelScaleEffect.Scale(scaleValues, scaleTimes);
        safePanelFadeEffect.AlphaShow(true, 0.04f);
    }

    /// <summary>
    /// Remaining seconds are the stored open time minus whole-second Time.time. For example, 93784
    /// seconds gives 1 day, 2 hours and 3 minutes, shown as "1&lt;day&gt;:2&lt;hour&gt;"; 3725
    /// seconds gives "1&lt;hour&gt;:2&lt;minute&gt;"; under 60 seconds gives "&lt; 1" followed by
    /// the minute word.
    /// </summary>
    private void SetSafeTimer()
    {
        int seconds = timeToOpenSafe - (int)(Time.time);
        // When the time has passed, it clears the text, shows the open label and sets
        // timeToOpenSafe to 0, so OnUpdate stops calling this. Resetting the previous values makes
        // the next countdown rebuild its text.
        if (seconds <= 0)
        {
            safeTimerText.text = string.Empty;
            safeOpenText.enabled = true;
            timeToOpenSafe = 0;
            prevElapsedDays = -1;
            prevElapsedHours = -1;
            prevElapsedMinutes = -1;
        }
        else
        {
            int elapsedDays = seconds / (24 * 3600);
            int elapsedHours = seconds / 3600 % 24;
            int elapsedMins = seconds / 60 % 60;

            // Rebuilds the string only when a shown unit changes, since OnUpdate calls this every
            // frame.
            if (elapsedDays != prevElapsedDays || elapsedHours != prevElapsedHours || elapsedMins != prevElapsedMinutes)
            {
                prevElapsedDays = elapsedDays;
                prevElapsedHours = elapsedHours;
                prevElapsedMinutes = elapsedMins;
                if (elapsedDays <= 0 && elapsedHours <= 0 && elapsedMins <= 0)
                {
                    safeTimerText.text = "< 1" + minute;
                }
                else
                    if (elapsedDays <= 0)
                    {
                        safeTimerText.text = elapsedHours + hour + ":" + elapsedMins + minute;
                    }
                    else
                    {
                        safeTimerText.text = elapsedDays + day + ":" + elapsedHours + hour;
                    }
            }

            // The open label is hidden on every tick while the countdown runs.
            safeOpenText.enabled = false;
        }
    }

    /// <summary>
    /// Shows "x" plus the count above the safe. The panel shrinks from scale 12 to 1, squashes to
    /// 0.85, holds for 1.3 seconds, swells to 1.1, then shrinks to zero, about 1.8 seconds in all.
    /// The finish handler then hides it again.
    /// </summary>
    private void ShowSafeCountText(int count)
    {
        SafePrizeCountText.text = "x" + count;
        SafePrizePanel.gameObject.SetActive(true);

        SafePrizeScaleEffect.transform.localScale = new Vector3(12, 12, 12);
        // Removing before adding keeps a single subscription even if this runs again before the
        // previous animation finishes.
        SafePrizeScaleEffect.OnScaleFinish -= OnSafePrizeScaleEffect;
        SafePrizeScaleEffect.OnScaleFinish += OnSafePrizeScaleEffect;
        List<Vector3> scaleValues = new List<Vector3>();
        scaleValues.Add(Vector3.one);
        scaleValues.Add(new Vector3(0.85f, 0.85f, 1.0f));
        scaleValues.Add(Vector3.one);
        scaleValues.Add(Vector3.one);
        scaleValues.Add(new Vector3(1.1f, 1.1f, 1.0f));
        scaleValues.Add(Vector3.zero);
        List<float> scaleTimes = new List<float>();
        scaleTimes.Add(0.1f);
        scaleTimes.Add(0.1f);
        scaleTimes.Add(0.1f);
        scaleTimes.Add(1.3f);
        scaleTimes.Add(0.1f);
        scaleTimes.Add(0.1f);
        SafePrizeScaleEffect.Scale(scaleValues, scaleTimes);

        SafePrizeFadeEffectPanel.AlphaShow(true, 0.04f);
    }

    /// <summary>
    /// One-shot finish handler: it unsubscribes itself, zeroes the alpha and deactivates the prize
    /// panel until the next safe reward.
    /// </summary>
    private void OnSafePrizeScaleEffect(object sender, EventArgs e)
    {
        SafePrizeScaleEffect.OnScaleFinish -= OnSafePrizeScaleEffect;
        SafePrizeFadeEffectPanel.SetAlpha(0f);
        SafePrizePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs once, when the bonus island has loaded. If the form is not open at that moment, it
    /// disables the colliders of all three chests and of the island; GetChest is expected to return
    /// a chest for every type here.
    /// </summary>
    private void OnBonusIslandLoadReady(object sender, EventArgs e)
    {
        IslandCollection.Instance.onUniqueIslandLoadReady -= OnBonusIslandLoadReady;
        var island = IslandCollection.Instance.GetDailyBonusIsland();
        if (island != null && !IsOpen)
        {
            var chest = island.GetChest(DailyBonusChestType.Bronze);
            chest.SetColliderActive(false);
            chest = island.GetChest(DailyBonusChestType.Silver);
            chest.SetColliderActive(false);
            chest = island.GetChest(DailyBonusChestType.Gold);
            chest.SetColliderActive(false);
            island.SetColliderActive(false);
        }
    }

    /// <summary>
    /// With no keys, or while an effect is starting or playing, the chest only plays its hit
    /// reaction, gets IsClicked cleared and no request is sent. An already open chest ignores the
    /// click. Otherwise it shines, closes the result panel, starts the open animation and sends the
    /// chest type as an int; the answer arrives at OnGetDailyBonusChest.
    /// </summary>
    private void OnChestClick(DailyBonusChestType chestType)
    {
        if (formManager.isAdvTutorialActive && !formManager.CanDailyBonusClick()) return;
        DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
        if (island != null)
        {
            DailyBonusChest chest = island.GetChest(chestType);
            if (chest != null)
            {
                if (currentKeyCount <= 0 || isEffectPlaying || isEffectStarted)
                {
                    chest.HitChest();
                    chest.IsClicked = false;
                    return;
                }

                if (chest.IsOpen) return;

                isEffectStarted = true;
                Vector3 fxPos;
                    // The gold chest's shine is also shifted 0.1 along x; all chests get -0.1 on
                    // y.
                    if (chestType == DailyBonusChestType.Gold)
                    {
                        fxPos = chest.Root.position + new Vector3(0.1f, -0.1f, 0);
                    }
                    else
                    {
                        fxPos = chest.Root.position + new Vector3(0, -0.1f, 0);
                    }
                formManager.CreateEffect("building_shine", fxPos);
                // Any visible result panel slides away before the new reward arrives.
                OnResultButtonClick();
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DailyBonusClickBoxHideFx, true);
                chest.OpenChest();
                ClientTransportManager.SendCommand("getDailyBonusChest", new object[] { (int)chestType });
            }
        }
    }

    /// <summary>
    /// Refused during the advanced tutorial, when the safe is already open, while its countdown
    /// runs, or while an effect is starting or playing.
    /// </summary>
    private void OnDailyBonusSafeClick()
    {
        if (formManager.isAdvTutorialActive) return;
        DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
        if (island != null)
        {
            if (island.IsSafeOpen) return;
            if (timeToOpenSafe > 0 || isEffectPlaying || isEffectStarted) return;

            // The safe opens visually before the request is sent; the answer arrives at
            // OnGetDailyBonusSafe.
            ProcessOpenSafe(island);
            ClientTransportManager.SendCommand("getDailyBonusSafe");
        }
    }

    /// <summary>
    /// Shared by the safe click and a successful "attack" purchase. It marks an effect as started,
    /// closes the result panel, plays the safe opening and sets IsSafeOpen so repeated clicks
    /// return early.
    /// </summary>
    private void ProcessOpenSafe(DailyBonusIsland island)
    {
        isEffectStarted = true;
        OnResultButtonClick();
        island.OpenSafe();
        island.IsSafeOpen = true;
        ILogger.Instance.Send("DailyBonusForm :: ProcessOpenSafe. " + island);
    }

    /// <summary>
    /// Only product ids containing "attack" matter here: they open the safe locally and send an
    /// analytics event, and no server request is made from this method. Any other id is only
    /// logged.
    /// </summary>
    private void OnPurchaseSucceed(string productId)
    {
        ILogger.Instance.Send("DailyBonusForm :: OnPurchaseSucceed. productId = " + productId);
        if (!string.IsNullOrEmpty(productId) && productId.Contains("attack"))
        {
            DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
            if (island != null)
            {
                ProcessOpenSafe(island);
            }

            AnalyticsManager.instance.SendEventD2D("SafeRewardBuy", new Hashtable { { "Bonus", "Attack" } });
        }
    }

    // ------------------------------------------------------------------------
    // Server Handlers
    //---------------------------------------------------------------------------------
    private void OnDailyBonusDataAnswer(Command cmd )
    {
        if( cmd!=null && !string.IsNullOrEmpty(cmd.Json) )
        {
            Hashtable hashTable = cmd.Body as Hashtable;
            currentKeyCount  = hashTable.TryGet( "keyCount",       0);
            getKeySeconds    = hashTable.TryGet( "getKeySeconds",  0);
            timeToOpenSafe   = hashTable.TryGet( "openSafeSeconds",  -1);
            canBuyKey        = hashTable.TryGet( "canBuyKey",        false);

            // Turns the server's relative seconds into an absolute time; for example, 600 at
            // Time.time 50.7 gives 650.
            if (timeToOpenSafe > 0)
            {
                timeToOpenSafe = (int)(Time.time) + timeToOpenSafe;
            }

            // When the safe can be opened (0 or -1), the island's safe plays its shake animation.
            if (timeToOpenSafe <= 0)
            {
                DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
                if (island != null)
                {
                    island.SafeAnimateShake();
                }
            }

            if (hashTable.Contains("chests"))
            {
                DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
                if (island != null)
                {
                    // A comma-separated list read by position 0 to 2 as chest types, where "1"
                    // means opened; the list must hold at least three items, otherwise indexing
                    // throws. For example, "1,0,0" marks only the chest of type 0 as opened.
                    string[] chests = hashTable["chests"].ToString().Split(new char[] { ',' });
                    for (int i = 0; i < 3; ++i)
                    {
                        DailyBonusChestType chestType = (DailyBonusChestType)i;
                        bool isOpenChest = chests[i] == "1";
                        dailyBonusChestStatus[chestType] = isOpenChest;
                        DailyBonusChest chest = island.GetChest(chestType);
                        // Chests already opened today jump straight to their open state with no
                        // animation.
                        if (chest != null && isOpenChest)
                        {
                            chest.OpenChestInstant();
                        }
                    }
                }
            }

            // For two network types, the buy button shows the store's formatted price; for every
            // other type, it shows the localized "buy_key" text.
            if (config.NetworkType == SocialNetworks.Mixi || config.NetworkType == SocialNetworks.Mobage)
                buyButtonText.text = formManager.InAppManager.GetDailyBonusKeysBaseId.FormattedPrice;
            else
                buyButtonText.text = localizationManager.Translate("buy_key");
            keysCountText.text = "x" + currentKeyCount;

            // Both the corner timer and the center timer count down to the next free key.
            if(timerCtrl != null)
            {
                timerCtrl.StartTimer(getKeySeconds);
            }

            if (centerTimerCtrl != null)
            {
                centerTimerCtrl.StartTimer(getKeySeconds);
            }

            // A free key is available, so only the free-key panel shows and the multiplier labels
            // are hidden. Otherwise the buy panel or the center timer shows, depending on
            // canBuyKey, and the labels are refreshed.
            if (getKeySeconds == 0)
            {
                buyKeysPanel.gameObject.SetActive(false);
                freeKeysPanel.gameObject.SetActive(true);
                cetnerTimerPanel.gameObject.SetActive(false);
                multyplierPanel.gameObject.SetActive(false);
            }
            else
            {
                if (canBuyKey)
                {
                    buyKeysPanel.gameObject.SetActive(true);
                    freeKeysPanel.gameObject.SetActive(false);
                    cetnerTimerPanel.gameObject.SetActive(false);
                }
                else
                {
                    buyKeysPanel.gameObject.SetActive(false);
                    freeKeysPanel.gameObject.SetActive(false);
                    cetnerTimerPanel.gameObject.SetActive(true);
                }

                SetMultypiliers(IsOpen);
            }

            // If the show fade has already finished, the safe timer can appear now; otherwise
            // OnFadeEffectFinish shows it.
            if (isFormScaleReady)
            {
                ShowSafeTimer();
            }

            isDataReady = true;
        }
    }

    /// <summary>
    /// On success, queues a reward at the chest's root position, to be shown 0.8 seconds later. A
    /// missing chestType falls back to Gold and a missing bonusType to Unknown. On failure, it
    /// clears both effect flags so the chests can be clicked again.
    /// </summary>
    private void OnGetDailyBonusChest( Command cmd )
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable hashTable = cmd.Body as Hashtable;
            bool result = hashTable.TryGet("result", false);
            if (result)
            {
                DailyBonusType bonusType = (DailyBonusType)hashTable.TryGet("bonusType", (int)DailyBonusType.Unknown);
                int bonusCount = hashTable.TryGet("count", 0);
                DailyBonusChestType chestType = (DailyBonusChestType)hashTable.TryGet("chestType", (int)DailyBonusChestType.Gold);

                Vector3 showPosition = Vector3.zero;
                DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
                if (island != null)
                {
                    DailyBonusChest chest = island.GetChest(chestType);
                    if (chest != null)
                    {
                        showPosition = chest.GetRoot().position;
                    }
                }

                float showTime = Time.time + EFFECT_WAIT_TIME;

                var newInfo = new DailyBonusInfo { chestType = chestType, bonusType = bonusType, bonusCount = bonusCount, effectPos = showPosition, effectShowTime = showTime };

                // Only Gold, Spin and DragonEgg get an effect name, a localization key and a sound
                // here; for any other type those fields stay unset.
                switch (bonusType)
                {
                    case DailyBonusType.Gold:
                        newInfo.effectName = "coins1";
                        newInfo.bonusLocKey = "daily_bonus_gold";
                        newInfo.soundName = "win_big";
                        break;

                    case DailyBonusType.Spin:
                        newInfo.effectName = "roulette_spin";
                        newInfo.bonusLocKey = "daily_bonus_spin";
                        newInfo.soundName = "rune_spin";
                        break;
                    case DailyBonusType.DragonEgg:
                        newInfo.effectName = "roulette_egg";
                        newInfo.bonusLocKey = "daily_bonus_eggs";
                        newInfo.soundName = "rune_egg";
                        break;
                }

                dailyBonusInfoList.Add(newInfo);
                AnalyticsManager.instance.SendEventD2D("OpenChest", new Hashtable {{"Bonus", bonusType.ToString()}});
            }
            else
            {
                isEffectPlaying = false;
                isEffectStarted = false;
            }
        }
    }

    /// <summary>
    /// On success with a positive count, it builds the pending safe reward 1 unit up and 6 units
    /// along negative z from the island root, shown 2 seconds later. A type outside the five cases
    /// leaves effectName empty, so no reward is built.
    /// </summary>
    private void OnGetDailyBonusSafe( Command cmd )
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable hashTable = cmd.Body as Hashtable;
            bool result = hashTable.TryGet("result", false);
            if (result)
            {
                DailyBonusType bonusType  = (DailyBonusType) hashTable.TryGet( "bonusType", (int) DailyBonusType.Unknown );
                int            bonusCount = hashTable.TryGet( "count",      0 );
                if( bonusCount > 0 )
                {
                    string soundName = string.Empty;
                    string effectName = string.Empty;
                    string bonusTextKey = string.Empty;

                    switch (bonusType)
                    {
                        case DailyBonusType.Attack:
                            soundName = "rune_attack";
                            effectName = "roulette_attack";
                            bonusTextKey = "daily_bonus_attack";
                            break;
                        case DailyBonusType.StealGold:
                            soundName = "rune_steal";
                            effectName = "roulette_gold_steal";
                            bonusTextKey = "daily_bonus_gold_steal";
                            break;
                        case DailyBonusType.StealSpin:
                            soundName = "rune_steal";
                            effectName = "roulette_spin_steal";
                            bonusTextKey = "daily_bonus_spin_steal";
                            break;
                        case DailyBonusType.DragonEgg:
                            soundName = "rune_egg";
                            effectName = "roulette_egg";
                            bonusTextKey = "daily_bonus_eggs";
                            break;
                        case DailyBonusType.BlueShield:
                            soundName = "rune_defence";
                            effectName = "roulette_shield";
                            bonusTextKey = "daily_bonus_blue_shields";
                            break;
                    }
                    AnalyticsManager.instance.SendEventD2D("SafeReward", new Hashtable { { "Bonus", bonusType.ToString() } });
                    MonoSingleton<AnalyticsManager>.instance.SendMiniGameEvent("SafeReward", true, bonusType.ToString(), bonusCount, string.Empty);

                    Vector3 showPosition = Vector3.zero;
                    DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
                    if (island != null)
                    {
                        showPosition = island.GetRoot().position + new Vector3(0f, 1f, -6f);
                    }

                    if (!string.IsNullOrEmpty(effectName))
                    {
                        float showTime = Time.time + SAFE_EFFECT_WAIT_TIME;
                        safeReward = new DailyBonusInfo();
                        safeReward.chestType = DailyBonusChestType.None;
                        safeReward.bonusType = bonusType;
                        safeReward.bonusCount = bonusCount;
                        safeReward.soundName = soundName;
                        safeReward.effectName = effectName;
                        safeReward.effectPos = showPosition;
                        safeReward.effectShowTime = showTime;
                        safeReward.bonusLocKey = bonusTextKey;
                    }
                }
                // Set on every successful answer; if nothing was queued, isEffectStarted is
                // cleared so the form does not stay waiting.
                safeActivated = true;
                if (safeReward == null)
                {
                    isEffectStarted = false;
                }
            }
            else
            {
                isEffectPlaying     = false;
                isEffectStarted     = false;
            }
        }
    }

    /// <summary>
    /// The countdown panel is visible only while the daily bonus is not available; its timer starts
    /// with secondsToNext, which defaults to 0.
    /// </summary>
    private void OnDailyBonusInfo(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable hashTable = cmd.Body as Hashtable;
            if( hashTable == null )
            {
                return;
            }
            int secondsToNext       = hashTable.TryGet( "secondsToNext", 0);
            bool available             = hashTable.TryGet( "available",  true);
            this.dailyTimerPanel.gameObject.SetActive(!available);

            dailyTimerCtrl.StartTimer (secondsToNext);
        }
    }
    
    /// <summary>
    /// A successful daily-bonus claim shows the countdown panel again.
    /// </summary>
    private void OnGetDailyBonus(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable hashTable = cmd.Body as Hashtable;
            if (hashTable == null)
            {
                return;
            }
            bool success = hashTable.TryGet("success", false);
            if(success)
            {
                this.dailyTimerPanel.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Does nothing while the form is closed or closing. When a free key is ready or no chest has
    /// been opened, all three labels are blank. Otherwise an opened chest's label is blank and an
    /// unopened one shows its text. For example, with getKeySeconds 300 and only gold opened, the
    /// labels read "", "x2" and "x3".
    /// </summary>
    private void SetMultypiliers(bool show = true)
    {
        if (IsOpen == false || closingActive) return;

        int openedCount = 0;
        foreach (var item in dailyBonusChestStatus.Values)
        {
            if (item) ++openedCount;
        }

        bool isVisible = getKeySeconds == 0 || openedCount == 0;

        bool changeSize = false;
        if (GoldText != null)
        {
            int oldlength = GoldText.text.Length;
            GoldText.text = (isVisible || dailyBonusChestStatus[DailyBonusChestType.Gold]) ? string.Empty : "x3";
            // A label that grows, for example from "" to "x2", marks the panel for the pop
            // animation below; a label that shrinks or stays the same does not.
            if (GoldText.text.Length > oldlength) changeSize = true;
        }

        if (SilverText != null)
        {
            int oldlength = SilverText.text.Length;
            SilverText.text = (isVisible || dailyBonusChestStatus[DailyBonusChestType.Silver]) ? string.Empty : "x2";
            if (SilverText.text.Length > oldlength) changeSize = true;
        }

        if (BronzeText != null)
        {
            int oldlength = BronzeText.text.Length;
            BronzeText.text = (isVisible || dailyBonusChestStatus[DailyBonusChestType.Bronze]) ? string.Empty : "x3";
            if (BronzeText.text.Length > oldlength) changeSize = true;
        }

        if (multyplierPanelScale != null && changeSize)
        {
            // The same pop as the safe timer: from scale 12 to 1, with bounces to 1.1 and 1.05
            // over 0.72 seconds.
            multyplierPanelScale.transform.localScale = new Vector3(12, 12, 12);
            List<Vector3> scaleValues = new List<Vector3>();
            scaleValues.Add(Vector3.one);
            scaleValues.Add(new Vector3(1.1f, 1.1f, 1.1f));
            scaleValues.Add(Vector3.one);
            scaleValues.Add(new Vector3(1.05f, 1.05f, 1.05f));
            scaleValues.Add(Vector3.one);
            List<float> scaleTimes = new List<float>();
            scaleTimes.Add(0.4f);
            scaleTimes.Add(0.08f);
            scaleTimes.Add(0.08f);
            scaleTimes.Add(0.08f);
            scaleTimes.Add(0.08f);
            multyplierPanelScale.Scale(scaleValues, scaleTimes);
        }

        // Data answers pass IsOpen as show, so the panel is switched on only while the form is
        // open.
        if (multyplierPanel != null && show)
        {
            multyplierPanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Builds a fixed Attack safe reward with count 99, 1 unit up and 10 units along negative z
    /// from the island root, with no server answer and no sound name. It then sets safeActivated so
    /// OnUpdate plays it 2 seconds later like a real one.
    /// </summary>
    private void CreateFakeSafeEffect()
    {
        string effectName = "roulette_attack";
        Vector3 showPosition = Vector3.zero;
        DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
        if (island != null)
        {
            showPosition = island.GetRoot().position + new Vector3(0f, 1f, -10f);
            
        }

        if (!string.IsNullOrEmpty(effectName))
        {
            float showTime = Time.time + SAFE_EFFECT_WAIT_TIME;
            safeReward = new DailyBonusInfo();
            safeReward.chestType = DailyBonusChestType.None;
            safeReward.bonusType = DailyBonusType.Attack;
            safeReward.bonusCount = 99;
            safeReward.effectName = effectName;
            safeReward.effectPos = showPosition;
            safeReward.effectShowTime = showTime;
            safeReward.bonusLocKey = "daily_bonus_attack";
        }

        safeActivated = true;
    }

    /// <summary>
    /// Slides the result panel down, disables OK and marks the panel as moving so OnUpdate pauses
    /// until the move ends. It also sends three tutorial events and resets the island safe. Chest
    /// and safe opening call it directly as well as the OK button.
    /// </summary>
    private void OnResultButtonClick()
    {
        formManager.PlaySound("tap");
        isResultPanelOpen = false;
        isResultPanelMoving = true;
        ResultOkButton.interactable = false;
        ResultPanelMoveEffect.Move(new Vector3(0, -RESULT_POSITION, 0), RESULT_SHOW_TIME);

        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DailyBonusHandExit, false);
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DailyBonusClickBoxShow, false);
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DailySecondClick, false);

        DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
        if (island != null)
        {
            island.ResetSafe();
        }
    }

    /// <summary>
    /// Also reports busy while the second phase of Show is pending and while closing, so callers
    /// see the form animating during the camera wait.
    /// </summary>
    public override bool IsInAnimation
    {
        get
        {
            return base.IsInAnimation || isShowTriggered || closingActive;
        }
    }

    /// <summary>
    /// Two phases. The first call sets the trigger, hides the open label and re-arms the safe
    /// timer, and OnUpdate makes the second call once the camera is idle. The second phase plays
    /// the pop and fade animations, subscribes to the fade end and calls the base Show, with
    /// showingActive stopping a restart mid-fade. The tutorial cancel event fires on both calls.
    /// </summary>
    public override void Show()
    {
        if (!isShowTriggered)
        {
            isShowTriggered = true;
            if (safeOpenText != null)
            {
                safeOpenText.enabled = false;
            }
            needShowSafeTimer = true;
        }
        else
        {
            isShowTriggered = false;
            if (!showingActive)
            {
                IsOpened = true;
                closingActive = false;
                showingActive = true;

                // The key panel and the button panel both start from scale zero for their show
                // animations.
                keyPanelScaleEffect.transform.localScale = Vector3.zero;
                keyPanelScaleEffect.PlayButtonScaleShowAnimation();
                buttonPanelFadeEffect.AlphaShow(true, ANIMATION_SHOW_TIME);
                buttonPanelFadeEffect.OnFadeFinish += OnFadeEffectFinish;

                buttonPanel.transform.localScale = Vector3.zero;
                buttonPanelScaleEffect.PlayFormShowScaleAnimation();
                
                SetMultypiliers(true);
                base.Show();
                
                // The call-to-action is always tagged "BuyKeys", whichever key panel the data
                // later selects.
                string buyKeysOrFreeKeys = "BuyKeys";
                AnalyticsManager.instance.SendCallToAction(true, "DailyReward", buyKeysOrFreeKeys);
                AnalyticsManager.instance.SendEventD2D("DailyRewardShow", null);
            }
        }

        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DayliBonusCancelTutorial, true);
    }

    /// <summary>
    /// Runs once per close, guarded by closingActive. It resets the safe, disables buying, clears
    /// both readiness flags, starts the hide animations and blanks the multiplier labels. OnUpdate
    /// finishes the close through OnFormHideReady once the camera is idle.
    /// </summary>
    public override void Hide()
    {
        if (!closingActive)
        {
            DailyBonusIsland island = IslandCollection.Instance.GetDailyBonusIsland();
            if (island != null)
            {
                island.ResetSafe();
            }
            closingActive = true;

            buyKeyButton.interactable = false;
            isDataReady = false;
            isFormScaleReady = false;
            keyPanelScaleEffect.PlayButtonScaleHideAnimation();
            buttonPanelFadeEffect.AlphaShow(false, ANIMATION_HIDE_TIME);
            safePanelFadeEffect.SetAlpha(0f);

            // The button panel is set to full scale so its hide animation starts from the shown
            // size.
            buttonPanel.transform.localScale = Vector3.one;
            buttonPanelScaleEffect.PlayFormScaleHideAnimation();
            multyplierPanel.gameObject.SetActive(false);
            GoldText.text = string.Empty;
            SilverText.text = string.Empty;
            BronzeText.text = string.Empty;
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DayliBonusEndTutorial, false);
        }
    }

    /// <summary>
    /// Unsubscribes the purchase-failure handler, the buy button's listeners and the corner timer's
    /// end handler. It then drops the cached references, removes the five transport callbacks added
    /// in Init and finishes with the base Dispose.
    /// </summary>
    public override void Dispose()
    {
        if (formManager != null && formManager.InAppManager != null)
        {
            formManager.InAppManager.OnPurchaseFailed -= OnBuyCancelled;
        }

        if (buyKeyButton != null)
        {
            buyKeyButton.onClick.RemoveAllListeners();
        }

        if (timerCtrl != null)
        {
            timerCtrl.OnTimerEnd -= onEndTimer;
        }

        buyKeyButton = null;
        buyButtonText = null;
        keysCountText = null;
        timerText = null;
        timerCtrl = null;
        buttonPanel = null;
        keyCountPanel = null;
        data = null;
        buttonPanelScaleEffect = null;
        buttonPanelFadeEffect = null;
        keyPanelScaleEffect = null;
        keyPanelFadeEffect = null;
        ClientTransportManager.Instance.Transport.RemoveCallback( "dailyBonusDataAnswer",  OnDailyBonusDataAnswer);
        ClientTransportManager.Instance.Transport.RemoveCallback( "getDailyBonusChest",    OnGetDailyBonusChest);
        ClientTransportManager.Instance.Transport.RemoveCallback( "getDailyBonusSafe",     OnGetDailyBonusSafe);
        ClientTransportManager.Instance.Transport.RemoveCallback( "dailybonusinfo",        OnDailyBonusInfo);
        ClientTransportManager.Instance.Transport.RemoveCallback( "getdailybonus",         OnGetDailyBonus);
        base.Dispose();
    }
}
