/*
 * Runs the lobby attack screen. It loads the target's island from the attack island info, places
 * one attack button per building over it, sends the chosen building to the server, and shows the
 * returned result before moving the camera to the roulette. Server replies arrive through
 * transport callbacks registered in Init. OnUpdate runs every GUI update and carries the deferred
 * work: the second half of Show, the island unload after Hide, timers, and the island-change state
 * machine. A side panel lists revenge targets or friends in pooled RevengeFrame rows. Picking a
 * target replaces the attacked island step by step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


class AttackForm : GuiForm
{
    /// <summary>
    /// Selects which list the side panel shows. None means the panel is collapsed, and changeIsland
    /// only advances in that state.
    /// </summary>
    private enum AttackBasePanelType
    {
        None = 1,
        Revenge = 2,
        Friends = 3
    }

    /// <summary>
    /// Number of list rows RefreshFrames fills before yielding, so a long list is spread over
    /// several updates.
    /// </summary>
    const int ROWS_PER_FRAME = 4;

    /// <summary>
    /// State of the no-items text. Show makes OnUpdate start the hide once noItemTextEndShow
    /// passes. Hide and None leave the text alone.
    /// </summary>
    private enum PlayTextAnimation
    {
        None,
        Show,
        Hide
    }

    private PlayTextAnimation textAnimation = PlayTextAnimation.None;

    private Button ResultButton = null;

    private TextMeshProUGUI ResultText = null;

    private TextMeshProUGUI noItemsText = null;

    private GuiControl AvatarRoot = null;
    private GuiControl TargetAvatarRoot = null;

    private GuiControl FrameRoot = null;
    private GridLayoutGroup FrameGrid = null;
    private ScrollRect revengeItemsScroll = null;
    private RectTransform revengeItemsRootRect = null;

    private AvatarBigFrame TargetAvatarFrame = null;
    private Scrollbar scrollbar;
    
    private Button CloseButton = null;
    private Toggle RevengeToggle = null;
    private Toggle FriendsToggle = null;
    private Image Ribbon = null;
    private TextMeshProUGUI RibbonText = null;

    /// <summary>
    /// The island being attacked. Null means none is loaded, and OnAttackIslandInfo, OnUpdate and
    /// Hide use that to decide whether to load, defer or unload.
    /// </summary>
    private IslandData islandData = null;
    /// <summary>
    /// Island waiting to replace islandData. It is set by OnRevengeTargetInfo and consumed in the
    /// NewIslandLoad step of changeIsland.
    /// </summary>
    private IslandData islandDataToChange = null;

    /// <summary>
    /// An attackislandinfo command kept while an island is still loaded. OnUpdate replays it once
    /// islandData becomes null.
    /// </summary>
    private Command Command = null;
    private AvatarFrame AvatarFrame = null;
    /// <summary>
    /// Effect returned by a successful attack. OnUpdate drops the reference once the effect reports
    /// finished.
    /// </summary>
    private FxBehaviour ExplodeFx = null;

    private ScaleControlEffect noItemScaleEffect = null;
    private FadeSpriteEffect noItemFadeEffect = null;

    private ScaleControlEffect resultButtonScaleEffect = null;
    
    /// <summary>
    /// Size of the RevengeFrame pool built in InitControls. RefreshFrames adds frames when a list
    /// is longer.
    /// </summary>
    private const int REVENGE_FRAMES_COUNT_MAX = 25;
    /// <summary>
    /// Seconds the no-items text stays before OnUpdate starts hiding it.
    /// </summary>
    private const float TEXT_SHOW_TIME = 3f;
    private List<RevengeFrame> revengeFrames = new List<RevengeFrame>();
    
    /// <summary>
    /// Updates to wait after the hide conditions hold before unloading the island. With 1, the
    /// post-decrement compares the old value, so the unload happens on the second qualifying update
    /// and the counter is then reset to 1.
    /// </summary>
    private int skipFrames = 1;

    /// <summary>
    /// Attack buttons keyed by building type. They are created lazily in AddAttackFrame and reused
    /// afterwards.
    /// </summary>
    private Dictionary<BuildingType, AttackButtonFrame> attackFrameDictionary = new Dictionary<BuildingType, AttackButtonFrame>();
    /// <summary>
    /// Holder controls keyed by building type, filled in InitControls. Each holder is moved to its
    /// building's screen position before its button appears.
    /// </summary>
    private Dictionary<BuildingType, GuiControl> attackHoldersDictionary = new Dictionary<BuildingType, GuiControl>();
    private BonusButtonFrame additionalAttackFrame = null;
    private ScaleControlEffect additionalScaleEffect = null;
    
    /// <summary>
    /// Extra attacks granted by the last attackbuildingtype reply. OnUpdate offers them through the
    /// bonus button when above zero, then resets the count to zero.
    /// </summary>
    private int abilitiesCount = 0;

    private float noItemTextEndShow = 0f;
    private bool isNoitemTextShowed = false;

    /// <summary>
    /// Lets Show subscribe OnScrollShowUpdate only once per opening. Hide sets it back to true.
    /// </summary>
    private bool needSubscribeUpdate = true;

    /// <summary>
    /// Set by the first Show call and cleared by the second. While it is set, IsInAnimation reports
    /// true.
    /// </summary>
    private bool isShowTriggered = false;
    /// <summary>
    /// Set by Hide when an island is loaded. OnUpdate unloads the island once the form is closed
    /// and the camera is idle.
    /// </summary>
    private bool isHideTriggered = false;
    /// <summary>
    /// Set by ShowResult. OnUpdate clears it after the result animation ends and then decides on
    /// the bonus button.
    /// </summary>
    private bool isResultTriggered = false;
    /// <summary>
    /// Set when the attack island finishes loading and cleared whenever it is unloaded.
    /// </summary>
    private bool isIslandReady = false;
    /// <summary>
    /// Blocks repeated result-button clicks until the next Show resets it.
    /// </summary>
    private bool isClosingActive = false;

    /// <summary>
    /// Built by OnRevengeListInfo: the random target first when the server sent one, then sorted
    /// revenge entries and friends with open events.
    /// </summary>
    private List<AvatarFrameData> revengeData = new List<AvatarFrameData>();
    private List<AvatarFrameData> friendData = new List<AvatarFrameData>();

    /// <summary>
    /// Current list of the side panel. MakeTransition sets it after choosing its trigger, and the
    /// delayed unload in OnUpdate resets it.
    /// </summary>
    private AttackBasePanelType BasePanelType = AttackBasePanelType.None;

    /// <summary>
    /// Set when the attack was blocked, so ShowResult plays the shield effect instead of the scale
    /// animation. ShowResult clears it.
    /// </summary>
    private bool playerHaveShild = false;

    private AttackVikingFxBehaviour vikingEffect = null;
    /// <summary>
    /// Win or Defeat from the last attack reply. It decides whether ShowResult plays the joke or
    /// the angry viking animation.
    /// </summary>
    private AttackVikingState vikingState = AttackVikingState.None;
    
    private IPathBuilder pathBuilder = null;
    
    private IslandBuildingManager islandBuildingManager = null;

    private AppConfig config = null;

    private FxManager fxManager = null;

    /// <summary>
    /// Marks a switch between two lists. The panel collapses first, and UpdateTransition refills
    /// and releases it afterwards.
    /// </summary>
    private bool isReverseTransition = false;

    /// <summary>
    /// Set by OnRevengeTargetInfo. While it is set and the panel is collapsed, OnUpdate advances
    /// changeIsland every update.
    /// </summary>
    private bool needChangeIsland = false;

    /// <summary>
    /// Marks the first half of AddVikingEffect's two-call start. OnUpdate makes the second call
    /// once InitVikingTime has passed.
    /// </summary>
    private bool IsVikingEffectInited = false;

    /// <summary>
    /// Time after which OnUpdate completes the viking effect start, set 0.2 s after arming.
    /// </summary>
    private float InitVikingTime = -1f;

    /// <summary>
    /// Blocks repeat bonus-attack requests until the repeatAttack reply arrives.
    /// </summary>
    private bool additionalAttackTrigered = false;

    /// <summary>
    /// Steps of replacing the attacked island. The Wait states do nothing themselves; a callback or
    /// a count check moves them on.
    /// </summary>
    private enum ChangeIslandStates
    {
        None,
        OldIslandHideButtons,
        OldIslandHideButtonsWait,
        OldIslandHide,
        OldIslandHideWait,
        OldIslandUnload,
        NewIslandLoad,
        NewIslandLoadWait
    }

    /// <summary>
    /// Target avatar waiting to be shown with the pending island, applied in the NewIslandLoad
    /// step.
    /// </summary>
    private AvatarFrameData avatarFrameDataToChange = null;

    /// <summary>
    /// Number of buttons whose hide was started in OldIslandHideButtons. The following step
    /// compares it with the hidden count and resets it to zero.
    /// </summary>
    private int activeCount = 0;

    private ChangeIslandStates changeIslandState = ChangeIslandStates.None;

    /// <summary>
    /// Shared comparer that orders the preferred revenge entries before they are appended to
    /// revengeData.
    /// </summary>
    private static AvatarFrameDataComparer avatarFrameDataComparer = new AvatarFrameDataComparer();

    public AttackForm(FormManager formManager, LocalizationManager localizationManager,
        IPathBuilder pathBuilder,
        IslandBuildingManager islandBuildingManager,
        AppConfig config,
        FxManager fxManager) : base(formManager, localizationManager)
    {
        this.pathBuilder = pathBuilder;
        this.islandBuildingManager = islandBuildingManager;
        this.config = config;
        this.fxManager = fxManager;
    }


    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.AttackForm; }
    }

    public override string PrefabName
    {
        get { return "AttackForm"; }
    }

    /// <summary>
    /// Returns before any control lookup or callback registration when the base class did not set
    /// up the prefab roots. The callbacks registered here are removed again in Dispose.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
            return;
        
        InitControls();
                
        // Server replies are routed by command name. Each handler parses the reply's Hashtable
        // body.
        ClientTransportManager.Instance.Transport.AddCallback("attackislandinfo", OnAttackIslandInfo);
        ClientTransportManager.Instance.Transport.AddCallback("attackbuildingtype", OnAttackBuildingType);
        ClientTransportManager.Instance.Transport.AddCallback("revengelistinfo", OnRevengeListInfo);
        ClientTransportManager.Instance.Transport.AddCallback("revengetargetinfo", OnRevengeTargetInfo);
        ClientTransportManager.Instance.Transport.AddCallback("repeatAttack", OnRepeatAttack);
    }

    /// <summary>
    /// Looks up the prefab children by name and wires their listeners. Most optional controls stay
    /// null when their child is absent, and later code checks for that.
    /// </summary>
    public void InitControls()
    {
        GuiControl kingdomHolder = RootControl.Find("kingdomHolder");
        GuiControl bankHolder = RootControl.Find("bankHolder");
        GuiControl gunHolder = RootControl.Find("gunHolder");
        GuiControl spinHolder = RootControl.Find("spinHolder");
        GuiControl zappelinHolder = RootControl.Find("zappelinHolder");

        // AddAttackFrame indexes this dictionary with building types 0 to 4, so each of these five
        // keys must be present.
        attackHoldersDictionary.Add(BuildingType.Kingdom, kingdomHolder);
        attackHoldersDictionary.Add(BuildingType.Bank, bankHolder);
        attackHoldersDictionary.Add(BuildingType.Gun, gunHolder);
        attackHoldersDictionary.Add(BuildingType.Spin, spinHolder);
        attackHoldersDictionary.Add(BuildingType.Zappelin, zappelinHolder);

        GuiControl okBtn = RootControl.Find("OkButton");
        if (okBtn != null)
        {
            ResultButton = okBtn.GetComponent<Button>();
            // The result button ends the attack screen through OnResultButtonClick.
            ResultButton.onClick.AddListener(OnResultButtonClick);

            resultButtonScaleEffect = okBtn.GetComponent<ScaleControlEffect>();
        }
        
        GuiControl resultText = RootControl.Find("ResultText");
        if (resultText != null)
        {
            ResultText = resultText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl noItemText = RootControl.Find("NoItemsText");
        if (noItemText != null)
        {
            noItemsText = noItemText.GetComponent<TextMeshProUGUI>();
            noItemScaleEffect = noItemText.GetComponent<ScaleControlEffect>();
            noItemFadeEffect = noItemText.GetComponent<FadeSpriteEffect>();
            if (noItemsText != null)
            {
                noItemsText.enabled = false;
            }
        }

        GuiControl choosePanel = RootControl.Find("ChoosePanel");
        if (choosePanel != null)
        {
            GuiControl closeBtn = choosePanel.Find("CloseButton");
            if (closeBtn != null)
            {
                CloseButton = closeBtn.GetComponent<Button>();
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
                // Each scroll move re-runs CheckFrames, so only rows near the visible area keep
                // their content active.
                revengeItemsScroll = RootControl.Find("RevengeItemsScroll").GetComponent<ScrollRect>();
                revengeItemsScroll.onValueChanged.AddListener(OnScrollValueChange);
            }
        }

        GuiControl basePanel = RootControl.Find("BasePanel");
        if (basePanel != null)
        {
            GuiControl revengeBtn = basePanel.Find("RevengeToggle");
            if (revengeBtn != null)
            {
                RevengeToggle = revengeBtn.GetComponent<Toggle>();
            }

            GuiControl friendsBtn = basePanel.Find("FriendsToggle");
            if (friendsBtn != null)
            {
                FriendsToggle = friendsBtn.GetComponent<Toggle>();
            }
            
            AvatarRoot = basePanel.Find("AvatarRoot");
        }

        GuiControl additionalAttack = RootControl.Find("AdditionalAttackHolder");
        if (additionalAttack != null)
        {
            additionalScaleEffect = additionalAttack.GetComponent<ScaleControlEffect>();
            // The bonus button starts disabled and hidden. OnUpdate enables it after a result when
            // extra attacks remain.
            additionalAttackFrame = new BonusButtonFrame(formManager, localizationManager);
            additionalAttackFrame.SetItemFrame(additionalAttack.Transform);
            additionalAttackFrame.Disable();
            additionalScaleEffect.gameObject.SetActive(false);
        }

        scrollbar = SetScrollBar(RootControl);
        
        TargetAvatarRoot = RootControl.Find("TargetAvatarHolder");
        AvatarFrame avatarFrame = new AvatarFrame(formManager, localizationManager);
        TargetAvatarFrame = new AvatarBigFrame(formManager, localizationManager, avatarFrame, config);
        TargetAvatarFrame.SetItemFrame(TargetAvatarRoot.Transform);
        // Name display is turned off on the inner avatar frame that the big target frame wraps.
        avatarFrame.ShowNameEnabled = false;

        // Builds the row pool under FrameRoot up front, so opening a list usually reuses existing
        // frames.
        for (int i = 0; i < REVENGE_FRAMES_COUNT_MAX; ++i)
        {
            RevengeFrame frame = new RevengeFrame(formManager, localizationManager, RevengeFrameMode.Attack);
            frame.SetItemFrame(FrameRoot.Transform);
            revengeFrames.Add(frame);
        }

        AssignToggleListeners();

        // OnUpdate stays subscribed for the form's lifetime and runs all the deferred work.
        RootGuiControl.OnUpdate += OnUpdate;
    }

    private void OnScrollValueChange(Vector2 scrollPos)
    {
        CheckFrames();
    }

    /// <summary>
    /// Turns on content only for a window of seven frames starting at the row at the top of the
    /// view. One index step equals one row height, cell plus spacing. With cell 100 and spacing 20,
    /// a content y of 250 gives first frame 2 (250 / 120, truncated), so frames 2 to 8 are active.
    /// Does nothing while the form is closed.
    /// </summary>
    private void CheckFrames()
    {
        if (IsOpen)
        {
            if (FrameRoot == null || FrameGrid == null)
                return;
            
            int childrenCount = FrameRoot.Transform.childCount;
            float offset = FrameGrid.cellSize.y + FrameGrid.spacing.y;
            // The cast truncates toward zero. A small overscroll such as y = -50 still gives 0, so
            // the first row stays active.
            int firstFrame = (int)(revengeItemsRootRect.localPosition.y / offset);
            int lastFrame = 7;
            if (revengeFrames != null && revengeFrames.Count > 0)
            {
                for (int i = 0; i < revengeFrames.Count; ++i)
                {
                    bool active = i >= firstFrame && i < firstFrame + lastFrame;
                    revengeFrames[i].ActivateContent(active);
                }
            }
            // Scrollbar size is refreshed after the active rows change.
            SetScrollBarStaticSize(scrollbar);
        }
    }

    /// <summary>
    /// Collapses the side panel. UpdateTransition then clears the toggles once the animation ends.
    /// </summary>
    private void CloseButtonClick()
    {
        formManager.PlaySound("tap");
        MakeTransition(AttackBasePanelType.None);
    }

    /// <summary>
    /// Adds one listener per toggle. ResetToggles removes all listeners and calls this again, so
    /// listeners never pile up. A listener acts only when its toggle turns on, the form is open,
    /// and a different list is currently shown.
    /// </summary>
    private void AssignToggleListeners()
    {
        if (RevengeToggle != null)
        {
            RevengeToggle.onValueChanged.AddListener(delegate (bool value)
            {
                if (value && BasePanelType != AttackBasePanelType.Revenge && IsOpen)
                {
                    formManager.PlaySound("tap");
                    MakeTransition(AttackBasePanelType.Revenge);
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.InfoAttackSelect);
                }
            });
        }
        if (FriendsToggle != null)
        {
            FriendsToggle.onValueChanged.AddListener(delegate (bool value)
            {
                if (value && BasePanelType != AttackBasePanelType.Friends && IsOpen)
                {
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.InfoAttackSelect);

                    // Without a social login the friends list is not shown. A connect message box
                    // opens and the toggle is turned back off, either by collapsing an open panel
                    // or by resetting the toggles directly when no panel is open.
                    if (!SocialNetworkManager.Instance.IsLoginned)
                    {
                        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.InfoAttackFace);
                        formManager.OpenMessageBox(MessageBoxType.FacebookConnect);
                        if (BasePanelType != AttackBasePanelType.None)
                        {
                            MakeTransition(AttackBasePanelType.None);
                        }
                        else
                        {
                            ResetToggles();
                        }
                    }
                    else
                    {
                        formManager.PlaySound("tap");
                        MakeTransition(AttackBasePanelType.Friends);                        
                    }

                }
            });
        }
    }

    /// <summary>
    /// Also true between the first and second Show call, so UpdateTransition, OnExitButton and the
    /// result check in OnUpdate treat the pending opening as an animation.
    /// </summary>
    public override bool IsInAnimation
    {
        get
        {
            return base.IsInAnimation || isShowTriggered;
        }
    }

    /// <summary>
    /// Runs once per opening: the flag and the disabled button block further clicks until Show
    /// clears isClosingActive. It starts the transition-back effect, fires the Hide trigger and
    /// reports the attack-success tutorial event.
    /// </summary>
    private void OnResultButtonClick()
    {
        if (isClosingActive == false)
        {
            formManager.PlaySound("tap");
            isClosingActive = true;
            ResultButton.interactable = false;

            onCompleteBtn();

            formAnimator.SetTrigger("Hide");

            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.AttackSuccessEvent, true);
        }
    }

    /// <summary>
    /// The effect's Complete event leads to onEffectTransitionBackComplete, which moves the camera
    /// to the roulette. The target avatar scales out at the same time.
    /// </summary>
    private void onCompleteBtn()
    {
        AttackFxTransitionBack fx = fxManager.GetAttackTransitionBackFxBehaviour() as AttackFxTransitionBack;
        fx.SetTriggerName("transitionback_start");
        fx.Complete += onEffectTransitionBackComplete;
        fx.Play();

        if (formManager != null)
        {
            formManager.PlaySound("move_to_spin");
        }

        if (TargetAvatarFrame != null)
        {
            TargetAvatarFrame.PlayScaleHideAnim();
        }
    }

    /// <summary>
    /// Unsubscribes so a reused effect does not call this again. The camera only moves if the form
    /// is still open.
    /// </summary>
    private void onEffectTransitionBackComplete(object sender, System.EventArgs e)
    {
        AttackFxTransitionBack fx= sender as AttackFxTransitionBack;
        if (fx != null)
        {
            fx.Complete -= onEffectTransitionBackComplete;
        }

        if (formManager != null && IsOpen)
        {
            formManager.MoveToScene(CameraPositions.Roulette, true);
        }
    }

    /// <summary>
    /// Chooses the animator trigger from the requested and the current list. None collapses. A
    /// switch between Revenge and Friends also collapses and leaves the refill to UpdateTransition.
    /// Opening from None, or asking for the same list, fills the rows and releases at once. Input
    /// is blocked by disabling the event system until UpdateTransition sees the animation end.
    /// Nothing happens without an animator.
    /// </summary>
    private void MakeTransition(AttackBasePanelType type)
    {
        if (formAnimator != null)
        {
            if (type == AttackBasePanelType.None)
            {
                formAnimator.SetTrigger("Collapse");
                AnimationTriggeredName = "Collapse";
            }
            else if (BasePanelType != AttackBasePanelType.None && BasePanelType != type)
            {
                isReverseTransition = true;
                formAnimator.SetTrigger("Collapse");
                AnimationTriggeredName = "Collapse";
            }
            else
            {
                SetRevengeData(type);
                formAnimator.SetTrigger("Release");
                AnimationTriggeredName = "Release";
            }
            
            IsAnimationTriggered = true;
            FormManager.GetEventSystem().enabled = false;

            RootGuiControl.OnUpdate += UpdateTransition;
            // Set last: the checks above need the old value, while UpdateTransition needs the
            // requested list when a reverse transition finishes.
            BasePanelType = type;
        }
    }

    /// <summary>
    /// Polls each update until the animation ends, then unsubscribes and re-enables input. For a
    /// reverse transition it now fills the new list and releases the panel. After a collapse to
    /// None it clears the toggles.
    /// </summary>
    private void UpdateTransition(object sender, System.EventArgs e)
    {
        if (IsInAnimation == false)
        {
            RootGuiControl.OnUpdate -= UpdateTransition;
            FormManager.GetEventSystem().enabled = true;

            if (isReverseTransition)
            {
                isReverseTransition = false;
                SetRevengeData(BasePanelType);
                formAnimator.SetTrigger("Release");
            }

            if (BasePanelType == AttackBasePanelType.None)
            {
                ResetToggles();
            }
        }
    }

    /// <summary>
    /// Listeners are removed while both toggles are turned off, so the change cannot start a
    /// transition, and are re-added afterwards. Switch-off is allowed on the revenge toggle's group
    /// only around the two assignments, because a group without it forces its last toggle back on.
    /// </summary>
    private void ResetToggles()
    {
        RevengeToggle.onValueChanged.RemoveAllListeners();
        FriendsToggle.onValueChanged.RemoveAllListeners();
        RevengeToggle.group.allowSwitchOff = true;
        RevengeToggle.isOn = false;
        FriendsToggle.isOn = false;
        RevengeToggle.group.allowSwitchOff = false;
        AssignToggleListeners();

        if (TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.InfoAttackSelect)
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.InfoAttackShow);
    }

    /// <summary>
    /// While an island is still loaded, the command is stored and OnUpdate replays it once the
    /// unload after Hide clears islandData. Otherwise it requests the revenge list, reads the
    /// island and starts a deferred load. It also shows targetinfo in the base panel's avatar
    /// frame, creating that frame on first use.
    /// </summary>
    private void OnAttackIslandInfo(Command cmd)
    {
        if (islandData != null)
        {
            Command = cmd;
            return;
        }

        ClientTransportManager.SendCommand("revengelistinfo");
        
        if (cmd != null && string.IsNullOrEmpty(cmd.Json) == false)
        {

            Hashtable hash = cmd.Body as Hashtable;

            if (hash != null)
            {
                //Hashtable islandinfo: { allianceType : int, allianceTypeConsider : int, foundersPack : bool, id : int, islandName : string, level : int,  playersOnIsland : int }
                //Hashtable targetinfo: { login : string, name : string, fbuid : string }
                if (hash.Contains("islandinfo"))
                {
                    Hashtable islandinfo = hash["islandinfo"] as Hashtable;

                    if (islandinfo != null)
                    {
                        islandData = new IslandData();
                        islandData.Read(islandinfo);
                        islandData.islandType = IslandType.Attack;
                        // Subscribed before the load starts. onDefaultIslandLoadReady unsubscribes
                        // itself on the first ready event.
                        IslandCollection.Instance.onIslandLoadReady += onDefaultIslandLoadReady;
                        IslandCollection.Instance.LoadIslandDeferred(islandData);
                    }                    
                }

                if (hash.Contains("targetinfo"))
                {
                    Hashtable targetinfo = hash["targetinfo"] as Hashtable;

                    if (targetinfo != null)
                    {
                        if (AvatarFrame == null)
                        {
                            AvatarFrame = new AvatarFrame(formManager, localizationManager);
                            AvatarFrame.SetItemFrame(AvatarRoot.Transform);
                        }
                        AvatarFrame.Data = new AvatarFrameData(targetinfo);
                        AvatarFrame.Enable();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles the reply for the chosen building. Numbers arrive as doubles, so each one is
    /// type-checked and cast; buildingtype 2.0 becomes building type 2, and result 1.0 means
    /// success. Missing fields keep their defaults: BuildingType.Count, zero money and failure. It
    /// then sets the result text, starts the explosion or shield animation with ShowResult as
    /// callback, sends analytics and records the viking reaction.
    /// </summary>
    private void OnAttackBuildingType(Command cmd)
    {
        if (cmd != null && string.IsNullOrEmpty(cmd.Json) == false)
        {
            Hashtable hash = cmd.Body as Hashtable;

            if (hash != null)
            {
                string targetName = string.Empty;
                BuildingType btype = BuildingType.Count;
                int money = 0;
                bool result = false;

                
                if (hash.Contains("targetname"))
                {
                    targetName = hash["targetname"].ToString();
                }

                if (hash.Contains("buildingtype"))
                {
                    object dbuilding = hash["buildingtype"];
                    if (dbuilding is double)
                    {
                        btype = (BuildingType)(int)((double)dbuilding);
                    }
                }

                if (hash.Contains("money"))
                {
                    object dmoney = hash["money"];
                    if (dmoney is double)
                    {
                        money = (int)((double)dmoney);
                    }
                }

                // Extra attacks are kept until the result animation ends, when OnUpdate offers
                // them through the bonus button.
                abilitiesCount = hash.TryGet("additionalAttacks", 0);

                AvatarFrameData afd = null;
                if (hash.Contains("targetinfo"))
                {
                    Hashtable targetinfo = hash["targetinfo"] as Hashtable;

                    afd = new AvatarFrameData(targetinfo);
                    TargetAvatarFrame.SetData(afd);
                    // The big target frame is filled now but stays hidden until ShowResult enables
                    // it.
                    TargetAvatarFrame.Disable();
                }

                if (hash.Contains("result"))
                {
                    object dresult = hash["result"];
                    if (dresult is double)
                    {
                        result = (int)((double)dresult) == 1;
                    }
                }

                if (ResultText != null)
                {
                    if (result)
                    {
                        // Destroyed or damaged text is chosen by whether the island's building is
                        // now broken. The format receives the target name, the localized building
                        // name and the formatted money.
                        string resultTranslate = islandData.GetBuilding(btype).broken ? localizationManager.Translate("attack_destroy") : localizationManager.Translate("attack_damaged");
                        ResultText.text = string.Format(resultTranslate, targetName, localizationManager.Translate( pathBuilder.GetBuildingName(btype)), Utils.GetFormattedPrice(money));
                    }
                    else
                    {
                        string resultTranslate = localizationManager.Translate("attack_blocked");
                        ResultText.text = string.Format(resultTranslate, targetName, Utils.GetFormattedPrice(money));
                    }
                }
                // Without an animator, a blocked attack starts no shield animation, so ShowResult
                // is not called back for it.
                if (result)
                {
                    ExplodeFx = islandBuildingManager.StartAttack(islandData, btype, ShowResult);
                }
                else if (formAnimator != null)
                {
                    islandBuildingManager.StartAttackShield(islandData, btype, ShowResult);
                    playerHaveShild = true;
                }

                string source = hash.TryGet<string>("source", string.Empty);
                AnalyticsManager.instance.SendMiniGameEvent("Attack", result, "Gold", money, source);
                AnalyticsManager.instance.SendMiniGameEvent("FortuneWheel", SectorType.Attack.ToString(), "Gold", money, string.Empty);

                vikingState = result ? AttackVikingState.Win : AttackVikingState.Defeat;
                // The turn animation stops here; the reaction stored above is played later by
                // ShowResult.
                vikingEffect.StopPlayTurnAnimation();
            }
        }
    }

    /// <summary>
    /// Rebuilds both lists from scratch. revengeData gets the random target first, then revenge
    /// entries plus friends with an unrevenged event, all sorted together. friendData keeps every
    /// friend in server order. A random target, two revenge entries and three friends, one with an
    /// unrevenged event, give a revenge list of four and a friend list of three. A missing array
    /// counts as empty.
    /// </summary>
    private void OnRevengeListInfo(Command cmd)
    {
        if (cmd != null && string.IsNullOrEmpty(cmd.Json) == false)
        {
            Hashtable hash = cmd.Body as Hashtable;

            if (hash != null)
            {
                revengeData.Clear();
                friendData.Clear();
                Hashtable randomInfo = hash.TryGet<Hashtable>("random", null);
                if (randomInfo != null)
                {
                    revengeData.Add(new AvatarFrameData(randomInfo));
                }

                List<AvatarFrameData> prefferedFrameData = new List<AvatarFrameData>();
                ArrayList revengeInfo = hash.TryGet<ArrayList>("revenge", null) ?? new ArrayList();
                foreach (object itemRevenge in revengeInfo)
                {
                    Hashtable value = itemRevenge as Hashtable;
                    if (value != null)
                    {
                        prefferedFrameData.Add(new AvatarFrameData(value));
                    }
                }

                ArrayList friendInfo = hash.TryGet<ArrayList>("friends", null) ?? new ArrayList();
                foreach (object item in friendInfo)
                {
                    Hashtable friend = item as Hashtable;
                    if (friend != null)
                    {
                        AvatarFrameData currFriendData = new AvatarFrameData(friend);
                        friendData.Add(currFriendData);
                        if (currFriendData.Event != GameEvents.None && !currFriendData.IsRevenged)
                        {
                            prefferedFrameData.Add(currFriendData);
                        }
                    }
                }

                if (prefferedFrameData.Count > 0)
                {
                    prefferedFrameData.Sort(avatarFrameDataComparer);
                    revengeData.AddRange(prefferedFrameData);
                }
            }
        }
    }

    /// <summary>
    /// For None the list stays empty, so RefreshFrames disables every frame. The chosen list is
    /// handed to the coroutine without copying.
    /// </summary>
    private void SetRevengeData(AttackBasePanelType type)
    {
        List<AvatarFrameData> data = new List<AvatarFrameData>();
        switch (type)
        {
            case AttackBasePanelType.Revenge:
                data = revengeData; 
                break;
            case AttackBasePanelType.Friends:
                data = friendData; 
                break;
            default:
                break;
        }

        RootControl.StartCoroutine(RefreshFrames(data, type));
    }

    /// <summary>
    /// Fills frames in list order, creating frames when the pool runs out, and yields after indexes
    /// 3, 7, 11 and so on. Ten entries therefore take three updates. Frames past the list are
    /// disabled. Then the ribbon text, panel height and scroll position are set, with the scroll
    /// reset to the top.
    /// </summary>
    private IEnumerator RefreshFrames(List<AvatarFrameData> data, AttackBasePanelType type)
    {
        // A refresh that starts while another is running waits for it to finish.
        while (framesRefreshing)
            yield return null;

        framesRefreshing = true;
        int i = 0;

        for (; i < data.Count; ++i)
        {
            if (i >= revengeFrames.Count)
            {
                RevengeFrame frame = new RevengeFrame(formManager, localizationManager, RevengeFrameMode.Attack);
                frame.SetItemFrame(FrameRoot.Transform);
                revengeFrames.Add(frame);
            }

            revengeFrames[i].Data = data[i];
            if (type == AttackBasePanelType.Revenge)
            {
                // In the revenge list only index 0 is marked as the random target; that is the
                // slot where OnRevengeListInfo puts the random entry when one is sent.
                revengeFrames[i].SetRandomTarget(i == 0);
            }
            else if (type == AttackBasePanelType.Friends)
            {
                revengeFrames[i].SetFriendTarget();
            }
            revengeFrames[i].Enable();
            if (i % ROWS_PER_FRAME == (ROWS_PER_FRAME - 1))
                yield return null;
        }

        for (int j = i; j < revengeFrames.Count; ++j)
        {
            revengeFrames[j].Disable();
        }

        if (RibbonText)
        {
            RibbonText.text = type == AttackBasePanelType.Revenge ? localizationManager.Translate("revenge") : localizationManager.Translate("friends");
        }

        UpdatePanelSize();
        revengeItemsScroll.verticalNormalizedPosition = 1.0f;
        revengeItemsScroll.StopMovement();
        framesRefreshing = false;
    }

    /// <summary>
    /// Sizes FrameRoot to fit its active children: top and bottom padding, one cell height per
    /// active child, and spacing between them. Padding 10 and 10, cell 100, spacing 20 and three
    /// active children give 20 + 300 + 40 = 360. The local activeCount counts the inactive
    /// children, which are then subtracted.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (FrameRoot == null || FrameGrid == null)
            return;
        
        int childrenCount = FrameRoot.Transform.childCount;
        int activeCount = 0;
        for (int i = 0; i < childrenCount; ++i)
        {
            if (FrameRoot.Transform.GetChild(i).gameObject.activeSelf == false)
            {
                ++activeCount;
            }
        }

        childrenCount -= activeCount;

        float height = FrameGrid.padding.top + FrameGrid.padding.bottom;
        height += FrameGrid.cellSize.y * childrenCount + FrameGrid.spacing.y * (childrenCount - 1);
        FrameRoot.RectTransform.sizeDelta = new Vector2(FrameRoot.RectTransform.sizeDelta.x, height);
    }

    /// <summary>
    /// Unsubscribes itself so later loads, such as those in changeIsland, do not reach it. It also
    /// tells the form manager the enemy island is ready.
    /// </summary>
    private void onDefaultIslandLoadReady(object sender, System.EventArgs args)
    {
        IslandCollection.Instance.onIslandLoadReady -= onDefaultIslandLoadReady;
        formManager.SetEnemyIslandLoadReady();

        isIslandReady = true;
    }

    /// <summary>
    /// Places a button for each of building types 0 to 4 that is active for the current island.
    /// Buttons are created once and afterwards only get new data. Active buttons move to the screen
    /// point of the island's attack holder and pop in 0.1 s apart in type order, so active types 0,
    /// 2 and 3 start at 0, 0.1 and 0.2 s. If none is active, the no-items text appears. Does
    /// nothing without islandData or a loaded island.
    /// </summary>
    private void AddAttackFrame()
    {
        bool headerShown = false;
        float delay = 0f;
        if (islandData == null)
            return;

        Island island = IslandCollection.Instance.GetIsland(islandData.Id, IslandType.Attack);
        if (island == null)
            return;
        
        for (int i = 0; i < 5; ++i)
        {
            BuildingType btype = (BuildingType)i;
            if (attackFrameDictionary.ContainsKey(btype) == false)
            {
                AttackButtonFrame frame = new AttackButtonFrame(formManager, islandBuildingManager);
                frame.SetItemFrame(attackHoldersDictionary[btype].transform);
                frame.OnClickReady += OnFrameClickReady;
                frame.OnButtonClick += OnButtonClick;
                frame.Enable();
                attackFrameDictionary.Add(btype, frame);
            }
            attackFrameDictionary[btype].SetData(btype, islandData, AttackButtonType.Attack);
            headerShown = headerShown || attackFrameDictionary[btype].IsActive;
            if (attackFrameDictionary[btype].IsActive == true)
            {
                Vector3 pos = GetGuiScreenPosition(island.GetAttackHolder(btype).position);
                attackHoldersDictionary[btype].transform.localPosition = pos;
                attackFrameDictionary[btype].PlayScaleAnim(delay);
                delay += 0.1f;
            }
        }
        if (noItemsText != null && headerShown == false)
        {
            PlayNoItemEffect();
        }
    }

    /// <summary>
    /// Works in two calls. The first only arms it for 0.2 s later and returns. OnUpdate then makes
    /// the second call, which creates the effect at the island's viking holder, or replays and
    /// moves the existing one, and disarms it. Because the flag alternates, a direct call while
    /// armed places the effect immediately.
    /// </summary>
    private void AddVikingEffect()
    {
        if (IsVikingEffectInited == false)
        {
            IsVikingEffectInited = true;
            InitVikingTime = Time.time + 0.2f;
            return;
        }

        Transform pos = IslandCollection.Instance.GetIsland(islandData.Id, IslandType.Attack).vikingHolder;
        if (pos != null)
        {
            if (vikingEffect == null)
            {
                vikingEffect = fxManager.CreateEffect("attacked_island_viking", pos.position) as AttackVikingFxBehaviour;
            }
            else
            {
                vikingEffect.Play();
                vikingEffect.transform.localPosition = pos.position;
            }

            vikingEffect.transform.localScale = Vector3.one;
            vikingEffect.transform.localRotation = pos.localRotation;
            
        }
        IsVikingEffectInited = false;
    }

    /// <summary>
    /// Scales the text in from zero and fades it in over 0.3 s. It then sets the end time that
    /// OnUpdate checks, TEXT_SHOW_TIME seconds from now.
    /// </summary>
    private void PlayNoItemEffect()
    {
        noItemsText.enabled = true;

        noItemScaleEffect.transform.localScale = Vector3.zero;
        noItemScaleEffect.PlayFormShowScaleAnimation();

        noItemFadeEffect.AlphaShow(true, 0.3f);

        noItemTextEndShow = Time.time + TEXT_SHOW_TIME;
        textAnimation = PlayTextAnimation.Show;
    }

    /// <summary>
    /// Switching the state to Hide stops OnUpdate from calling this again. The text component
    /// itself stays enabled.
    /// </summary>
    private void HideNoItemEffect()
    {
        noItemScaleEffect.PlayFormScaleHideAnimation();

        noItemFadeEffect.AlphaShow(false, 0.3f);

        textAnimation = PlayTextAnimation.Hide;
    }

    /// <summary>
    /// Hides the base panel and sends the building as its integer type. The reply is handled in
    /// OnAttackBuildingType.
    /// </summary>
    private void OnFrameClickReady(object sender, System.EventArgs e)
    {
        if (formAnimator != null && sender != null)
        {
            AttackButtonFrame frame = sender as AttackButtonFrame;

            formAnimator.SetTrigger("HideBase");
            ClientTransportManager.SendCommand("attackbuildingtype", (int)frame.BuildingType);
            frame.PlayScaleHideAnim(0f);
        }
    }

    /// <summary>
    /// Hides every other attack button with no delay and blocks clicks on all of them. The toggles
    /// are disabled in every case and stay so until ShowResult enables them again.
    /// </summary>
    private void OnButtonClick(object sender, System.EventArgs e)
    {
        if (formAnimator != null && sender != null)
        {
            AttackButtonFrame frame = sender as AttackButtonFrame;
            float delay = 0f;
            foreach (var item in attackFrameDictionary.Values)
            {
                if (frame.BuildingType != item.BuildingType)
                {
                    item.PlayScaleHideAnim(delay);
                }
                item.CanClick = false;
            }
        }

            EnableToogleButton(false);

             formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.InfoAttackHide, true);
    }

    private void EnableToogleButton(bool enable)
    {
        RevengeToggle.interactable = enable;
        FriendsToggle.interactable = enable;
    }

    /// <summary>
    /// Sends repeatAttack with whether the current target is a friend. The flag blocks further
    /// requests until OnRepeatAttack clears it.
    /// </summary>
    private void OnAdditionalAttackClick()
    {
        if (additionalAttackTrigered)
            return;

        if (additionalScaleEffect != null)
        {
            additionalScaleEffect.SimpleHideAnimation();
        }

        ClientTransportManager.SendCommand("repeatAttack", SocialNetworkManager.Instance.IsFriend(AvatarFrame.Data.Login));
        additionalAttackTrigered = true;
    }

    /// <summary>
    /// A result of 0 means the repeat was granted; a missing result counts as 1 and changes
    /// nothing. If the reply holds a new revenge list and a new target, both are re-encoded to JSON
    /// and passed to the usual handlers. Otherwise the same island is attacked again: the avatar
    /// takes the target's data, islandData is reread from the loaded island and the buttons are
    /// placed again. The flag is cleared for any reply.
    /// </summary>
    private void OnRepeatAttack(Command cmd)
    {
        if (cmd != null && string.IsNullOrEmpty(cmd.Json) == false)
        {
            Hashtable hash = cmd.Body as Hashtable;

            if (hash != null)
            {
                int result = hash.TryGet("result", 1);

                if (result == 0)
                {
                    if (TargetAvatarFrame != null)
                    {
                        TargetAvatarFrame.PlayScaleHideAnim();
                    }

                    if (hash.ContainsKey("revengelistinfo") && hash.ContainsKey("revengetargetinfo"))
                    {
                        OnRevengeListInfo(new Command("revengelistinfo", JSON.JsonEncode(hash["revengelistinfo"])));
                        OnRevengeTargetInfo(new Command("revengetargetinfo", JSON.JsonEncode(hash["revengetargetinfo"])));
                        // Set after OnRevengeTargetInfo has turned on needChangeIsland, so
                        // changeIsland starts by sliding the old island away and skips the
                        // button-hide steps.
                        changeIslandState = ChangeIslandStates.OldIslandHide;
                    }
                    else
                    {
                        if (AvatarFrame != null && TargetAvatarFrame != null)
                            AvatarFrame.Data = TargetAvatarFrame.AvatarData;

                        islandData = IslandCollection.Instance.GetIsland(islandData.Id, IslandType.Attack).Data;
                        AddAttackFrame();

                        if (vikingEffect != null)
                        {
                            vikingEffect.Idle();
                        }
                    }

                    if (formAnimator != null)
                        formAnimator.SetTrigger("Show");
                }

            }
        }

        additionalAttackTrigered = false;
    }

    /// <summary>
    /// Called by the building manager when the attack or shield animation ends. It fires the
    /// ShowResult trigger, which OnUpdate waits on before offering the bonus button. It also shows
    /// the target avatar with the shield or scale animation, enables the result button, plays the
    /// viking reaction and re-enables the toggles.
    /// </summary>
    private void ShowResult()
    {
        if (formAnimator != null)
        {
            formAnimator.SetTrigger("ShowResult");
            IsAnimationTriggered = true;
            AnimationTriggeredName = "ShowResult";
            isResultTriggered = true;
        }
        if (TargetAvatarFrame != null)
        {
            TargetAvatarFrame.Enable();

            if(playerHaveShild)
            {
                TargetAvatarFrame.PlayShieldEffect("shield_icon_attack");
            }
            else
            {
                TargetAvatarFrame.PlayScaleAnim();                
            }


            ResultButton.interactable = true;
            playerHaveShild = false;
        }

        if (vikingEffect != null)
        {
            if (vikingState == AttackVikingState.Win)
            {
                vikingEffect.PlayJoke();
            }
            else if (vikingState == AttackVikingState.Defeat)
            {
                vikingEffect.PlayAngry();
            }
        }

        EnableToogleButton(true);
    }
        
    /// <summary>
    /// Each block below checks its own flags independently, so several deferred actions can run in
    /// the same update.
    /// </summary>
    private void OnUpdate(object sender, System.EventArgs e)
    {
        bool transitionFinished = fxManager.GetAttackTransitionFxBehaviour().IsFinished;
        // Second half of Show: runs once the form is not yet open, the camera has stopped and the
        // attack transition effect has finished.
        if (isShowTriggered && IsOpen == false && CameraBehaviour.Instance.IsInAnimation == false && transitionFinished)
        {
            Show();
        }
        
        if (ExplodeFx != null && ExplodeFx.IsFinished == true)
        {
            ExplodeFx = null;
        }

        

        // Unloads the island after Hide once the form is closed and the camera is idle, then
        // clears the island state and the panel type.
        if (isHideTriggered && IsOpen == false && CameraBehaviour.Instance.IsInAnimation == false)
        {
            if (skipFrames-- == 0)
            {
                isHideTriggered = false;
                if (islandData != null)
                    IslandCollection.Instance.UnloadIsland(islandData.Id, IslandType.Attack, 0f, true);
                islandData = null;
                isIslandReady = false;
                BasePanelType = AttackBasePanelType.None;
                skipFrames = 1;
            }
        }

        // Replays a deferred attackislandinfo once the previous island has been unloaded.
        if (Command != null)
        {
            if (islandData == null)
            {
                OnAttackIslandInfo(Command);
                Command = null;
            }
        }

        if (textAnimation == PlayTextAnimation.Show)
        {
            if (Time.time > noItemTextEndShow)
            {
                HideNoItemEffect();
            }
        }

        // The island change advances only while the panel is collapsed, one step per update.
        if (BasePanelType == AttackBasePanelType.None && needChangeIsland)
        {
            changeIsland();
        }

        if (IsVikingEffectInited == true && Time.time > InitVikingTime)
        {
            AddVikingEffect();
        }

        // After the result animation ends, the bonus button appears when extra attacks remain. The
        // count is spent, so the button appears only once per result.
        if (isResultTriggered && IsInAnimation == false)
        {
            isResultTriggered = false;
            if (additionalAttackFrame != null)
            {
                if (abilitiesCount > 0)
                {


                    BonusButtonData bb = new BonusButtonData();
                    bb.type = BonusButtonType.Attack;
                    bb.value = abilitiesCount;
                    bb.onClick = OnAdditionalAttackClick;
                    additionalAttackFrame.SetData(bb);
                    additionalAttackFrame.Enable();

                    if(additionalScaleEffect != null)
                    {
                        additionalScaleEffect.gameObject.SetActive(true);
                        additionalScaleEffect.transform.localScale = Vector3.zero;
                        additionalScaleEffect.SimpleShowAnimation();
                    }

                    abilitiesCount = 0;
                }
                else
                {
                    additionalAttackFrame.Disable();
                    additionalScaleEffect.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Projects a world point through the main camera, then converts the screen point to GUI
    /// coordinates with Utils.
    /// </summary>
    private Vector3 GetGuiScreenPosition(Vector3 position)
    {
        return Utils.GetGuiScreenPosition(FormManager.GetMainCamera().WorldToScreenPoint(position)); 
    }

    /// <summary>
    /// Keeps the visible-row window updated while the opening animation runs, then unsubscribes
    /// itself.
    /// </summary>
    private void OnScrollShowUpdate(object sender, System.EventArgs e)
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
    /// Opening takes two calls. The first only sets isShowTriggered. OnUpdate makes the second once
    /// the camera and transition effect are done; it places the buttons, arms the viking effect,
    /// opens the form, and sends the analytics and tutorial events. Both calls reset the no-items
    /// text state and the closing guard.
    /// </summary>
    public override void Show()
    {
        textAnimation = PlayTextAnimation.None;
        isClosingActive = false;

        if (isShowTriggered == false)
        {
            isShowTriggered = true;
        }
        else
        {
            if (needSubscribeUpdate == true)
            {
                needSubscribeUpdate = false;
                RootGuiControl.OnUpdate += OnScrollShowUpdate;
            }
            isShowTriggered = false;
            AddAttackFrame();
                        
            AddVikingEffect();
            base.Show();

            SetScrollBarStaticSize(scrollbar);

            string serializeKey = "FbInvite";

            AnalyticsManager.instance.SendCallToAction(true, "AttackForm", serializeKey);

            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.InfoAttackWait);
        }
    }

    /// <summary>
    /// Hides the bonus button and resets the viking effect. When an island is loaded, it asks
    /// OnUpdate to unload it once the form is closed and the camera has stopped.
    /// </summary>
    public override void Hide()
    {
        needSubscribeUpdate = true;
        RootGuiControl.OnUpdate -= OnScrollShowUpdate;

        if (additionalAttackFrame != null)
        {
            additionalAttackFrame.Disable();
        }

        if (additionalScaleEffect != null)
        {
            additionalScaleEffect.gameObject.SetActive(false);
        }

        if (vikingEffect != null)
        {
            vikingEffect.Reset();
        }

        isHideTriggered = islandData != null;
        base.Hide();        
    }

    /// <summary>
    /// Fires the hide and result triggers, then runs the result-button path, which starts the
    /// transition back only once per opening.
    /// </summary>
    public override void HideForce()
    {
        formAnimator.SetTrigger("HideBase");
        formAnimator.SetTrigger("ShowResult");
        OnResultButtonClick();
        base.HideForce();
    }

    /// <summary>
    /// Removes the transport callbacks added in Init.
    /// </summary>
    public override void Dispose()
    {
        AvatarFrame = null;
        ClientTransportManager.Instance.Transport.RemoveCallback("attackislandinfo", OnAttackIslandInfo);
        ClientTransportManager.Instance.Transport.RemoveCallback("attackbuildingtype", OnAttackBuildingType);
        ClientTransportManager.Instance.Transport.RemoveCallback("revengelistinfo", OnRevengeListInfo);
        ClientTransportManager.Instance.Transport.RemoveCallback("revengetargetinfo", OnRevengeTargetInfo);
        ClientTransportManager.Instance.Transport.RemoveCallback("repeatAttack", OnRepeatAttack);
        base.Dispose();
    }

    /// <summary>
    /// A back press collapses an open list and reports it as handled. Otherwise it returns false
    /// and leaves the press to the caller.
    /// </summary>
    public override bool OnExitButton()
    {
        if (IsInAnimation == false && BasePanelType != AttackBasePanelType.None)
        {
            CloseButtonClick();
            return true;
        }
        return false;
    }

    /// <summary>
    /// OnUpdate calls this each update while a change is pending and the panel is collapsed. Each
    /// call advances one step: start if an island is loaded, hide active buttons 0.1 s apart, wait
    /// until all are hidden, slide the old island down and pulse its scale, and wait for the move
    /// callback. Then it unloads the old island, loads the pending one and waits for the load
    /// callback, which ends the change.
    /// </summary>
    private void changeIsland()
    {
        switch (changeIslandState)
        {
            case ChangeIslandStates.None:
                if (islandData != null)
                {
                    changeIslandState = ChangeIslandStates.OldIslandHideButtons;
                }
                break;
            case ChangeIslandStates.OldIslandHideButtons:
                float delay = 0f;
                foreach (var frame in attackFrameDictionary.Values)
                {
                    if (!frame.IsActive)
                        continue;

                    frame.PlayScaleHideAnim(delay);
                    delay += 0.1f;
                    activeCount++;
                }
                changeIslandState = ChangeIslandStates.OldIslandHideButtonsWait;
                break;
            case ChangeIslandStates.OldIslandHideButtonsWait:
                int hidedCount = 0;
                foreach (var frame in attackFrameDictionary.Values)
                {
                    if (frame.IsActive && frame.IsHided)
                    {
                        hidedCount++;
                    }
                }
                // Waits until every started button is hidden, so with 3 started it proceeds when
                // hidedCount reaches 3. With none started it moves on at once.
                if ((hidedCount > 0 && hidedCount == activeCount) || activeCount == 0)
                {
                    changeIslandState = ChangeIslandStates.OldIslandHide;
                    activeCount = 0;
                }
                break;
            case ChangeIslandStates.OldIslandHide:
                changeIslandState = ChangeIslandStates.OldIslandHideWait;
                Island oldIsland = IslandCollection.Instance.GetIsland(islandData.Id, IslandType.Attack);
                MoveControlEffect mce = oldIsland.GetRoot().gameObject.GetComponent<MoveControlEffect>();
                ScaleControlEffect sce = oldIsland.GetRoot().gameObject.GetComponent<ScaleControlEffect>();
                mce.OnMoveFinish += oldIslandHideComplete;
                // Moves the island 5 units down over 1 s. oldIslandHideComplete advances to
                // OldIslandUnload when the move ends.
                mce.Move(new Vector3(0, -5, 0), 1f);
                // Durations and cooldowns for three scale pulses, passed to
                // ScaleControlEffect.Scale as given.
                List<Vector3> scDurations = new List<Vector3> { new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0.11f, 0.11f, 0.11f), new Vector3(0.1f, 0.1f, 0.1f) };
                List<float> scCoolDowns = new List<float> { 0.7f, 0.15f, 0.15f };
                sce.Scale(scDurations, scCoolDowns);
                if (vikingEffect != null)
                {
                    vikingEffect.Reset();
                }
                break;
            case ChangeIslandStates.OldIslandHideWait:
                //nothing to do
                break;
            case ChangeIslandStates.OldIslandUnload:
                IslandCollection.Instance.UnloadIsland(islandData.Id, IslandType.Attack, 0f, false);
                islandData = null;
                isIslandReady = false;
                changeIslandState = ChangeIslandStates.NewIslandLoad;
                break;
            case ChangeIslandStates.NewIslandLoad:
                changeIslandState = ChangeIslandStates.NewIslandLoadWait;
                // The pending target and island become current, and the pending fields are cleared
                // for the next change.
                AvatarFrame.Data = avatarFrameDataToChange;
                avatarFrameDataToChange = null;
                islandData = islandDataToChange;
                islandDataToChange = null;
                IslandCollection.Instance.onIslandLoadReady += onIslandToChangeLoadComplete;
                IslandCollection.Instance.LoadIsland(islandData);
                break;
            case ChangeIslandStates.NewIslandLoadWait:
                //nothing to do
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Ends the change: registers the new island data, resets the state and needChangeIsland, and
    /// waits for the island's move effect before placing buttons.
    /// </summary>
    void onIslandToChangeLoadComplete(object sender, System.EventArgs e)
    {
        IslandCollection.Instance.onIslandLoadReady -= onIslandToChangeLoadComplete;

        IslandCollection.Instance.SetIsland(islandData.Id, IslandType.Attack, islandData);
        isIslandReady = true;
        Island newIsland = IslandCollection.Instance.GetIsland(islandData.Id, IslandType.Attack);
        MoveControlEffect mce = newIsland.GetRoot().gameObject.GetComponent<MoveControlEffect>();
        mce.OnMoveFinish += onNewIslandMoveFinish; 
        needChangeIsland = false;
        changeIslandState = ChangeIslandStates.None;
    }

    /// <summary>
    /// Runs after the new island's entry move. It unsubscribes, then places the attack buttons and
    /// arms the viking effect.
    /// </summary>
    void onNewIslandMoveFinish(object sender, System.EventArgs e)
    {
        MoveControlEffect mce = sender as MoveControlEffect;
        mce.OnMoveFinish -= onNewIslandMoveFinish;
        isIslandReady = true;
        AddAttackFrame();
        AddVikingEffect();
    }

    /// <summary>
    /// Unsubscribes from the slide-out and lets the next changeIsland call unload the old island.
    /// </summary>
    void oldIslandHideComplete(object sender, System.EventArgs e)
    {
        MoveControlEffect mce = sender as MoveControlEffect;
        mce.OnMoveFinish -= oldIslandHideComplete;
        changeIslandState = ChangeIslandStates.OldIslandUnload;
    }

    /// <summary>
    /// Stores the chosen target's island and avatar as pending, collapses an open panel and flags
    /// the change. The replacement itself runs later in changeIsland. Parts missing from the reply
    /// leave the previous pending values in place.
    /// </summary>
    private void OnRevengeTargetInfo(Command cmd)
    {
        if (cmd != null && string.IsNullOrEmpty(cmd.Json) == false)
        {
            Hashtable hash = cmd.Body as Hashtable;

            if (hash != null)
            {
                if (hash.Contains("islandinfo"))
                {
                    Hashtable islandinfo = hash["islandinfo"] as Hashtable;

                    if (islandinfo != null)
                    {
                        islandDataToChange = new IslandData();
                        islandDataToChange.Read(islandinfo);
                        islandDataToChange.islandType = IslandType.Attack;
                    }
                }

                if (hash.Contains("targetinfo"))
                {
                    Hashtable targetinfo = hash["targetinfo"] as Hashtable;

                    if (targetinfo != null)
                    {
                        avatarFrameDataToChange = new AvatarFrameData(targetinfo);
                    }
                }
            }

            if (BasePanelType != AttackBasePanelType.None)
                MakeTransition(AttackBasePanelType.None);
            needChangeIsland = true;
        }
    }
}
