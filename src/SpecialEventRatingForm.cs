/*
 * Shows a lobby leaderboard for a special event with two views, global and friends, chosen by two
 * toggles. Rows are pooled RatingFrame objects that the RefreshFrames coroutine fills from
 * SpecialEventRatingManager over several frames. FriendInviteFrame rows follow them and appear
 * only in the friends view. Switching views plays a collapse animation with input turned off, then
 * refreshes when the animation ends; a GameEventRatings event for the visible view also refreshes.
 * While the list scrolls or animates, CheckFrames turns on content only for rows near the
 * viewport.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using TMPro;

class SpecialEventRatingForm : GuiForm
{
    /// <summary>
    /// Target number of friends in the friends view; the number of invite rows depends on how far
    /// the list falls short of it.
    /// </summary>
    private const int FRIENDS_NEEDED = 25;
    private const int MAX_INVITE_BUTTONS = 3;
    
    /// <summary>
    /// RefreshFrames yields after every this many rows, so filling a long list is spread over
    /// several frames.
    /// </summary>
    private const int ROWS_PER_FRAME = 5;
    /// <summary>
    /// Number of rating rows and of invite rows created up front in InitControls; more of either
    /// are added later if needed.
    /// </summary>
    private const int FRAMES_POOL_COUNT = 25;

    private AppConfig config;

    private Button closeButton;
    private Toggle allRatingToggle;
    private Toggle friendsRatingToggle;
    private TextMeshProUGUI lblRibbon;
    private GuiControl ratingItemsRoot;
    private GridLayoutGroup ratingItemsGrid;
    private ScrollRect ratingItemsScroll;

    private RatingType currentRatingType;
    private RectTransform ratingItemsRootRect;

    private Scrollbar scrollbar;

    /// <summary>
    /// Number of rating rows filled by the last refresh; CheckFrames counts only this many rating
    /// frames as part of the list.
    /// </summary>
    private int ratignsCount;

    private List<RatingFrame> frames = new List<RatingFrame>();
    private List<FriendInviteFrame> inviteFrames = new List<FriendInviteFrame>(MAX_INVITE_BUTTONS);

    /// <summary>
    /// Localization keys for the ribbon, indexed by the integer value of the current RatingType, so
    /// only values 0 and 1 have a key.
    /// </summary>
    private readonly string[] ribbonNames = { "top_global", "top_friends" };

    /// <summary>
    /// Keeps OnScrollShowUpdate from being added to OnUpdate more than once per opening; Hide sets
    /// it back to true.
    /// </summary>
    private bool needSubscribeUpdate = true;

    public SpecialEventRatingForm(FormManager formManager, LocalizationManager localizationManager, AppConfig config)
        : base(formManager, localizationManager)
    {
        this.config = config;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.SpecialEventRatingForm; }
    }
    
    public override string PrefabName
    {
        get { return "SpecialEventRatingForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
            return;

        InitControls();

        // The subscription lasts until Dispose, so ratings can arrive while the form is hidden.
        Events.EventDispatcher.Subscribe(Events.EventId.GameEventRatings, OnRatingReceived);
    }

    public void InitControls()
    {
        var closeButton = RootControl.Find("CloseButton");
        if (closeButton != null)
        {
            this.closeButton = closeButton.GetComponent<Button>();
            if (this.closeButton != null)
            {
                this.closeButton.onClick.AddListener(() =>
                {
                    if (formManager != null)
                    {
                        formManager.PlaySound("tap");
                        formManager.ShowSceneForms(this.Type);
                    }
                });
            }
        }

        var allRatingToggle = RootControl.Find("AllRatingToggle");
        if (allRatingToggle != null)
        {
            this.allRatingToggle = allRatingToggle.GetComponent<Toggle>();
            if (this.allRatingToggle != null)
            {
                // Reacts only when the toggle turns on. RefreshModeSwitcher also sets isOn from
                // code, which fires this listener again; the check against the current type stops
                // that from starting another transition.
                this.allRatingToggle.onValueChanged.AddListener((value) =>
                {
                    if (value)
                    {
                        if (currentRatingType != RatingType.Total && IsOpen)
                        {
                            MakeTransition(RatingType.Total);
                            formManager.PlaySound("tap");
                        }
                    }
                });
            }
        }

        var friendsRatingToggle = RootControl.Find("FriendsRatingToggle");
        if (friendsRatingToggle != null)
        {
            this.friendsRatingToggle = friendsRatingToggle.GetComponent<Toggle>();
            if (this.friendsRatingToggle != null)
            {
                this.friendsRatingToggle.onValueChanged.AddListener(FriendsToogleClick);
            }
        }

        var ribbonControl = RootControl.Find("RibbonText");
        if (ribbonControl != null)
        {
            lblRibbon = ribbonControl.GetComponent<TextMeshProUGUI>();
        }

        ratingItemsRoot = RootControl.Find("RatingItemsRoot");
        if (ratingItemsRoot != null)
        {
            ratingItemsGrid = ratingItemsRoot.GetComponent<GridLayoutGroup>();
            ratingItemsRootRect = ratingItemsRoot.RectTransform;
            // The scroll view is looked up only when the items root exists, and every scroll
            // movement rechecks which rows should show content.
            ratingItemsScroll = RootControl.Find("RatingItemsScroll").GetComponent<ScrollRect>();
            ratingItemsScroll.onValueChanged.AddListener(OnScrollValueChange);
        }

        scrollbar = SetScrollBar(RootControl);

        // Both pools are parented under the items root. Invite rows subscribe Invite here, and
        // rows that MakeInvite adds later do the same.
        for (int i = 0; i < FRAMES_POOL_COUNT; i++)
        {
            frames.Add(new RatingFrame(formManager, localizationManager));
            frames[i].SetItemFrame(ratingItemsRoot.Transform);
        }

        for (int i = 0; i < FRAMES_POOL_COUNT; i++)
        {
            inviteFrames.Add(new FriendInviteFrame(formManager, localizationManager, shortened: false));
            inviteFrames[i].SetItemFrame(ratingItemsRoot.Transform);
            inviteFrames[i].onInvite += Invite;
        }
    }

    private void OnScrollValueChange(Vector2 scrollPos)
    {
        CheckFrames();
    }

    /// <summary>
    /// Rows are counted top to bottom, rating rows first and then invite rows, and only seven rows
    /// starting at the scroll offset get content. With a cell height of 100 and spacing of 20, dy
    /// is 120; a content offset of 250 gives shift 2, so rows 2 through 8 show content and the rest
    /// hide it.
    /// </summary>
    private void CheckFrames()
    {
        if (IsOpen)
        {
            if (ratingItemsRoot == null || ratingItemsGrid == null)
                return;

            int childCount = ratingItemsRoot.Transform.childCount;
            float dy = ratingItemsGrid.cellSize.y + ratingItemsGrid.spacing.y;
            int shift = (int)(ratingItemsRootRect.localPosition.y / dy);
            int maxItemCount = 7;

            int n = 0;
            
            if (frames != null && frames.Count > 0)
            {
                for (int i = 0; i < ratignsCount && i < frames.Count; i++)
                {
                    bool show = n >= shift && n < shift + maxItemCount;
                    frames[i].ActivateContent(show);
                    n++;
                }
            }

            // Invite rows continue the row count after the rating rows, so whether they show
            // content depends on how many ratings were filled.
            if (inviteFrames != null && inviteFrames.Count > 0)
            {
                for (int i = 0; i < inviteFrames.Count; i++)
                {
                    bool show = n >= shift && n < shift + maxItemCount;
                    inviteFrames[i].ActivateContent(show);

                    n++;
                }
            }

            SetScrollBarStaticSize(scrollbar);
        }
    }

    /// <summary>
    /// Sizes the content rect to fit only active children. With padding of 10 and 10, a cell height
    /// of 100, spacing of 20 and 4 active rows, the height is 20 + 400 + 60 = 480.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (ratingItemsRoot == null || ratingItemsGrid == null)
            return;

        int count = ratingItemsRoot.Transform.childCount;
        int deactivatedCount = 0;
        for (int i = 0; i < count; i++)
        {
            if (!ratingItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
                deactivatedCount++;
        }
        count -= deactivatedCount;

        float height = ratingItemsGrid.padding.top + ratingItemsGrid.padding.bottom;
        height += (ratingItemsGrid.cellSize.y * count + ratingItemsGrid.spacing.y * (count - 1));

        ratingItemsRootRect.sizeDelta = new Vector2(ratingItemsRootRect.sizeDelta.x, height);
    }

    public override void Show()
    {
        formManager.PlaySound("open_menu");

        // Every opening starts on the global view, whichever view was shown last.
        if (currentRatingType != RatingType.Total)
            currentRatingType = RatingType.Total;

        RootControl.StartCoroutine(RefreshFrames());

        // While the show animation runs, OnScrollShowUpdate keeps row content in step with the
        // moving rect.
        if (needSubscribeUpdate)
        {
            needSubscribeUpdate = false;
            RootGuiControl.OnUpdate += OnScrollShowUpdate;
        }

        RefreshModeSwitcher();
        
        base.Show();

        SetScrollBarStaticSize(scrollbar);

        string clickedBoutton = "FbInvite";
        // Reported as a shown call to action; Invite reports the matching click with false.
        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "RatingForm", clickedBoutton);
    }

    public override void Hide()
    {
        needSubscribeUpdate = true;
        RootGuiControl.OnUpdate -= OnScrollShowUpdate;

        base.Hide();
    }

    /// <summary>
    /// Unsubscribes itself at the first update in which no animation is running.
    /// </summary>
    private void OnScrollShowUpdate(object sender, EventArgs e)
    {
        if (IsInAnimation)
            CheckFrames();
        else
            RootGuiControl.OnUpdate -= OnScrollShowUpdate;
    }

    /// <summary>
    /// With an animator, the view change waits for the collapse animation, and UI input stays off
    /// until UpdateTransition finishes it. Without an animator, the toggles and rows refresh at
    /// once.
    /// </summary>
    private void MakeTransition(RatingType type)
    {
        if (currentRatingType == type)
            return;

        currentRatingType = type;
        if (formAnimator != null)
        {
			formAnimator.ResetTrigger("Show");
            formAnimator.ResetTrigger("Hide");

            formAnimator.SetTrigger("Collapse");

            IsAnimationTriggered = true;

            FormManager.GetEventSystem().enabled = false;
            RootGuiControl.OnUpdate += UpdateTransition;
        }
        else
        {
            RefreshModeSwitcher();
            RootControl.StartCoroutine(RefreshFrames());
        }
    }

    /// <summary>
    /// Runs on every update during a view change and does nothing until IsAnimationTriggered is
    /// false and layer 0 has played to its end. Then it stops listening, refreshes the toggles and
    /// rows, and turns input back on.
    /// </summary>
    private void UpdateTransition(object sender, EventArgs e)
    {
        if (!IsAnimationTriggered && formAnimator != null)
        {
            if (formAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                RootGuiControl.OnUpdate -= UpdateTransition;

                RefreshModeSwitcher();
                RootControl.StartCoroutine(RefreshFrames());

                FormManager.GetEventSystem().enabled = true;
            }
        }
    }

    /// <summary>
    /// Jumps the list to the top and stops any inertia, then sets the toggles to match the current
    /// type.
    /// </summary>
    private void RefreshModeSwitcher()
    {
        ratingItemsScroll.verticalNormalizedPosition = 1;
        ratingItemsScroll.StopMovement();

        switch (currentRatingType)
        {
            case RatingType.Total:
                if (allRatingToggle != null)
                {
                    allRatingToggle.isOn = true;
                }
                if (friendsRatingToggle != null)
                {
                    friendsRatingToggle.isOn = false;
                }

                break;
            case RatingType.Friends:
                if (allRatingToggle != null)
                {
                    allRatingToggle.isOn = false;
                }
                if (friendsRatingToggle != null)
                {
                    friendsRatingToggle.isOn = true;
                }

                break;
        }
    }

    private IEnumerator RefreshFrames()
    {
        // This flag keeps a second refresh from running while one is still spreading work over
        // frames. A ratings event can start one through StartGameManager alongside the form's own;
        // it waits for the running one to finish and then reads the ratings again.
        while (framesRefreshing)
            yield return null;

        framesRefreshing = true;

        lblRibbon.SetText(localizationManager.Translate(ribbonNames[(int)currentRatingType]), 0f);
        
        var ratings = SpecialEventRatingManager.Instance.GetRatings(currentRatingType);
        ratignsCount = ratings.Count;
        
        int i;
        // New frames are created here when the list is longer than the pool. The yield fires when
        // i is 0, 5, 10 and so on, so the first pause comes after one row and each later pause
        // after five more.
        for (i = 0; i < ratings.Count; i++)
        {
            // Если фрейм не создан, то создаем его
            if (frames.Count == i)
            {
                frames.Add(new RatingFrame(formManager, localizationManager));
                frames[i].SetItemFrame(ratingItemsRoot.Transform);
            }

            frames[i].RatingInfo = ratings[i];
            frames[i].Enable();
            
            // Если обработано достаточное количество фреймов, то разносим обработку по кадрам
            if (i % ROWS_PER_FRAME == 0)
                yield return null;
        }

        // Деактивируем оставшиеся фреймы
        for (int j = i; j < frames.Count; j++)
        {
            frames[j].Disable();
        }

        // Only the friends view gets invite rows: 23 friends give 25 - 23 = 2 rows, 10 friends
        // give 15 clamped to 3, and 30 friends give -5 clamped to 1. The global view passes 0,
        // which disables all invite rows.
        MakeInvite((currentRatingType == RatingType.Friends) ? Mathf.Clamp(FRIENDS_NEEDED - ratings.Count, 1, MAX_INVITE_BUTTONS) : 0);
        
        UpdatePanelSize();

        // Set again after resizing, because the content height has changed since
        // RefreshModeSwitcher moved the list to the top.
        ratingItemsScroll.verticalNormalizedPosition = 1;

        framesRefreshing = false;

        // Runs after the flag is cleared, so the new rating count decides which rows get content.
        CheckFrames();
    }

    /// <summary>
    /// A count of zero or less disables every invite row. A positive count enables the first count
    /// rows and adds new ones when the pool is too short.
    /// </summary>
    private void MakeInvite(int count)
    {
        if (count <= 0)
        {
            foreach (var i in inviteFrames)
                i.Disable();
            
            return;
        }

        for (int i = 0; i < count; i++)
        {
            if (inviteFrames.Count <= i)
            {
                inviteFrames.Add(new FriendInviteFrame(formManager, localizationManager, shortened: false));
                inviteFrames[i].SetItemFrame(ratingItemsRoot.Transform);
                inviteFrames[i].onInvite += Invite;
            }

            inviteFrames[i].Enable();
        }
    }

    private void OnRatingReceived(Events.EventInfo ei)
    {
        // Parameter 0 holds the rating type as an integer; updates for the view not being shown
        // are ignored.
        RatingType ratingType = (RatingType)((int)ei.GetParameter(0));
        if (ratingType == currentRatingType)
        {
            StartGameManager.Instance.StartCoroutine(RefreshFrames());
        }
    }

    private void Invite(object sender, EventArgs e)
    {
        formManager.ShowSceneForms(FormType.RatingForm);
        formManager.OpenMessageBox(MessageBoxType.FriendList);

        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "RatingForm", "FbInvite");
    }

    /// <summary>
    /// Acts only on the toggle turning on while the form is open. Without a social network login,
    /// the form closes and the connect dialog opens instead of switching views. When
    /// RefreshModeSwitcher sets the toggle from code, this ends in MakeTransition, which returns
    /// early because the type has not changed.
    /// </summary>
    private void FriendsToogleClick(bool value)
    {
        if (!IsOpen)
            return;

        if (value)
        {
            formManager.PlaySound("tap");
            if (SocialNetworkManager.Instance.IsLoginned == false)
            {
                CloseButtonClick();
                formManager.OpenMessageBox(MessageBoxType.FacebookConnect);
            }
            else
            {
                MakeTransition(RatingType.Friends);
            }
        }
    }

    private void CloseButtonClick()
    {
        if (formManager != null)
        {
            formManager.PlaySound("tap");
            formManager.ShowSceneForms(Type);
        }
    }

    /// <summary>
    /// Disables all pooled rows and stops listening for rating events before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        foreach (var i in frames)
            i.Disable();
        
        frames.Clear();
        
        foreach (var i in inviteFrames)
            i.Disable();
        
        inviteFrames.Clear();

        Events.EventDispatcher.Unsubscribe(Events.EventId.GameEventRatings, OnRatingReceived);

        base.Dispose();
    }

    /// <summary>
    /// Returns true when the exit is handled by closing the form, and false while an animation runs
    /// so the exit is not consumed.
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
