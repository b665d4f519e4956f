/*
 * Runs the lobby's scripted tutorial overlay, which shows, fades and moves message panels, images,
 * a pointing hand and swipe or wave effects for two separate flows: the main tutorial phases,
 * handled in OnChangeState, and the "advanced" event states, handled in OnAdvTutorialState. Both
 * handlers do the one-time setup for a state. The per-frame RootControlUpdate compares
 * Time.fixedTime with lastTime (main) or advLastTime (advanced) to repeat hints and to step states
 * forward after fixed delays. Stepping forward goes through TutorialManager.IncrimentPhase or
 * FormManager.CallTutorialAdvancedEventState. Callbacks on the roulette, shop and other forms are
 * attached and detached as states pass. InitControls must have run before any state event is
 * handled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class TutorialForm : GuiForm
{
    private const float SHIFT_HAND_GLOBAL_X = 576f;
    /// <summary>
    /// Vertical offset added to a scene selector button's screen position to place the hand on it
    /// in the ThirdEggHandMove and DayliBonusShowHand states; the matching horizontal offset is
    /// written there as the literal 536.
    /// </summary>
    private const float SHIFT_HAND_GLOBAL_Y = -1024f;
    /// <summary>
    /// All timeouts are in seconds and are compared with differences of Time.fixedTime, so they
    /// count scaled game time and stop while the time scale is zero.
    /// </summary>
    private const float TIMEOUT_HALF_SEC = 0.5f;
    private const float TIMEOUT_1_SEC = 1f;
    private const float TIMEOUT_1_5_SEC = 1.5f;
    private const float TIMEOUT_2_SEC = 2f;
    private const float TIMEOUT_2_5_SEC = 2.5f;
    private const float TIMEOUT_3_SEC = 3f;
    private const float TIMEOUT_4_SEC = 4f;
    private const float TIMEOUT_5_SEC = 5f;
    private const float TIMEOUT_10_SEC = 10f;
    /// <summary>
    /// When true, the timed states grouped in RootControlUpdate wait 2.5 s instead of 0.5 s, and
    /// PrepareToFormNameRestore, SelectArms and SelectColor re-enable the main island and move the
    /// camera to it. In WaitTimeForChangeName a false value advances on the next frame.
    /// CorrectRestoreBeforeArms, EmblemaComplete and ColorComplete set it back to false.
    /// </summary>
    public bool NeedShowShop { get; set; }

    private TextMeshProUGUI textHighlight;
    private TextMeshProUGUI topText;
    private TextMeshProUGUI buttonText;
    private ScaleControlEffect scaleDragonsImage;
    private FadeSpriteEffect fadeYourIsland;
    private FadeSpriteEffect fadeDragonsImage;
    private FadeSpriteEffect fadeButtonText;
    private FadeSpriteEffect fadeCtrlFx;
    /// <summary>
    /// Fade effect on the "NotyfyBlock" panel. Its game object is the message box whose text is
    /// textHighlight and whose size is rectHightlight. The state handlers activate it, place it,
    /// fade it in or out, and ResetAdvTutorial deactivates it.
    /// </summary>
    private FadeSpriteEffect fadeHighlight;
    private FadeSpriteEffect fadeTopText;
    /// <summary>
    /// Its OnMoveFinish is wired to OnFinisEventAndIncState, so the Move started in the
    /// RouletteButton state advances the phase when it ends.
    /// </summary>
    private MoveControlEffect moveCtrlFx;
    private MoveControlEffect moveButtonText;
    private MoveControlEffect moveTopText;
    private Image dragonsImage;
    private Image yourIslandImage;
    private RectTransform rectHightlight;
    /// <summary>
    /// Pointing hand overlay created in AddFrames under "HandHolder". The positions given to
    /// SetPosition and MoveTo in this form are in that frame's coordinates.
    /// </summary>
    private HandFrame frameHand;
    private RedButtonOnDownController startBtnController;
    private UnityEngine.UI.Button startBtn;
    /// <summary>
    /// Cached once in InitControls. Most states toggle its InTutorialLock to block or allow
    /// roulette input while a tutorial message is up.
    /// </summary>
    private RouletteForm rouletteFrm;
    private SettingsForm settingsFrm;
    /// <summary>
    /// The most recently created swipe-line effect. Each new CreateEffect call replaces the
    /// reference, so only the latest line can be stopped from here.
    /// </summary>
    private TutorialLineFxBehaviour tutorialBeh;
    /// <summary>
    /// Holds the last wave effect created by the daily bonus cases of RootControlUpdate.
    /// </summary>
    private FxBehaviour beh;
    private FxManager fxManager;
    private TutorialManager tutorialManager;
    private DailyBonusForm dailyBonusForm;
    private UnityEngine.UI.Button clickHandler;
    /// <summary>
    /// Becomes true on the first timed ClickOnRotateButton tick, which animates the hand in. After
    /// that, later ticks place the hand directly and only add a wave.
    /// </summary>
    private bool isFrameHandMoved = false;
    /// <summary>
    /// During SecondChanceToRotate, stays false until 10 s pass without a spin. Once true, the hand
    /// is shown and a wave plus hand pulse repeats every 2 s.
    /// </summary>
    private bool prepareToSignal = false;
    /// <summary>
    /// Set by the *CantBuyComplete states so that the next ResetAdvTutorial leaves the roulette
    /// locked instead of unlocking it. ResetAdvTutorial then clears it.
    /// </summary>
    private bool skipUnlockRoulette = false;
    /// <summary>
    /// True while SecondChanceToRotate waits for the player to start a spin. OnStartBtnClickWait
    /// clears it when the roulette reports a rotation start, which stops the idle hints.
    /// </summary>
    private bool waitclickStartBtn = true;

    /// <summary>
    /// Timestamp for advanced-state timers. OnAdvTutorialState sets it on every event, and
    /// repeating hints refresh it each time they fire.
    /// </summary>
    private float advLastTime = 0f;
    /// <summary>
    /// Timestamp for main-phase timers. It starts at 0, so a timed main state entered without
    /// resetting it fires as soon as Time.fixedTime passes its timeout.
    /// </summary>
    private float lastTime;

    /// <summary>
    /// Set by the ClickHandler button's listener and consumed by the ShowOfferMemberMessage branch
    /// of RootControlUpdate.
    /// </summary>
    private bool isClickHandled = false;

    /// <summary>
    /// Last main tutorial state handled. OnChangeState returns early when the manager reports the
    /// same state again, so each state's setup runs once per change.
    /// </summary>
    private TutorialState stateInForm = TutorialState.None;
    private AdvancedTutorialStates curAdvState = AdvancedTutorialStates.None;

    /// <summary>
    /// Set by the *CantBuySave states. CheckWaitingEffect restores the roulette's waiting effect
    /// once, when the view allows it, then clears the flag.
    /// </summary>
    private bool waithingSectorEnable = false;

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.TutorialForm; }
    }

    public override string PrefabName
    {
        get { return "TutorialForm"; }
    }

    /// <summary>
    /// Only stores its collaborators. Controls and event subscriptions are set up later, in Init
    /// through InitControls.
    /// </summary>
    public TutorialForm(FormManager formManager, LocalizationManager localizationManager, TutorialManager tutorialManager, AppConfig config, FxManager fxManager) : base(formManager, localizationManager)
    {
        lastTime = 0f;
        this.localizationManager = localizationManager;
        this.tutorialManager = tutorialManager;
        this.fxManager = fxManager;
    }

    /// <summary>
    /// If the base class found no root, no controls are looked up and no tutorial events are
    /// subscribed, so the form stays inert.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null) return;
        InitControls();
    }

    /// <summary>
    /// Looks up child controls by name and caches their components, wires the buttons, creates the
    /// hand, hides the intro elements and subscribes to tutorial and update events. The
    /// subscriptions at the end use fadeTopText, fadeDragonsImage and fadeButtonText without
    /// checks. SetDefaults uses frameHand, topText, buttonText, dragonsImage and yourIslandImage.
    /// The prefab is therefore expected to contain TopText, BottomText, DragonsImage, YourIsland
    /// and HandHolder.
    /// </summary>
    public void InitControls()
    {
        GuiControl notifyBlock = RootControl.Find("NotyfyBlock");
        if (notifyBlock != null)
        {
            fadeHighlight = notifyBlock.GetComponent<FadeSpriteEffect>();
            // The message panel starts inactive. Each state that shows it activates it, resets the
            // fade and starts from alpha 0.
            fadeHighlight.gameObject.SetActive(false);
            rectHightlight = notifyBlock.RectTransform;
            GuiControl descriptionText = notifyBlock.Find("notifyText");
            if (descriptionText != null)
            {
                textHighlight = descriptionText.GetComponent<TextMeshProUGUI>();
            }
        }
        GuiControl dragonsImg = RootControl.Find("DragonsImage");
        if (dragonsImg != null)
        {
            dragonsImage = dragonsImg.GetComponent<Image>();
            fadeDragonsImage = dragonsImg.GetComponent<FadeSpriteEffect>();
            scaleDragonsImage = dragonsImg.GetComponent<ScaleControlEffect>();
        }
        GuiControl yourIslandImg = RootControl.Find("YourIsland");
        if (yourIslandImg != null)
        {
            yourIslandImage = yourIslandImg.GetComponent<Image>();
            fadeYourIsland = yourIslandImg.GetComponent<FadeSpriteEffect>();
        }
        GuiControl topTextObj = RootControl.Find("TopText");
        if (topTextObj != null)
        {
            topText = topTextObj.GetComponent<TextMeshProUGUI>();
            fadeTopText = topTextObj.GetComponent<FadeSpriteEffect>();
            moveTopText = topTextObj.GetComponent<MoveControlEffect>();
        }
        GuiControl buttonTextObj = RootControl.Find("BottomText");
        if (buttonTextObj != null)
        {
            buttonText = buttonTextObj.GetComponent<TextMeshProUGUI>();
            fadeButtonText = buttonTextObj.GetComponent<FadeSpriteEffect>();
            moveButtonText = buttonTextObj.GetComponent<MoveControlEffect>();
        }
        GuiControl bntCtrl = RootControl.Find("BtnCtrl");
        if (bntCtrl != null)
        {
            moveCtrlFx = bntCtrl.GetComponent<MoveControlEffect>();
            // Movement end of the control block feeds the shared fade/move finish handler, which
            // decides from stateInForm whether to advance.
            moveCtrlFx.OnMoveFinish += OnFinisEventAndIncState;
            fadeCtrlFx = bntCtrl.GetComponent<FadeSpriteEffect>();
        }
        GuiControl startBtnObj = RootControl.Find("StartBtn");
        if (startBtnObj != null)
        {
            startBtn = startBtnObj.GetComponent<UnityEngine.UI.Button>();
            // StartButtonClick ignores clicks outside WaitToClick and removes all of this button's
            // listeners after its first accepted click.
            startBtn.onClick.AddListener(StartButtonClick);
            startBtnController = startBtnObj.GetComponent<RedButtonOnDownController>();
            if (startBtnController != null)
            {
                // WaitToMove later calls SetParams(false) on this same controller and clears its
                // InTutorialLock.
                startBtnController.SetParams(true);
            }
        }
        clickHandler = RootControl.FindComponent<UnityEngine.UI.Button>("ClickHandler");
        if(clickHandler != null)
        {
            // Invisible click catcher: a click records isClickHandled and hides the catcher again.
            // RootControlUpdate shows it during ShowOfferMemberMessage and reads the flag there.
            clickHandler.onClick.AddListener(()=> 
            {
                isClickHandled = true;
                clickHandler.gameObject.SetActive(false);
            });
            clickHandler.gameObject.SetActive(false);
        }
        // Both forms are fetched once. The 'as' casts give null if the manager returns another
        // type, which is why some uses below test rouletteFrm for null.
        rouletteFrm = formManager.Get(FormType.RouletteForm) as RouletteForm;
        settingsFrm = formManager.Get(FormType.SettingsForm) as SettingsForm;

        // AddFrames must run before SetDefaults, because SetDefaults disables frameHand.
        AddFrames();
        SetDefaults();

        // These subscriptions and the fade finish ones are removed in Dispose, and tutorialManager
        // must still be set at that point.
        tutorialManager.OnChangeState += OnChangeState;
        tutorialManager.OnAdvancedEventState += OnAdvTutorialState;
        tutorialManager.OnResetAdvencedEventState += OnResetAdvTutorial;
        fadeTopText.OnFadeFinish += OnFinisEventAndIncState;
        fadeDragonsImage.OnFadeFinish += OnFinisEventAndIncState;
        fadeButtonText.OnFadeFinish += OnFinisEventAndIncState;

        RootGuiControl.OnUpdate += RootControlUpdate;
    }

    /// <summary>
    /// Per-frame driver with two independent switches, one on the main state and one on the
    /// advanced state, followed by CheckWaitingEffect. Each timed case compares elapsed
    /// Time.fixedTime with its timestamp. Repeating hints reset the timestamp when they fire. Cases
    /// that step forward leave it alone, and the next state's setup resets it where it needs a
    /// timer.
    /// </summary>
    private void RootControlUpdate(object sender, System.EventArgs e)
    {
        switch (stateInForm)
        {
            case TutorialState.WaitToClick:
                // Every 2 s: a wave at a fixed world point on the start button area and a pulse of
                // the hand. Because lastTime is 0 until some state sets it, the first pulse comes
                // as soon as the game clock passes 2 s.
                if (Time.fixedTime - lastTime > TIMEOUT_2_SEC)
                {
                    FxBehaviour beh = formManager.CreateEffect("tutorial_wave", new Vector3(1.35f, -0.3f, 0f));
                    beh.Play();
                    frameHand.PlayHandScale();
                    lastTime = Time.fixedTime;
                }
                break;
            case TutorialState.SecondChanceToRotate:
                // Example: OnChangeState enters this state at fixedTime 30. With no spin started,
                // at just past 40 the hand fades in at (670, -1680), pulses and prepareToSignal
                // turns on. Waves then repeat at about 42, 44 and so on. Once a spin starts,
                // waitclickStartBtn is false and nothing fires.
                if (waitclickStartBtn)
                {
                    if (prepareToSignal)
                    {
                        if (Time.fixedTime - lastTime > TIMEOUT_2_SEC)
                        {
                            FxBehaviour beh = formManager.CreateEffect("tutorial_wave", new Vector3(1.35f, -0.3f, 0f));
                            beh.Play();
                            frameHand.PlayHandScale();
                            lastTime = Time.fixedTime;
                        }
                    }
                    else if (Time.fixedTime - lastTime > TIMEOUT_10_SEC)
                    {
                        frameHand.FadeShow();
                        prepareToSignal = true;
                        frameHand.SetPosition(new Vector3(670f, -1680f, 0f));
                        frameHand.PlayHandScale();
                        lastTime = Time.fixedTime;
                        FxBehaviour beh = formManager.CreateEffect("tutorial_wave", new Vector3(1.35f, -0.3f, 0f));
                        beh.Play();
                    }
                }
                break;
            case TutorialState.WaitSecondForAPrize:

                // Gives GetRouletteReward, called on entry, 1.5 s before the phase moves on.
                if (Time.fixedTime - lastTime > TIMEOUT_1_5_SEC)
                {
                    IncrimentPhase();
                }
                break;
            case TutorialState.HandOnWaitClick:
                // Repeats the wave and pulse every 2 s. The activeSelf check shows the
                // "tutorial_push_the_button" panel once, on the first tick, instead of restarting
                // its fade each time.
                if (Time.fixedTime - lastTime > TIMEOUT_2_SEC)
                {
                    FxBehaviour beh = formManager.CreateEffect("tutorial_wave", new Vector3(0.07f, -0.65f, 0f));
                    beh.Play();
                    frameHand.PlayHandScale();
                    lastTime = Time.fixedTime;
                    if (!fadeHighlight.gameObject.activeSelf)
                    {
                        fadeHighlight.gameObject.SetActive(true);
                        fadeHighlight.Reset();
                        fadeHighlight.SetAlpha(0f);
                        fadeHighlight.AlphaShow(true, 1f);
                        textHighlight.text = localizationManager.Translate("tutorial_push_the_button");
                        fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                    }
                }
                break;
            case TutorialState.ShowLineToChangePage:
                // Every 2 s creates a fresh swipe line and drags the hand from x 1200 to x 0 in
                // 0.5 s with a slide sound. The "swipe_to_left" panel is shown once. The tick
                // after entry fires at once, since OnChangeState set lastTime when it entered this
                // state.
                if (Time.fixedTime - lastTime > TIMEOUT_2_SEC)
                {
                    tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                    tutorialBeh.Play(new Vector3(0f, 1f, 1f), new Vector3(2.5f, 1f, 1f), TIMEOUT_HALF_SEC);
                    lastTime = Time.fixedTime;
                    frameHand.SetPosition(new Vector3(1200f, -1250f, 0f));
                    frameHand.MoveTo(new Vector3(0f, -1250f, 0f), TIMEOUT_HALF_SEC);
                    formManager.PlaySound("tutorial_slide");
                    frameHand.Enable();
                    if (!fadeHighlight.gameObject.activeSelf)
                    {
                        fadeHighlight.gameObject.SetActive(true);
                        fadeHighlight.Reset();
                        fadeHighlight.SetAlpha(0f);
                        fadeHighlight.AlphaShow(true, 1f);
                        textHighlight.text = localizationManager.Translate("swipe_to_left");
                        fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                    }
                    
                }
                break;
            case TutorialState.StateShopIsland:
                // After 2 s fades out the island image and both texts and advances. lastTime is
                // not reset, so the next timed state relies on its own entry setup.
                if (Time.fixedTime - lastTime > TIMEOUT_2_SEC)
                {
                    fadeYourIsland.AlphaShow(false, 1f);
                    fadeButtonText.AlphaShow(false, 1f);
                    fadeTopText.AlphaShow(false, 1f);
                    IncrimentPhase();
                }
                break;
            case TutorialState.OpenShopState:
                // Keeps pulsing the hand over the shop button every 2 s until the shop head click
                // advances the phase.
                if (Time.fixedTime - lastTime > TIMEOUT_2_SEC)
                {
                    FxBehaviour beh = formManager.CreateEffect("tutorial_wave", new Vector3(-0.35f, -1.4f, 0f));
                    beh.Play();
                    frameHand.PlayHandScale();
                    lastTime = Time.fixedTime;
                }
                break;
            case TutorialState.HideShop:
                if (Time.fixedTime - lastTime > TIMEOUT_4_SEC)
                {
                    IncrimentPhase();
                }
                break;
            case TutorialState.WaitTimeForChangeName:
                // Only waits 2.5 s when NeedShowShop is true. Otherwise it advances on the first
                // frame in this state.
                if (NeedShowShop)
                {
                    if (Time.fixedTime - lastTime > TIMEOUT_2_5_SEC)
                    {
                        IncrimentPhase();
                    }
                }
                else
                {
                    IncrimentPhase();
                }
                break;
            // Delay depends on NeedShowShop: true gives 2.5 s, false gives 0.5 s. Example:
            // SelectArms entered at 12.0 with NeedShowShop false advances on the first frame after
            // 12.5.
            case TutorialState.PrepareToFormNameRestore:
            case TutorialState.ShowAvatarAboveIsland:
            case TutorialState.SelectArms:
            case TutorialState.RestoreColor:
            case TutorialState.SelectColor:
                if (Time.fixedTime - lastTime > (NeedShowShop ? TIMEOUT_2_5_SEC : TIMEOUT_HALF_SEC))
                {
                    IncrimentPhase();
                }
                break;
            // Same NeedShowShop rule as the group above: 2.5 s when true, 0.5 s when false.
            case TutorialState.HideRoulette:
            case TutorialState.CongratulationState:
            case TutorialState.ShowItemsInShop:
                if (Time.fixedTime - lastTime > (NeedShowShop ? TIMEOUT_2_5_SEC : TIMEOUT_HALF_SEC))
                {
                    IncrimentPhase();
                }
                break;
            case TutorialState.GerbShowedInIsland:
                if (Time.fixedTime - lastTime > TIMEOUT_3_SEC)
                {
                    IncrimentPhase();
                }
                break;
            case TutorialState.SetHandOnItem:
                // Pulses the hand every 2 s at the shop item it moved to on entry, until the buy
                // callback advances the phase.
                if (Time.fixedTime - lastTime > TIMEOUT_2_SEC)
                {
                    formManager.CreateEffect("tutorial_wave", new Vector3(0.82f, -1.5f, 0f));
                    frameHand.PlayHandScale();
                    lastTime = Time.fixedTime;
                }
                break;
        }

        // The advanced flow runs alongside the main one, so one frame can act on both states.
        switch (curAdvState)
        {
            case AdvancedTutorialStates.ClickOnRotateButton:
                // Every 3 s. The first tick starts the hand at (800, -2100) and moves it to (670,
                // -1680) in 0.3 s (0.5 × 0.6). A one-shot handler adds the wave when that move
                // ends. Later ticks set the start point and then overwrite it with the target, so
                // the hand appears on the button at once, together with a wave.
                if (Time.fixedTime - advLastTime > TIMEOUT_3_SEC)
                {
                    frameHand.SetPosition(new Vector3(800f, -2100f, 0f));
                    if (isFrameHandMoved)
                    {
                        frameHand.SetPosition(new Vector3(670f, -1680f, 0f));
                        formManager.CreateEffect("tutorial_wave", new Vector3(1.35f, -0.3f, 0f));
                    }
                    else
                    {
                        frameHand.Enable();
                        frameHand.MoveTo(new Vector3(670f, -1680f, 0f), TIMEOUT_HALF_SEC * 0.6f);
                        frameHand.onMoveFinish += OnRotateButtonMoveFinish;
                        isFrameHandMoved = true;
                    }
                    
                    frameHand.PlayHandScale();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.RevengeStart:
                // Ends the revenge hint on its own after 10 s with no other state change.
                if (Time.fixedTime - advLastTime > TIMEOUT_10_SEC)
                {
                    ResetAdvTutorial();
                }
                break;
            case AdvancedTutorialStates.EggFirstMessage:
                // Two-stage egg message: after 2 s the panel fades out in 0.5 s and
                // EggHideFirstMessage is requested. That state waits 1.5 s and then requests
                // EggSecondMessage, whose handler fades the panel back in with new text.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    fadeHighlight.Reset();
                    fadeHighlight.SetAlpha(1f);
                    fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                    advLastTime = Time.fixedTime;
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.EggHideFirstMessage);
                }
                break;
            case AdvancedTutorialStates.EggHideFirstMessage:
                if (Time.fixedTime - advLastTime > TIMEOUT_1_5_SEC)
                {
                    advLastTime = Time.fixedTime;
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.EggSecondMessage);
                }
                break;
            // The handler locks the roulette when these messages appear. Here the lock is released
            // once at least 1 s has passed. Checking InTutorialLock first keeps the write to a
            // single frame.
            case AdvancedTutorialStates.ShieldGold:
            case AdvancedTutorialStates.ShieldSpins:
            case AdvancedTutorialStates.ShieldAttack:
            case AdvancedTutorialStates.NotEnoughMoney:
            case AdvancedTutorialStates.EggSecondMessage:
            case AdvancedTutorialStates.DamAttackShowMes:
            case AdvancedTutorialStates.DamSpinShowMes:
            case AdvancedTutorialStates.DamGoldShowMes:
            case AdvancedTutorialStates.DestAttackShowMes:
            case AdvancedTutorialStates.DestSpinShowMes:
            case AdvancedTutorialStates.DestGoldShowMes:
            case AdvancedTutorialStates.NoAttackBuildShowMes:
            case AdvancedTutorialStates.NoSpinBuildShowMes:
            case AdvancedTutorialStates.NoGoldBuildShowMes:
            case AdvancedTutorialStates.EvilDragonEatShieldMes:
            case AdvancedTutorialStates.EvilDragonEatSpinsMes:
            case AdvancedTutorialStates.ShowTournamentNotReadyMessage:
                if (rouletteFrm.InTutorialLock && Time.fixedTime - advLastTime > TIMEOUT_1_SEC)
                {
                    rouletteFrm.InTutorialLock = false;
                }
                break;
            // The click catcher is shown on the first tick, one second after the message appears. A
            // click recorded before a later tick goes straight to HideOfferTutorial.
            case AdvancedTutorialStates.ShowOfferMemberMessage:
                if (Time.fixedTime - advLastTime > TIMEOUT_1_SEC)
                {
                    advLastTime = Time.fixedTime;
                    rouletteFrm.InTutorialLock = false;
                    if (isClickHandled)
                    {
                        isClickHandled = false;
                        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.HideOfferTutorial);
                    }
                    else if (clickHandler != null && !clickHandler.gameObject.activeSelf && !isClickHandled)
                    {
                        clickHandler.gameObject.SetActive(true);
                    }
                }
                break;
            // These messages hide themselves after 3 s through HideAttackSpinGoldMessage, which
            // fades the panel and requests MessageHide.
            case AdvancedTutorialStates.PromocodePrize:
            case AdvancedTutorialStates.PromocodeFail:
            case AdvancedTutorialStates.NewIslandSpins:
            case AdvancedTutorialStates.RevengeError:
                if (Time.fixedTime - advLastTime > TIMEOUT_3_SEC)
                {
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.HideAttackSpinGoldMessage);
                }
                break;
            case AdvancedTutorialStates.HideFirstEggTutorialMessage:
            case AdvancedTutorialStates.InfoAttackHide:
                // No timer: on the first frame in either state the panel starts a 0.5 s fade-out
                // and MessageHide is requested, which finishes the cleanup one second later.
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                advLastTime = Time.fixedTime;
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.MessageHide);
                break;
            case AdvancedTutorialStates.MessageHide:
            case AdvancedTutorialStates.ThirdEggReset:
            case AdvancedTutorialStates.IslandSwitchChangeIslandToSec:
            case AdvancedTutorialStates.DragonEatingHide:
            case AdvancedTutorialStates.HideOfferTutorial:
                // After 1 s puts the panel back to its default place (0, -600) and size 1000 × 220
                // for the next message, then runs the full ResetAdvTutorial cleanup.
                if (Time.fixedTime - advLastTime > TIMEOUT_1_SEC)
                {
                    fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, -600f, 0f);
                    rectHightlight.sizeDelta = new Vector2(1000f, 220f);
                    ResetAdvTutorial();
                    if (curAdvState == AdvancedTutorialStates.HideOfferTutorial)
                    {
                        formManager.HideTutorialForm(false);
                    }
                }
                break;
            case AdvancedTutorialStates.AttackCantLineHand:
            case AdvancedTutorialStates.GoldCantLineHand:
            case AdvancedTutorialStates.SpinCantLineHand:
            case AdvancedTutorialStates.BuildTutLineHand:
                // Runs every frame: while the camera is not on the last island it requests a move
                // there, so the swipe hint is shown over that island. The swipe line and hand then
                // replay every 2 s.
                if (IslandCollection.Instance.CurrentIslandId != IslandCollection.Instance.LastIslandId)
                {
                    formManager.moveToIsland(IslandCollection.Instance.LastIslandId, true);
                }
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                    tutorialBeh.Play(new Vector3(0f, 1f, 1f), new Vector3(2.5f, 1f, 1f), TIMEOUT_HALF_SEC);
                    advLastTime = Time.fixedTime;
                    frameHand.SetPosition(new Vector3(1200f, -1250f, 0f));
                    frameHand.MoveTo(new Vector3(0f, -1250f, 0f), TIMEOUT_HALF_SEC);
                    formManager.PlaySound("tutorial_slide");
                    frameHand.Enable();
                }
                break;
            case AdvancedTutorialStates.DailyBonusHandExit:
                // Same hand swipe as the line-hand states, but the line is drawn in the daily
                // bonus area's world coordinates.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                    tutorialBeh.Play(new Vector3(4f, 10.5f, -7f), new Vector3(6f, 10.5f, -7f), TIMEOUT_HALF_SEC);
                    advLastTime = Time.fixedTime;
                    frameHand.SetPosition(new Vector3(1200f, -1250f, 0f));
                    frameHand.MoveTo(new Vector3(0f, -1250f, 0f), TIMEOUT_HALF_SEC);
                    formManager.PlaySound("tutorial_slide");
                    frameHand.Enable();
                }
                break;
            case AdvancedTutorialStates.DayliBonusShowHand:
                // The button position is read from SceneSelectorForm on every tick, so the wave
                // follows the button if it moves.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    SceneSelectorForm schf = formManager.Get(FormType.SceneSelectorForm) as SceneSelectorForm;
                    frameHand.PlayHandScale();
                    beh = formManager.CreateEffect("tutorial_wave", schf.GetDailyBonusBtnWorldCoords());
                    beh.Play();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.DayliBonusCallToClick:
                // This case and the next three repeat a wave and hand pulse every 2 s at fixed
                // world points for each daily bonus step. The hand's position for each step is set
                // once in OnAdvTutorialState.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    frameHand.PlayHandScale();
                    beh = formManager.CreateEffect("tutorial_wave", new Vector3(4.1f, 9.55f, -7f));
                    beh.Play();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.DailySecondClick:
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    frameHand.PlayHandScale();
                    beh = formManager.CreateEffect("tutorial_wave", new Vector3(6f, 9.55f, -7f));
                    beh.Play();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.DailySecondGet:
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    frameHand.PlayHandScale();
                    beh = formManager.CreateEffect("tutorial_wave", new Vector3(4.15f, 12.85f, -7f));
                    beh.Play();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.DailyBonusClickBoxEffect:
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    frameHand.PlayHandScale();
                    beh = formManager.CreateEffect("tutorial_wave", new Vector3(5f, 11.3f, -7f));
                    beh.Play();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.AfterFirstTutShowMessage:
                // Left-to-right swipe: the line runs from x 1.5 to -1.1 and the hand from x -100
                // to 1100. The handler plays the first one on entry, and this repeats it every 2
                // s.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    advLastTime = Time.fixedTime;
                    tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                    tutorialBeh.Play(new Vector3(1.5f, 1f, 1f), new Vector3(-1.1f, 1f, 1f), TIMEOUT_HALF_SEC);
                    frameHand.SetPosition(new Vector3(-100f, -850f, 0f));
                    frameHand.MoveTo(new Vector3(1100f, -850f, 0f), TIMEOUT_HALF_SEC);
                    formManager.PlaySound("tutorial_slide");
                    frameHand.Enable();
                }
                break;
            case AdvancedTutorialStates.IslandSwitchLineHandUpDown:
                // Downward swipe hint, with the line from y 1.7 to -0.3 and the hand from y -200
                // to -1400, repeated every 2 s after the handler's first one.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                    tutorialBeh.Play(new Vector3(-0.6f, 1.7f, 1f), new Vector3(-0.6f, -0.3f, 1f), TIMEOUT_HALF_SEC);
                    advLastTime = Time.fixedTime;
                    frameHand.SetPosition(new Vector3(900f, -200f, 0f));
                    frameHand.MoveTo(new Vector3(900f, -1400f, 0f), TIMEOUT_HALF_SEC);
                    formManager.PlaySound("tutorial_slide");
                    frameHand.Enable();
                }
                break;
            case AdvancedTutorialStates.IslandSwitchPreparing:
            case AdvancedTutorialStates.DailyBonusClickBoxShow:
            case AdvancedTutorialStates.DailySecondWait:
            case AdvancedTutorialStates.DailySecondCloseWait:
                // Plain 2 s waits that step to the next enum value through IncrimentAdvState, so
                // the enum's declaration order sets the sequence.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.DayliBonusWaitDrive:
                // Waits 2.5 s and then requests DayliBonusCallToClick, whose handler moves the
                // hand and unlocks the roulette.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_5_SEC)
                {
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DayliBonusCallToClick);
                }
                break;
            case AdvancedTutorialStates.IslandSwitchLineHandDownUp:
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                    tutorialBeh.Play(new Vector3(-0.6f, -1f, 1f), new Vector3(-0.6f, 1.5f, 1f), TIMEOUT_HALF_SEC);
                    advLastTime = Time.fixedTime;
                    frameHand.SetPosition(new Vector3(900f, -1600f, 0f));
                    frameHand.MoveTo(new Vector3(900f, -500f, 0f), TIMEOUT_HALF_SEC);
                    formManager.PlaySound("tutorial_slide");
                    frameHand.Enable();
                }
                break;
            case AdvancedTutorialStates.IslandSwitchChangeIslandToFirst:
                // After 2.5 s starts the reverse swipe hint, passing the extra true argument to
                // CallTutorialAdvancedEventState.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_5_SEC)
                {
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.IslandSwitchLineHandUpDown, true);
                }
                break;
            case AdvancedTutorialStates.AttackCantWaitingChangeDisplay:
            case AdvancedTutorialStates.GoldCantWaitingChangeDisplay:
            case AdvancedTutorialStates.SpinCantWaitingChangeDisplay:
            case AdvancedTutorialStates.BuildTutWaitingChangeDisplay:
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.BuildTutorialPrepair:
            case AdvancedTutorialStates.InfoAttackWait:
                if (Time.fixedTime - advLastTime > TIMEOUT_1_SEC)
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.AttackCantShowClickEffect:
            case AdvancedTutorialStates.GoldCantShowClickEffect:
            case AdvancedTutorialStates.SpinCantShowClickEffect:
            case AdvancedTutorialStates.BuildTutShowClickEffect:
                if (Time.fixedTime - advLastTime > TIMEOUT_HALF_SEC)
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.ThirdEggHandMove:
            case AdvancedTutorialStates.ThirdEggHideMsg:
            case AdvancedTutorialStates.ThirdEggHideSecond:
            case AdvancedTutorialStates.AttackCantShowHandShop:
            case AdvancedTutorialStates.GoldCantShowHandShop:
            case AdvancedTutorialStates.SpinCantShowHandShop:
            case AdvancedTutorialStates.BuildTutShowHandShop:
                // Besides advancing after 0.5 s, also refreshes the main timer lastTime.
                if (Time.fixedTime - advLastTime > TIMEOUT_HALF_SEC)
                {
                    lastTime = Time.fixedTime;
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.AttackCantShowHandShopEffect:
            case AdvancedTutorialStates.GoldCantShowHandShopEffect:
            case AdvancedTutorialStates.SpinCantShowHandShopEffect:
            case AdvancedTutorialStates.BuildTutShowHandShopEffect:
                // Repeats the wave over the shop button every 2 s until the head click callback,
                // attached on entry, advances the state.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    FxBehaviour bev = formManager.CreateEffect("tutorial_wave", new Vector3(-0.35f, -1.4f, 0f));
                    bev.Play();
                    frameHand.PlayHandScale();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.AttackCantMoveToAttackItem:
                // The attack, gold and spin variants differ only in the world point of the wave,
                // which matches the item the hand moved to on entry.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    FxBehaviour bev = formManager.CreateEffect("tutorial_wave", new Vector3(0.82f, -1.4f, 0f));
                    bev.Play();
                    frameHand.PlayHandScale();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.GoldCantMoveToAttackItem:
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    FxBehaviour bev = formManager.CreateEffect("tutorial_wave", new Vector3(0.85f, -0.25f, 0f));
                    bev.Play();
                    frameHand.PlayHandScale();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.SpinCantMoveToAttackItem:
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    FxBehaviour bev = formManager.CreateEffect("tutorial_wave", new Vector3(0.85f, -0.85f, 0f));
                    bev.Play();
                    frameHand.PlayHandScale();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.AttackCantTryBuy:
            case AdvancedTutorialStates.GoldCantTryBuy:
            case AdvancedTutorialStates.SpinCantTryBuy:
                // The "now you can" message stays 5 s before the next enum value is requested.
                if (Time.fixedTime - advLastTime > TIMEOUT_5_SEC)
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.ThirdEggHandEffect:
                // Every 2.5 s pulses the wave on the dragon button, read from SceneSelectorForm,
                // and replays its breath animation.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_5_SEC)
                {
                    SceneSelectorForm schf = formManager.Get(FormType.SceneSelectorForm) as SceneSelectorForm;
                    FxBehaviour bev = formManager.CreateEffect("tutorial_wave", schf.GetDragonBtnWorldCoords());
                    bev.Play();
                    frameHand.PlayHandScale();
                    advLastTime = Time.fixedTime;
                    schf.PlayDragonBreathAnimation();
                }
                break;
            case AdvancedTutorialStates.PvpEventWaitingToShow:
            case AdvancedTutorialStates.DayliBonusWaitMessage:
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.PvpEventHideMessage:
                // After 2 s restores the default panel placement and requests MessageHide. That
                // state's timer then performs the reset.
                if (Time.fixedTime - advLastTime > TIMEOUT_2_SEC)
                {
                    fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, -600f, 0f);
                    rectHightlight.sizeDelta = new Vector2(1000f, 220f);
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.MessageHide);
                }
                break;
            case AdvancedTutorialStates.PveEventShowMessageIsland:
            case AdvancedTutorialStates.PveEventShowMessageAttack:
            case AdvancedTutorialStates.PveEventShowMessageDef:
            case AdvancedTutorialStates.PveEventShowMsgFinish:
                // Each PvE message holds for 3 s before stepping to the next enum value.
                if (Time.fixedTime - advLastTime > TIMEOUT_3_SEC)
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.AfterFirstTutWaitSeconds:
                // No wait at all: the handler for this state does nothing, and the first update
                // frame moves to the next enum value.
                IncrimentAdvState();
                break;
            case AdvancedTutorialStates.PveEventEndWaitingMsgIslandToBlack:
            case AdvancedTutorialStates.PveEventEndWaitingMsgAttackBlockToBlack:
            case AdvancedTutorialStates.PveEventShowMsgToInviteFriendsOne:
            case AdvancedTutorialStates.PveEventLastWaitingMsgDefBlockToBlack:
                if (Time.fixedTime - advLastTime > TIMEOUT_1_SEC)
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.PveEventBlackBackStart:
                if (Time.fixedTime - advLastTime > TIMEOUT_1_5_SEC)
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.PveEventShowHandOnBtn:
                // Repeats a wave every 1.5 s at the button the hand moved to on entry.
                if (Time.fixedTime - advLastTime > TIMEOUT_1_5_SEC)
                {
                    FxBehaviour bev = formManager.CreateEffect("tutorial_wave", new Vector3(2.43f, -0.25f, 0f));
                    bev.Play();
                    frameHand.PlayHandScale();
                    advLastTime = Time.fixedTime;
                }
                break;
            case AdvancedTutorialStates.PveEventShowHandBtnFriendOne:
                if (Time.fixedTime - advLastTime > TIMEOUT_1_5_SEC)
                {
                    FxBehaviour bev = formManager.CreateEffect("tutorial_wave", new Vector3(1.87f, -0.25f, 0f));
                    bev.Play();
                    frameHand.PlayHandScale();
                    advLastTime = Time.fixedTime;
                }
                break;
        }

        // Runs on every frame regardless of either state.
        CheckWaitingEffect();
    }

    /// <summary>
    /// Entry point for advanced states. The state is taken from TutorialAdvEventArgs, and for any
    /// other args the previous curAdvState is kept and its setup runs again. The first switch does
    /// visuals, timers and callbacks. The second sets the localized panel text, so a state listed
    /// in both gets its layout first and then its text. The forms are fetched on each call but used
    /// only by the cases that need them.
    /// </summary>
    public void OnAdvTutorialState(object obj, System.EventArgs args)
    {
        ShopForm sch = formManager.Get(FormType.ShopForm) as ShopForm;
        SceneSelectorForm schf = formManager.Get(FormType.SceneSelectorForm) as SceneSelectorForm;
        MapForm mf = formManager.Get(FormType.MapForm) as MapForm;
        TutorialAdvEventArgs arg = args as TutorialAdvEventArgs;
        if (arg != null)
        {
            curAdvState = arg.AdvEventState;
        }
        // Every advanced event restarts the advanced timer, so the timed cases in
        // RootControlUpdate count from here.
        advLastTime = Time.fixedTime;
        switch (curAdvState)
        {
            case AdvancedTutorialStates.InfoAttackSelect:
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                break;
            case AdvancedTutorialStates.DayliBonusWaitMessage:
                // Fades the hand out and parks it far outside the view at (-3000, -3000).
                frameHand.FadeHide();
                frameHand.SetPosition(new Vector3(-3000f, -3000f, 0f));
                break;
            case AdvancedTutorialStates.AfterFirstTutWaitSeconds:
                break;
            case AdvancedTutorialStates.AfterFirstTutShowMessage:
                advLastTime = Time.fixedTime;
                tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                tutorialBeh.Play(new Vector3(1.5f, 1f, 1f), new Vector3(-1.1f, 1f, 1f), TIMEOUT_HALF_SEC);
                frameHand.SetPosition(new Vector3(-100f, -850f, 0f));
                frameHand.MoveTo(new Vector3(1100f, -850f, 0f), TIMEOUT_HALF_SEC);
                formManager.PlaySound("tutorial_slide");
                frameHand.Enable();
                break;
            case AdvancedTutorialStates.AfterFirstTutFinish:
                // Moves straight on to the rotate-button hint and disables the hand.
                // ClickOnRotateButton then shows the hand again on its first 3 s tick.
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ClickOnRotateButton);
                frameHand.Disable();
                break;
            case AdvancedTutorialStates.GiftEventCancel:
                ResetAdvTutorial();
                break;
            case AdvancedTutorialStates.FirstSuperIslandEnterToShop:
                // Completes the current island against the last one and hides the scene selector
                // and the shop, including the shop avatar.
                formManager.IslandComplete(IslandCollection.Instance.CurrentIslandId, IslandCollection.Instance.LastIslandId);
                schf.Hide();
                sch.VisibleAvatar = false;
                sch.Hide();
                break;
            case AdvancedTutorialStates.FirstSuperIslandCloseEvent:
                schf.Show();
                // Reverses the entry step: shows the selector again, makes the last island
                // current, restores the avatar and resets the advanced tutorial.
                IslandCollection.Instance.CurrentIslandId = IslandCollection.Instance.LastIslandId;
                sch.VisibleAvatar = true;
                ResetAdvTutorial();
                break;
            case AdvancedTutorialStates.PveEventBlackBackStart:
                // Swipes on the map are ignored until PveEventEnd turns them back on.
                mf.SetIgnoreSwipe(true);
                break;
            case AdvancedTutorialStates.PveEventShowIsland:
                // The two highlight steps below set the map highlights and step on at once to
                // their message states.
                mf.SetHighlightState(true, true, false, false);
                IncrimentAdvState();
                break;
            case AdvancedTutorialStates.PveEventShowAttackBlock:
                mf.SetHighlightState(true, false, true, false);
                IncrimentAdvState();
                break;
            case AdvancedTutorialStates.PveEventShowDefBlock:
                mf.SetHighlightState(true, false, false, true);
                // A dragon position of 0 or more jumps to the invite-friends message. A negative
                // result continues with the next enum value, which is the defence message path.
                int dragonPosition = DragonsManager.Instance.GetDragonPositionByIslandId(IslandCollection.Instance.GetCurrentIslandIndex());
                if (dragonPosition >= 0)
                {
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PveEventShowMsgToInviteFriendsOne);
                }
                else
                {
                    IncrimentAdvState();
                }
                break;
            case AdvancedTutorialStates.PveEventShowMessageIsland:
            case AdvancedTutorialStates.PveEventShowMessageAttack:
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                // The attack message is raised to y 120. The island message keeps wherever the
                // panel already is.
                if (curAdvState == AdvancedTutorialStates.PveEventShowMessageAttack)
                {
                    fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 120f, 0f);
                }
                break;
            case AdvancedTutorialStates.PveEventShowMessageDef:
            case AdvancedTutorialStates.PveEventShowMsgToInviteFriendsOne:
            case AdvancedTutorialStates.PveEventShowMsgFinish:
                // The finish message sits at y 100, the other two at y -370. All three use a
                // taller 1000 × 300 box.
                fadeHighlight.gameObject.transform.localPosition = (curAdvState == AdvancedTutorialStates.PveEventShowMsgFinish) ? new Vector3(0f, 100f, 0f) : new Vector3(0f, -370f, 0f);
                rectHightlight.sizeDelta = new Vector2(1000f, 300f);
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                break;
            case AdvancedTutorialStates.PveEventEndWaitingMsgIslandToBlack:
            case AdvancedTutorialStates.PveEventEndWaitingMsgAttackBlockToBlack:
            case AdvancedTutorialStates.PveEventLastWaitingMsgDefBlockToBlack:
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                break;
            case AdvancedTutorialStates.PveEventShowHandOnBtn:
                // The hand moves from the start point to the button at (250, -1645) in 0.5 s. The
                // update loop then repeats a wave there every 1.5 s.
                frameHand.SetPosition(new Vector3(800f, -2100f, 0f));
                frameHand.Enable();
                frameHand.MoveTo(new Vector3(250f, -1645f, 0f), TIMEOUT_HALF_SEC);
                break;
            case AdvancedTutorialStates.PveEventHideMsgAndHandByDrag:
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                // Sends both a flow event and a step event for the drag-to-defend step.
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", "MyDragontoDefence");
                MonoSingleton<AnalyticsManager>.instance.SendEventD2D("FTUE", new Hashtable
                    {
                        { TutorialStepEnum.Dragon, "MyDragontoDefence" }
                    });
                break;
            case AdvancedTutorialStates.PveEventHideMsgAndHandByFriend:
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                break;
            case AdvancedTutorialStates.PveEventShowHandBtnFriendOne:
                frameHand.SetPosition(new Vector3(800f, -2100f, 0f));
                frameHand.Enable();
                frameHand.MoveTo(new Vector3(480f, -1645f, 0f), TIMEOUT_HALF_SEC);
                break;
            case AdvancedTutorialStates.PveEventEnd:
                // Closes the PvE walkthrough by restoring the panel's default placement,
                // re-enabling map swipes and resetting the advanced tutorial.
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, -600f, 0f);
                rectHightlight.sizeDelta = new Vector2(1000f, 220f);
                mf.SetIgnoreSwipe(false);
                ResetAdvTutorial();
                break;
            case AdvancedTutorialStates.PvpEventWaitingToShow:
                break;
            case AdvancedTutorialStates.PvpEventShowMessage:
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 500f, 0f);
                rectHightlight.sizeDelta = new Vector2(1000f, 300f);
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                break;
            case AdvancedTutorialStates.PvpEventHideMessage:
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                break;
            case AdvancedTutorialStates.IslandSwitchPreparing:
                break;
            case AdvancedTutorialStates.IslandSwitchLineHandDownUp:
                // Shows the upward swipe hint at once, with the panel at y 300. The update loop
                // repeats the line and hand every 2 s.
                tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 300f, 0f);
                tutorialBeh.Play(new Vector3(-0.6f, -1f, 1f), new Vector3(-0.6f, 1.5f, 1f), TIMEOUT_HALF_SEC);
                frameHand.SetPosition(new Vector3(900f, -1600f, 0f));
                frameHand.MoveTo(new Vector3(900f, -500f, 0f), TIMEOUT_HALF_SEC);
                formManager.PlaySound("tutorial_slide");
                frameHand.Enable();
                break;
            case AdvancedTutorialStates.IslandSwitchChangeIslandToFirst:
                // Fades out the hand and the panel and stops the current swipe line. The update
                // loop starts the opposite swipe hint 2.5 s later.
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                if (tutorialBeh != null)
                {
                    tutorialBeh.Stop();
                }
                break;
            case AdvancedTutorialStates.IslandSwitchLineHandUpDown:
                tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 300f, 0f);
                tutorialBeh.Play(new Vector3(-0.6f, 1.7f, 1f), new Vector3(-0.6f, -0.3f, 1f), TIMEOUT_HALF_SEC);
                frameHand.SetPosition(new Vector3(900f, -200f, 0f));
                frameHand.MoveTo(new Vector3(900f, -1400f, 0f), TIMEOUT_HALF_SEC);
                formManager.PlaySound("tutorial_slide");
                frameHand.Enable();
                break;
            case AdvancedTutorialStates.IslandSwitchChangeIslandToSec:
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                if (tutorialBeh != null)
                {
                    tutorialBeh.Stop();
                }
                break;
            case AdvancedTutorialStates.DragonEatingHide:
                // Unlocks the roulette and fades the panel. If a third-egg step is pending, it is
                // started once and the manager's flag is cleared so it does not repeat.
                rouletteFrm.InTutorialLock = false;
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                if (tutorialManager.WaitingThirdEgg)
                {
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ThirdEggBreathBtn, true);
                    tutorialManager.WaitingThirdEgg = false;
                }
                break;
            case AdvancedTutorialStates.MessageHide:
                rouletteFrm.InTutorialLock = false;
                break;
            case AdvancedTutorialStates.HideOfferTutorial:
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                break;
            case AdvancedTutorialStates.ThirdEggBreathBtn:
                // Plays the breath animation once and moves straight to the next enum value, whose
                // hints run from the update loop.
                schf.PlayDragonBreathAnimation();
                IncrimentAdvState();
                break;
            case AdvancedTutorialStates.CantBuildIslandHideMsg:
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.MessageHide);
                break;
            case AdvancedTutorialStates.CantBuildIsland:
            case AdvancedTutorialStates.CantBuildSuperIsland:
            case AdvancedTutorialStates.ShieldGold:
            case AdvancedTutorialStates.ShieldSpins:
            case AdvancedTutorialStates.ShieldAttack:
            case AdvancedTutorialStates.NotEnoughMoney:
            case AdvancedTutorialStates.EvilDragonEatShieldMes:
            case AdvancedTutorialStates.EvilDragonEatSpinsMes:
            case AdvancedTutorialStates.RevengeError:
                // Centered 1000 × 300 message that fades in over 0.8 s. The second switch sets the
                // text and, for most of these states, locks the roulette.
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                rectHightlight.sizeDelta = new Vector2(1000f, 300f);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                break;
            case AdvancedTutorialStates.NewIslandSpins:
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, -800f, 0f);
                rectHightlight.sizeDelta = new Vector2(1000f, 300f);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                break;
            case AdvancedTutorialStates.PromocodePrize:
            case AdvancedTutorialStates.PromocodeFail:
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 100f, 0f);
                rectHightlight.sizeDelta = new Vector2(1000f, 300f);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                break;
            case AdvancedTutorialStates.EggFirstMessage:
            case AdvancedTutorialStates.EggSecondMessage:
            case AdvancedTutorialStates.DragonEatingShow:
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, -850f, 0f);
                rectHightlight.sizeDelta = new Vector2(1000f, 300f);
                break;
            case AdvancedTutorialStates.InfoAttackShow:
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, TIMEOUT_HALF_SEC);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, -850f, 0f);
                break;
            case AdvancedTutorialStates.ThirdEggHandMove:
                rouletteFrm.InTutorialLock = true;
                frameHand.SetPosition(new Vector3(800f, -2100f, 0f));
                frameHand.Enable();
                // The hand target is the dragon button's screen position plus (536, -1024, -40).
                // Example: if GetScreenPosition returns (100, 300, 0), the hand moves to (636,
                // -724, -40) in 0.5 s. The roulette stays locked until ThirdEggHideMsg.
                frameHand.MoveTo(Utils.GetScreenPosition(schf.GetDragonBtnTransform(), Utils3D.FindUiCamera().transform) + new Vector3(536f, SHIFT_HAND_GLOBAL_Y, -40f), TIMEOUT_HALF_SEC);
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                break;
            case AdvancedTutorialStates.ThirdEggHandEffect:
                break;
            case AdvancedTutorialStates.ThirdEggHideMsg:
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                rouletteFrm.InTutorialLock = false;
                break;
            case AdvancedTutorialStates.ThirdEggSecondMsg:
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, -850f, 0f);
                break;
            case AdvancedTutorialStates.ThirdEggHideSecond:
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                break;
            case AdvancedTutorialStates.ThirdEggThirdMsg:
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                break;
            case AdvancedTutorialStates.ThirdEggHideThirdMsg:
            case AdvancedTutorialStates.ThirdEggReset:
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.MessageHide);
                break;
            case AdvancedTutorialStates.RevengeStart:
                break;
            case AdvancedTutorialStates.DamAttackShowMes:
            case AdvancedTutorialStates.DamSpinShowMes:
            case AdvancedTutorialStates.DamGoldShowMes:
            case AdvancedTutorialStates.DestAttackShowMes:
            case AdvancedTutorialStates.DestSpinShowMes:
            case AdvancedTutorialStates.DestGoldShowMes:
            case AdvancedTutorialStates.NoAttackBuildShowMes:
            case AdvancedTutorialStates.NoSpinBuildShowMes:
            case AdvancedTutorialStates.NoGoldBuildShowMes:
            case AdvancedTutorialStates.ShowTournamentNotReadyMessage:
            case AdvancedTutorialStates.ShowOfferMemberMessage:
                // Short 0.4 s fade-in of a centered 1000 × 220 message with the roulette locked.
                // The update loop unlocks it after 1 s.
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.4f);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                rectHightlight.sizeDelta = new Vector2(1000f, 220f);
                rouletteFrm.InTutorialLock = true;
                break;
            case AdvancedTutorialStates.HideAttackSpinGoldMessage:
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                // Requests MessageHide through TutorialManager directly, unlike the other cases,
                // which go through formManager.
                tutorialManager.CallAdvancedEventState(AdvancedTutorialStates.MessageHide);
                break;
            case AdvancedTutorialStates.BuildTutorialMes:
                formManager.OpenMessageBox(MessageBoxType.TutorialBuy);
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", "TutorialforBuild");
                MonoSingleton<AnalyticsManager>.instance.SendEventD2D("FTUE", new Hashtable
                    {
                        { "TutorialforBuild", "TutorialforBuild" }
                    });
                break;
            case AdvancedTutorialStates.BuildTutLineHand:
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                rouletteFrm.InTutorialLock = true;
                tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                tutorialBeh.Play(new Vector3(0f, 1f, 1f), new Vector3(2.5f, 1f, 1f), TIMEOUT_HALF_SEC);
                frameHand.SetPosition(new Vector3(1200f, -1250f, 0f));
                frameHand.MoveTo(new Vector3(0f, -1250f, 0f), TIMEOUT_HALF_SEC);
                formManager.PlaySound("tutorial_slide");
                frameHand.Enable();
                break;
            case AdvancedTutorialStates.DayliBonusShowHand:
                // Fades the hand in only if it is not already open, then puts it on the daily
                // bonus button using the same offset as the dragon button case.
                if (!frameHand.Opened)
                {
                    frameHand.FadeShow();
                }
                frameHand.SetPosition(Utils.GetScreenPosition(schf.GetDailyBonusBtnTransform(), Utils3D.FindUiCamera().transform) + new Vector3(536f, SHIFT_HAND_GLOBAL_Y, -40f));
                frameHand.PlayHandScale();
                FxBehaviour beh = formManager.CreateEffect("tutorial_wave", new Vector3(2.62f, 3.5f, 0f));
                beh.Play();
                rouletteFrm.InTutorialLock = true;
                break;
            case AdvancedTutorialStates.DayliBonusWaitDrive:
                advLastTime = Time.fixedTime;
                break;
            case AdvancedTutorialStates.DailyBonusClickBoxEffect:
                frameHand.SetPosition(new Vector3(560f, -1050f, 0f));
                frameHand.FadeShow();
                break;
            case AdvancedTutorialStates.DailyBonusClickBoxHideFx:
                frameHand.FadeHide();
                break;
            case AdvancedTutorialStates.DayliBonusCallToClick:
                frameHand.MoveTo(new Vector3(800, -1550f, 0f), TIMEOUT_1_SEC);
                rouletteFrm.InTutorialLock = false;
                break;
            case AdvancedTutorialStates.DailySecondWait:
                frameHand.FadeHide();
                break;
            case AdvancedTutorialStates.DailySecondCloseWait:
                // Closes the open message box, if the manager returns one, before fading the hand.
                MessageBox mBox = formManager.Get(FormType.MessageBox) as MessageBox;
                if (mBox != null)
                {
                    mBox.Hide();
                }
                frameHand.FadeHide();
                break;
            case AdvancedTutorialStates.DailySecondClick:
                frameHand.SetPosition(new Vector3(200f, -1550f, 0f));
                frameHand.FadeShow();
                break;
            case AdvancedTutorialStates.DailySecondGet:
                frameHand.SetPosition(new Vector3(800f, -580f, 0f));
                frameHand.FadeShow();
                break;
            case AdvancedTutorialStates.DayliBonusEndTutorial:
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.MessageHide);
                break;
            case AdvancedTutorialStates.AttackCantLineHand:
            case AdvancedTutorialStates.GoldCantLineHand:
            case AdvancedTutorialStates.SpinCantLineHand:
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.4f);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
                rectHightlight.sizeDelta = new Vector2(1000f, 220f);
                rouletteFrm.InTutorialLock = true;
                break;
            case AdvancedTutorialStates.AttackCantWaitingChangeDisplay:
            case AdvancedTutorialStates.GoldCantWaitingChangeDisplay:
            case AdvancedTutorialStates.SpinCantWaitingChangeDisplay:
            case AdvancedTutorialStates.BuildTutWaitingChangeDisplay:
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                // Slides the hand off to x -1600 and stops the swipe line while the view changes.
                // The update loop advances 2 s later.
                frameHand.MoveTo(new Vector3(-1600f, -1250f, 0f), TIMEOUT_HALF_SEC);
                if (tutorialBeh != null)
                {
                    tutorialBeh.Stop();
                }
                break;
            case AdvancedTutorialStates.AttackCantShowHandShop:
            case AdvancedTutorialStates.GoldCantShowHandShop:
            case AdvancedTutorialStates.SpinCantShowHandShop:
            case AdvancedTutorialStates.BuildTutShowHandShop:
                // Only the build tutorial variant shows the "finish_buildings" panel and unlocks
                // the roulette here. The other three keep the lock set at their line-hand step.
                if (curAdvState == AdvancedTutorialStates.BuildTutShowHandShop)
                {
                    fadeHighlight.gameObject.SetActive(true);
                    fadeHighlight.Reset();
                    fadeHighlight.SetAlpha(0f);
                    fadeHighlight.AlphaShow(true, 0.4f);
                    fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 300f, 0f);
                }

                frameHand.SetPosition(new Vector3(800f, -2100f, 0f));
                frameHand.Enable();
                frameHand.MoveTo(new Vector3(750f, -1900f, 0f), 0.3f);
                if (tutorialBeh != null)
                {
                    tutorialBeh.Stop();
                }

                // A head click in the shop now advances the state through OnAdvEventIncriment. At
                // the ShowClickEffect step this subscription is swapped for OnResetAdvTutorial,
                // and it is removed at the TryBuy step.
                sch.OnClickHeadCallback += OnAdvEventIncriment;
                if (curAdvState == AdvancedTutorialStates.BuildTutShowHandShop)
                {
                    rouletteFrm.InTutorialLock = false;
                }
                break;
            case AdvancedTutorialStates.AttackCantShowHandShopEffect:
            case AdvancedTutorialStates.GoldCantShowHandShopEffect:
            case AdvancedTutorialStates.SpinCantShowHandShopEffect:
            case AdvancedTutorialStates.BuildTutShowHandShopEffect:
                FxBehaviour bev = formManager.CreateEffect("tutorial_wave", new Vector3(-0.35f, -1.4f, 0f));
                bev.Play();
                frameHand.PlayHandScale();
                break;
            case AdvancedTutorialStates.AttackCantShowClickEffect:
            case AdvancedTutorialStates.GoldCantShowClickEffect:
            case AdvancedTutorialStates.SpinCantShowClickEffect:
            case AdvancedTutorialStates.BuildTutShowClickEffect:
                // From here a head click ends the whole advanced tutorial instead of advancing it.
                sch.OnClickHeadCallback -= OnAdvEventIncriment;
                sch.OnClickHeadCallback += OnResetAdvTutorial;
                break;
            case AdvancedTutorialStates.BuildTutorialFinal:
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.MessageHide);
                break;
            case AdvancedTutorialStates.AttackCantMoveToAttackItem:
                frameHand.MoveTo(new Vector3(190f, -1880f, 0f), TIMEOUT_HALF_SEC);
                // A purchase advances the state. The matching unsubscribe happens at the TryBuy
                // step or in ResetAdvTutorial.
                sch.onBuyItemCallback += OnAdvEventIncriment;
                break;
            case AdvancedTutorialStates.SpinCantMoveToAttackItem:
                frameHand.MoveTo(new Vector3(190f, -1600f, 0f), TIMEOUT_HALF_SEC);
                sch.onBuyItemCallback += OnAdvEventIncriment;
                break;
            case AdvancedTutorialStates.GoldCantMoveToAttackItem:
                frameHand.MoveTo(new Vector3(190f, -1350f, 0f), TIMEOUT_HALF_SEC);
                sch.onBuyItemCallback += OnAdvEventIncriment;
                break;
            case AdvancedTutorialStates.AttackCantTryBuy:
            case AdvancedTutorialStates.GoldCantTryBuy:
            case AdvancedTutorialStates.SpinCantTryBuy:
                // Detaches both shop callbacks before showing the "now you can" message at y 300.
                sch.OnClickHeadCallback -= OnResetAdvTutorial;
                sch.onBuyItemCallback -= OnAdvEventIncriment;
                frameHand.FadeHide();
                fadeHighlight.gameObject.SetActive(true);
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(0f);
                fadeHighlight.AlphaShow(true, 0.8f);
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, 300f, 0f);
                break;
            case AdvancedTutorialStates.AttackCantBuySave:
                // Requests the matching complete state with the extra true argument, logs the
                // build step and marks the roulette waiting effect for restoration by
                // CheckWaitingEffect.
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.AttackCantBuyComplete, true);
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", "BuildAttackBuilding");
                MonoSingleton<AnalyticsManager>.instance.SendEventD2D("FTUE", new Hashtable
                    {
                        { "AttackFirstTime", "BuildAttackBuilding" }
                    });
                waithingSectorEnable = true;
                break;
            case AdvancedTutorialStates.GoldCantBuySave:
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.GoldCantBuyComplete, true);
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", "BuildBankBuilding");
                MonoSingleton<AnalyticsManager>.instance.SendEventD2D("FTUE", new Hashtable
                    {
                        { TutorialStepEnum.StealGold, "BuildBankBuilding" }
                    });
                waithingSectorEnable = true;
                break;
            case AdvancedTutorialStates.SpinCantBuySave:
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.SpinCantBuyComplete, true);
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", "BuildSpinBankBuilding");
                MonoSingleton<AnalyticsManager>.instance.SendEventD2D("FTUE", new Hashtable
                    {
                        { TutorialStepEnum.StealSpin, "BuildSpinBankBuilding" }
                    });
                waithingSectorEnable = true;
                break;
            case AdvancedTutorialStates.AttackCantBuyComplete:
            case AdvancedTutorialStates.GoldCantBuyComplete:
            case AdvancedTutorialStates.SpinCantBuyComplete:
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_HALF_SEC);
                // Makes the ResetAdvTutorial that follows MessageHide leave the roulette locked.
                skipUnlockRoulette = true;
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.MessageHide);
                break;
        }

        // Second pass, text only: it sets textHighlight or another form's text for the state
        // already laid out above. A few cases here also lock the roulette or change map
        // highlights.
        switch (curAdvState)
        {
            case AdvancedTutorialStates.DayliBonusShowMessage:
                dailyBonusForm = formManager.Get(FormType.DailyBonusForm) as DailyBonusForm;
                dailyBonusForm.ShowTutorialText("click_on_chest");
                break;
            case AdvancedTutorialStates.NoAttackBuildShowMes:
            case AdvancedTutorialStates.AttackCantLineHand:
                textHighlight.text = localizationManager.Translate("no_island");
                break;
            case AdvancedTutorialStates.NoGoldBuildShowMes:
            case AdvancedTutorialStates.GoldCantLineHand:
                textHighlight.text = localizationManager.Translate("no_gold");
                break;
            case AdvancedTutorialStates.NoSpinBuildShowMes:
            case AdvancedTutorialStates.SpinCantLineHand:
                textHighlight.text = localizationManager.Translate("no_spin");
                break;
            case AdvancedTutorialStates.DamAttackShowMes:
                textHighlight.text = localizationManager.Translate("gun_damaged");
                break;
            case AdvancedTutorialStates.DamSpinShowMes:
                textHighlight.text = localizationManager.Translate("spin_damaged");
                break;
            case AdvancedTutorialStates.DamGoldShowMes:
                textHighlight.text = localizationManager.Translate("bank_damaged");
                break;
            case AdvancedTutorialStates.DestAttackShowMes:
                textHighlight.text = localizationManager.Translate("gun_destroyed");
                break;
            case AdvancedTutorialStates.DestSpinShowMes:
                textHighlight.text = localizationManager.Translate("spin_destroyed");
                break;
            case AdvancedTutorialStates.DestGoldShowMes:
                textHighlight.text = localizationManager.Translate("bank_destroyed");
                break;
            case AdvancedTutorialStates.PveEventLastWaitingMsgDefBlockToBlack:
                mf.SetHighlightState(false, true, true, true);
                break;
            case AdvancedTutorialStates.PveEventShowMsgToInviteFriendsOne:
                textHighlight.text = localizationManager.Translate("invite_friend_to_protect");
                break;
            case AdvancedTutorialStates.PveEventShowMsgFinish:
                textHighlight.text = localizationManager.Translate("excellent_you_about_the_result");
                mf.SetHighlightState(true, false, false, false);
                break;
            case AdvancedTutorialStates.PveEventShowMessageIsland:
                textHighlight.text = localizationManager.Translate("the_invasion_to_island");
                break;
            case AdvancedTutorialStates.PveEventShowMessageAttack:
                textHighlight.text = localizationManager.Translate("by_this_dragon_4_hours");
                break;
            case AdvancedTutorialStates.PveEventShowMessageDef:
                textHighlight.text = localizationManager.Translate("select_your_dragon_to_protect");
                break;
            case AdvancedTutorialStates.ThirdEggHandMove:
                textHighlight.text = localizationManager.Translate("push_get_first_ability");
                break;
            case AdvancedTutorialStates.ThirdEggSecondMsg:
                textHighlight.text = localizationManager.Translate("choose_dragon_see_abilities");
                break;
            case AdvancedTutorialStates.ThirdEggThirdMsg:
                textHighlight.text = localizationManager.Translate("push_plus_buy_first_dragon");
                break;
            case AdvancedTutorialStates.DragonEatingShow:
                textHighlight.text = localizationManager.Translate("new_soul");
                break;
            case AdvancedTutorialStates.InfoAttackShow:
                textHighlight.text = localizationManager.Translate("choose_target_and_your");
                break;
            case AdvancedTutorialStates.EggFirstMessage:
                textHighlight.text = localizationManager.Translate("tutorial_egg_1");
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.Egg1.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(10);
                break;
            case AdvancedTutorialStates.EggSecondMessage:
                textHighlight.text = localizationManager.Translate("tutorial_egg_plus_push");
                break;
            case AdvancedTutorialStates.CantBuildIsland:
                rouletteFrm.InTutorialLock = true;
                textHighlight.text = localizationManager.Translate("you_need_repair_buildings");
                break;
            case AdvancedTutorialStates.CantBuildSuperIsland:
                rouletteFrm.InTutorialLock = true;
                textHighlight.text = localizationManager.Translate("to_get_the_final");
                break;
            case AdvancedTutorialStates.EvilDragonEatShieldMes:
                rouletteFrm.InTutorialLock = true;
                textHighlight.text = localizationManager.Translate("main_evil_dragon_shield");
                break;
            case AdvancedTutorialStates.EvilDragonEatSpinsMes:
                rouletteFrm.InTutorialLock = true;
                textHighlight.text = localizationManager.Translate("main_evil_dragon_spins");
                break;
            case AdvancedTutorialStates.ShieldAttack:
                rouletteFrm.InTutorialLock = true;
                textHighlight.text = localizationManager.Translate("tutorial_you_get_1_protection_attack");
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.DefenceBlue.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(9);
                break;
            case AdvancedTutorialStates.RevengeError:
                textHighlight.text = localizationManager.Translate("the_enemy_is_not_building");
                break;
            case AdvancedTutorialStates.ShieldGold:
                rouletteFrm.InTutorialLock = true;
                textHighlight.text = localizationManager.Translate("tutorial_you_get_1_protection_gold");
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.DefenceGold1.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(13);
                break;
            case AdvancedTutorialStates.ShieldSpins:
                rouletteFrm.InTutorialLock = true;
                textHighlight.text = localizationManager.Translate("tutorial_you_get_1_protection_spins");
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.DefenceRed.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(16);
                break;
            case AdvancedTutorialStates.NewIslandSpins:
                rouletteFrm.InTutorialLock = true;
                string tutSpins = localizationManager.Translate("new_island_spins");
                // The translated text is used as a format string, with 15 filling its first
                // placeholder.
                textHighlight.text = string.Format(tutSpins, 15);
                break;
            case AdvancedTutorialStates.NotEnoughMoney:
                textHighlight.text = localizationManager.Translate("tutorial_not_enought_gold");
                break;
            case AdvancedTutorialStates.AttackCantTryBuy:
                textHighlight.text = localizationManager.Translate("tutorial_now_you_can_attack");
                break;
            case AdvancedTutorialStates.SpinCantTryBuy:
                textHighlight.text = localizationManager.Translate("tutorial_now_you_can_spins");
                break;
            case AdvancedTutorialStates.GoldCantTryBuy:
                textHighlight.text = localizationManager.Translate("tutorial_now_you_can_gold");
                break;
            case AdvancedTutorialStates.IslandSwitchLineHandUpDown:
                textHighlight.text = localizationManager.Translate("swipe_down_return_next_island");
                break;
            case AdvancedTutorialStates.IslandSwitchLineHandDownUp:
                textHighlight.text = localizationManager.Translate("swipe_up_to_return_previos_island");
                break;
            case AdvancedTutorialStates.PvpEventShowMessage:
                textHighlight.text = localizationManager.Translate("select_opponent");
                break;
            case AdvancedTutorialStates.PromocodePrize:
                // The promocode value comes from the manager's CustomStringParam and fills the
                // translated text's first placeholder.
                textHighlight.text = string.Format(localizationManager.Translate("recieved_poromocode"), tutorialManager.CustomStringParam);
                break;
            case AdvancedTutorialStates.PromocodeFail:
                textHighlight.text = localizationManager.Translate("promocode_wrong");
                break;
            case AdvancedTutorialStates.BuildTutLineHand:
                textHighlight.text = localizationManager.Translate("swipe_to_left");
                break;
            case AdvancedTutorialStates.BuildTutShowHandShop:
                textHighlight.text = localizationManager.Translate("finish_buildings");
                break;
            case AdvancedTutorialStates.ShowTournamentNotReadyMessage:
                textHighlight.text = localizationManager.Translate("tournaments_not_ready");
                break;
            case AdvancedTutorialStates.ShowOfferMemberMessage:
                textHighlight.text = localizationManager.Translate("offer_member_message");
                break;
        }
    }

    /// <summary>
    /// Steps to the enum value one above the current one, so the declaration order of
    /// AdvancedTutorialStates defines every "next" step used here. The cast does not check that the
    /// result is a defined member.
    /// </summary>
    public void IncrimentAdvState()
    {
        int state = (int)curAdvState;
        state++;
        formManager.CallTutorialAdvancedEventState((AdvancedTutorialStates)state);
    }

    /// <summary>
    /// Handles main tutorial phase changes. The new state comes from the manager, not from the
    /// event args, and repeats of the state already handled are ignored. The case for each state
    /// does its one-time setup, and many attach callbacks that call IncrimentPhase when the player
    /// or an animation completes the step.
    /// </summary>
    public void OnChangeState(object obj, System.EventArgs args)
    {
        var state = tutorialManager.GetCurrentState();
        if (state == stateInForm) return;
        stateInForm = state;

        ShopForm sch = formManager.Get(FormType.ShopForm) as ShopForm;
        InfoPanelForm ipf = formManager.Get(FormType.InfoPanelForm) as InfoPanelForm;
        CreatePlayerForm cpfo = formManager.Get(FormType.PlayerForm) as CreatePlayerForm;
        EmblemSelectForm efo = formManager.Get(FormType.EmblemForm) as EmblemSelectForm;
        DragonSelectForm dfo = formManager.Get(FormType.ColorSelectForm) as DragonSelectForm;
        SceneSelectorForm schf = formManager.Get(FormType.SceneSelectorForm) as SceneSelectorForm;

        switch (state)
        {
            case TutorialState.None:
                // Resets the intro elements and advances at once, so None never stays on screen.
                SetDefaults();
                tutorialManager.IncrimentPhase();
                break;
            case TutorialState.WelcomeTo:
                formManager.StopMainTheme();
                formManager.PlaySound("tutorial_welcome_screen");
                topText.gameObject.SetActive(true);
                // When this fade ends, OnFinisEventAndIncState advances the phase, because early
                // states below its threshold advance on any finish event.
                fadeTopText.AlphaShow(true, TIMEOUT_HALF_SEC);
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.ShowWelcomeScreen.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(1);
                break;
            case TutorialState.Dragonica:
                dragonsImage.gameObject.SetActive(true);
                ShowScaleDragonAnim();
                fadeDragonsImage.AlphaShow(true, TIMEOUT_1_SEC);
                break;
            case TutorialState.RouletteButton:
                // The control block's move end reaches OnFinisEventAndIncState and advances. The
                // start button's controller is locked meanwhile.
                moveCtrlFx.Move(new Vector3(0f, 0f, 0f), TIMEOUT_HALF_SEC);
                if (startBtnController != null)
                {
                    startBtnController.InTutorialLock = true;
                }
                break;
            case TutorialState.PressToBegin:
                buttonText.gameObject.SetActive(true);
                fadeButtonText.AlphaShow(true, TIMEOUT_HALF_SEC);
                frameHand.SetPosition(new Vector3(800f, -2100f, 0f));
                // The hand's arrival at (670, -1680) advances the phase through a one-shot
                // handler.
                frameHand.onMoveFinish += OnMoveFinishAndPlay;
                frameHand.MoveTo(new Vector3(670f, -1680f, 0f), 0.3f);
                ipf.HideShieldPanel();
                break;
            case TutorialState.WaitToMove:
                // Unlocks both the start button controller and the roulette so the first spin can
                // happen, and hides the roulette's spin panel.
                frameHand.Enable();
                if (rouletteFrm != null)
                {
                    rouletteFrm.PrepareToFade();
                    rouletteFrm.SpinPanelActive(false);
                }
                if (startBtnController != null)
                {
                    startBtnController.InTutorialLock = false;
                    startBtnController.SetParams(false);
                }
                rouletteFrm.InTutorialLock = false;
                break;
            case TutorialState.ShowRoulette:
                // Brings the roulette in. Its fade completion and rotation completion each advance
                // the phase once, since both handlers unsubscribe themselves.
                if (settingsFrm != null)
                {
                    settingsFrm.ActivateAnimator(true);
                    settingsFrm.HideInstant();
                }
                if (rouletteFrm != null)
                {
                    rouletteFrm.ShowSimple();
                    rouletteFrm.ShowFadeEffect();
                    rouletteFrm.onFadeEffectComplete += OnRouletteFadeComplete;
                    rouletteFrm.onRotateComplete += OnRotateComplete;
                    formManager.RegisterForm(FormType.RouletteForm);
                }
                // The three intro fades run out over 1 s. Their finish events reach
                // OnFinisEventAndIncState, which decides by state whether to advance or to
                // deactivate the objects.
                fadeTopText.AlphaShow(false, TIMEOUT_1_SEC);
                fadeDragonsImage.AlphaShow(false, TIMEOUT_1_SEC);
                fadeButtonText.AlphaShow(false, TIMEOUT_1_SEC);
                frameHand.FadeHide();
                fadeCtrlFx.AlphaShow(false, TIMEOUT_1_SEC);
                // The start button is looked up again and only its image is disabled, leaving the
                // button object active.
                GuiControl startBtnObj = RootControl.Find("StartBtn");
                if (startBtnObj != null)
                {
                    Image img = startBtnObj.GetComponent<Image>();
                    img.enabled = false;
                }
                formManager.PlayMainTheme();
                break;
            case TutorialState.SecondChanceToRotate:
                // Re-arms the idle hint and subscribes to the rotation start and end. lastTime
                // starts the 10 s idle timer used by RootControlUpdate.
                waitclickStartBtn = true;

                rouletteFrm.onStartRotate += OnStartBtnClickWait;
                rouletteFrm.onRotateComplete += OnRotateComplete;
                GuiControl ctrlBtn = RootControl.Find("BtnCtrl");
                if (ctrlBtn != null)
                {
                    ctrlBtn.gameObject.SetActive(false);
                }
                if (rouletteFrm != null)
                {
                    rouletteFrm.SpinPanelActive(true);
                }
                lastTime = Time.fixedTime;
                break;
            case TutorialState.ShowPrize:
                // Advances at once. lastTime is set first so the following WaitSecondForAPrize
                // timing starts from here.
                lastTime = Time.fixedTime;
                IncrimentPhase();
                break;
            case TutorialState.WaitSecondForAPrize:
                lastTime = Time.fixedTime;
                rouletteFrm.GetRouletteReward();
                break;
            case TutorialState.HandOnWaitClick:
                // The hand fades in and travels from (0, -2100) to (1100, -1800) in 1 s. Hiding
                // the roulette form advances the phase.
                frameHand.FadeShow();
                frameHand.SetPosition(new Vector3(0f, -2100f, 0f));
                frameHand.MoveTo(new Vector3(1100f, -1800f, 0f), 1f);
                lastTime = Time.fixedTime;
                rouletteFrm.InTutorialLock = true;
                rouletteFrm.onHideRouletteForm += OnAnyEventAndIncrimentState;
                schf.Show();
                schf.SetState(FormType.RouletteForm);
                break;
            case TutorialState.HideRouletteByHand:
                // Skips straight to HideRoulette after hiding the scene selector.
                schf.Hide();
                tutorialManager.SetStateTutorial(TutorialState.HideRoulette);
                break;
            case TutorialState.ShowLineToChangePage:
                if (settingsFrm != null)
                {
                    settingsFrm.ActivateAnimator(true);
                    settingsFrm.HideInstant();
                }
                tutorialBeh = fxManager.CreateEffect("tutorial_line", Vector3.one) as TutorialLineFxBehaviour;
                rouletteFrm.GetRouletteReward();
                lastTime = Time.fixedTime;
                sch.VisibleAvatar = false;
                moveButtonText.Move(new Vector3(0f, 0f, 0f), 0.2f);
                rouletteFrm.InTutorialLock = true;
                // Hides the shop avatar, collects the roulette reward and waits for the roulette
                // form to hide, which advances the phase. The swipe hint itself repeats from the
                // update loop.
                rouletteFrm.onHideRouletteForm += OnAnyEventAndIncrimentState;
                break;
            case TutorialState.HideRoulette:
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.SwipeToIsland.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(3);
                lastTime = Time.fixedTime;
                frameHand.FadeHide();
                fadeHighlight.Reset();
                fadeHighlight.SetAlpha(1f);
                fadeHighlight.AlphaShow(false, TIMEOUT_1_SEC);
                break;
            case TutorialState.CongratulationState:
                // Shows "tutorial_congratulations" with a 2 s fade-in. The update loop advances
                // after 0.5 s or 2.5 s depending on NeedShowShop.
                topText.gameObject.SetActive(true);
                fadeTopText.Reset();
                topText.text = localizationManager.Translate("tutorial_congratulations");
                fadeTopText.Reset();
                fadeTopText.SetAlpha(0f);
                fadeTopText.AlphaShow(true, TIMEOUT_2_SEC);
                lastTime = Time.fixedTime;
                break;
            case TutorialState.StateShopIsland:
                // Moves the message panel back to its default y -600, stops reacting to roulette
                // hiding and shows the bottom text and island image with 2 s fades. The update
                // loop fades them out and advances after 2 s.
                fadeHighlight.gameObject.transform.localPosition = new Vector3(0f, -600f, 0f);
                rouletteFrm.onHideRouletteForm -= OnAnyEventAndIncrimentState;
                dragonsImage.gameObject.SetActive(false);
                buttonText.gameObject.SetActive(true);
                fadeButtonText.Reset();
                buttonText.text = localizationManager.Translate("tutorial_everyone_has_one_but_yours");
                buttonText.gameObject.transform.localPosition = new Vector3(0f, 250f, 0f);
                fadeButtonText.SetAlpha(0f);
                fadeButtonText.AlphaShow(true, TIMEOUT_2_SEC);
                yourIslandImage.gameObject.transform.localPosition = new Vector3(0f, 220, 0f);
                yourIslandImage.gameObject.SetActive(true);
                fadeYourIsland.AlphaShow(true, TIMEOUT_2_SEC);
                lastTime = Time.fixedTime;
                rouletteFrm.InTutorialLock = false;
                break;
            case TutorialState.BuildBanner:
                formManager.OpenMessageBox(MessageBoxType.TutorialBuy);
                break;
            case TutorialState.ShowHandToBuy:
                // Clears the previous fades, switches the top text to
                // "tutorial_this_is_first_island" and moves the hand to the shop button. Its
                // arrival advances to the shop-opening step.
                fadeButtonText.Reset();
                fadeTopText.Reset();
                fadeYourIsland.Reset();
                yourIslandImage.gameObject.SetActive(false);
                buttonText.gameObject.SetActive(false);
                topText.text = localizationManager.Translate("tutorial_this_is_first_island");
                fadeTopText.SetAlpha(0f);
                fadeTopText.AlphaShow(true, TIMEOUT_1_SEC);
                frameHand.SetPosition(new Vector3(800f, -2100f, 0f));
                frameHand.Enable();
                frameHand.onMoveFinish += OnMoveFinishAndPlay;
                frameHand.MoveTo(new Vector3(750f, -1900f, 0f), 0.3f);
                if (tutorialBeh != null)
                {
                    tutorialBeh.Stop();
                }
                break;
            case TutorialState.OpenShopState:
                yourIslandImage.gameObject.SetActive(false);
                // A shop head click advances the phase. The update loop keeps pulsing the hand
                // there every 2 s.
                sch.OnClickHeadCallback += OnAnyEventAndIncrimentState;
                fadeTopText.Reset();
                formManager.CreateEffect("tutorial_wave", new Vector3(-0.35f, -1.4f, 0f));
                frameHand.PlayHandScale();
                lastTime = Time.fixedTime;
                break;
            case TutorialState.ShowItemsInShop:
                sch.OnClickHeadCallback -= OnAnyEventAndIncrimentState;
                lastTime = Time.fixedTime;
                fadeTopText.AlphaShow(false, TIMEOUT_HALF_SEC);
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.FirstOpenIslandStore.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(4);
                break;
            case TutorialState.SetHandOnItem:
                // Points the hand at the first item, clears the top text and advances when an item
                // is bought.
                frameHand.MoveTo(new Vector3(190f, -1880f, 0f), TIMEOUT_HALF_SEC);
                fadeTopText.Reset();
                topText.text = string.Empty;
                sch.onBuyItemCallback += OnAnyEventAndIncrimentState;
                break;
            case TutorialState.PayItemInShop:
                // Swaps the buy callback for a head click callback, so closing the shop via its
                // head advances past the purchase step.
                frameHand.FadeHide();
                sch.onBuyItemCallback -= OnAnyEventAndIncrimentState;
                ipf.ShowShieldPanel();
                sch.OnClickHeadCallback += OnAnyEventAndIncrimentState;
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.BuyFirstBuilding.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(5);
                break;
            case TutorialState.HideShop:
                lastTime = Time.fixedTime;
                sch.OnClickHeadCallback -= OnAnyEventAndIncrimentState;
                break;
            case TutorialState.WaitTimeForChangeName:
                lastTime = Time.fixedTime;
                break;
            case TutorialState.PrepareToFormNameRestore:
                // With NeedShowShop true, re-enables the current main island and moves the camera
                // there without animation before the name step.
                if (NeedShowShop)
                {
                    IslandCollection.Instance.EnableIsland(PlayerData.currentIsland, IslandType.Main, true);
                    formManager.MoveToScene(CameraPositions.Island, false);
                    tutorialManager.RestoreInProgress = false;
                }
                lastTime = Time.fixedTime;
                break;
            case TutorialState.ShowInputNameForm:
                // Opens the name form. Saving the name advances the phase, and
                // ShowAvatarAboveIsland removes that subscription.
                ipf.OnAddEffect -= OnAnyEventAndIncrimentState;
                cpfo.Show();
                cpfo.OnSaveName += OnAnyEventAndIncrimentState;
                break;
            case TutorialState.CorrectRestoreBeforeArms:
                // Clears NeedShowShop, so the following timed states use the short 0.5 s delay,
                // and advances at once.
                NeedShowShop = false;
                IncrimentPhase();
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.UserSetName.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(6);
                break;
            case TutorialState.ShowAvatarAboveIsland:
                cpfo.OnSaveName -= OnAnyEventAndIncrimentState;
                lastTime = Time.fixedTime;
                break;
            case TutorialState.SelectArms:
                if (NeedShowShop)
                {
                    IslandCollection.Instance.EnableIsland(PlayerData.currentIsland, IslandType.Main, true);
                    formManager.MoveToScene(CameraPositions.Island, false);
                    tutorialManager.RestoreInProgress = false;
                }
                lastTime = Time.fixedTime;
                break;
            case TutorialState.SelectColor:
                if (NeedShowShop)
                {
                    IslandCollection.Instance.EnableIsland(PlayerData.currentIsland, IslandType.Main, true);
                    formManager.MoveToScene(CameraPositions.Island, false);
                    tutorialManager.RestoreInProgress = false;
                }
                lastTime = Time.fixedTime;
                break;
            case TutorialState.PrepareToArmsRestore:
                // Opens the emblem form. Saving advances the phase, and EmblemaComplete
                // unsubscribes and hides the form.
                efo.Show();
                efo.OnSaveName += OnAnyEventAndIncrimentState;
                break;
            case TutorialState.PrepareColor:
                dfo.Show();
                dfo.OnSaveName += OnAnyEventAndIncrimentState;
                break;
            case TutorialState.RestoreColor:
                lastTime = Time.fixedTime;
                break;
            case TutorialState.EmblemaComplete:
                // Closes the emblem form, logs the step and jumps directly to SelectColor instead
                // of the next phase.
                NeedShowShop = false;
                efo.OnSaveName -= OnAnyEventAndIncrimentState;
                efo.Hide();
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.UserSetCrest.ToString());
                MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(7);
                tutorialManager.SetStateTutorial(TutorialState.SelectColor);
                break;
            case TutorialState.ColorComplete:
                // Closes the color form, refreshes the shop avatar by turning it off and on, plays
                // the crest animation and jumps to GerbShowedInIsland, which advances after 3 s.
                NeedShowShop = false;
                dfo.OnSaveName -= OnAnyEventAndIncrimentState;
                dfo.Hide();
                sch.UpdateAvatar(false);
                sch.VisibleAvatar = true;
                sch.UpdateAvatar(true);
                lastTime = Time.fixedTime;
                sch.ShowGerbAnim();
                tutorialManager.SetStateTutorial(TutorialState.GerbShowedInIsland);
                break;
            case TutorialState.PreCompletePrepare:
                // Switches the scene selector to the shop, shows it and advances at once.
                schf.SetState(FormType.ShopForm);
                schf.Show();
                IncrimentPhase();
                break;
            case TutorialState.Complete:
                break;
        }
    }

    /// <summary>
    /// Plays a squash-and-stretch intro on the dragons image: from scale 0 it goes to (0.1, 0.01),
    /// overshoots to 1.3, dips to 0.9, rises to 1.1 and settles at 1. Each scale pairs with the
    /// duration at the same index, for 1.11 s in total. It does nothing if the image has no scale
    /// effect.
    /// </summary>
    public void ShowScaleDragonAnim()
    {
        if (scaleDragonsImage != null)
        {
            scaleDragonsImage.transform.localScale = Vector3.zero;
            List<Vector3> scales = new List<Vector3> { new Vector3(0.1f, 0.01f, 1f), new Vector3(1.3f, 1.3f, 1f), new Vector3(0.9f, 0.9f, 1f), new Vector3(1.1f, 1.1f, 1.1f), new Vector3(1f, 1f, 1f) };
            List<float> durations = new List<float> { 0.1f, 0.8f, 0.1f, 0.08f, 0.03f };
            scaleDragonsImage.Scale(scales, durations);
        }
    }

    /// <summary>
    /// Ends the current advanced tutorial. It clears the main timer, drops every shop head click
    /// subscriber and the buy callback, sets the roulette lock from skipUnlockRoulette, stops the
    /// swipe line, hides the panel and hand, and hides this form. It then broadcasts None so other
    /// listeners see the end.
    /// </summary>
    private void ResetAdvTutorial()
    {
        ShopForm sch = formManager.Get(FormType.ShopForm) as ShopForm;
        lastTime = 0f;
        sch.OnClickHeadCallback = null;
        sch.onBuyItemCallback -= OnAdvEventIncriment;
        // The roulette stays locked only when a *CantBuyComplete state asked for it, and the flag
        // is cleared right after so the next reset unlocks.
        rouletteFrm.InTutorialLock = skipUnlockRoulette;
        skipUnlockRoulette = false;
        curAdvState = AdvancedTutorialStates.None;
        if (tutorialBeh != null)
        {
            tutorialBeh.Stop();
        }
        fadeHighlight.gameObject.SetActive(false);
        frameHand.Disable();
        Hide();
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.None);
    }

    /// <summary>
    /// Hides the hand and the intro elements. The named controls must exist, since none of these
    /// are null-checked.
    /// </summary>
    private void SetDefaults()
    {
        frameHand.Disable();
        dragonsImage.gameObject.SetActive(false);
        topText.gameObject.SetActive(false);
        buttonText.gameObject.SetActive(false);
        yourIslandImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// The hand lives under the "HandHolder" control, and its SetPosition and MoveTo coordinates
    /// are relative to that frame.
    /// </summary>
    private void AddFrames()
    {
        frameHand = new HandFrame(formManager, localizationManager);
        frameHand.SetItemFrame(RootControl.Find("HandHolder").transform);
    }

    /// <summary>
    /// Accepts the start button only in WaitToClick. It starts the roulette spin, advances, and
    /// removes all of the button's listeners so later clicks do nothing. Dispose removes them
    /// again.
    /// </summary>
    private void StartButtonClick()
    {
        if (stateInForm != TutorialState.WaitToClick) return;
        if (rouletteFrm != null)
        {
            rouletteFrm.StartButtonClick(true);
        }
        IncrimentPhase();
        startBtn.onClick.RemoveAllListeners();
        MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", TutorialStepEnum.PressTutorialButton.ToString());
        MonoSingleton<AnalyticsManager>.instance.OnTutorialStep(2);
    }

    private void IncrimentPhase()
    {
        tutorialManager.IncrimentPhase();
    }

    /// <summary>
    /// Shop callback for the build tutorial steps. In the listed states it steps to the next enum
    /// value. In any other advanced state, including None, it ends the advanced tutorial instead.
    /// </summary>
    private void OnAdvEventIncriment(object obj, System.EventArgs e)
    {
        switch (curAdvState)
        {
            case AdvancedTutorialStates.AttackCantShowHandShop:
            case AdvancedTutorialStates.AttackCantShowHandShopEffect:
            case AdvancedTutorialStates.AttackCantMoveToAttackItem:
            case AdvancedTutorialStates.AttackCantTryBuy:
            case AdvancedTutorialStates.GoldCantShowHandShop:
            case AdvancedTutorialStates.GoldCantShowHandShopEffect:
            case AdvancedTutorialStates.GoldCantMoveToAttackItem:
            case AdvancedTutorialStates.GoldCantTryBuy:
            case AdvancedTutorialStates.SpinCantShowHandShop:
            case AdvancedTutorialStates.SpinCantShowHandShopEffect:
            case AdvancedTutorialStates.SpinCantMoveToAttackItem:
            case AdvancedTutorialStates.SpinCantTryBuy:
            case AdvancedTutorialStates.BuildTutShowHandShop:
            case AdvancedTutorialStates.BuildTutShowHandShopEffect:
                IncrimentAdvState();
                break;
            default:
                ResetAdvTutorial();
                break;
        }
    }

    private void OnResetAdvTutorial(object obj, System.EventArgs e)
    {
        ResetAdvTutorial();
    }

    /// <summary>
    /// One-shot: adds the wave on the rotate button when the first ClickOnRotateButton move ends,
    /// then unsubscribes.
    /// </summary>
    private void OnRotateButtonMoveFinish(object sender, System.EventArgs e)
    {
        formManager.CreateEffect("tutorial_wave", new Vector3(1.35f, -0.3f, 0f));
        frameHand.onMoveFinish -= OnRotateButtonMoveFinish;
    }

    /// <summary>
    /// Adapter that lets any form event with the standard signature advance the main phase.
    /// </summary>
    private void OnAnyEventAndIncrimentState(object sender, System.EventArgs args)
    {
        IncrimentPhase();
    }

    /// <summary>
    /// Acts on a finished spin according to the main state: SecondChanceToRotate shows the info
    /// panel with its scale effect, and FadeRouletteComplete collects the reward. In every case it
    /// unsubscribes itself and advances, so each subscription covers a single rotation.
    /// </summary>
    private void OnRotateComplete(object obj, System.EventArgs args)
    {
        if (rouletteFrm != null)
        {
            switch (stateInForm)
            {
                case TutorialState.SecondChanceToRotate:
                    InfoPanelForm ipf = formManager.Get(FormType.InfoPanelForm) as InfoPanelForm;
                    ipf.ShowSimple();
                    ipf.ShowScaleFx();
                    MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", "Get250kGold1");
                    break;
                case TutorialState.FadeRouletteComplete:
                    rouletteFrm.GetRouletteReward();
                    MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", "GetFreeSpin");
                    break;
            }

        }
        rouletteFrm.onRotateComplete -= OnRotateComplete;

        IncrimentPhase();
    }

    private void OnMoveFinishAndPlay(object obj, System.EventArgs args)
    {
        frameHand.onMoveFinish -= OnMoveFinishAndPlay;
        IncrimentPhase();
    }

    private void OnRouletteFadeComplete(object obj, System.EventArgs args)
    {
        if (rouletteFrm != null)
        {
            rouletteFrm.onFadeEffectComplete -= OnRouletteFadeComplete;
        }
        IncrimentPhase();
    }

    /// <summary>
    /// Shared finish handler for the three text and image fades and the control block move. For
    /// states whose enum value is below 8, any finish advances the phase. For later states, the
    /// listed cases deactivate the intro objects or jump to BuildBanner, and others do nothing.
    /// </summary>
    private void OnFinisEventAndIncState(object obj, System.EventArgs args)
    {
        int lastNonAutoStep = 8;
        if (stateInForm < (TutorialState)lastNonAutoStep)
        {
            IncrimentPhase();
            return;
        }

        switch (stateInForm)
        {
            case TutorialState.ShowRoulette:
                fadeTopText.gameObject.SetActive(false);
                fadeDragonsImage.gameObject.SetActive(false);
                fadeButtonText.gameObject.SetActive(false);
                break;
            case TutorialState.HideIslandIntro:
                tutorialManager.SetStateTutorial(TutorialState.BuildBanner);
                break;
        }
    }

    /// <summary>
    /// First spin start in SecondChanceToRotate: hides the hand, stops the idle hints and
    /// unsubscribes, so later spins are not handled here.
    /// </summary>
    private void OnStartBtnClickWait(object obj, System.EventArgs args)
    {
        frameHand.FadeHide();
        rouletteFrm.onStartRotate -= OnStartBtnClickWait;
        waitclickStartBtn = false;
    }

    /// <summary>
    /// Restores the roulette waiting effect once a purchase has requested it and the camera has
    /// settled on the roulette. The scene forms must be visible with no message box open, and the
    /// flag is cleared so the restore happens only once.
    /// </summary>
    private void CheckWaitingEffect()
    {
        if (rouletteFrm != null)
        {
            if (waithingSectorEnable)
            {
                bool isFormsActive = !formManager.IsSceneFormsHided && !formManager.IsMessageBoxOpen();
                if (CameraBehaviour.Instance.CurrentPosition == CameraPositions.Roulette &&
                    !CameraBehaviour.Instance.IsInAnimation && isFormsActive)
                {
                    waithingSectorEnable = false;
                    rouletteFrm.RestoreWaitingEffect();
                }
            }
        }
    }

    /// <summary>
    /// Undoes the subscriptions made in InitControls. The tutorialManager events must be removed
    /// before the reference is cleared.
    /// </summary>
    public override void Dispose()
    {
        tutorialManager.OnChangeState -= OnChangeState;
        tutorialManager.OnAdvancedEventState -= OnAdvTutorialState;
        tutorialManager.OnResetAdvencedEventState -= OnResetAdvTutorial;
        tutorialManager = null;
        fadeTopText.OnFadeFinish -= OnFinisEventAndIncState;
        fadeDragonsImage.OnFadeFinish -= OnFinisEventAndIncState;
        fadeButtonText.OnFadeFinish -= OnFinisEventAndIncState;
        moveCtrlFx.OnMoveFinish -= OnFinisEventAndIncState;
        startBtn.onClick.RemoveAllListeners();
        RootGuiControl.OnUpdate -= RootControlUpdate;
        base.Dispose();
    }
}
