/*
 * Runs the lobby's island map: a snapping horizontal scroller of 21 island tiles and, for the
 * island in view, a defence panel of four dragon slots and an attack panel with the attacker and a
 * countdown. Show picks the island (a pending attack target or the player's current island),
 * reloads battle data and arms a per-frame sequence in OnUpdate. That sequence widens the Content
 * strip, initialises the scroller and fades the map in. Hide runs in two passes: it fades out and
 * shrinks Content, then calls Hide again to finish. Snapping to a tile sets Id and rebuilds the
 * panels through Refresh, while choosing a defender goes through a one-shot event subscription, a
 * server command and a one-shot reply callback that updates DragonsManager's positions.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

internal class MapForm : GuiForm
{
    private const int FRAME_GENERAL = 0;
    /// <summary>
    /// Alpha for a dimmed section when IsDefenceShow or IsAttackShow is false, and also the second
    /// argument passed to AlphaShow during Hide.
    /// </summary>
    private const float ALPHA_ELEMENTS_MIN = 0.3f;
    /// <summary>
    /// Seconds OnUpdate waits after the base show animation ends before it starts widening Content.
    /// </summary>
    private const float SHOW_ANIM_DELAY = 0.01f;
    /// <summary>
    /// Seconds over which Content is widened on show and narrowed on hide; each frame's step is
    /// scaled by Time.deltaTime divided by this value.
    /// </summary>
    private const float CONTENT_EXPAND_TIME = 0.2f;

    private GuiControl Content;
    private GuiControl Ribbon;
    private GuiControl MapItemsRoot;
    private GuiControl ClickHandler;
    private GuiControl ScrollBase;
    private FadeSpriteEffect RibbonFadeEffect;
    private Button CloseButton;
    private ScrollSnapRect snapScroller;
    private GuiControl DefencePanel;
    private GuiControl DefenceGrid;
    private GuiControl AttackPanel;
    private GuiControl AttackRoot;
    private TimerController RootTimer;
    private TimerController AttackTimer;
    private FadeSpriteEffect fadeAttackSection;
    private FadeSpriteEffect fadeDefSection;
    private FadeSpriteEffect fadeScrollBase;
    private DragonItemFrame attackDragon;
    private ILogger logger;

    /// <summary>
    /// Defence slots: index 0 is the player's own dragon, 1 and 2 are friend dragons, 3 is the
    /// random dragon; Refresh creates the frames lazily.
    /// </summary>
    private DragonItemFrame[] defenceDragons = new DragonItemFrame[4];
    /// <summary>
    /// One tile per island, indexed by island id, so Id serves directly as an index here and as the
    /// scroller page.
    /// </summary>
    private MapFrame[] frames = new MapFrame[21];
    /// <summary>
    /// Island currently in view; -1 until Show or a snap sets it.
    /// </summary>
    private int Id = -1;
    /// <summary>
    /// Island to open on the next Show, set when a dragonislandattack message arrives; Show uses it
    /// and then resets it to -1.
    /// </summary>
    public int IslandShowId = -1;
    /// <summary>
    /// Dragon picked in the defence form, held from OnDragonChosen until the dragonpositionchange
    /// reply is applied; -1 means none is pending.
    /// </summary>
    private int DragonId = -1;

    /// <summary>
    /// Set by a tile click so the final hide step also moves the camera to the island.
    /// </summary>
    private bool isIslandClicked = false;

    private bool isDefenceShow = true;
    private bool isAttackShow = true;
    /// <summary>
    /// Set once the defence is complete (see CheckCompleteCondition); it blocks slot clicks and
    /// lets the root timer close the map.
    /// </summary>
    public bool blockActions = false;
    /// <summary>
    /// Set when Content finishes widening; the next update with the form open and idle starts the
    /// fade-in.
    /// </summary>
    private bool FadeTriggered = false;
    /// <summary>
    /// True while the ribbon fade-in runs, which keeps IsInAnimation true until OnFadeEffectOpen
    /// clears it.
    /// </summary>
    private bool OnFadingChange = false;

    private float contentSize;
    /// <summary>
    /// Width animation endpoints, shared by the widen-on-show and shrink-on-hide sequences.
    /// </summary>
    private float targetSize;
    private float startSize;

    public MapForm(FormManager formManager, LocalizationManager localizationManager, ILogger logger) : base(
        formManager, localizationManager)
    {
        this.logger = logger;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.MapForm; }
    }

    public override string PrefabName
    {
        get { return "MapForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // If the base class found no prefab root, nothing is wired and the form stays inert.
        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();

        // Server pushes about island attacks are received for the life of the form, even while it
        // is hidden; Dispose removes this callback.
        ClientTransportManager.Instance.Transport.AddCallback("dragonislandattack",
            OnDragonIslandAttack);
    }

    /// <summary>
    /// Looks up child controls by name. Most lookups are null-checked so a missing child only turns
    /// that feature off, but the tile loop needs MapItemsRoot to exist.
    /// </summary>
    public void InitControls()
    {
        Content = RootControl.Find("Content");
        Ribbon = RootControl.Find("Ribbon");
        if (Ribbon != null)
        {
            RibbonFadeEffect = Ribbon.GetComponent<FadeSpriteEffect>();
            if (RibbonFadeEffect != null)
            {
                // The ribbon starts invisible and is faded in by OnUpdate once Content has
                // widened.
                RibbonFadeEffect.SetAlpha(0);
            }
        }


        MapItemsRoot = RootControl.Find("MapItemsScroll");
        if (MapItemsRoot != null)
        {
            // This fade effect is added at runtime rather than found on the prefab, and starts at
            // alpha 0 so the tiles can be faded in later.
            fadeScrollBase = MapItemsRoot.gameObject.AddComponent<FadeSpriteEffect>();
            fadeScrollBase.SetAlpha(0);
        }
        for (int i = 0; i < frames.Length; ++i)
        {
            // Tile ids match their index, and every tile reports clicks to OnIslandClick.
            var frame = new MapFrame(formManager, localizationManager);
            frame.SetItemFrame(MapItemsRoot.Transform);
            frame.Id = i;
            frame.OnIslandClick += OnIslandClick;
            frame.Enable();
            frames[i] = frame;
        }

        ScrollBase = RootControl.Find("ScrollBase");
        if (ScrollBase != null)
        {
            snapScroller = ScrollBase.GetComponent<ScrollSnapRect>();
            // Snap and drag events drive changes of Id and the hiding of the panels during a
            // swipe.
            snapScroller.OnSnappedElement += OnSnappedElement;
            snapScroller.OnDragStarted += OnDragStarted;
            snapScroller.OnDragEnded += OnDragEnded;
        }
        
        var button = RootControl.Find("CloseButton");
        if (button != null)
        {
            CloseButton = button.GetComponent<Button>();
            if (CloseButton != null)
            {
                CloseButton.onClick.AddListener(CloseButtonClick);
            }
        }

        RootTimer = RootControl.gameObject.GetComponent<TimerController>();
        if (RootTimer != null)
        {
            // Fires after CheckCompleteCondition starts a one-second countdown; the map closes
            // only if actions are still blocked when it ends.
            RootTimer.OnTimerEnd += () =>
            {
                if (blockActions)
                {
                    formManager.ShowSceneForms(FormType.MapForm);
                }
            };
        }

        DefencePanel = RootControl.Find("DefencePanel");
        if (DefencePanel != null)
        {
            fadeDefSection = DefencePanel.GetComponent<FadeSpriteEffect>();
        }

        DefenceGrid = RootControl.Find("DefenceGrid");
        AttackPanel = RootControl.Find("AttackPanel");
        if (AttackPanel != null)
        {
            fadeAttackSection = AttackPanel.GetComponent<FadeSpriteEffect>();
            AttackRoot = AttackPanel.Find("AttackRoot");
            var timer = AttackPanel.Find("TimerText");
            if (timer != null)
            {
                AttackTimer = timer.GetComponent<TimerController>();
            }

            if (AttackTimer != null)
            {
                // When the attack countdown runs out, battle data is reloaded and the panels are
                // rebuilt for the same island.
                AttackTimer.OnTimerEnd += () =>
                {
                    DragonsManager.Instance.RefreshDragonsBattleInfo();
                    Refresh();
                };
            }
        }
        ClickHandler = RootControl.Find("ClickHandler");

        if (MapItemsRoot != null)
        {
            // Tiles stay hidden until the fade-in step in OnUpdate shows them.
            MapItemsRoot.gameObject.SetActive(false);
        }

        // All show and hide animation runs from this per-frame callback.
        RootGuiControl.OnUpdate += OnUpdate;
    }

    private void OnScrollValueChange(Vector2 scrollPos)
    {
        CheckFrames();
    }

    /// <summary>
    /// Enables content only for the three tiles starting at the scroller's current page. Tile i has
    /// id i+1 and is active when tapePos &lt;= id &lt; tapePos + 3; with CurrentId 5, the tiles at
    /// indices 4, 5 and 6 are active and all others are not.
    /// </summary>
    private void CheckFrames()
    {
        if (snapScroller == null)
        {
            return;
        }

        var cellsize = snapScroller.cellSize.x;

        var tapePos = snapScroller.CurrentId;
        var frameinRow = 3;
        var id = 1;
        if (frames != null && frames.Length > 0)
        {
            for (int i = 0; i < frames.Length; ++i)
            {
                bool activated = id >= tapePos && id < tapePos + frameinRow;
                frames[i].ActivateContent(activated);
                id++;
            }
        }

    }

    /// <summary>
    /// Rebuilds the defence and attack panels for island Id from DragonsManager's battle info; both
    /// panels are shown only when that island has an attack. It does nothing while hiding, so the
    /// panels that Hide turned off stay off.
    /// </summary>
    private void Refresh()
    {
        if (IsHideTriggered)
        {
            return;
        }

        var info = DragonsManager.Instance.GetBattleInfoByIslandId(Id);
        if (DefencePanel != null)
        {
            DefencePanel.gameObject.SetActive(info != null);
            if (DefencePanel.gameObject.activeSelf)
            {
                // Island position of the player's own dragon; -1 means no own dragon defends this
                // island, so slot 0 shows a breathing plus icon inviting a choice.
                var my = DragonsManager.Instance.GetDragonPositionByIslandId(Id);
                // Slot frames are created once and reused; later calls only change their data and
                // icon.
                if (defenceDragons[0] == null)
                {
                    var frame = new DragonItemFrame(formManager, localizationManager);
                    frame.SetItemFrame(DefenceGrid.Transform);
                    frame.OnItemClick += OnItemClick;
                    frame.SetCustomText(localizationManager.Translate("my_dragon"));
                    defenceDragons[0] = frame;
                }

                if (my == -1)
                {
                    defenceDragons[0].Data = new DragonsFrameItemData();
                    defenceDragons[0].SetIconState(DragonItemIconState.PlusIcon);
                    defenceDragons[0].PlayBreatheAnimation();
                    defenceDragons[0].Enable(true);
                }
                else
                {
                    defenceDragons[0].Data = new DragonsFrameItemData(DragonsManager.Instance.DragonsDictionary[my], -1);
                    defenceDragons[0].SetIconState(DragonItemIconState.DragonIcon);
                    defenceDragons[0].StopBreatheAnimation();
                    defenceDragons[0].Enable(true);
                }
                if (info != null)
                {
                    // Slots 1 and 2 take the attack's two friend dragons and slot 3 takes its
                    // random dragon; only the friend slots get a click handler.
                    for (int i = 1; i < defenceDragons.Length; ++i)
                    {
                        Dragon.DragonData dd = null;
                        var name = string.Empty;
                        switch (i)
                        {
                            case 1:
                                dd = info.Friend1Dragon;
                                name = localizationManager.Translate("frnds");
                                break;
                            case 2:
                                dd = info.Friend2Dragon;
                                name = localizationManager.Translate("frnds");
                                break;
                            case 3:
                                dd = info.RandomDragon;
                                name = localizationManager.Translate("rnd");
                                break;
                        }

                        if (defenceDragons[i] == null)
                        {
                            var frame = new DragonItemFrame(formManager, localizationManager);
                            frame.SetItemFrame(DefenceGrid.Transform);
                            if(i != 3)
                                frame.OnItemClick += OnFriendClick;
                            frame.SetCustomText(name);
                            defenceDragons[i] = frame;
                        }

                        if (i != 3)
                        {
                            if (dd == null)
                            {
                                defenceDragons[i].Data = new DragonsFrameItemData();
                                // An empty friend slot breathes while InviteCount is below its
                                // index and otherwise shows a still yellow plus. With InviteCount
                                // 1, slot 1 gets the yellow plus and slot 2 the breathing plus.
                                if (info.InviteCount < i)
                                {
                                    defenceDragons[i].SetIconState(DragonItemIconState.PlusIcon);
                                    defenceDragons[i].PlayBreatheAnimation();
                                }
                                else
                                {
                                    defenceDragons[i].SetIconState(DragonItemIconState.YellowPlusIcon);
                                    defenceDragons[i].StopBreatheAnimation();
                                }
                                defenceDragons[i].Enable(true);
                            }
                            else
                            {
                                defenceDragons[i].Data = new DragonsFrameItemData(dd, -1);
                                defenceDragons[i].SetIconState(DragonItemIconState.DragonIcon);
                                defenceDragons[i].StopBreatheAnimation();
                                defenceDragons[i].Enable(true);
                            }
                        }
                        else
                        {
                            // The random slot is not clickable; it shows a yellow empty icon until
                            // the attack has a random dragon.
                            if (dd == null)
                            {
                                defenceDragons[i].Data = new DragonsFrameItemData();
                                defenceDragons[i].SetIconState(DragonItemIconState.YellowEmptyIcon);
                                defenceDragons[i].Enable(true);
                            }
                            else
                            {
                                defenceDragons[i].Data = new DragonsFrameItemData(dd, -1);
                                defenceDragons[i].SetIconState(DragonItemIconState.DragonIcon);
                                defenceDragons[i].Enable(true);
                            }
                        }
                    }
                }
                else
                {
                    for (var i = 1; i < defenceDragons.Length; ++i)
                    {
                        if (defenceDragons[i] != null)
                            defenceDragons[i].Disable(true);
                    }
                }
            }
        }

        if (AttackPanel != null)
        {
            AttackPanel.gameObject.SetActive(info != null);
            // The panel is active only when info exists, so info is not null here. AttackTime is
            // compared with Time.time, so it is a moment on that same clock, and the attacker is
            // shown only while the attack is still in the future.
            if (AttackPanel.gameObject.activeSelf && info.AttackTime > Time.time)
            {
                if (AttackTimer != null)
                {
                    // The timer gets the remaining seconds: AttackTime 130 at Time.time 100 starts
                    // a 30-second countdown.
                    AttackTimer.StartTimer(info.AttackTime - Time.time);
                }

                if (attackDragon == null)
                {
                    attackDragon = new DragonItemFrame(formManager, localizationManager);
                    attackDragon.SetItemFrame(AttackRoot.Transform);

                }
                attackDragon.Data = new DragonsFrameItemData(info.DragonAttacker, -1);
                attackDragon.SetIconState(DragonItemIconState.EvilDragon);
                attackDragon.Enable();
            }
            else
            {
                // With no pending attack during the advanced tutorial, the tutorial advances to
                // its next message unless a PvE battle is being prepared.
                if (formManager.isAdvTutorialActive && !formManager.isPreparingPve)
                {
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PveEventLastWaitingMsgDefBlockToBlack, false);
                }
            }
        }
        

    }


    /// <summary>
    /// Records the click for the camera move done at the end of Hide, then closes the map the
    /// normal way.
    /// </summary>
    private void OnIslandClick(int id)
    {
        isIslandClicked = true;
        formManager.moveToIsland(id, true);
        CloseButtonClick();
    }

    /// <summary>
    /// Handles the own-dragon slot. Because &amp;&amp; binds tighter than ||, the defence form
    /// opens for a plus icon, or for a dragon icon only when the island has no battle info. The
    /// choice comes back through the DragonDefenseChosen event, and swiping is disabled in the
    /// meantime.
    /// </summary>
    private void OnItemClick(DragonItemFrame frame)
    {
        if(!formManager.CanClickPveDragon() && formManager.isAdvTutorialActive)
        {
            return;
        }
        if (blockActions)
        {
            return;
        }
        if (frame.Data.IconState == DragonItemIconState.PlusIcon ||
            frame.Data.IconState == DragonItemIconState.DragonIcon &&
            DragonsManager.Instance.GetBattleInfoByIslandId(Id) == null)
        {
            Events.EventDispatcher.Subscribe(Events.EventId.DragonDefenseChosen, OnDragonChosen);
            formManager.SetMapFormIgnoreSwipe(true);
            formManager.OpenDragonDefenseForm(Id, DragonDefenseType.Dragons);
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PveEventHideMsgAndHandByDrag, false);
            if (formManager != null)
            {
                formManager.PlaySound("tap");
            }
        }
    }

    /// <summary>
    /// Handles the two friend slots; without a social network login, the connect message box opens
    /// instead. The tutorial state call at the end runs for every click that passes the two guards,
    /// whichever branch was taken.
    /// </summary>
    private void OnFriendClick(DragonItemFrame frame)
    {
        if(!formManager.CanClickPveFriends() && formManager.isAdvTutorialActive)
        {
            return;
        }
        if (blockActions)
        {
            return;
        }
        if (!SocialNetworkManager.Instance.IsLoginned)
        {
            formManager.OpenMessageBox(MessageBoxType.FacebookConnect);
        }
        else if (frame.Data.IconState == DragonItemIconState.PlusIcon ||
                 frame.Data.IconState == DragonItemIconState.YellowPlusIcon)
        {
            Events.EventDispatcher.Subscribe(Events.EventId.DragonDefenseChosen, OnFriendChosen);
            formManager.SetMapFormIgnoreSwipe(true);
            formManager.OpenDragonDefenseForm(Id, DragonDefenseType.Friends);
            if (formManager.isAdvTutorialActive)
            {
                MonoSingleton<AnalyticsManager>.instance.SendFlowEvent("FTUE", "FriendsDragonstoDefence", null);
                MonoSingleton<AnalyticsManager>.instance.SendEventD2D("FTUE", new Hashtable {
                    {TutorialStepEnum.Dragon, "FriendsDragonstoDefence"}
                });
            }
        }
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PveEventHideMsgAndHandByFriend, true);
    }

    /// <summary>
    /// One-shot handler that unsubscribes first, so a later choice for another slot does not reach
    /// it. A negative dragon id means the form closed without a choice, and then only swipe
    /// permission is restored.
    /// </summary>
    private void OnDragonChosen(Events.EventInfo ei)
    {
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PveEventShowMsgToInviteFriendsOne, false);
        Events.EventDispatcher.Unsubscribe(Events.EventId.DragonDefenseChosen, OnDragonChosen);
        var dragonId = (int)ei.GetParameter(0);
        if (dragonId < 0)
        {
            formManager.SetMapFormIgnoreSwipe(!formManager.isCanUseChangeMap);
            return;
        }

        // Stored before CheckCompleteCondition runs, so the pending choice already counts as a
        // defender there.
        this.DragonId = dragonId;

        blockActions = CheckCompleteCondition();
        formManager.SetMapFormIgnoreSwipe(blockActions || !formManager.isCanUseChangeMap);

        // The reply callback is added before the command is sent and removes itself in
        // OnDragonPositionChange.
        ClientTransportManager.Instance.Transport.AddCallback("dragonpositionchange",
            OnDragonPositionChange);
        ClientTransportManager.SendCommand("dragonpositionchange", dragonId, Id);
    }

    private void OnFriendChosen(Events.EventInfo ei)
    {
        Events.EventDispatcher.Unsubscribe(Events.EventId.DragonDefenseChosen, OnFriendChosen);
        blockActions = CheckCompleteCondition();
        formManager.SetMapFormIgnoreSwipe(blockActions || !formManager.isCanUseChangeMap);
        Refresh();
    }

    /// <summary>
    /// Applies a successful dragonpositionchange reply (result 0) to local data; any other result,
    /// or a body that is not a Hashtable, leaves everything unchanged with DragonId still set.
    /// </summary>
    private void OnDragonPositionChange(Command cmd)
    {
        ClientTransportManager.Instance.Transport.RemoveCallback("dragonpositionchange",
            OnDragonPositionChange);
        if (cmd != null && cmd.Body != null)
        {
            var body = cmd.Body as Hashtable;
            if (body == null)
            {
                return;
            }
            var result = body.TryGet("result", -1);
            if (result != 0)
            {
                return;
            }

            // An island holds one own dragon: the first other dragon found on island Id is moved
            // off it (position -1) before the chosen one is placed. DragonId is cast directly to a
            // Dragon.Element key.
            foreach (Dragon.Element element in DragonsManager.Instance.DragonPositions.Keys)
            {
                if ((int)element == DragonId)
                {
                    continue;
                }
                var isle = DragonsManager.Instance.DragonPositions[element];
                if (isle == Id)
                {
                    DragonsManager.Instance.DragonPositions[element] = -1;
                    break;
                }
            }

            DragonsManager.Instance.DragonPositions[(Dragon.Element)DragonId] = Id;
            
            var info = DragonsManager.Instance.GetBattleInfoByIslandId(Id);
            if (info != null)
            {
                // The attack's target is updated so CheckCompleteCondition and later refreshes see
                // the new defender.
                DragonsManager.Instance.DragonAttacks[info.Id].TargetDragon =
                    DragonsManager.Instance.DragonsDictionary[DragonId];
            }
            // Only slot 0 is updated here; the rest of the panel is left as it was.
            defenceDragons[0].Data = new DragonsFrameItemData(DragonsManager.Instance.DragonsDictionary[DragonId], -1);
            defenceDragons[0].SetIconState(DragonItemIconState.DragonIcon);
            defenceDragons[0].StopBreatheAnimation();
            defenceDragons[0].Enable(true);

            DragonId = -1;
        }
    }

    /// <summary>
    /// True only when the map was opened from the invasion roulette sector, the island has an
    /// attack, a defender is set or pending, and at least two friends were invited. In that case it
    /// also starts RootTimer for one second, after which the map closes.
    /// </summary>
    private bool CheckCompleteCondition()
    {
        var info = DragonsManager.Instance.GetBattleInfoByIslandId(Id);
        if (formManager.FromInvasionRouletteSector && info != null)
        {
            if (info.TargetDragon != null || DragonId != -1)
            {
                if (info.InviteCount >= 2)
                {  
                    if (RootTimer != null) {
                        RootTimer.StartTimer(1);
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Closing is blocked during the advanced tutorial until map changes are allowed. It goes
    /// through ShowSceneForms, as the root timer and LostConnection do, rather than calling Hide
    /// directly.
    /// </summary>
    private void CloseButtonClick()
    {
        if (formManager.isAdvTutorialActive && !formManager.isCanUseChangeMap)
        {
            return;
        }

        formManager.PlaySound("tap");
        formManager.ShowSceneForms(Type);
    }


    /// <summary>
    /// Dims the defence panel to ALPHA_ELEMENTS_MIN when false; the panel's FadeSpriteEffect must
    /// exist.
    /// </summary>
    public bool IsDefenceShow
    {
        get { return isDefenceShow; }
        set
        {
            isDefenceShow = value;
            fadeDefSection.SetAlpha(value ? 1f : ALPHA_ELEMENTS_MIN);
        }
    }

    public bool IsAttackShow
    {
        get { return isAttackShow; }
        set
        {
            isAttackShow = value;
            fadeAttackSection.SetAlpha(value ? 1f : ALPHA_ELEMENTS_MIN);
        }
    }

    /// <summary>
    /// Applies tutorial highlighting to the tile of island Id and to the two panels; Id must
    /// already be a valid index, set by Show or a snap.
    /// </summary>
    public void SetHighlightState(bool back, bool islandMark, bool attackMark, bool defMark)
    {
        var frame = frames[Id];
        if (frame != null)
        {
            IsAttackShow = attackMark;
            frame.IsIslandShow = islandMark;
            IsDefenceShow = defMark;
            frame.IsBackShow = back;
        }
    }

    /// <summary>
    /// Also counts the hide sequence and the ribbon fade-in, so OnExitButton ignores presses during
    /// either.
    /// </summary>
    public override bool IsInAnimation
    {
        get { return base.IsInAnimation || IsHideTriggered || OnFadingChange; }
    }

    /// <summary>
    /// Absolute Time.time deadlines; -1 means that step has not started yet.
    /// </summary>
    float showAnimTime = -1;
    float contentExpandTime = -1;
    private bool IsShowTriggered = false;
    private bool IsContentExpanding = false;
    private bool IsHideTriggered = false;
    private bool IsFadeFinished = false;

    /// <summary>
    /// Runs three phased sequences each frame. Show: once the base animation ends, wait
    /// SHOW_ANIM_DELAY, then widen Content to the screen width over CONTENT_EXPAND_TIME, then fade
    /// in. Hide: after the fade-out, shrink Content back to 302 and call Hide again. Drag: hide the
    /// panels once a swipe goes past half a cell.
    /// </summary>
    private void OnUpdate(object sender, System.EventArgs e)
    {
        if (IsShowTriggered && !base.IsInAnimation && ScrollBase.gameObject.activeSelf)
        {
            IsShowTriggered = false;
            IsContentExpanding = true;
            showAnimTime = Time.time + SHOW_ANIM_DELAY;
        }

        if (IsContentExpanding)
        {
            if (Time.time > showAnimTime)
            {
                // On the first expanding frame, the animator is turned off so it cannot overwrite
                // Content's size, and the width endpoints are captured.
                if (contentExpandTime < 0)
                {
                    if (formAnimator != null)
                    {
                        formAnimator.enabled = false;
                    }
                    contentExpandTime = Time.time + CONTENT_EXPAND_TIME;
                    // The target width is the screen width divided by IAppConfig.ScreenCoef.
                    targetSize = Screen.width / IAppConfig.ScreenCoef;
                    startSize = Content.RectTransform.sizeDelta.x;
                }
                else if (contentExpandTime > Time.time)
                {
                    // Each step uses the fixed distance from startSize to the target, so growth is
                    // linear: from 302 to 1000 at a 0.02 s frame adds 69.8 per frame for about ten
                    // frames.
                    float diff = targetSize - startSize;
                    float add = diff * (Time.deltaTime / CONTENT_EXPAND_TIME);
                    if (Content != null)
                    {
                        Content.RectTransform.sizeDelta += new Vector2(add, 0);
                    }

                }
                else
                {
                    // Once the deadline has passed, the width is snapped to the exact target to
                    // remove accumulated step error, the fade-in is armed, and the scroller is
                    // initialised once with its scroll listener.
                    FadeTriggered = true;
                    IsContentExpanding = false;
                    contentExpandTime = -1;
                    showAnimTime = -1;
                    if (Content != null)
                    {
                        Content.RectTransform.sizeDelta = new Vector2(targetSize, Content.RectTransform.sizeDelta.y);
                    }
                    if (!snapScroller.Inited)
                    {
                        snapScroller.Init();
                        snapScroller.ScrollRect.onValueChanged.AddListener(OnScrollValueChange);
                    }
                }
            }
        }

        // The fade-in waits until the form is open and the base animation has ended.
        // OnFadingChange stays true until the ribbon's fade finishes and OnFadeEffectOpen clears
        // it.
        if (IsOpen && !base.IsInAnimation && FadeTriggered)
        {
            FadeTriggered = false;
            fadeScrollBase.SetAlpha(0);
            RibbonFadeEffect.SetAlpha(0);
            fadeScrollBase.AlphaShow(true, 0.5f);
            RibbonFadeEffect.AlphaShow(true, 0.5f);
            RibbonFadeEffect.OnFadeFinish += OnFadeEffectOpen;
            OnFadingChange = true;
            for (int i = 0; i < frames.Length; ++i)
            {
                frames[i].AlphaShow(true, 0.5f);
            }
            if (MapItemsRoot != null)
            {
                MapItemsRoot.gameObject.SetActive(true);
            }
            logger.Send("MapForm ~ MapItemsRoot is shown");
        }

        // Runs only after OnFadeFinish reports the fade-out done, and shrinks Content to 302 the
        // same way it was widened.
        if (IsHideTriggered && IsFadeFinished)
        {
            if (contentExpandTime < 0)
            {
                contentExpandTime = Time.time + CONTENT_EXPAND_TIME;
                startSize = Content.RectTransform.sizeDelta.x;
                targetSize = 302;
            }
            else if (contentExpandTime > Time.time)
            {
                float diff = targetSize - startSize;
                float add = diff * (Time.deltaTime / CONTENT_EXPAND_TIME);
                if (Content != null)
                {
                    Content.RectTransform.sizeDelta += new Vector2(add, 0);
                }

            }
            else
            {
                contentExpandTime = -1;
                IsFadeFinished = false;
                if (Content != null)
                {
                    Content.RectTransform.sizeDelta = new Vector2(targetSize, Content.RectTransform.sizeDelta.y);
                }
                // The animator is re-enabled once Content is back at its base width, and a pending
                // tile click moves the camera to the island before the form finishes hiding.
                if (formAnimator != null)
                {
                    formAnimator.enabled = true;
                }
                if (isIslandClicked)
                {
                    formManager.MoveToScene(CameraPositions.Island, false);
                    isIslandClicked = false;
                }
                // IsHideTriggered is still true, so this second Hide call takes the finishing
                // branch.
                Hide();
            }
        }

        // While dragging, both panels are hidden once the scroll moves more than half a cell from
        // where the drag began (beyond 200 with a 400-wide cell). A later snap calls Refresh,
        // which shows them again if the new island has an attack.
        if (isDragging && AttackPanel != null && DefencePanel != null && snapScroller != null &&
            (AttackPanel.gameObject.activeSelf || DefencePanel.gameObject.activeSelf))
        {
            var progress = Mathf.Abs(dragStartPosition - snapScroller.CurrentPosition.x) > snapScroller.cellSize.x / 2;
            if (progress)
            {
                AttackPanel.gameObject.SetActive(false);
                DefencePanel.gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Detaches itself so it runs once per show, and ends the fading state that IsInAnimation
    /// reports.
    /// </summary>
    private void OnFadeEffectOpen(object sender, System.EventArgs e)
    {
        RibbonFadeEffect.OnFadeFinish -= OnFadeEffectOpen;
        RibbonFadeEffect.Reset();
        fadeScrollBase.Reset();
        OnFadingChange = false;
    }

    /// <summary>
    /// Completion of the fade-out started by Hide's first pass; it detaches itself and lets
    /// OnUpdate start shrinking Content.
    /// </summary>
    private void OnFadeFinish(object sender, System.EventArgs e)
    {
        RibbonFadeEffect.OnFadeFinish -= OnFadeFinish;
        RibbonFadeEffect.SetAlpha(0);
        fadeScrollBase.SetAlpha(0);
        IsFadeFinished = true;
    }

    /// <summary>
    /// Sets the island in view, requests its friend list when it has an attack, and rebuilds the
    /// panels. It then clears the drag state so the panels are not hidden again.
    /// </summary>
    private void OnSnappedElement(int id)
    {
        if (formManager.isAdvTutorialActive && !formManager.isCanUseChangeMap)
        {
            return;
        }
        Id = id;
        var info = DragonsManager.Instance.GetBattleInfoByIslandId(id);
        if (info != null)
        {
            ClientTransportManager.SendCommand("pvefriendlist", info.Id);
        }

        Refresh();
        OnDragEnded();
    }

    /// <summary>
    /// Ignored during the tutorial while map changes are blocked, so no drag is tracked and the
    /// panels stay visible.
    /// </summary>
    private void OnDragStarted()
    {
        if (formManager.isAdvTutorialActive && !formManager.isCanUseChangeMap)
        {
            return;
        }
        isDragging = true;
        dragStartPosition = snapScroller.CurrentPosition.x;
    }

    private float dragStartPosition = -1;

    private void OnDragEnded()
    {
        isDragging = false;
        dragStartPosition = -1;
    }

    private bool isDragging = false;

    /// <summary>
    /// Stores incoming attack data under its id and marks the target island to open on the next
    /// Show; the panels are not refreshed here.
    /// </summary>
    private void OnDragonIslandAttack(Command cmd)
    {
        if (cmd != null && cmd.Body != null)
        {
            var data = cmd.Body as Hashtable;
            if (data == null)
            {
                return;
            }

            var info = Dragon.DragonBattleInfo.Read(data);
            DragonsManager.Instance.DragonAttacks[info.Id] = info;
            IslandShowId = info.TargetIslandId;
        }
    }

    /// <summary>
    /// Has no effect before InitControls finds the scroller or after Dispose.
    /// </summary>
    public void SetIgnoreSwipe(bool value)
    {
        if (snapScroller != null)
        {
            snapScroller.IgnoreSwipe = value;
        }
    }

    /// <summary>
    /// If the connection drops while the map is open, the map is closed through the form manager.
    /// </summary>
    public override void LostConnection()
    {
        if (IsOpen)
        {
            formManager.ShowSceneForms(Type);
        }
    }

    /// <summary>
    /// Battle data is reloaded before the page is chosen, so Refresh reads current info. A pending
    /// attack island takes priority over the current island and is then cleared. The expansion
    /// animation starts only after base.Show, through IsShowTriggered.
    /// </summary>
    public override void Show()
    {
        DragonsManager.Instance.RefreshDragonsBattleInfo();
        if (formManager != null)
        {
            formManager.PlaySound("open_island_map");
        }

        if (snapScroller != null)
        {
            if (IslandShowId == -1)
                Id = IslandCollection.Instance.CurrentIslandId;
            else
                Id = IslandShowId;
            snapScroller.SetPage(Id);

            Refresh();
            var info = DragonsManager.Instance.GetBattleInfoByIslandId(Id);
            if (info != null)
            {
                ClientTransportManager.SendCommand("pvefriendlist", info.Id);
            }
        }

        IslandShowId = -1;
        for (var i = 0; i < frames.Length; ++i)
        {
            frames[i].Refresh();
        }

        if (ClickHandler != null && !ClickHandler.gameObject.activeSelf)
        {
            ClickHandler.gameObject.SetActive(true);
        }

        // Each new showing starts with slot clicks allowed.
        blockActions = false;

        base.Show();

        IsShowTriggered = true;
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PveEventBlackBackStart, false);
    }

    /// <summary>
    /// Two-pass hide, skipped entirely while the advanced tutorial is active. The first call hides
    /// the panels and starts the fade-out; OnFadeFinish and OnUpdate then shrink Content and call
    /// Hide again. The second call resets the flags, clears the roulette origin and hides the form,
    /// and the closing sound plays on both passes.
    /// </summary>
    public override void Hide()
    {
        if(formManager.isAdvTutorialActive)
        {
            return;
        }

        if (!IsHideTriggered)
        {
            IsHideTriggered = true;
            if (DefencePanel != null)
            {
                DefencePanel.gameObject.SetActive(false);
            }
            if (AttackPanel != null)
            {
                AttackPanel.gameObject.SetActive(false);
            }
            RibbonFadeEffect.OnFadeFinish += OnFadeFinish;
            RibbonFadeEffect.AlphaShow(false, ALPHA_ELEMENTS_MIN);
            fadeScrollBase.AlphaShow(false, ALPHA_ELEMENTS_MIN);
            for (int i = 0; i < frames.Length; ++i)
            {
                frames[i].AlphaShow(false, ALPHA_ELEMENTS_MIN);
            }
        }
        else
        {
            IsHideTriggered = false;
            FadeTriggered = false;
            formManager.FromInvasionRouletteSector = false;
            if (MapItemsRoot != null)
            {
                MapItemsRoot.gameObject.SetActive(false);
            }
            base.Hide();
        }

        if (formManager != null)
        {
            formManager.PlaySound("close_island_map");
        }
    }

    /// <summary>
    /// Unhooks tile and scroller events and both server callbacks, and drops control references
    /// before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        if (ClickHandler != null)
        {
            ClickHandler.gameObject.SetActive(false);
        }
        for (var i = 0; i < frames.Length; ++i)
        {
            frames[i].OnIslandClick -= OnIslandClick;
            frames[i].Dispose();
            frames[i] = null;
        }
        if (snapScroller != null)
        {
            snapScroller.OnSnappedElement -= OnSnappedElement;
            snapScroller.OnDragStarted -= OnDragStarted;
            snapScroller.OnDragEnded -= OnDragEnded;
            snapScroller.Reset();
        }
       

        Content = null;
        Ribbon = null;
        MapItemsRoot = null;
        ClickHandler = null;
        ScrollBase = null;
        RibbonFadeEffect = null;
        CloseButton = null;
        snapScroller = null;
        DefencePanel = null;
        DefenceGrid = null;
        AttackPanel = null;
        AttackRoot = null;
        ClientTransportManager.Instance.Transport.RemoveCallback("dragonislandattack", OnDragonIslandAttack);
        ClientTransportManager.Instance.Transport.RemoveCallback("dragonpositionchange", OnDragonPositionChange);

        base.Dispose();
    }

    /// <summary>
    /// Returns true when the press closed the map; while any animation runs, it does nothing and
    /// returns false.
    /// </summary>
    public override bool OnExitButton()
    {
        if (!IsInAnimation)
        {
            CloseButtonClick();
            return true;
        }
        return false;
    }
}
