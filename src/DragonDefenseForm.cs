/*
 * Shows a lobby panel where the player picks one of their dragons, or asks friends, to defend an
 * island battle, and reports the result through EventDispatcher as DragonDefenseChosen: a dragon
 * id, or -1 when the form closes without one. Two tabs share one ScrollRect. SetData fills either
 * the pooled dragon frames from DragonsManager or the friend and invite frames, which come from
 * per-battle friend lists that server callbacks store in Friends. A tab switch plays a Collapse
 * animation with input blocked and rebuilds the content only when that clip ends. While the form
 * animates or the list scrolls, CheckFrames turns on content only for frames near the visible
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class DragonDefenseForm : GuiForm
{
    /// <summary>
    /// Number of dragon frames built up front in InitControls; SetData adds more when
    /// DragonsManager lists more dragons than this.
    /// </summary>
    private static int DRAGONS_POOL_COUNT = 10;
    /// <summary>
    /// Number of friend frames built up front; the friends tab destroys and rebuilds this pool
    /// whenever the stored friend count for the battle differs from the pool size.
    /// </summary>
    private static int FRIENDS_POOL_COUNT = 20;
    private Button CloseButton;
    private Button InviteAllButton;
    private Toggle FriendsToggle;
    private Toggle DragonsToggle;
    private List<DragonDefenseFrame> dragFrames;
    private List<DragonDefenseFriendFrame> friendFrames;
    private GuiControl DragonsItemsRoot;
    private GuiControl FriendsItemsRoot;
    /// <summary>
    /// Invite placeholders shown after the friend frames; they sit under FriendsItemsRoot and are
    /// created only while this list is empty.
    /// </summary>
    private List<FriendInviteFrame> inviteFrames;
    private Image IslandIcon;
    private TMPro.TextMeshProUGUI RibbonText;
    private TMPro.TextMeshProUGUI BasePanelText;
    private TMPro.TextMeshProUGUI FriendsInfoText;
    private GridLayoutGroup DragonsItemsGrid;
    private ScrollRect DragonsItemsScroll;
    private RectTransform DragonsItemsRootRect;
    private GridLayoutGroup FriendsItemsGrid;
    private ScrollRect FriendsItemsScroll;
    private RectTransform FriendsItemsRootRect;
    private Scrollbar scrollbar;
    /// <summary>
    /// Time.time after which Update closes the form; set after a successful invite-all reply.
    /// </summary>
    private float waitTime;
    /// <summary>
    /// Delay in seconds between the invite-all confirmation and the automatic close.
    /// </summary>
    private float INVITE_ALL_FRIEND_WAIT_COLOR_CHANGE = 1f;
    /// <summary>
    /// Set by Hide and cleared in Show after SetData, so only the first fill after each reopening
    /// moves the lists back to the top; the initial false leaves the first opening alone.
    /// </summary>
    private bool needRefreshPosition = false;
    /// <summary>
    /// Keeps OnScrollShowUpdate from being subscribed twice; Show clears it when subscribing and
    /// Hide sets it again.
    /// </summary>
    private bool needSubscribeUpdate = true;

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override FormType Type { get { return FormType.DragonDefenseForm; } }
    public override string PrefabName { get { return "DragonsDefenseForm"; } }

    /// <summary>
    /// Friend lists from the server, keyed by battle id; each list reply replaces the entry for its
    /// battle, and invite replies change entries in place.
    /// </summary>
    private Dictionary<string, List<AvatarFrameData>> Friends = new Dictionary<string, List<AvatarFrameData>>();

    public int IslandId { get; set; }
    /// <summary>
    /// Chooses which tab SetData builds; Hide resets it to Dragons.
    /// </summary>
    public DragonDefenseType DefenseType;

    /// <summary>
    /// Only creates the empty frame lists; the frames themselves are built in InitControls once the
    /// prefab controls exist.
    /// </summary>
    public DragonDefenseForm(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {
        dragFrames = new List<DragonDefenseFrame>();
        friendFrames = new List<DragonDefenseFriendFrame>();
        inviteFrames = new List<FriendInviteFrame>();
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // Without the prefab root nothing is wired up, and that includes the server callbacks
        // below.
        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();

        // Replies are routed by command name; Dispose removes these same three callbacks.
        ClientTransportManager.Instance.
            Transport.AddCallback("pvefriendlist", OnPveFriendList);
        ClientTransportManager.Instance.
            Transport.AddCallback("pveinvitefriend", OnPveInviteFriend);
        ClientTransportManager.Instance.
            Transport.AddCallback("pveinviteallfriends", OnPveInviteAllFriends);
    }

    /// <summary>
    /// Looks up each named child of the prefab and keeps its component; optional controls that are
    /// missing stay null, and the rest of the class checks them before use.
    /// </summary>
    public void InitControls()
    {
        var closeButton = RootControl.Find("CloseButton");
        if (closeButton != null)
        {
            CloseButton = closeButton.GetComponent<Button>();

            if (CloseButton != null)
            {
                CloseButton.onClick.AddListener(CloseButtonClick);
            }
        }

        var inviteAllButton = RootControl.Find("InviteAllButton");
        if (inviteAllButton != null)
        {
            InviteAllButton = inviteAllButton.GetComponent<Button>();

            if (InviteAllButton != null)
            {
                InviteAllButton.onClick.AddListener(InviteAllButtonClick);
            }
        }

        var friendsToggle = RootControl.Find("FriendsToggle");
        if (friendsToggle != null)
        {
            FriendsToggle = friendsToggle.GetComponent<Toggle>();

            if (FriendsToggle != null)
            {
                FriendsToggle.onValueChanged.AddListener((value) =>
                    {
                        formManager.PlaySound("tap");

                        // SetData sets isOn on both toggles, which raises this listener again; the
                        // DefenseType check keeps that from starting a second transition, and
                        // IsOpen ignores changes while the form is closed.
                        if (value && DefenseType != DragonDefenseType.Friends && IsOpen)
                        {
                            MakeTransition(DragonDefenseType.Friends);
                        }
                    });
            }
        }

        var dragonsToggle = RootControl.Find("DragonsToggle");
        if (dragonsToggle != null)
        {
            DragonsToggle = dragonsToggle.GetComponent<Toggle>();

            if (DragonsToggle != null)
            {
                DragonsToggle.onValueChanged.AddListener((value) =>
                    {
                        formManager.PlaySound("tap");

                        if (value && DefenseType != DragonDefenseType.Dragons && IsOpen)
                        {
                            MakeTransition(DragonDefenseType.Dragons);
                        }
                    });
            }
        }

        // One ScrollRect serves both tabs. SetData points its content at the active list, so
        // scroll events reach CheckFrames for either tab.
        DragonsItemsScroll = RootControl.Find("DragonsItemsScroll").GetComponent<ScrollRect>();
        DragonsItemsScroll.onValueChanged.AddListener(OnDragonsScrollValueChange);

        DragonsItemsRoot = RootControl.Find("DragonsItemsRoot");
        if (DragonsItemsRoot != null)
        {
            DragonsItemsGrid = DragonsItemsRoot.GetComponent<GridLayoutGroup>();
            DragonsItemsRootRect = DragonsItemsRoot.RectTransform;
        }

        FriendsItemsRoot = RootControl.Find("FriendsItemsRoot");
        if (FriendsItemsRoot != null)
        {
            FriendsItemsGrid = FriendsItemsRoot.GetComponent<GridLayoutGroup>();
            FriendsItemsRootRect = FriendsItemsRoot.RectTransform;
        }

        var islandIcon = RootControl.Find("IslandIcon");
        if (islandIcon != null)
        {
            IslandIcon = islandIcon.GetComponent<Image>();
        }

        var ribbonText = RootControl.Find("RibbonText");
        if (ribbonText != null)
        {
            RibbonText = ribbonText.GetComponent<TMPro.TextMeshProUGUI>();
        }

        var basePanelText = RootControl.Find("BasePanelText");
        if (basePanelText != null)
        {
            BasePanelText = basePanelText.GetComponent<TMPro.TextMeshProUGUI>();
        }

        var friendsInfoText = RootControl.Find("FriendsInfoText");
        if (friendsInfoText != null)
        {
            FriendsInfoText = friendsInfoText.GetComponent<TMPro.TextMeshProUGUI>();
        }

        scrollbar = SetScrollBar(RootControl);

        // The pools are prebuilt so that opening the form usually reuses frames; each dragon frame
        // reports its defend click to OnDefendClick.
        for (int i = 0; i < DRAGONS_POOL_COUNT; i++)
        {
            dragFrames.Add(new DragonDefenseFrame(formManager, localizationManager));
            dragFrames[i].SetItemFrame(DragonsItemsRoot.Transform);
            dragFrames[i].OnDefendClick += OnDefendClick;
        }

        for (int i = 0; i < FRIENDS_POOL_COUNT; i++)
        {
            friendFrames.Add(new DragonDefenseFriendFrame(formManager, localizationManager));
            friendFrames[i].SetItemFrame(FriendsItemsRoot.Transform);
        }
    }

    /// <summary>
    /// Per-frame handler that OnPveInviteAllFriends subscribes. Once waitTime passes, it
    /// unsubscribes itself, reports no dragon (-1) and closes the form.
    /// </summary>
    private void Update(object sender, EventArgs e)
    {
        if (waitTime < Time.time)
        {
            RootGuiControl.OnUpdate -= Update;
            EventDispatcher.Send(EventId.DragonDefenseChosen, -1);
            Hide();
        }
    }

    private void OnDragonsScrollValueChange(Vector2 scrollPos)
    {
        CheckFrames();
    }

    /// <summary>
    /// Turns frame content on only for rows inside a window of seven rows, starting at the row the
    /// content has scrolled to. That first row is the content's local y divided by one grid step
    /// (cell height plus spacing), truncated. With a 100 cell, 10 spacing and y of 250 it is 2, so
    /// frames 2 to 8 are active.
    /// </summary>
    private void CheckFrames()
    {
        if (IsOpen)
        {
            const int padding = 7;
            int length = 0;

            if (DragonsItemsRoot != null || DragonsItemsGrid != null)
            {
                var cellSize = DragonsItemsGrid.cellSize.y + DragonsItemsGrid.spacing.y;
                var topOffset = (int)(DragonsItemsRootRect.localPosition.y / cellSize);

                if (dragFrames != null && dragFrames.Count > 0)
                {
                    for (int i = 0; i < dragFrames.Count; i++)
                    {
                        var show = i >= topOffset && i < topOffset + padding;
                        dragFrames[i].ActivateContent(show);
                        length++;
                    }
                }

                // Invite frames continue the row count after the dragon frames, through length.
                if (inviteFrames != null && inviteFrames.Count > 0)
                {
                    for (int i = 0; i < inviteFrames.Count; i++)
                    {
                        var show = length >= topOffset && length < topOffset + padding;
                        inviteFrames[i].ActivateContent(show);
                        length++;
                    }
                }
            }

            if (FriendsItemsRoot != null || FriendsItemsGrid != null)
            {
                length = 0;
                var rootCellSize = FriendsItemsGrid.cellSize.y + FriendsItemsGrid.spacing.y;
                var rootTopOffset = (int)(FriendsItemsRootRect.localPosition.y / rootCellSize);

                if (friendFrames != null && friendFrames.Count > 0)
                {
                    for (int i = 0; i < friendFrames.Count; i++)
                    {
                        var show = i >= rootTopOffset && i < rootTopOffset + padding;
                        friendFrames[i].ActivateContent(show);
                        length++;
                    }
                }

                // Invite frames are checked again, this time against the friends grid; this pass
                // runs last, so its result is the one that remains.
                if (inviteFrames != null && inviteFrames.Count > 0)
                {
                    for (int i = 0; i < inviteFrames.Count; i++)
                    {
                        var show = length >= rootTopOffset && length < rootTopOffset + padding;
                        inviteFrames[i].ActivateContent(show);
                        length++;
                    }
                }
            }

            SetScrollBarStaticSize(scrollbar);
        }
    }

    /// <summary>
    /// Records the new tab first, so the later SetData builds it. With an animator, it clears any
    /// pending Show and Hide triggers, fires Collapse, disables the EventSystem to block input, and
    /// polls every frame until the clip ends. Without an animator, the content is rebuilt at once.
    /// </summary>
    private void MakeTransition(DragonDefenseType type)
    {
        DefenseType = type;

        if (formAnimator != null)
        {
            formAnimator.ResetTrigger("Show");
            formAnimator.ResetTrigger("Hide");
            formAnimator.SetTrigger("Collapse");
            IsAnimationTriggered = true;
            // Input comes back only in UpdateTransition, after the rebuild.
            FormManager.GetEventSystem().enabled = false;
            RootGuiControl.OnUpdate += UpdateTransition;
        }
        else
        {
            SetData();
        }
    }

    private void UpdateTransition(object sender, EventArgs e)
    {
        // The wait has two stages. First it waits while IsAnimationTriggered is set, then until
        // the current state's normalizedTime reaches 1, the end of its clip.
        if (!IsAnimationTriggered && formAnimator != null)
        {
            if (formAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                // Unsubscribing before SetData makes the rebuild happen once per transition.
                RootGuiControl.OnUpdate -= UpdateTransition;
                SetData();
                FormManager.GetEventSystem().enabled = true;
            }
        }
    }

    /// <summary>
    /// Rebuilds the current tab from the latest data. It sets both toggles, shows one item root,
    /// fills the localized texts, points the shared ScrollRect at the right list and fills the
    /// frames, then sets the island icon. It runs on Show, at the end of a tab transition and after
    /// invite replies. It reads IslandId throughout, so IslandId needs to be set before Show.
    /// </summary>
    private void SetData()
    {
        int i = 0;
        switch (DefenseType)
        {
            case DragonDefenseType.Dragons:
                if (DragonsToggle != null)
                {
                    DragonsToggle.isOn = true;
                }

                if (FriendsToggle != null)
                {
                    FriendsToggle.isOn = false;
                }

                if (DragonsItemsRoot != null)
                {
                    DragonsItemsRoot.gameObject.SetActive(true);
                }

                if (FriendsItemsRoot != null)
                {
                    FriendsItemsRoot.gameObject.SetActive(false);
                }

                if (RibbonText != null)
                {
                    RibbonText.text = localizationManager.Translate("dragon_defense_title");
                }

                if (BasePanelText != null)
                {
                    BasePanelText.text = localizationManager.Translate("dragon_defense_top");
                }

                if (FriendsInfoText != null)
                {
                    FriendsInfoText.enabled = false;
                }

                if (DragonsItemsScroll != null && DragonsItemsRoot != null)
                {
                    DragonsItemsScroll.content = DragonsItemsRoot.RectTransform;
                }

                if (InviteAllButton != null)
                {
                    InviteAllButton.gameObject.SetActive(false);
                }

                // Frames follow the key order of DragonPositions, and each element value is passed
                // as the dragon id. Frames are added past the pool when there are more keys;
                // leftover frames are disabled below, not destroyed.
                foreach (Dragon.Element element in DragonsManager.Instance.DragonPositions.Keys)
                {
                    if (dragFrames.Count <= i)
                    {
                        dragFrames.Add(new DragonDefenseFrame(formManager, localizationManager));
                        dragFrames[i].SetItemFrame(DragonsItemsRoot.Transform);
                        dragFrames[i].OnDefendClick += OnDefendClick;
                    }

                    dragFrames[i].SetData((int)element, IslandId);
                    dragFrames[i].Enable();
                    i++;
                }

                for (int j = i; j < dragFrames.Count; j++)
                {
                    dragFrames[j].Disable();
                }

                // Panel height depends on which children are active, so this runs after frames are
                // enabled and disabled.
                UpdatePanelSize();
                break;
            case DragonDefenseType.Friends:
                if (DragonsToggle != null)
                {
                    DragonsToggle.isOn = false;
                }

                if (FriendsToggle != null)
                {
                    FriendsToggle.isOn = true;
                }

                if (DragonsItemsRoot != null)
                {
                    DragonsItemsRoot.gameObject.SetActive(false);
                }

                if (FriendsItemsRoot != null)
                {
                    FriendsItemsRoot.gameObject.SetActive(true);
                }

                if (RibbonText != null)
                {
                    RibbonText.text = localizationManager.Translate("dragon_friend_defense_title");
                }

                if (BasePanelText != null)
                {
                    BasePanelText.text = localizationManager.Translate("dragon_friend_defense_top");
                }

                if (FriendsInfoText != null)
                {
                    FriendsInfoText.enabled = false;
                }

                if (DragonsItemsScroll != null && FriendsItemsRoot != null)
                {
                    DragonsItemsScroll.content = FriendsItemsRoot.RectTransform;
                }

                // Friend rows need the server list for this island's battle. With no battle info
                // or no list yet, i stays 0 and every friend frame is disabled below.
                var battleInfo = DragonsManager.Instance.GetBattleInfoByIslandId(IslandId);

                if (battleInfo != null && Friends.ContainsKey(battleInfo.Id))
                {
                    bool hasInviteState = false;

                    // When the counts differ, the whole pool is torn down, invite frames included
                    // since they share FriendsItemsRoot, and rebuilt below. Destroy only takes
                    // effect at the end of the frame, so children are also deactivated now to keep
                    // them out of the height count.
                    if (Friends[battleInfo.Id].Count != friendFrames.Count)
                    {
                        foreach (Transform child in FriendsItemsRoot.Transform)
                        {
                            child.gameObject.SetActive(false);
                            UnityEngine.Object.Destroy(child.gameObject);
                        }

                        friendFrames.Clear();
                        inviteFrames.Clear();
                    }

                    for (i = 0; i < Friends[battleInfo.Id].Count; i++)
                    {
                        if (friendFrames.Count <= i)
                        {
                            friendFrames.Add(new DragonDefenseFriendFrame(formManager, localizationManager));
                            friendFrames[i].SetItemFrame(FriendsItemsRoot.Transform);
                        }

                        friendFrames[i].AvatarData = Friends[battleInfo.Id][i];

                        // A friend already defending this battle shows the dragon stored in
                        // Friend1 or Friend2 of the battle info, matched by login; other friends
                        // show no dragon.
                        if (battleInfo.Friend1Profile != null &&
                            battleInfo.Friend1Profile.Login == friendFrames[i].AvatarData.Login)
                        {
                            friendFrames[i].DragonData = new DragonsFrameItemData(battleInfo.Friend1Dragon, -1);
                        }
                        else if (battleInfo.Friend2Profile != null &&
                                 battleInfo.Friend2Profile.Login == friendFrames[i].AvatarData.Login)
                        {
                            friendFrames[i].DragonData = new DragonsFrameItemData(battleInfo.Friend2Dragon, -1);
                        }
                        else
                        {
                            friendFrames[i].DragonData = null;
                        }

                        friendFrames[i].SetData(battleInfo.Id);
                        friendFrames[i].Enable();
                        hasInviteState = hasInviteState || friendFrames[i].AvatarData.FriendState ==
                            DragonDefenseFriendState.Invite;
                    }

                    // Invite all appears only when at least one friend is still in the Invite
                    // state and the list has more than one friend.
                    if (InviteAllButton != null)
                    {
                        InviteAllButton.gameObject.SetActive(hasInviteState && Friends[battleInfo.Id].Count > 1);
                    }
                }

                for (int j = i; j < friendFrames.Count; j++)
                {
                    friendFrames[j].Disable();
                }

                // Placeholders fill the list up to six rows, and there are always at least three.
                // The condition keeps j in an unbroken range from 0, so inviteFrames[j] is the
                // frame just added. With 4 friends, 6 - 4 = 2, so only j 0 to 2 pass, giving three
                // placeholders; with 1 friend, j 0 to 4 pass, giving five. They are built only
                // while the list is empty.
                if (inviteFrames.Count == 0)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        if (j >= 0 && j <= 2 || 6 - i > j)
                        {
                            inviteFrames.Add(new FriendInviteFrame(formManager, localizationManager, false));
                            inviteFrames[j].SetItemFrame(FriendsItemsRoot.Transform);
                            inviteFrames[j].onInvite += Invite;
                            inviteFrames[j].Enable();
                        }
                    }
                }

                UpdateFriendPanelSize();
                break;
        }

        // The island picture is looked up among the item sprites by name; when none exists, the
        // Image is disabled instead of showing blank.
        if (IslandIcon != null)
        {
            IslandIcon.sprite = formManager.GetItemSprite("Island_" + IslandId.ToString());

            if (IslandIcon.sprite != null)
            {
                formManager.CorrectAlphaMaterial(IslandIcon);
            }

            IslandIcon.enabled = IslandIcon.sprite != null;
        }
    }

    /// <summary>
    /// Placeholder click: closes the form as if no dragon was chosen, then opens the friend list
    /// message box and logs the call to action.
    /// </summary>
    private void Invite(object sender, EventArgs e)
    {
        OnDefendClick(-1);
        formManager.OpenMessageBox(MessageBoxType.FriendList);
        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "DragonDefenseForm",
            "FbInvite");
    }

    /// <summary>
    /// Common exit for a chosen dragon; the close, invite and invite-all paths send the same event
    /// with -1.
    /// </summary>
    private void OnDefendClick(int dragonId)
    {
        EventDispatcher.Send(EventId.DragonDefenseChosen, dragonId);
        Hide();
    }

    /// <summary>
    /// Sizes the dragon content to fit its active children, so scrolling stops at the last row.
    /// Height is vertical padding, plus cell height times the row count, plus spacing between rows.
    /// Padding 10 and 10, cells of 100, spacing 10 and 4 active rows give 20 + 400 + 30 = 450. With
    /// no active rows, the spacing term is minus one spacing.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (DragonsItemsRoot == null || DragonsItemsGrid == null)
        {
            return;
        }

        // Moves the content back to the top; needRefreshPosition limits this to the first fill
        // after reopening.
        if (needRefreshPosition)
        {
            DragonsItemsRoot.RectTransform.anchoredPosition = new Vector2(DragonsItemsRoot.RectTransform.anchoredPosition.x, 0);
        }

        var elements = DragonsItemsRoot.Transform.childCount;
        int skipped = 0;

        for (int i = 0; i < elements; i++)
        {
            // Disabled pool frames stay as children, so activeSelf is used to leave them out.
            if (!DragonsItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
            {
                skipped++;
            }
        }

        elements -= skipped;

        float height = DragonsItemsGrid.padding.top + DragonsItemsGrid.padding.bottom;
        height += DragonsItemsGrid.cellSize.y * elements + DragonsItemsGrid.spacing.y * (elements - 1);
        DragonsItemsRoot.RectTransform.sizeDelta = new Vector2(DragonsItemsRoot.RectTransform.sizeDelta.x, height);
    }

    /// <summary>
    /// Same sizing as UpdatePanelSize, for the friends grid, where friend frames and invite
    /// placeholders both count as rows.
    /// </summary>
    public void UpdateFriendPanelSize()
    {
        if (FriendsItemsRoot == null || FriendsItemsGrid == null)
        {
            return;
        }

        if (needRefreshPosition)
        {
            FriendsItemsRoot.RectTransform.anchoredPosition = new Vector2(FriendsItemsRoot.RectTransform.anchoredPosition.x, 0);
        }

        var elements = FriendsItemsRoot.Transform.childCount;
        int skipped = 0;

        for (int i = 0; i < elements; i++)
        {
            if (!FriendsItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
            {
                skipped++;
            }
        }

        elements -= skipped;

        float height = FriendsItemsGrid.padding.top + FriendsItemsGrid.padding.bottom;
        height += FriendsItemsGrid.cellSize.y * elements + FriendsItemsGrid.spacing.y * (elements - 1);
        FriendsItemsRoot.RectTransform.sizeDelta = new Vector2(FriendsItemsRoot.RectTransform.sizeDelta.x, height);
    }

    /// <summary>
    /// Stores the friend list for one battle. Entries that are not tables or lack a profile are
    /// skipped, and status defaults to 1 before the cast to DragonDefenseFriendState. The list
    /// replaces any earlier one for that battle id and is not drawn here; it appears on the next
    /// SetData.
    /// </summary>
    private void OnPveFriendList(Command cmd)
    {
        if (cmd != null && cmd.Body != null)
        {
            var hashtable = cmd.Body as Hashtable;

            if (hashtable == null)
            {
                return;
            }

            var battleId = hashtable.TryGet("battleId", string.Empty);

            var friendsData = new List<AvatarFrameData>();

            if (hashtable.ContainsKey("list"))
            {
                var friends = hashtable["list"] as ArrayList;

                for (int i = 0; i < friends.Count; i++)
                {
                    var friendInfo = friends[i] as Hashtable;

                    if (friendInfo == null)
                    {
                        continue;
                    }

                    if (friendInfo.Contains("profile"))
                    {
                        AvatarFrameData data = new AvatarFrameData(
                                                   friendInfo["profile"] as Hashtable);
                        data.FriendState = (DragonDefenseFriendState)friendInfo.TryGet("status", 1);
                        friendsData.Add(data);
                    }
                }
            }

            Friends[battleId] = friendsData;
        }
    }

    /// <summary>
    /// Handles a single invite reply, and only result 0 changes anything. The matching friend is
    /// marked Invited and the form redrawn. The battle's InviteCount in DragonsManager goes up by
    /// one even when no friend list is stored for that battle.
    /// </summary>
    private void OnPveInviteFriend(Command cmd)
    {
        if (cmd != null && cmd.Body != null)
        {
            var hashtable = cmd.Body as Hashtable;

            if (hashtable == null)
            {
                return;
            }

            int result = hashtable.TryGet("result", -1);

            if (result == 0)
            {
                string login = hashtable.TryGet("login", string.Empty);
                string battleId = hashtable.TryGet("battle", string.Empty);

                if (Friends.ContainsKey(battleId))
                {
                    for (int i = 0; i < Friends[battleId].Count; i++)
                    {
                        if (Friends[battleId][i].Login == login)
                        {
                            Friends[battleId][i].FriendState = DragonDefenseFriendState.Invited;
                            SetData();
                        }
                    }
                }

                if (DragonsManager.Instance.DragonAttacks.ContainsKey(battleId))
                {
                    DragonsManager.Instance.DragonAttacks[battleId].InviteCount ++;
                }
            }
        }
    }

    /// <summary>
    /// Handles the invite-all reply. Each returned login is marked Invited and the form is redrawn
    /// once. When a friend list is stored for the battle, InviteCount rises by the number of
    /// logins. In every successful case, the form then closes through Update after
    /// INVITE_ALL_FRIEND_WAIT_COLOR_CHANGE seconds.
    /// </summary>
    private void OnPveInviteAllFriends(Command cmd)
    {
        if (cmd != null && cmd.Body != null)
        {
            var hashtable = cmd.Body as Hashtable;

            if (hashtable == null)
            {
                return;
            }

            int result = hashtable.TryGet("result", -1);

            if (result == 0)
            {
                // Starts empty, so a reply without a login key marks no one.
                ArrayList logins = new ArrayList();

                if (hashtable.Contains("login"))
                {
                    logins = hashtable["login"] as ArrayList;
                }

                string battleId = hashtable.TryGet("battle", string.Empty);

                if (Friends.ContainsKey(battleId))
                {
                    for (int i = 0; i < Friends[battleId].Count; i++)
                    {
                        if (logins.Contains(Friends[battleId][i].Login))
                        {
                            Friends[battleId][i].FriendState = DragonDefenseFriendState.Invited;
                        }
                    }

                    SetData();

                    if (DragonsManager.Instance.DragonAttacks.ContainsKey(battleId))
                    {
                        DragonsManager.Instance.DragonAttacks[battleId].InviteCount += logins.Count;
                    }
                }

                // Update compares Time.time against this every frame and closes the form once it
                // has passed.
                waitTime = Time.time + INVITE_ALL_FRIEND_WAIT_COLOR_CHANGE;
                RootGuiControl.OnUpdate += Update;
            }
        }
    }

    /// <summary>
    /// Sends one command whose arguments are the battle id followed by the login of each friend
    /// still in the Invite state. Nothing is sent without battle info or a stored friend list. The
    /// reply arrives in OnPveInviteAllFriends.
    /// </summary>
    private void InviteAllButtonClick()
    {
        var battleInfo = DragonsManager.Instance.GetBattleInfoByIslandId(IslandId);

        if (battleInfo == null)
        {
            return;
        }

        List<AvatarFrameData> friendsData;

        if (Friends.TryGetValue(battleInfo.Id, out friendsData))
        {
            List<string> friends = new List<string>();
            friends.Add(battleInfo.Id);

            for (int i = 0; i < friendsData.Count; i++)
            {
                if (friendsData[i].FriendState == DragonDefenseFriendState.Invite)
                {
                    friends.Add(friendsData[i].Login);
                }
            }

            ClientTransportManager.SendCommand("pveinviteallfriends", friends.ToArray());
        }
    }

    /// <summary>
    /// Closing reports -1, the value this form sends when no dragon was chosen.
    /// </summary>
    private void CloseButtonClick()
    {
        if (formManager != null)
        {
            formManager.PlaySound("tap");
            EventDispatcher.Send(EventId.DragonDefenseChosen, -1);
            Hide();
        }
    }

    /// <summary>
    /// Runs CheckFrames every frame while the open animation plays, so frame visibility keeps up
    /// with the content during it; it unsubscribes itself once IsInAnimation turns false.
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
    /// The order matters. Battle info is refreshed before SetData reads it, and SetData runs before
    /// base.Show. needRefreshPosition is cleared only after that first SetData, so later rebuilds
    /// while open keep the scroll position.
    /// </summary>
    public override void Show()
    {

        if (needSubscribeUpdate)
        {
            needSubscribeUpdate = false;
            RootGuiControl.OnUpdate += OnScrollShowUpdate;
        }

        if (formManager != null)
        {
            formManager.PlaySound("open_menu");
        }

        DragonsManager.Instance.RefreshDragonsBattleInfo();
        SetData();

        needRefreshPosition = false;
        base.Show();

        SetScrollBarStaticSize(scrollbar);

        string action = "FbInvite";

        // Invite sends the same call with false when the placeholder is clicked.
        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "DragonDefenseForm", action);

    }

    /// <summary>
    /// Removes the three callbacks registered in Init before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        ClientTransportManager.Instance.Transport.RemoveCallback("pvefriendlist", OnPveFriendList);
        ClientTransportManager.Instance.Transport.RemoveCallback("pveinvitefriend", OnPveInviteFriend);
        ClientTransportManager.Instance.Transport.RemoveCallback("pveinviteallfriends", OnPveInviteAllFriends);
        base.Dispose();
    }

    /// <summary>
    /// Resets IslandId to -1 and the tab to Dragons, so each opening starts on the dragon tab
    /// unless the caller sets DefenseType again. needRefreshPosition is set after base.Hide, so the
    /// next Show moves the lists to the top. Unsubscribing here stops CheckFrames from running on a
    /// closed form.
    /// </summary>
    public override void Hide()
    {
        needSubscribeUpdate = true;
        RootGuiControl.OnUpdate -= OnScrollShowUpdate;

        IslandId = -1;
        DefenseType = DragonDefenseType.Dragons;

        base.Hide();
        needRefreshPosition = true;
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PveEventShowMsgFinish, false);
    }

    /// <summary>
    /// Closes and returns true only when no animation is running; during an animation it returns
    /// false and leaves the form open.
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
