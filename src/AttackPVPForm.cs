/*
 * Drives a PvP arena screen: the player picks one of their dragons, the server answers with both
 * sides' avatars and dragons, and a timed state machine plays the fight and shows the result.
 * Control runs from OnDragonSelectClick, which sends a request, to the "pvpattackinfo" callback
 * that fills the frames and viking effects, then to UpdateFight, called each frame from OnUpdate,
 * which advances fightState using Time.time deadlines and animation callbacks from the referee,
 * dragons and vikings. The outcome arrives in "pvpattackresult" or, for a main enemy dragon
 * attack, already in "pvpattackinfo", and the fight only passes the Fight and TheWinnerIs states
 * once it is known. Show runs in two passes gated by OnUpdate, and closing goes through
 * OnResultButtonClick, a transition effect back to the roulette or island, and ResetAfterFight,
 * which returns flags and effects to their starting state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dragon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

internal class AttackPVPForm : GuiForm
{
    /// <summary>
    /// All timing constants below are in seconds and are added to Time.time to form the absolute
    /// deadlines kept in stateWaitTime and elementEffectWaitTime.
    /// </summary>
    private const float WAIT_START_TIME = 1f;
    private const float WAIT_VERSUS_TIME = 0.5f;
    private const float START_FIGHT_TIME = 0.5f;
    private const float WAIT_LOOSER_TIME = 1.5f;
    private const float WAIT_ELEMENT_EFFECT_TIME = 0.3f;
    private const float FIGHT_TIME = 3f;

    private const float START_CHANGE_TARGET_TIME = 0.5f;
    /// <summary>
    /// Number of RevengeFrame objects built up front in InitControls; CheckFrames activates at most
    /// seven of them at a time.
    /// </summary>
    private const int REVENGE_FRAMES_COUNT_MAX = 25;
    private const float TEXT_SHOW_TIME = 3f;

    /// <summary>
    /// Vertical offset added to the island root for the fight dust and the element effects, lifting
    /// them one unit above the arena centre.
    /// </summary>
    private Vector3 shift = new Vector3(0f, 1f, 0);
    /// <summary>
    /// Tracks the "no dragons" text: Show means it is visible and OnUpdate hides it once
    /// noItemTextEndShow passes; Hide and None mean OnUpdate leaves it alone.
    /// </summary>
    private PlayTextAnimation textAnimation = PlayTextAnimation.None;

    private GuiControl basePanel;
    private GuiControl dragonsPanel;
    private GuiControl avatarHolder;
    private GuiControl enemyAvatarHolder;
    private GuiControl dragonAvatarHolder;
    private GuiControl enemyDragonAvatarHolder;
    private GuiControl dragonHolder;
    private GuiControl enemyDragonHolder;

    private GuiControl mainEnemyDragonBasePanel;

    private Button ResultButton;
    private TextMeshProUGUI ResultText;
    private TextMeshProUGUI noDraongsText;

    private GuiControl AvatarRoot;
    private GuiControl TargetAvatarRoot;
    private GuiControl FrameRoot;
    private GridLayoutGroup FrameGrid;

    private ScrollRect revengeItemsScroll;
    private RectTransform revengeItemsRootRect;
    private Scrollbar scrollbar;

    private AvatarFrame avatarFrame;
    private AvatarFrame targetAvatarFrame;
    private AvatarFrame ownAvatarFrame;
    private DragonItemFrame dragonItemFrame;
    private DragonItemFrame targetDragonItemFrame;
    private PVPDragonFrame pvpDragonFrame;
    private PVPDragonFrame targetPvpDragonFrame;

    private Button CloseButton;
    private Image Ribbon;
    private TextMeshProUGUI RibbonText;

    private Button FightButton;
    private ScaleControlEffect FightButtonScaleEffect;
    private Button SkipButton;
    private ScaleControlEffect SkipButtonScaleEffect;

    private ScaleControlEffect VersusPanelScaleEffect;
    private FadeSpriteEffect VersusPanelFadeEffect;

    private IslandData islandData;
    private IslandData islandDataToChange;
    private AvatarFrameData avatarFrameDataToChange;
    private Command Command;
    private FxBehaviour ExplodeFx = null;
    private ScaleControlEffect noDragonScaleEffect;
    private FadeSpriteEffect noDragonFadeEffect;

    private ScaleControlEffect resultButtonScaleEffect;
    private HoverEffect hoverEffect;

    /// <summary>
    /// Countdown used by OnUpdate after a hide: with the value 1 the island data is cleared on the
    /// second qualifying frame, then the counter is put back to 1.
    /// </summary>
    private int skipFrames = 1;
    private float noItemTextEndShow;
    private bool isNoitemTextShowed = false;
    /// <summary>
    /// Set by the first call to Show and cleared by the second; while it is set, OnUpdate keeps
    /// retrying Show and IsInAnimation reports true.
    /// </summary>
    private bool isShowTriggered = false;
    private bool isHideTriggered = false;
    private bool isIslandReady = false;
    private bool isClosingActive = false;
    private bool isFightResultReady = false;
    /// <summary>
    /// Set on the second pass of Show; WaitFlyToIsland waits for it before the player's viking
    /// flies in, so the fly-in never starts before the form is open.
    /// </summary>
    private bool isFormShowReady = false;
    /// <summary>
    /// True while a revenge target change is in progress, so the next "pvpattackinfo" updates the
    /// frames in place instead of restarting the entrance sequence.
    /// </summary>
    private bool isAfterChangeNewTarget = false;
    private bool isVikingStateReady = false;
    private bool isEnemyVikingStateReady = false;
    private bool isMainEnemyDragonAttack = false;
    private bool isSuperGoodDragon = false;
    private bool isMainEnemyDragonWin = false;
    private bool targetHasDragon = false;
    private bool isChangeTargetPanelOpen = false;
    private bool dragonAlreadySelected = false;
    /// <summary>
    /// Prevents OnScrollShowUpdate from being subscribed twice; cleared when it is subscribed in
    /// Show and set again by ResetAfterFight.
    /// </summary>
    private bool needSubscribeUpdate = true;

    private int islandId = -1;
    private int buildingType = -1;

    private PVPFightState fightState = PVPFightState.None;
    private PvPFightResult fightResultState = PvPFightResult.None;
    private PvPFightResult fightTargetState = PvPFightResult.None;
    /// <summary>
    /// Absolute Time.time deadline for the current timed fight state; each state that waits
    /// compares Time.time against it and sets a new one on leaving.
    /// </summary>
    private float stateWaitTime;

    private FxBehaviour fightDustEffect;
    private FxBehaviour confettiFx;
    private PVPVikingFxBehaviour vikingEffect;
    private PVPVikingFxBehaviour targetVikingEffect;
    private PVPVikingFxBehaviour evilVikingEffect;
    private PVPRefereeFxBehaviour refereeEffect;
    private EmblemFxBehaviur gerbEffect;
    private EmblemFxBehaviur enemyGerbEffect;

    /// <summary>
    /// Alternates between 1 and -1 during the fight to pick whose element effect plays next; Show
    /// puts it back to -1 so the first flip gives 1, the player's dragon.
    /// </summary>
    private int elementEffectState = -1;
    private float elementEffectWaitTime;
    /// <summary>
    /// Index into elementShiftList for the next element effect; it wraps to 0 after the last entry.
    /// </summary>
    private int elementShiftCounter = 0;
    private int goldReward = 0;

    private DragonColorType targetDragonColorType;

    private List<RevengeFrame> revengeFrames = new List<RevengeFrame>();
    private List<AvatarFrameData> revengeData = new List<AvatarFrameData>();
    private List<AvatarFrameData> friendData = new List<AvatarFrameData>();
    private List<DragonItemFrame> dragonFramesList = new List<DragonItemFrame>();

    private static AvatarFrameDataComparer avatarFrameDataComparer = new AvatarFrameDataComparer();
    /// <summary>
    /// Maps a dragon element to the effect name spawned during the fight; MainEnemy and SuperGood
    /// reuse the explosion effect. A dragon whose element is not a key here makes the lookup in
    /// UpdateFight throw KeyNotFoundException.
    /// </summary>
    private Dictionary<Dragon.Element, string> elementEffectDictionary = new Dictionary<Dragon.Element, string>()
    {
        {Dragon.Element.Water, "element_water"},
        {Dragon.Element.Ice, "element_ice"},
        {Dragon.Element.Fire, "element_fire"},
        {Dragon.Element.Gas, "element_gas"},
        {Dragon.Element.Spikes, "element_thorns"},
        {Dragon.Element.Explosion, "element_explode"},
        {Dragon.Element.Reflection, "element_reflection"},
        {Dragon.Element.Vampire, "element_vampire"},
        {Dragon.Element.Fear, "element_fear"},
        {Dragon.Element.Death, "element_dead"},
        {Dragon.Element.MainEnemy, "element_explode"},
        {Dragon.Element.SuperGood, "element_explode"}
    };

    /// <summary>
    /// Ten offsets from the island root, used in turn for the element effects so consecutive hits
    /// land at different spots; the first effect appears at root + (-0.6, 0.25, 0) + shift = root +
    /// (-0.6, 1.25, 0).
    /// </summary>
    private List<Vector3> elementShiftList = new List<Vector3>()
    {
        new Vector3(-0.6f, 0.25f, 0),
        new Vector3(0.6f, -0.6f, 0),
        new Vector3(0.25f, 0.6f, 0),
        new Vector3(-0.25f, 0.0f, 0),
        new Vector3(0, -0.6f, 0),
        new Vector3(0.6f, 0.6f, 0),
        new Vector3(-0.6f, 0.25f, 0),
        new Vector3(0.25f, -0.6f, 0),
        new Vector3(-0.25f, 0.25f, 0),
        new Vector3(0.6f, -0.25f, 0)
    };

    private IPathBuilder pathBuilder;
    private IslandBuildingManager islandBuildingManager;
    private AppConfig config;
    private FxManager fxManager;

    private bool isReverseTransition = false;

    /// <summary>
    /// Stores the injected services; controls are looked up later in Init, so the form has no
    /// usable controls until Init has run.
    /// </summary>
    public AttackPVPForm(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder,
        IslandBuildingManager islandBuildingManager, AppConfig config, FxManager fxManager
        ) : base(formManager, localizationManager)
    {
        this.pathBuilder = pathBuilder;
        this.islandBuildingManager = islandBuildingManager;
        this.config = config;
        this.fxManager = fxManager;
    }

    public bool IsMainDragonAttack
    {
        get { return isMainEnemyDragonAttack; }
    }

    /// <summary>
    /// Reports an animation also between the two passes of Show, which makes OnExitButton ignore
    /// the back button while the form is waiting to open.
    /// </summary>
    public override bool IsInAnimation
    {
        get
        {
            return base.IsInAnimation || isShowTriggered;
        }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.AttackPVPForm; }
    }

    public override string PrefabName
    {
        get { return "AttackPVPForm"; }
    }

    /// <summary>
    /// Returns early when the prefab root is missing, in which case no controls are bound and the
    /// two server callbacks are never registered.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null) 
            return;
        
        InitControls();

        // The server replies to the "pvpgetargetinfo" and "pvpattack" commands through these two
        // callbacks; Dispose removes both.
        ClientTransportManager.Instance.Transport.AddCallback("pvpattackinfo", OnPVPAttackInfo);
        ClientTransportManager.Instance.Transport.AddCallback("pvpattackresult", OnPVPAttackResult);
    }

    /// <summary>
    /// Looks up every child control by name and wires button and scroll listeners; most lookups are
    /// null-checked, so a prefab lacking a control leaves its field null, and later code that uses
    /// the field unchecked depends on it being there.
    /// </summary>
    public void InitControls()
    {
        avatarHolder = RootControl.Find("AvatarHolder");
        enemyAvatarHolder = RootControl.Find("EnemyAvatarHolder");
        dragonAvatarHolder = RootControl.Find("DragonAvatarHolder");
        enemyDragonAvatarHolder = RootControl.Find("EnemyDragonAvatarHolder");
        dragonHolder = RootControl.Find("DragonHolder");
        enemyDragonHolder = RootControl.Find("EnemyDragonHolder");

        GuiControl okButton = RootControl.Find("OkButton");

        if (okButton != null)
        {
            ResultButton = okButton.GetComponent<Button>();
            ResultButton.onClick.AddListener(OnResultButtonClick);
            resultButtonScaleEffect = okButton.GetComponent<ScaleControlEffect>();
        }

        GuiControl resultText = RootControl.Find("ResultText");
        if (resultText != null)
        {
            ResultText = resultText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl noDraongsTextControl = RootControl.Find("NoDragonsText");
        if (noDraongsTextControl != null)
        {
            noDraongsText = noDraongsTextControl.GetComponent<TextMeshProUGUI>();
            noDragonScaleEffect = noDraongsTextControl.GetComponent<ScaleControlEffect>();
            noDragonFadeEffect = noDraongsTextControl.GetComponent<FadeSpriteEffect>();
            if (noDraongsText != null)
                noDraongsText.enabled = false;
        }

        GuiControl choosePanel = RootControl.Find("ChoosePanel");

        if (choosePanel != null)
        {
            GuiControl closeButton = choosePanel.Find("CloseButton");
            if (closeButton != null)
            {
                CloseButton = closeButton.GetComponent<Button>();
                if (CloseButton != null)
                {
                    CloseButton.onClick.AddListener(CloseButtonClick);
                }
            }

            GuiControl ribbon = choosePanel.Find("Ribbon");
            if (ribbon != null)
            {
                Ribbon = ribbon.GetComponent<Image>();
            }

            GuiControl ribbonText = choosePanel.Find("RibbonText");
            if (ribbonText != null)
            {
                RibbonText = ribbonText.GetComponent<TextMeshProUGUI>();
            }

            FrameRoot = choosePanel.Find("FrameRoot");
            if (FrameRoot != null)
            {
                FrameGrid = FrameRoot.GetComponent<GridLayoutGroup>();
                revengeItemsRootRect = FrameRoot.RectTransform;
                // The scroll view is searched from the form root, not from the choose panel, and
                // its value changes drive CheckFrames so only frames near the visible area show
                // content.
                revengeItemsScroll = RootControl.Find("RevengeItemsScroll").GetComponent<ScrollRect>();
                revengeItemsScroll.onValueChanged.AddListener(OnScrollValueChange);
            }
        }

        basePanel = RootControl.Find("BasePanel");
        if (basePanel != null)
        {
            AvatarRoot = basePanel.Find("AvatarRoot");
        }

        mainEnemyDragonBasePanel = RootControl.Find("MainEnemyDragonBasePanel");
        if (mainEnemyDragonBasePanel != null)
            mainEnemyDragonBasePanel.gameObject.SetActive(false);

        GuiControl fightButton = RootControl.Find("FightButton");

        if (fightButton != null)
        {
            FightButton = fightButton.GetComponent<Button>();
            FightButton.onClick.AddListener(OnFightButtonClick);
            FightButtonScaleEffect = fightButton.GetComponent<ScaleControlEffect>();
            // The fight and skip buttons start at zero scale and are grown into view later by
            // SimpleShowAnimation when the state machine reaches ShowFightButton.
            FightButtonScaleEffect.transform.localScale = Vector3.zero;
            FightButtonScaleEffect.OnScaleFinish += OnFightButtonScaleFinish;
        }

        GuiControl skipButton = RootControl.Find("SkipButton");

        if (skipButton != null)
        {
            hoverEffect = skipButton.GetComponent<HoverEffect>();
            SkipButton = skipButton.GetComponent<Button>();
            SkipButton.onClick.AddListener(OnSkipButtonClick);
            SkipButtonScaleEffect = skipButton.GetComponent<ScaleControlEffect>();
            SkipButtonScaleEffect.transform.localScale = Vector3.zero;
            SkipButtonScaleEffect.OnScaleFinish += OnSkipButtonScaleFinish;
        }

        TargetAvatarRoot = RootControl.Find("TargetAvatarHolder");

        GuiControl versusPanelGui = RootControl.Find("VersusPanel");
        if (versusPanelGui != null)
        {
            VersusPanelScaleEffect = versusPanelGui.GetComponent<ScaleControlEffect>();
            VersusPanelFadeEffect = versusPanelGui.GetComponent<FadeSpriteEffect>();
        }

        dragonsPanel = RootControl.Find("DragonGridPanel");
        scrollbar = SetScrollBar(RootControl);
        
        // Builds the fixed pool of revenge frames once under FrameRoot; each one reports its
        // button through onRevengeButtonClick, which Dispose unsubscribes.
        for (int i = 0; i < REVENGE_FRAMES_COUNT_MAX; i++)
        {
            RevengeFrame oneFrame = new RevengeFrame(formManager, localizationManager, RevengeFrameMode.PVP);
            oneFrame.SetItemFrame(FrameRoot.Transform);
            oneFrame.OnRevengeButtonClick += onRevengeButtonClick;
            revengeFrames.Add(oneFrame);
        }

        // Starts loading the coliseum island here so it is ready before a fight; GetPVPIsland is
        // null-checked throughout because the island may not have loaded yet.
        IslandCollection.Instance.onUniqueIslandLoadReady += OnPVPIslandLoadReady;
        IslandCollection.Instance.LoadUniqueIsland("island_coliseum", IslandType.PvP);
        DragonsManager.Instance.OnDragonsData += OnDragonsData;
        // OnUpdate stays subscribed for the whole life of the form, not only while it is open, and
        // drives the delayed Show, the hide cleanup and UpdateFight.
        RootGuiControl.OnUpdate += OnUpdate;
    }

    /// <summary>
    /// Called twice per opening: the first call only arms isShowTriggered, and OnUpdate calls it
    /// again once the form is closed, the camera is still and the attack transition has finished;
    /// only that second call opens the form through base.Show.
    /// </summary>
    public override void Show()
    {
        textAnimation = PlayTextAnimation.None;
        isClosingActive = false;
        isFightResultReady = false;
        elementEffectState = -1;
        FightButton.gameObject.SetActive(false);
        VersusPanelFadeEffect.SetAlpha(0f);

        if (!isShowTriggered)
        {
            isShowTriggered = true;
        }
        else
        {
            if (needSubscribeUpdate)
            {
                needSubscribeUpdate = false;
                RootGuiControl.OnUpdate += OnScrollShowUpdate;
            }

            // The fight button is shown only when the server reported a target dragon; otherwise
            // the player only sees the result of the target lookup.
            FightButton.gameObject.SetActive(targetHasDragon);
            if (SkipButton != null)
            {
                SkipButton.interactable = true;
            }

            if (hoverEffect != null)
            {
                hoverEffect.SetActive(true);
            }

            isShowTriggered = false;
            isFormShowReady = true;

            // For a main enemy dragon attack the normal dragon picker panel is swapped for the
            // main enemy panel; ResetAfterFight swaps them back.
            if (isMainEnemyDragonAttack)
            {
                basePanel.gameObject.SetActive(false);
                mainEnemyDragonBasePanel.gameObject.SetActive(true);          
            }

            formManager.PlaySound("island_colliseum");

            base.Show();
            SetScrollBarStaticSize(scrollbar);
        }

        // This block runs on both passes of Show, not only the second one. The dragon grid is
        // refilled and the own-avatar frame, built once, gets fresh data each time it runs.
        if (!isMainEnemyDragonAttack)
        {
            dragonAlreadySelected = false;
            FillDragonsData();
            ShowDragonFrames();
            if (ownAvatarFrame == null)
            {
                ownAvatarFrame = new AvatarFrame(formManager, localizationManager);
                ownAvatarFrame.SetItemFrame(AvatarRoot.Transform);
                ownAvatarFrame.ShowNameEnabled = false;
            }
            ownAvatarFrame.Data = new AvatarFrameData(PlayerData.avatarId, PlayerData.shield, formManager.Level, PlayerData.playerName, PlayerData.login);
            ownAvatarFrame.Enable();
        }
    }

    /// <summary>
    /// ResetAfterFight runs before base.Hide, so the fight state and effects are already cleared
    /// when the hide animation starts.
    /// </summary>
    public override void Hide()
    {
        ResetAfterFight();
        base.Hide();
    }

    /// <summary>
    /// Forces the result animation state and then runs the result button path, which hides the form
    /// and starts the transition back before the forced hide completes.
    /// </summary>
    public override void HideForce()
    {
        ResetAfterFight();
        formAnimator.SetTrigger("HideBase");
        formAnimator.SetTrigger("ShowResult");
        OnResultButtonClick();
        base.HideForce();
    }

    /// <summary>
    /// Unsubscribes everything that InitControls, Init and the attack-info handler subscribed, then
    /// clears the button and scroll listeners before the base class disposes the prefab.
    /// </summary>
    public override void Dispose()
    {
        avatarFrame = null;

        if (SkipButtonScaleEffect != null)
        {
            SkipButtonScaleEffect.OnScaleFinish -= OnSkipButtonScaleFinish;
        }

        if (FightButtonScaleEffect != null)
        {
            FightButtonScaleEffect.OnScaleFinish -= OnFightButtonScaleFinish;
        }

        IslandCollection.Instance.onUniqueIslandLoadReady -= OnPVPIslandLoadReady;
        RootGuiControl.OnUpdate -= OnUpdate;
        RootGuiControl.OnUpdate -= UpdateTransition;
        RootGuiControl.OnUpdate -= OnScrollShowUpdate;
        ClientTransportManager.Instance.Transport.RemoveCallback("pvpattackinfo", OnPVPAttackInfo);
        ClientTransportManager.Instance.Transport.RemoveCallback("pvpattackresult", OnPVPAttackResult);
        
        if (pvpDragonFrame != null)
        {
            pvpDragonFrame.OnAnimEvent -= OnDragonAnimEvent;
            pvpDragonFrame.OnPrizeFinishEvent -= OnDragonPrizeFinish;
        }

        if (targetPvpDragonFrame != null)
        {
            targetPvpDragonFrame.OnAnimEvent -= OnDragonAnimEvent;
        }

        if (vikingEffect != null)
        {
            vikingEffect.OnAnimEvent -= OnVikingAnimEvent;
            vikingEffect.OnStateComplete -= OnVikingStateComplete;
        }

        if (targetVikingEffect != null)
        {
            targetVikingEffect.OnAnimEvent -= OnEnemyVikingAnimEvent;
            targetVikingEffect.OnStateComplete -= OnEnemyVikingStateComplete;
        }

        if (evilVikingEffect != null)
        {
            evilVikingEffect.OnAnimEvent -= OnEnemyVikingAnimEvent;
            evilVikingEffect.OnStateComplete -= OnEnemyVikingStateComplete;
        }

        for (int i = 0; i < revengeFrames.Count; i++)
        {
            revengeFrames[i].OnRevengeButtonClick -= onRevengeButtonClick;
        }

        if (refereeEffect != null)
        {
            refereeEffect.OnAnimEvent -= OnRefereeAnimEvent;
        }

        ResultButton.onClick.RemoveAllListeners();
        CloseButton.onClick.RemoveAllListeners();
        revengeItemsScroll.onValueChanged.RemoveAllListeners();
        FightButton.onClick.RemoveAllListeners();
        SkipButton.onClick.RemoveAllListeners();
        base.Dispose();
    }

    /// <summary>
    /// Starts each dragon frame's show animation with a delay growing by 0.1 s per frame, so the
    /// fourth frame starts at 0.3 s and the frames appear one after another.
    /// </summary>
    private void ShowDragonFrames()
    {
        float shift = 0f;
        
        for (int i = 0; i < dragonFramesList.Count; i++)
        {
            dragonFramesList[i].PlayButtonShowAnim(shift);
            dragonFramesList[i].Enable();
            shift += 0.1f;
        }

        basePanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides every frame but the chosen one with delays growing by 0.02 s; the skipped frame does
    /// not take a delay step, so the frame after it gets the next delay in sequence.
    /// </summary>
    private void HideDragonFrames(DragonItemFrame exceptItem)
    {
        float shift = 0f;
        
        for (int i = 0; i < dragonFramesList.Count; i++)
        {
            if (dragonFramesList[i] == exceptItem)
                continue;

            dragonFramesList[i].PlayHideFastAnim(shift);
            shift += 0.02f;
        }
    }

    /// <summary>
    /// Refreshes the dragon grid when the dragon manager reports new data, except during a main
    /// enemy dragon attack, when the grid is not shown.
    /// </summary>
    private void OnDragonsData(Dictionary<int, DragonData> dragonDatas, DragonData dragonData)
    {
        if (!isMainEnemyDragonAttack)
        {
            FillDragonsData();
        }            
    }

    /// <summary>
    /// Copies the player's dragons into a list, sorts them by the integer value of their element in
    /// ascending order, skips SuperGood dragons, and assigns the rest to frames by position.
    /// Existing frames are reused and only get new data and lock state; frames beyond the current
    /// count are created, parented to the dragon panel and subscribed to OnDragonSelectClick.
    /// </summary>
    private void FillDragonsData()
    {
        List<DragonData> dragonDataList = new List<DragonData>(DragonsManager.Instance.DragonsDictionary.Count);

        foreach (DragonData dragonData in DragonsManager.Instance.DragonsDictionary.Values)
        {
            dragonDataList.Add(dragonData);
        }

        dragonDataList.Sort((DragonData item1, DragonData item2) =>
        {
            return (int)item1.Element - (int)item2.Element;
        });

        int count = 0;
        foreach (DragonData oneData in dragonDataList)
        {
            if (oneData.Element == Dragon.Element.SuperGood)
                continue;

            DragonItemFrame oneItem = null;

            if (dragonFramesList.Count > count)
            {
                oneItem = dragonFramesList[count];
                oneItem.Data = new DragonsFrameItemData(oneData, 0);
                oneItem.RefreshLockState();                
            }
            else
            {
                oneItem = new DragonItemFrame(formManager, localizationManager);
                oneItem.SetItemFrame(dragonsPanel.transform);

                oneItem.Data = new DragonsFrameItemData(oneData, (int)oneData.Element);
                oneItem.RefreshLockState();
                oneItem.OnItemClick += OnDragonSelectClick;
                dragonFramesList.Add(oneItem);
            }

            count++;
        }
    }

    private void OnDragonSelectClick(DragonItemFrame frame)
    {
        if (formManager != null)
            formManager.PlaySound("tap");

        // A locked dragon opens the unlock message box and returns before the selection guard, so
        // locked dragons can still be tapped after a selection was made.
        if (frame.Data.Dragon.LockTime > 0)
        {
            MessageBoxType type = MessageBoxType.DragonUnlock;

            formManager.OpenMessageBox(type, frame.Data.Dragon.Id);
            return;
        }

        // Guards against a second selection until Show resets the flag on the next opening.
        if (dragonAlreadySelected)
            return;

        dragonAlreadySelected = true;
        HideDragonFrames(frame);
        frame.PlaySelectAndHideAnim(0.2f);
        formAnimator.SetTrigger("HideBase");
        // Moving straight to ShowFightButton and running UpdateFight once puts the buttons into
        // WaitFightClick right away; the later "pvpattackinfo" reply then sets WaitFlyToIsland for
        // the entrance sequence.
        fightState = PVPFightState.ShowFightButton;
        UpdateFight();
        // Asks the server for the opponent for the chosen dragon; the answer arrives in
        // OnPVPAttackInfo.
        ClientTransportManager.SendCommand("pvpgetargetinfo", frame.Data.Dragon.Id);
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PvpEventWaitingToShow);
    }

    /// <summary>
    /// Runs only once per fight because isClosingActive stays set until Show clears it. The order
    /// matters: the dragon frames are reset first, then SetSuperGoodDragonInfo reads
    /// isMainEnemyDragonAttack before onCompleteBtn starts the transition, and Hide finally resets
    /// the fight state.
    /// </summary>
    private void OnResultButtonClick()
    {
        if (!isClosingActive)
        {
            if (pvpDragonFrame != null)
            {
                pvpDragonFrame.SetState(PVPDragonState.Default);
                pvpDragonFrame.ResetPrizeAnimation();
            }
            if (targetPvpDragonFrame != null)
            {
                targetPvpDragonFrame.SetState(PVPDragonState.Default);
                targetPvpDragonFrame.ResetPrizeAnimation();
            }
            if (confettiFx != null)
                confettiFx.Stop();

            DragonsManager.Instance.RequestDragonsServerData();

            formManager.PlaySound("tap");
            isClosingActive = true;
            ResultButton.interactable = false;
            SetSuperGoodDragonInfo();
            onCompleteBtn();
            formManager.StopSound("fireworks");
            Hide();
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.FirstArenasuccesfull);
        }
    }

    private void CloseButtonClick()
    {
        isChangeTargetPanelOpen = false;
        formManager.PlaySound("tap");

        if (FightButton != null && FightButtonScaleEffect != null)
        {
            FightButton.gameObject.SetActive(targetHasDragon);
            FightButtonScaleEffect.transform.localScale = Vector3.zero;
            FightButtonScaleEffect.SimpleShowAnimation();
        }

        if (SkipButton != null && SkipButtonScaleEffect != null)
        {
            SkipButton.gameObject.SetActive(targetHasDragon);
            SkipButtonScaleEffect.transform.localScale = Vector3.zero;
            SkipButtonScaleEffect.SimpleShowAnimation();
        }
    }

    /// <summary>
    /// Closes the target panel the same way as the close button and marks the next "pvpattackinfo"
    /// as a change of target, so it updates the shown frames without replaying the entrance.
    /// </summary>
    private void onRevengeButtonClick(object sender, EventArgs e)
    {
        CloseButtonClick();
        isChangeTargetPanelOpen = false;
        isAfterChangeNewTarget = true;
    }

    /// <summary>
    /// Starts the transition back out of the arena: a main enemy attack uses the island trigger and
    /// moves the camera to the island (and to islandId when known), any other fight uses the
    /// roulette trigger. The scene switch itself happens in onEffectTransitionBackComplete when the
    /// effect finishes.
    /// </summary>
    private void onCompleteBtn()
    {
        AttackFxTransitionBack effect = fxManager.GetAttackTransitionBackFxBehaviour() as AttackFxTransitionBack;
        
        if (isMainEnemyDragonAttack)
        {
            effect.SetTriggerName("coliseum_island_start");
            if (islandId != -1)
                formManager.moveToIsland(islandId, false);
            formManager.MoveToScene(CameraPositions.Island);
        }
        else
        {
            effect.SetTriggerName("coliseum_roulette_start");
        }

        effect.Complete += onEffectTransitionBackComplete;
        effect.Play();

        if (formManager != null)
        {
            formManager.StopSound("island_colliseum");
            formManager.PlaySound("move_to_spin");
        }

        if (avatarFrame != null)
            avatarFrame.Disable();

        if (targetAvatarFrame != null)
            targetAvatarFrame.Disable();

        if (dragonItemFrame != null)
            dragonItemFrame.Disable();

        if (targetDragonItemFrame != null)
            targetDragonItemFrame.Disable();
    }

    /// <summary>
    /// Ignored unless the buttons are waiting for input. It shrinks both buttons, sends "pvpattack"
    /// and sets ShowReferee, whose deadline of WAIT_START_TIME also serves as the deadline for
    /// WaitStart later, since nothing sets a new one between them.
    /// </summary>
    private void OnFightButtonClick()
    {
        if (fightState != PVPFightState.WaitFightClick)
            return;

        if (formManager != null)
            formManager.PlaySound("select_pop");

        formAnimator.SetTrigger("HideBase");

        if (SkipButton != null)
            SkipButton.interactable = false;

        if (hoverEffect != null)
            hoverEffect.SetActive(false);

        if (FightButtonScaleEffect != null)
        {
            FightButtonScaleEffect.DefaultScaleAnim();
        }

        if (SkipButtonScaleEffect != null)
        {
            SkipButtonScaleEffect.SimpleHideAnimation();
        }

        stateWaitTime = Time.time + WAIT_START_TIME;
        fightState = PVPFightState.ShowReferee;
        ClientTransportManager.SendCommand("pvpattack");
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PvpEventHideMessage);
    }

    /// <summary>
    /// Shares the fight button guard and sends the same "pvpattack" command, but hides both dragons
    /// and jumps straight to TheWinnerIs, so the referee, versus panel and fight phases are not
    /// played; the result is shown once the server answers and one second has passed.
    /// </summary>
    private void OnSkipButtonClick()
    {
        if (fightState != PVPFightState.WaitFightClick)
            return;

        if (formManager != null)
            formManager.PlaySound("select_pop");

        formAnimator.SetTrigger("HideBase");

        if (SkipButton != null)
            SkipButton.interactable = false;

        if (hoverEffect != null)
            hoverEffect.SetActive(false);

        if (FightButtonScaleEffect != null)
            FightButtonScaleEffect.SimpleHideAnimation();

        if (SkipButtonScaleEffect != null)
        {
            SkipButtonScaleEffect.SimpleHideAnimation();
        }

        pvpDragonFrame.SetState(PVPDragonState.Hide);
        targetPvpDragonFrame.SetState(PVPDragonState.Hide);
        stateWaitTime = Time.time + WAIT_START_TIME;
        fightState = PVPFightState.TheWinnerIs;
        ClientTransportManager.SendCommand("pvpattack");
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PvpEventHideMessage);
    }

    /// <summary>
    /// Treats the back button as the close button only when no animation is running, and returns
    /// true to tell the caller the press was handled.
    /// </summary>
    public override bool OnExitButton()
    {
        if (IsInAnimation == false)
        {
            CloseButtonClick();
            return true;
        }

        return false;
    }

    private void OnScrollValueChange(Vector2 scrollPos)
    {
        CheckFrames();
    }

    /// <summary>
    /// Each revenge frame is treated as one grid row: rowIndex is the scroll offset divided by cell
    /// height plus spacing, truncated, and frames from rowIndex to rowIndex + 6 get their content
    /// activated. For example, with a cell height of 100, spacing 10 and an offset of 350, rowIndex
    /// is 3 and frames 3 to 9 are active.
    /// </summary>
    private void CheckFrames()
    {
        if (IsOpen)
        {
            if (FrameRoot == null || FrameGrid == null)
                return;

            int totalCount = FrameRoot.Transform.childCount;

            float fullHeight = FrameGrid.cellSize.y + FrameGrid.spacing.y;
            int rowIndex = (int)(revengeItemsRootRect.localPosition.y / fullHeight);
            int showRowsCount = 7;

            if (revengeFrames != null && revengeFrames.Count > 0)
            {
                for (int i = 0; i < revengeFrames.Count; i++)
                {
                    bool state = i >= rowIndex && i < (rowIndex + showRowsCount);
                    revengeFrames[i].ActivateContent(state);
                }
            }
            
            SetScrollBarStaticSize(scrollbar);            
        }
    }

    /// <summary>
    /// Chooses which main enemy info state to show next, using three PlayerPrefs flags that read as
    /// -1 when missing, so an absent key counts as not yet seen. A player win shows GoodDragonWin
    /// unless flag 3 is positive, then sets flags 1 and 2 to 1; a main enemy win shows
    /// EnemyDestroyBuilding while flag 1 is unset, otherwise GoodDragonFight when flag 2 is unset
    /// and the player used a SuperGood dragon.
    /// </summary>
    private void SetSuperGoodDragonInfo()
    {
        int info1 = -1;
        int info2 = -1;
        int info3 = -1;

        if (PlayerPrefs.HasKey("SuperGoodDragonInfo1"))
        {
            info1 = PlayerPrefs.GetInt("SuperGoodDragonInfo1", -1);
        }

        if (PlayerPrefs.HasKey("SuperGoodDragonInfo2"))
        {
            info2 = PlayerPrefs.GetInt("SuperGoodDragonInfo2", -1);
        }

        if (PlayerPrefs.HasKey("SuperGoodDragonInfo3"))
        {
            info3 = PlayerPrefs.GetInt("SuperGoodDragonInfo3", -1);
        }

        if (isMainEnemyDragonAttack)
        {     
            if (!isMainEnemyDragonWin)
            {
                if (info3 <= 0)
                {
                    formManager.SetMainEnemyInfoState(MainEnemyInfoState.GoodDragonWin);
                }

                PlayerPrefs.SetInt("SuperGoodDragonInfo1", 1);
                PlayerPrefs.SetInt("SuperGoodDragonInfo2", 1);
                PlayerPrefs.Save();
            }
            else if (info1 <= 0)
            {
                formManager.SetMainEnemyInfoState(MainEnemyInfoState.EnemyDestroyBuilding);
            }
            else if (info2 <= 0 && isSuperGoodDragon == true)
            {
                formManager.SetMainEnemyInfoState(MainEnemyInfoState.GoodDragonFight);
            }
        }
    }

    /// <summary>
    /// Unsubscribes itself so the pooled transition effect does not call it twice, then either
    /// hands over to the main enemy attack flow for the island and building received from the
    /// server or returns to the roulette scene.
    /// </summary>
    private void onEffectTransitionBackComplete(object sender, EventArgs e)
    {
        AttackFxTransitionBack effect = sender as AttackFxTransitionBack;
        if (effect != null)
        {
            effect.Complete -= onEffectTransitionBackComplete;
        }

        if (formManager != null)
        {
            if (isMainEnemyDragonAttack && islandId != -1)
            {
                formManager.PlayShopAnim(false);
                formManager.MainEnemyDragonAttack(buildingType, islandId);
            }
            else
            {
                formManager.ShowSceneForms();
                formManager.MoveToScene(CameraPositions.Roulette);
            }
        }
    }

    /// <summary>
    /// Waits until no animation trigger is pending and layer 0 of the form animator has reached the
    /// end of its state, then removes itself from the update loop, turns the UI event system back
    /// on and, for a reverse transition, fires Release once.
    /// </summary>
    private void UpdateTransition(object sender, EventArgs e)
    {
        if (!IsAnimationTriggered)
        {
            if (formAnimator != null && formAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                RootGuiControl.OnUpdate -= UpdateTransition;
                FormManager.GetEventSystem().enabled = true;

                if (isReverseTransition)
                {
                    isReverseTransition = false;
                    formAnimator.SetTrigger("Release");
                }
            }
        }
    }

    /// <summary>
    /// The sender is a boxed bool: true raises the shown dragon's attack by one, false its defence,
    /// and the frame is refreshed to show the new value without waiting for server data.
    /// </summary>
    private void OnDragonPrizeFinish(object sender, EventArgs e)
    {
        bool isAttack = (bool)sender;

        if (dragonItemFrame != null)
        {
            if (isAttack)
                dragonItemFrame.Data.Dragon.Attack++;
            else
                dragonItemFrame.Data.Dragon.Defence++;

            dragonItemFrame.OnDataChanged();
        }
    }

    /// <summary>
    /// Handles the server reply to the dragon selection. It returns unless "error" is 0, a missing
    /// key counting as -1. Frames and viking effects are created on first use and reused later;
    /// they are reset to zero scale for the entrance unless this reply follows a target change.
    /// </summary>
    private void OnPVPAttackInfo(Command cmd)
    {
        if (!(cmd == null || string.IsNullOrEmpty(cmd.Json)))
        {
            Hashtable table = cmd.Body as Hashtable;

            if (table != null)
            {
                int error = table.TryGet("error", -1);

                if (error != 0)
                {
                    return;
                }

                // Cleared before reading so a reply without "mainDragon" always means a normal PvP
                // fight.
                isMainEnemyDragonAttack = false;

                if (table.ContainsKey("mainDragon"))
                {
                    isMainEnemyDragonAttack = (bool)table["mainDragon"];
                }

                if (table.ContainsKey("islandId"))
                {
                    islandId = table.TryGet("islandId", -1);
                }

                if (table.ContainsKey("buildingType"))
                {
                    buildingType = table.TryGet("buildingType", -1);
                }

                if (table.ContainsKey("setDragonColor"))
                {
                    int value = table.TryGet("setDragonColor", 0);
                    targetDragonColorType = (DragonColorType)value;
                }

                if (table.Contains("selfinfo"))
                {
                    Hashtable selfInfoTable = table["selfinfo"] as Hashtable;
                    if (avatarFrame == null)
                    {
                        avatarFrame = new AvatarFrame(formManager, localizationManager);
                        avatarFrame.Data = new AvatarFrameData(selfInfoTable);
                        avatarFrame.SetItemFrame(avatarHolder.Transform);
                    }
                    else
                    {
                        avatarFrame.Data = new AvatarFrameData(selfInfoTable);
                    }

                    if (!isAfterChangeNewTarget)
                    {
                        avatarFrame.ScaleZeroSet();
                    }

                    avatarFrame.Enable();
                }

                if (table.Contains("targetinfo"))
                {
                    Hashtable targetInfoTable = table["targetinfo"] as Hashtable;

                    if (targetAvatarFrame == null)
                    {
                        targetAvatarFrame = new AvatarFrame(formManager, localizationManager);
                        targetAvatarFrame.SetItemFrame(enemyAvatarHolder.Transform);
                    }

                    // The main enemy dragon gets fixed avatar data built here instead of the
                    // target info, and its medal count is removed from the frame.
                    if (isMainEnemyDragonAttack)
                    {
                        AvatarFrameData mainEnemyDragonAvatarData = new AvatarFrameData("30", 20, 1, "True Evil", string.Empty);
                        targetAvatarFrame.Data = mainEnemyDragonAvatarData;
                        targetAvatarFrame.RemoveMedalCount();
                    }
                    else
                    {
                        targetAvatarFrame.Data = new AvatarFrameData(targetInfoTable);
                    }

                    if (!isAfterChangeNewTarget)
                    {
                        targetAvatarFrame.ScaleZeroSet();
                    }
                    else
                    {
                        // During a target change the viking does not fly in again, so the enemy
                        // emblem would keep the old shield; it is updated here right away instead.
                        if (enemyGerbEffect != null && targetAvatarFrame != null && targetAvatarFrame.Data !=null)
                        {
                            enemyGerbEffect.SetImage(targetAvatarFrame.Data.Shield);
                        }
                    }

                    targetAvatarFrame.Enable();
                }

                if (table.Contains("selfdragoninfo"))
                {
                    Hashtable selfDragonInfoTable = table["selfdragoninfo"] as Hashtable;
                    DragonData dragonData = DragonData.Read(selfDragonInfoTable);
                    DragonsFrameItemData pastData = new DragonsFrameItemData(dragonData, 0);
                    // Remembered for SetSuperGoodDragonInfo, which only reports GoodDragonFight
                    // when the player fought with a SuperGood dragon.
                    isSuperGoodDragon = (pastData.Dragon.Element == Dragon.Element.SuperGood);

                    if (dragonItemFrame == null)
                    {
                        dragonItemFrame = new DragonItemFrame(formManager, localizationManager);
                        dragonItemFrame.SetItemFrame(dragonAvatarHolder.Transform);
                    }

                    dragonItemFrame.Data = pastData;

                    if (!isAfterChangeNewTarget)
                    {
                        dragonItemFrame.SetZeroScale();
                    }

                    dragonItemFrame.Enable();

                    if (pvpDragonFrame == null)
                    {
                        pvpDragonFrame = new PVPDragonFrame(formManager, localizationManager, false);
                        pvpDragonFrame.SetItemFrame(dragonHolder.Transform);
                        pvpDragonFrame.OnAnimEvent += OnDragonAnimEvent;
                        pvpDragonFrame.OnPrizeFinishEvent += OnDragonPrizeFinish;
                    }

                    pvpDragonFrame.SetIcon(dragonData);
                    pvpDragonFrame.MoveToCenter(false);
                    pvpDragonFrame.Enable();
                }

                // Reset for every reply; it becomes true only when "targetdragoninfo" is a
                // Hashtable, and it decides whether the fight and skip buttons are shown.
                targetHasDragon = false;

                if (table.Contains("targetdragoninfo"))
                {
                    Hashtable targetDragonInfoTable = table["targetdragoninfo"] as Hashtable;

                    if (targetDragonInfoTable != null)
                    {
                        targetHasDragon = true;
                        DragonData dragonData = DragonData.Read(targetDragonInfoTable);
                        DragonsFrameItemData pastData = new DragonsFrameItemData(dragonData, 0);

                        if (targetDragonItemFrame == null)
                        {
                            targetDragonItemFrame = new DragonItemFrame(formManager, localizationManager);
                            targetDragonItemFrame.SetItemFrame(enemyDragonAvatarHolder.Transform);
                        }

                        targetDragonItemFrame.Data = pastData;
                        
                        if (!isAfterChangeNewTarget)
                        {
                            targetDragonItemFrame.SetZeroScale();
                        }                        

                        targetDragonItemFrame.Enable();

                        if (targetPvpDragonFrame == null)
                        {
                            targetPvpDragonFrame = new PVPDragonFrame(formManager, localizationManager, true);
                            targetPvpDragonFrame.SetItemFrame(enemyDragonHolder.Transform);
                            targetPvpDragonFrame.OnAnimEvent += OnDragonAnimEvent;
                        }

                        targetPvpDragonFrame.SetIcon(dragonData);
                        targetPvpDragonFrame.MoveToCenter(false);
                        targetPvpDragonFrame.Enable();
                    }
                    else
                    {
                        // A "targetdragoninfo" entry that is not a table means the opponent has no
                        // dragon: the enemy frames are hidden and the "no dragons" text is shown
                        // for TEXT_SHOW_TIME seconds.
                        if (targetDragonItemFrame != null)
                            targetDragonItemFrame.Disable();
                        if (targetPvpDragonFrame != null)
                            targetPvpDragonFrame.Disable();
                        PlayNoDragonsEffect();
                    }
                }

                PVPIsland pvpIsland = IslandCollection.Instance.GetPVPIsland();
                if (pvpIsland != null)
                {
                    #region Create Viking Effect
                    if (vikingEffect == null)
                    {
                        vikingEffect = fxManager.CreateEffect("dragon_coliseum_enemy", pvpIsland.VikingHolder.position) as PVPVikingFxBehaviour;
                        var scale = vikingEffect.transform.localScale;
                        // The player's viking keeps its prefab scale, while both enemy vikings
                        // below are mirrored by negating x so they face the player's side.
                        vikingEffect.transform.localScale = new Vector3(scale.x, scale.y, scale.z);
                        vikingEffect.OnAnimEvent += OnVikingAnimEvent;
                        vikingEffect.OnStateComplete += OnVikingStateComplete;
                    }
                    #endregion

                    #region Create Enemy Viking
                    if (targetVikingEffect == null)
                    {
                        targetVikingEffect = fxManager.CreateEffect("dragon_coliseum_enemy", pvpIsland.EnemyVikingHolder.position) as PVPVikingFxBehaviour;
                        var scale = targetVikingEffect.transform.localScale;
                        targetVikingEffect.transform.localScale = new Vector3(-1 * scale.x, scale.y, scale.z);
                        targetVikingEffect.OnAnimEvent += OnEnemyVikingAnimEvent;
                        targetVikingEffect.OnStateComplete += OnEnemyVikingStateComplete;
                    } 
                    #endregion

                    #region Create Evil Viking
                    if (evilVikingEffect == null)
                    {
                        evilVikingEffect = fxManager.CreateEffect("evildragon", pvpIsland.EnemyVikingHolder.position) as PVPVikingFxBehaviour;
                        var scale = evilVikingEffect.transform.localScale;
                        evilVikingEffect.transform.localScale = new Vector3(-1 * scale.x, scale.y, scale.z);
                        evilVikingEffect.OnAnimEvent += OnEnemyVikingAnimEvent;
                        evilVikingEffect.OnStateComplete += OnEnemyVikingStateComplete; 
                    }

                    #endregion
                   
                    // Only one of the two enemy vikings is active at a time. For a main enemy
                    // attack the winner is already known here: "maindragonwin" defaults to true,
                    // so a missing key means the player loses, and the fight needs no later
                    // "pvpattackresult".
                    if (isMainEnemyDragonAttack)
                    {
                        targetVikingEffect.gameObject.SetActive(false);
                        evilVikingEffect.gameObject.SetActive(true);
                        isMainEnemyDragonWin = true;

                        if (table.ContainsKey("maindragonwin"))
                        {
                            isMainEnemyDragonWin = (bool)table["maindragonwin"];
                        }
                                                
                        if (isMainEnemyDragonWin)
                        {
                            fightResultState = PvPFightResult.Lose;
                        }
                        else
                        {
                            fightResultState = PvPFightResult.Win;
                        }                        
                    }
                    else
                    {
                        targetVikingEffect.gameObject.SetActive(true);
                        evilVikingEffect.gameObject.SetActive(false);

                        // The normal enemy viking flies in immediately, while the player's viking
                        // waits in WaitFlyToIsland until the form is open.
                        if (!isAfterChangeNewTarget)
                        {
                            formManager.SetDragonColor(targetVikingEffect, targetDragonColorType);

                            targetVikingEffect.FlyToColiseum();
                        }
                    }
                }

                // A target change keeps the current fight state, usually the button states, and
                // clears the flag so the next reply behaves normally again.
                if (isAfterChangeNewTarget)
                {
                    isAfterChangeNewTarget = false;
                }
                else
                {
                    fightState = PVPFightState.WaitFlyToIsland;
                }
            }
        }
    }

    /// <summary>
    /// Stores the server outcome and gold reward, then marks the result as ready so the Fight and
    /// TheWinnerIs states can finish. A missing "fightResult" key keeps the previous
    /// fightResultState.
    /// </summary>
    private void OnPVPAttackResult(Command cmd)
    {
        if (!(cmd == null || string.IsNullOrEmpty(cmd.Json)))
        {
            Hashtable table = cmd.Body as Hashtable;

            if (table != null)
            {
                if (table.Contains("fightResult"))
                {
                    bool fightResult = table.TryGet("fightResult", true);

                    fightResultState = fightResult ? PvPFightResult.Win : PvPFightResult.Lose;
                }

                if (table.Contains("goldReward"))
                {
                    goldReward = table.TryGet("goldReward", 0);
                }

                isFightResultReady = true;

                bool success = false;
                int soloValue = 0;

                // Builds the analytics label: a plain win or loss sends "Stats" with soloValue 0,
                // while WinAttack and WinDefence send "Stats_attack" or "Stats_defence" with
                // soloValue 1; None counts as a failure.
                string value = "Stats";

                switch (fightResultState)
                {

                    case PvPFightResult.Win:
                        success = true;
                        break;

                    case PvPFightResult.WinAttack:
                        success = true;
                        soloValue = 1;
                        value += "_attack";
                        break;

                    case PvPFightResult.WinDefence:
                        success = true;
                        soloValue = 1;
                        value += "_defence";
                        break;

                    case PvPFightResult.None:
                    case PvPFightResult.Lose:
                        success = false;
                        break;

                }

                string source = table.TryGet("source", string.Empty);
                MonoSingleton<AnalyticsManager>.instance.SendMiniGameEvent("DragonsPvp", success, value, soloValue, source);
            }
        }
    }

    public void MainEnemyAttackEnd()
    {
        isMainEnemyDragonAttack = false;
    }

    /// <summary>
    /// Sizes the frame container to its active children: padding plus one cell height per active
    /// child plus spacing between them. For example, with 10 top and 10 bottom padding, 100 cell
    /// height, 10 spacing and 5 active children the height is 20 + 500 + 40 = 560.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (FrameRoot == null || FrameGrid == null)
            return;

        int totalCount = FrameRoot.Transform.childCount;
        int hideCount = 0;

        for (int i = 0; i < totalCount; i++)
        {
            if (!FrameRoot.Transform.GetChild(i).gameObject.activeSelf)
                hideCount++;
        }

        totalCount -= hideCount;

        float newSize = FrameGrid.padding.top + FrameGrid.padding.bottom;
        newSize += (FrameGrid.cellSize.y * totalCount) + (FrameGrid.spacing.y * (totalCount - 1));
        FrameRoot.RectTransform.sizeDelta = new Vector2(FrameRoot.RectTransform.sizeDelta.x, newSize);
    }

    /// <summary>
    /// Shows the "no dragons" text with a scale and fade-in, and records when OnUpdate should start
    /// hiding it.
    /// </summary>
    private void PlayNoDragonsEffect()
    {
        noDraongsText.enabled = true;
        noDragonScaleEffect.transform.localScale = Vector3.zero;
        noDragonScaleEffect.PlayFormShowScaleAnimation();
        noDragonFadeEffect.AlphaShow(true, WAIT_ELEMENT_EFFECT_TIME);
        noItemTextEndShow = Time.time + TEXT_SHOW_TIME;

        textAnimation = PlayTextAnimation.Show;
    }

    private void HideNoDragonsEffect()
    {
        noDragonScaleEffect.PlayFormScaleHideAnimation();
        noDragonFadeEffect.AlphaShow(false, WAIT_ELEMENT_EFFECT_TIME);

        textAnimation = PlayTextAnimation.Hide;
    }

    /// <summary>
    /// Switches the animator to the result view and fills the result text; WinAttack and WinDefence
    /// insert 1 into their text, Win inserts the gold reward, and a loss picks the main enemy text
    /// when the opponent was the main enemy dragon. None leaves the text as it was.
    /// </summary>
    private void ShowResult()
    {
        if (formAnimator != null)
        {
            formAnimator.SetTrigger("HideBase");
            formAnimator.SetTrigger("ShowResult");
        }

        ResultButton.interactable = true;

        if (ResultText != null)
        {
            string text = string.Empty;

            switch (fightResultState)
            {
                case PvPFightResult.WinAttack:
                    text = localizationManager.Translate("pvp_win_attack");
                    ResultText.text = string.Format(text, 1);
                    break;

                case PvPFightResult.WinDefence:
                    text = localizationManager.Translate("pvp_win_defence");
                    ResultText.text = string.Format(text, 1);
                    break;

                case PvPFightResult.Win:
                    ResultText.text = string.Format(localizationManager.Translate("pvp_win"), goldReward);
                    break;

                case PvPFightResult.Lose:
                    string loseText = isMainEnemyDragonAttack ? "main_enemy_dragon_won" : "pvp_lose";
                    ResultText.text = localizationManager.Translate(loseText);
                    break;
            }
        }
    }

    /// <summary>
    /// Runs every frame for the life of the form. It retries the pending second pass of Show, drops
    /// a finished explosion effect, clears island data a frame after a hide once the camera is
    /// still, hides the "no dragons" text when its time is up, and advances the fight state
    /// machine.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        bool isTransitionCompleted = fxManager.GetAttackTransitionFxBehaviour().IsFinished;

        if (isShowTriggered && !IsOpen && !CameraBehaviour.Instance.IsInAnimation && isTransitionCompleted)
        {
            Show();
        }

        if (ExplodeFx != null && ExplodeFx.IsFinished)
        {
            ExplodeFx = null;
        }

        if (isHideTriggered && !IsOpen && !CameraBehaviour.Instance.IsInAnimation)
        {

            // Post-decrement: with skipFrames at 1 the first qualifying frame only lowers it to 0
            // and the second frame performs the reset.
            if (skipFrames-- == 0)
            {
                isHideTriggered = false;
                islandData = null;
                isIslandReady = false;
                skipFrames = 1;
            }
        }

        if (textAnimation == PlayTextAnimation.Show)
        {
            if (Time.time > noItemTextEndShow)
            {
                HideNoDragonsEffect();
            }
        }

        UpdateFight();
    }

    /// <summary>
    /// Scales the current target avatar away and starts the target change states in UpdateFight.
    /// </summary>
    private void changeRival()
    {
        targetAvatarFrame.ScaleOutToZero();
        fightState = PVPFightState.StartChangeTarget;
        stateWaitTime = START_CHANGE_TARGET_TIME;
    }

    /// <summary>
    /// States advance one step per call, with a deadline check or a flag check. WaitReferee and
    /// FightComplete have no case, so the machine rests in them until OnRefereeAnimEvent or
    /// ResetAfterFight changes the state.
    /// </summary>
    private void UpdateFight()
    {
        switch (fightState)
        {
            case PVPFightState.None:
                break;

            case PVPFightState.WaitFlyToIsland:
                // The player's viking flies in only after the second pass of Show; the flag is
                // cleared so this happens once per opening.
                if (isFormShowReady)
                {
                    formManager.SetDragonColor(vikingEffect);
                    vikingEffect.FlyToColiseum();
                    isFormShowReady = false;

                    if (isMainEnemyDragonAttack)
                    {
                        // For the main enemy, the evil viking follows the player's viking one
                        // second later instead of flying in with the reply.
                        stateWaitTime = Time.time + 1.0f;
                        fightState = PVPFightState.WaitMainEnemyFlyToIsland;                        
                    }
                    else
                    {
                        stateWaitTime = Time.time + FIGHT_TIME;
                        fightState = PVPFightState.ShowFightButton;
                    }
                }   
                break;
                
            case PVPFightState.WaitMainEnemyFlyToIsland:
                if (Time.time > stateWaitTime)
                {
                    evilVikingEffect.FlyToColiseum();
                    stateWaitTime = Time.time + FIGHT_TIME;
                    fightState = PVPFightState.ShowFightButton;
                }
                break;

            case PVPFightState.ShowFightButton:
                // While the change target panel is open the state waits here, so the buttons do
                // not reappear over the panel.
                if (!isChangeTargetPanelOpen)
                {
                    FightButton.gameObject.SetActive(targetHasDragon);
                    FightButtonScaleEffect.transform.localScale = Vector3.zero;
                    FightButtonScaleEffect.SimpleShowAnimation();
                    SkipButton.gameObject.SetActive(targetHasDragon);
                    SkipButtonScaleEffect.transform.localScale = Vector3.zero;
                    SkipButtonScaleEffect.SimpleShowAnimation();
                    fightState = PVPFightState.WaitFightClick;
                }
                break;

            case PVPFightState.ShowReferee:
                if (Time.time > stateWaitTime)
                {
                    PVPIsland pvpIsland = IslandCollection.Instance.GetPVPIsland();
                
                    if (pvpIsland != null)
                    {
                        Vector3 pos = pvpIsland.Root.position;
                        // The referee's animation events drive the next states through
                        // OnRefereeAnimEvent, so the machine waits in WaitReferee until they
                        // arrive.
                        refereeEffect = fxManager.CreateEffect("Referi", pos) as PVPRefereeFxBehaviour;
                        refereeEffect.ShowReferee();
                        refereeEffect.OnAnimEvent += OnRefereeAnimEvent;
                    }

                    fightState = PVPFightState.WaitReferee;
                }

                break;

            // Each dragon is shown once and the machine returns to WaitReferee for the referee's
            // next event.
            case PVPFightState.ShowLeftDragon:
                pvpDragonFrame.SetState(PVPDragonState.Show);
                fightState = PVPFightState.WaitReferee;
                break;

            case PVPFightState.ShowRightDragon:
                targetPvpDragonFrame.SetState(PVPDragonState.Show);
                fightState = PVPFightState.WaitReferee;
                break;

            // Opens the versus panel and starts both fight animations, then waits WAIT_VERSUS_TIME
            // and START_FIGHT_TIME before the fight itself, 1 s in total.
            case PVPFightState.WaitStart:
                if (Time.time > stateWaitTime)
                {
                    ShowVersusPanel(true);
                    pvpDragonFrame.SetState(PVPDragonState.FightLeft);
                    targetPvpDragonFrame.SetState(PVPDragonState.FightRight);

                    stateWaitTime = Time.time + WAIT_VERSUS_TIME;
                    fightState = PVPFightState.PlayVersusAnim;
                }

                break;

            case PVPFightState.PlayVersusAnim:
                if (Time.time > stateWaitTime)
                {
                    stateWaitTime = Time.time + START_FIGHT_TIME;
                    fightState = PVPFightState.StartFight;
                }

                break;

            case PVPFightState.StartFight:
                if (Time.time > stateWaitTime)
                {
                    ShowVersusPanel(false);
                    PVPIsland pvpIsland = IslandCollection.Instance.GetPVPIsland();
                    
                    if (pvpIsland != null)
                    {
                        Vector3 pos = pvpIsland.Root.position;
                        fightDustEffect = fxManager.CreateEffect("Coliseum_fighting", pos + shift);
                    }

                    // Both flags start true so the first Fight tick gives each viking a fight
                    // animation; later ones follow each OnStateComplete callback.
                    isVikingStateReady = true;
                    isEnemyVikingStateReady = true;
                    elementEffectWaitTime = Time.time + WAIT_ELEMENT_EFFECT_TIME;
                    stateWaitTime = Time.time + FIGHT_TIME;
                    fightState = PVPFightState.Fight;
                    formManager.PlaySound("arena_battle");
                }

                break;

            case PVPFightState.Fight:
                if (Time.time > stateWaitTime)
                {
                    // After FIGHT_TIME the fight ends only once the outcome is known; until then
                    // the element effects and viking animations keep playing. The loser is moved
                    // to the centre and plays its death state.
                    if (isFightResultReady || isMainEnemyDragonAttack)
                    {
                        if (fightResultState == PvPFightResult.Lose)
                        {
                            pvpDragonFrame.MoveToCenter(true);
                            pvpDragonFrame.SetState(PVPDragonState.Death);
                        }
                        else
                        {
                            targetPvpDragonFrame.MoveToCenter(true);
                            targetPvpDragonFrame.SetState(PVPDragonState.Death);
                        }

                        formManager.PlaySound("arena_battle_explosion");
                        stateWaitTime = Time.time + WAIT_LOOSER_TIME;
                        fightState = PVPFightState.TheWinnerIs;
                        break;
                    }
                }

                // Every WAIT_ELEMENT_EFFECT_TIME an element effect appears at the next offset,
                // alternating between the player's dragon and the target's, so a 3 s fight shows
                // about ten effects, one per offset.
                if (Time.time > elementEffectWaitTime)
                {
                    PVPIsland pvpIsland = IslandCollection.Instance.GetPVPIsland();

                    if (pvpIsland != null)
                    {
                        Vector3 shiftY = elementShiftList[elementShiftCounter];
                        Vector3 pos = pvpIsland.Root.position + shiftY;

                        elementEffectState *= -1;
                        string effectName = string.Empty;

                        if (elementEffectState > 0)
                        {
                            effectName = elementEffectDictionary[pvpDragonFrame.Element];
                        }
                        else
                        {
                            effectName = elementEffectDictionary[targetPvpDragonFrame.Element];
                        }

                        fxManager.CreateEffect(effectName, pos + shift);
                        elementShiftCounter++;

                        if (elementShiftCounter >= elementShiftList.Count)
                        {
                            elementShiftCounter = 0;
                        }
                    }

                    elementEffectWaitTime = Time.time + WAIT_ELEMENT_EFFECT_TIME;
                }

                if (isVikingStateReady)
                {
                    // Random.Range with integer bounds excludes the upper bound, so this picks one
                    // of the fight animations 1 to 5.
                    int number = UnityEngine.Random.Range(1, 6);
                    vikingEffect.SetState(PVPVikingState.Fight, number);
                    isVikingStateReady = false;
                }

                if (isEnemyVikingStateReady)
                {
                    int number = UnityEngine.Random.Range(1, 6);

                    if (isMainEnemyDragonAttack)
                    {
                        evilVikingEffect.SetState(PVPVikingState.Fight, number);
                    }
                    else
                    {
                        targetVikingEffect.SetState(PVPVikingState.Fight, number);
                    }
                    
                    isEnemyVikingStateReady = false;
                }
                break;

            // After WAIT_LOOSER_TIME the dust effect stops, a shine plays on the island and
            // confetti plus fireworks play for any result other than a loss. Win animation numbers
            // are drawn from 1 to 4 and defeat numbers from 1 to 3. The machine then rests in
            // FightComplete and the result view opens.
            case PVPFightState.TheWinnerIs:
                if (Time.time > stateWaitTime)
                {
                    if (isFightResultReady || isMainEnemyDragonAttack)
                    {
                        PVPIsland pvpIsland = IslandCollection.Instance.GetPVPIsland();

                        if (pvpIsland != null)
                        {
                            if (fightDustEffect != null)
                            {
                                fightDustEffect.Stop();
                                fightDustEffect = null;
                            }

                            Vector3 pos = pvpIsland.Root.position;
                            FxBehaviour shineEffect = fxManager.CreateEffect("building_shine", pos + new Vector3(0, 0.5f, 0));
                            shineEffect.SetParent(pvpIsland.GetRoot());

                            if (fightResultState != PvPFightResult.Lose)
                            {
                                confettiFx = formManager.CreateEffect("confetti", pos + new Vector3(0, 1.4f, 0f));
                                formManager.PlaySound("fireworks");
                            }
                        }

                        switch (fightResultState)
                        {
                            case PvPFightResult.Win:
                            case PvPFightResult.WinAttack:
                            case PvPFightResult.WinDefence:
                                pvpDragonFrame.MoveToCenter(true);
                                pvpDragonFrame.SetState(PVPDragonState.Win);
                                int number = UnityEngine.Random.Range(1, 4);

                                if (isMainEnemyDragonAttack)
                                {
                                    evilVikingEffect.SetState(PVPVikingState.Defeat, number);
                                }
                                else
                                {
                                    targetVikingEffect.SetState(PVPVikingState.Defeat, number);
                                }

                                number =  UnityEngine.Random.Range(1, 5);
                                vikingEffect.SetState(PVPVikingState.Win, number);

                                if (formManager != null)
                                    formManager.PlaySound("arena_win");

                                break;

                            case PvPFightResult.Lose:
                                targetPvpDragonFrame.MoveToCenter(true);
                                targetPvpDragonFrame.SetState(PVPDragonState.Win);
                                number =  UnityEngine.Random.Range(1, 4);
                                vikingEffect.SetState(PVPVikingState.Defeat, number);
                                number =  UnityEngine.Random.Range(1, 5);

                                if (isMainEnemyDragonAttack)
                                {
                                    evilVikingEffect.SetState(PVPVikingState.Win, number);
                                }
                                else
                                {
                                    targetVikingEffect.SetState(PVPVikingState.Win, number);
                                }
                                    
                                if (formManager != null)
                                    formManager.PlaySound("arena_lose");

                                break;
                        }
                        fightState = PVPFightState.FightComplete;
                        ShowResult();
                    }
                }

                break;

            // Sends the current enemy viking away and plays one of two leave sounds, chosen by
            // Random.Range(0, 2) as 0 or 1. The wait set first is overwritten, so WaitChangeTarget
            // waits 1 s.
            case PVPFightState.StartChangeTarget:
                if (Time.time > stateWaitTime)
                {
                    formManager.PlaySound("dragon_leave");

                    stateWaitTime = Time.time + START_CHANGE_TARGET_TIME;
                    fightState = PVPFightState.WaitChangeTarget;

                    if (isMainEnemyDragonAttack)
                    {
                        evilVikingEffect.SetState(PVPVikingState.FlyAway, 0);
                    }
                    else
                    {
                        targetVikingEffect.SetState(PVPVikingState.FlyAway, 0);
                    }

                    stateWaitTime = Time.time + 1f;

                    if (formManager != null)
                    {
                        int number = UnityEngine.Random.Range(0, 2);
                        formManager.PlaySound("evil_viking_away_" + number);                        
                    }
                }

                break;

            // Puts the new target's avatar data in place, then waits WAIT_LOOSER_TIME before the
            // buttons come back through ShowFightButton.
            case PVPFightState.WaitChangeTarget:
                if (Time.time > stateWaitTime)
                {
                    targetAvatarFrame.Data = avatarFrameDataToChange;
                    avatarFrameDataToChange = null;

                    stateWaitTime = Time.time + WAIT_LOOSER_TIME;
                    fightState = PVPFightState.ShowNewTargetAvatar;
                }

                break;

            case PVPFightState.ShowNewTargetAvatar:
                if (Time.time > stateWaitTime)
                {
                    fightState = PVPFightState.ShowFightButton;
                    if (formManager != null)
                        formManager.PlaySound("enemy_set_flag");

                    // Turns the UI event system back on once the new target is shown.
                    FormManager.GetEventSystem().enabled = true;
                }

                break;
        }
    }

    /// <summary>
    /// Unsubscribes after the first load so the handler runs only once.
    /// </summary>
    private void OnPVPIslandLoadReady(object sender, EventArgs e)
    {
        IslandCollection.Instance.onUniqueIslandLoadReady -= OnPVPIslandLoadReady;
        PVPIsland pvpIsland = IslandCollection.Instance.GetPVPIsland();

        if (pvpIsland != null)
        {
        }
    }

    private void OnFightButtonScaleFinish(object sender, EventArgs e)
    {
        FightButtonBreath();
    }

    /// <summary>
    /// Called when a fight button scale finishes. During the referee, start and fight states the
    /// button shrinks to zero over 0.5 s; in the idle and waiting states it pulses to 1.1 and back
    /// over 1 s each. With breathing turned off both targets become 1, so the button stays still
    /// but keeps the same timing.
    /// </summary>
    private void FightButtonBreath()
    {
        switch (fightState)
        {
            case PVPFightState.ShowReferee:
            case PVPFightState.WaitStart:
            case PVPFightState.Fight:
                if (FightButtonScaleEffect != null)
                {
                    List<Vector3> sequence = new List<Vector3>()
                    {
                        Vector3.zero
                    };

                    List<float> time = new List<float>()
                    {
                        0.5f
                    };

                    FightButtonScaleEffect.Scale(sequence, time);
                }
                break;

            case PVPFightState.None:
            case PVPFightState.WaitFlyToIsland:
            case PVPFightState.ShowFightButton:
            case PVPFightState.WaitFightClick:
                if (FightButtonScaleEffect != null)
                {
                    List<Vector3> sequence = new List<Vector3>()
                    {
                        new Vector3(1.1f, 1.1f, 1f),
                        Vector3.one
                    };

                    if (!formManager.BreathEnable)
                    {
                        for (int i = 0; i < sequence.Count; i++)
                        {
                            sequence[i] = Vector3.one;
                        }
                    }

                    List<float> time = new List<float>()
                    {
                        1f,
                        1f
                    };

                    FightButtonScaleEffect.Scale(sequence, time);
                }
                break;
        }
    }

    private void OnSkipButtonScaleFinish(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Showing starts the panel at 12 times its size, shrinks it to normal over 0.4 s and then
    /// bounces it to 1.1 and 1.05 in 0.08 s steps, 0.72 s in all, while fading in over 0.4 s.
    /// Hiding pops it to 1.5 and back in 0.2 s while fading out over the same time.
    /// </summary>
    private void ShowVersusPanel(bool enable)
    {
        if (enable)
        {
            VersusPanelScaleEffect.transform.localScale = new Vector3(12f, 12f, 12f);
            List<Vector3> sequence = new List<Vector3>()
            {
                Vector3.one,
                new Vector3(1.1f,1.1f,1.1f),
                Vector3.one,
                new Vector3(1.05f,1.05f,1.05f),
                Vector3.one
            };

            List<float> time = new List<float>()
            {
                0.4f,
                0.08f,
                0.08f,
                0.08f,
                0.08f
            };

            VersusPanelScaleEffect.Scale(sequence, time);
            VersusPanelFadeEffect.AlphaShow(true, 0.4f);
        }
        else
        {
            List<Vector3> sequence = new List<Vector3>()
                {
                    new Vector3(1.5f, 1.5f, 1.5f),
                    Vector3.one,
                };

            List<float> time = new List<float>()
                {
                    0.1f,
                    0.1f
                };

            VersusPanelScaleEffect.Scale(sequence, time);
            VersusPanelFadeEffect.AlphaShow(false, 0.2f);
        }
    }

    /// <summary>
    /// The sender is a boxed int event id: 0 spawns an explosion two units above the island root, 1
    /// starts the prize animation for an attack or defence win, whose end reaches
    /// OnDragonPrizeFinish.
    /// </summary>
    private void OnDragonAnimEvent(object sender, EventArgs e)
    {
        int value = (int)sender;

        if (value == 0)
        {
            PVPIsland pvpIsland = IslandCollection.Instance.GetPVPIsland();
            
            if (pvpIsland != null)
            {
                Vector3 pos = pvpIsland.Root.position;
                fxManager.CreateEffect("AttackExplosion", pos + new Vector3(0f, 2f, 0f));
            }
        }
        else if (value == 1)
        {
            switch (fightResultState)
            {
                case PvPFightResult.WinAttack:
                    pvpDragonFrame.ShowPrizeAnimation(true);
                    break;

                case PvPFightResult.WinDefence:
                    pvpDragonFrame.ShowPrizeAnimation(false);
                    break;

                case PvPFightResult.Lose:
                    break;
            }
        }
    }

    /// <summary>
    /// Event 0 of the player's viking creates the emblem once, sets its image to the player's
    /// shield and plays the avatar scale-in. The avatar scale runs even when the island is missing,
    /// and it needs avatarFrame, which the attack info reply creates.
    /// </summary>
    private void OnVikingAnimEvent(object sender, EventArgs e)
    {
        int value = (int)sender;

        if (value == 0)
        {
            PVPIsland pvpIsland = IslandCollection.Instance.GetPVPIsland();

            if (pvpIsland != null)
            {
                if (gerbEffect == null)
                {
                    gerbEffect = fxManager.CreateEffect("gerbPref", Vector3.zero) as EmblemFxBehaviur;
                    gerbEffect.SetParent(pvpIsland.EnemyGerbHolder);
                    gerbEffect.ResetPositionAndScale();
                }

                if (avatarFrame != null && avatarFrame.Data != null)
                {
                    gerbEffect.SetImage(avatarFrame.Data.Shield);
                }
            }

            avatarFrame.ScalePlay();
        }
    }

    /// <summary>
    /// Event 0 places the enemy's emblem and scales in the enemy avatar like the player's side;
    /// event 1 stops and drops the emblem, so the next event 0 creates a new one for the next
    /// target.
    /// </summary>
    private void OnEnemyVikingAnimEvent(object sender, EventArgs e)
    {
        int value = (int)sender;

        if (value == 0)
        {
            PVPIsland pvpIsland = IslandCollection.Instance.GetPVPIsland();

            if (pvpIsland != null)
            {
                if (enemyGerbEffect == null)
                {
                    enemyGerbEffect = fxManager.CreateEffect("gerbPref", Vector3.zero) as EmblemFxBehaviur;
                    enemyGerbEffect.SetParent(pvpIsland.GerbHolder);
                    enemyGerbEffect.ResetPositionAndScale();
                }

                if (targetAvatarFrame != null && targetAvatarFrame.Data != null)
                {
                    enemyGerbEffect.SetImage(targetAvatarFrame.Data.Shield);
                }
            }

            targetAvatarFrame.ScalePlay();
        }
        else if (value == 1)
        {
            if (enemyGerbEffect != null)
            {
                enemyGerbEffect.StopEmblem();
                enemyGerbEffect = null;
            }
        }
    }

    /// <summary>
    /// Lets the Fight state pick a new random fight animation after the current one completes,
    /// which keeps the player's viking animating for the whole fight.
    /// </summary>
    private void OnVikingStateComplete(object sender, EventArgs e)
    {
        isVikingStateReady = true;
    }

    private void OnEnemyVikingStateComplete(object sender, EventArgs e)
    {
        isEnemyVikingStateReady = true;
    }

    /// <summary>
    /// Maps the referee's animation events in order: 0 shows the player's dragon, 1 shows the
    /// target's dragon, 2 moves on to WaitStart; other values are ignored.
    /// </summary>
    private void OnRefereeAnimEvent(object sender, EventArgs e)
    {
        int value = (int)sender;

        switch (value)
        {
            case 0:
                fightState = PVPFightState.ShowLeftDragon;
                break;

            case 1:
                fightState = PVPFightState.ShowRightDragon;
                break;

            case 2:
                fightState = PVPFightState.WaitStart;
                break;
        }
    }

    /// <summary>
    /// Subscribed on the second pass of Show; keeps the revenge frame visibility up to date every
    /// frame while the open animation runs and removes itself once it ends.
    /// </summary>
    private void OnScrollShowUpdate(object sender, EventArgs e)
    {
        if (IsInAnimation)
        {
            CheckFrames();
        }
        else
        {
            RootGuiControl.OnUpdate -= OnScrollShowUpdate;
        }
    }

    /// <summary>
    /// Returns the form to its pre-fight state: stops the scroll watcher, clears the target change
    /// and show flags, stops and drops the emblems and dust, resets the vikings and sets fightState
    /// to None so UpdateFight does nothing. isHideTriggered starts the delayed island cleanup in
    /// OnUpdate.
    /// </summary>
    private void ResetAfterFight()
    {
        needSubscribeUpdate = true;
        RootGuiControl.OnUpdate -= OnScrollShowUpdate;
        FightButton.gameObject.SetActive(false);
        isChangeTargetPanelOpen = false;
        isAfterChangeNewTarget = false;
        isFormShowReady = false;
        isHideTriggered = true;
        fightState = PVPFightState.None;

        if (vikingEffect != null)
            vikingEffect.Reset();

        if (targetVikingEffect != null)
            targetVikingEffect.Reset();

        if (evilVikingEffect != null)
            evilVikingEffect.Reset();

        if (gerbEffect != null)
        {
            gerbEffect.StopEmblem();
            gerbEffect = null;
        }

        if (enemyGerbEffect != null)
        {
            enemyGerbEffect.StopEmblem();
            enemyGerbEffect = null;
        }

        if (fightDustEffect != null)
        {            
            fightDustEffect.Stop();
            fightDustEffect = null;
        }

        // Restores the normal dragon picker panel that the second pass of Show swapped out for a
        // main enemy attack.
        if (isMainEnemyDragonAttack)
        {
            basePanel.gameObject.SetActive(true);
            mainEnemyDragonBasePanel.gameObject.SetActive(false);
        }
    }

    private enum PlayTextAnimation
    {
        None,
        Show,
        Hide
    }
}
