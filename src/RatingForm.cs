using System;
using System.Collections;
using System.Collections.Generic;
using Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The leaderboard: RatingManager's ratings, the whole game's or the friends', one RatingFrame row
/// each. It is a scene form, opened by FormManager.HideSceneForms(FormType.RatingForm).
/// </summary>
class RatingForm : GuiForm
{
    private const int ROWS_PER_FRAME = 5;

    private AppConfig config;

    private Button closeButton;
    private Toggle allRatingToggle;
    private Toggle friendsRatingToggle;
    private TextMeshProUGUI lblRibbon;
    private GuiControl ratingItemsRoot;
    private GridLayoutGroup ratingItemsGrid;
    private ScrollRect ratingItemsScroll;
    private RectTransform ratingItemsRootRect;

    private RatingType currentRatingType;

    private List<RatingFrame> frames = new List<RatingFrame>();

    // Indexed by RatingType: Total, then Friends.
    private readonly string[] ribbonNames = { "top_global", "top_friends" };

    public RatingForm(FormManager formManager, LocalizationManager localizationManager, AppConfig config)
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
        get { return FormType.RatingForm; }
    }

    public override string PrefabName
    {
        get { return "RatingForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Without a root, the form stays without controls and subscriptions.
        if (Root == null || RootControl == null)
            return;

        InitControls();

        EventDispatcher.Subscribe(EventId.RatingReceivedFromServer, OnRatingReceived);
    }

    public void InitControls()
    {
        GuiControl _closeButton = RootControl.Find("CloseButton");
        if (_closeButton != null)
        {
            closeButton = _closeButton.GetComponent<Button>();
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(this.CloseButtonClick);
            }
        }

        GuiControl _allRatingToggle = RootControl.Find("AllRatingToggle");
        if (_allRatingToggle != null)
        {
            allRatingToggle = _allRatingToggle.GetComponent<Toggle>();
            if (allRatingToggle != null)
            {
                allRatingToggle.onValueChanged.AddListener(delegate (bool value)
                {
                    // RefreshModeSwitcher sets isOn too; the type check keeps that from switching
                    // again.
                    if (value && currentRatingType != RatingType.Total && IsOpen)
                    {
                        formManager.PlaySound("tap");
                        MakeTransition(RatingType.Total);
                    }
                });
            }
        }

        GuiControl _friendsRatingToggle = RootControl.Find("FriendsRatingToggle");
        if (_friendsRatingToggle != null)
        {
            friendsRatingToggle = _friendsRatingToggle.GetComponent<Toggle>();
            if (friendsRatingToggle != null)
            {
                friendsRatingToggle.onValueChanged.AddListener(this.FriendsToggleClick);
            }
        }

        lblRibbon = RootControl.FindComponent<TextMeshProUGUI>("RibbonText");

        ratingItemsRoot = RootControl.Find("RatingItemsRoot");
        if (ratingItemsRoot != null)
        {
            ratingItemsGrid = ratingItemsRoot.GetComponent<GridLayoutGroup>();
            ratingItemsRootRect = ratingItemsRoot.RectTransform;
            // The scroll must be there whenever RatingItemsRoot is.
            ratingItemsScroll = RootControl.Find("RatingItemsScroll").GetComponent<ScrollRect>();
        }

        SetScrollBar(RootControl);
    }

    /// <summary>
    /// Opens on the whole game's ratings.
    /// </summary>
    public override void Show()
    {
        formManager.PlaySound("open_menu");

        currentRatingType = RatingType.Total;
        RefreshModeSwitcher();
        RootControl.StartCoroutine(RefreshFrames());

        base.Show();
    }

    private void MakeTransition(RatingType type)
    {
        if (currentRatingType == type)
            return;

        currentRatingType = type;
        RefreshModeSwitcher();
        RootControl.StartCoroutine(RefreshFrames());
    }

    private void RefreshModeSwitcher()
    {
        // The list goes back to the top before it is filled for the other mode.
        ratingItemsScroll.verticalNormalizedPosition = 1f;
        ratingItemsScroll.StopMovement();

        if (allRatingToggle != null)
        {
            allRatingToggle.isOn = currentRatingType == RatingType.Total;
        }
        if (friendsRatingToggle != null)
        {
            friendsRatingToggle.isOn = currentRatingType == RatingType.Friends;
        }
    }

    private IEnumerator RefreshFrames()
    {
        // One refresh at a time; one asked for meanwhile waits for it.
        while (framesRefreshing)
            yield return null;
        framesRefreshing = true;

        if (lblRibbon != null)
        {
            lblRibbon.text = localizationManager.Translate(ribbonNames[(int)currentRatingType]);
        }

        List<RatingInfo> ratings = RatingManager.Instance.GetRatings(currentRatingType);
        int i;
        for (i = 0; i < ratings.Count; i++)
        {
            // Rows are made when first needed and kept for later refreshes.
            if (frames.Count == i)
            {
                frames.Add(new RatingFrame(formManager, localizationManager));
                frames[i].SetItemFrame(ratingItemsRoot.Transform);
            }

            frames[i].RatingInfo = ratings[i];
            frames[i].Enable();

            // The rows are filled a few per frame.
            if (i % ROWS_PER_FRAME == 0)
                yield return null;
        }

        for (int j = i; j < frames.Count; j++)
        {
            frames[j].Disable();
        }

        UpdatePanelSize();
        ratingItemsScroll.verticalNormalizedPosition = 1f;

        framesRefreshing = false;
    }

    /// <summary>
    /// Sizes the list to its active rows: both paddings, the cells and the gaps between them.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (ratingItemsRoot == null || ratingItemsGrid == null)
            return;

        int count = 0;
        for (int i = 0; i < ratingItemsRoot.Transform.childCount; i++)
        {
            if (ratingItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
                count++;
        }

        float height = ratingItemsGrid.padding.top + ratingItemsGrid.padding.bottom;
        height += ratingItemsGrid.cellSize.y * count + ratingItemsGrid.spacing.y * (count - 1);

        ratingItemsRootRect.sizeDelta = new Vector2(ratingItemsRootRect.sizeDelta.x, height);
    }

    private void OnRatingReceived(EventInfo ei)
    {
        // Parameter 0 is the RatingType of the list received; only the list on screen is redrawn.
        RatingType ratingType = (RatingType)((int)ei.GetParameter(0));
        if (ratingType == currentRatingType && IsOpen)
        {
            RootControl.StartCoroutine(RefreshFrames());
        }
    }

    private void FriendsToggleClick(bool value)
    {
        if (!value || currentRatingType == RatingType.Friends || !IsOpen)
            return;

        formManager.PlaySound("tap");
        // Friends' ratings need the social network: without a login the form closes and the
        // connect box opens.
        if (!SocialNetworkManager.Instance.IsLoginned)
        {
            CloseButtonClick();
            formManager.OpenMessageBox(MessageBoxType.FacebookConnect);
        }
        else
        {
            MakeTransition(RatingType.Friends);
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

    public override void Dispose()
    {
        foreach (RatingFrame frame in frames)
        {
            frame.Disable();
        }
        frames.Clear();

        EventDispatcher.Unsubscribe(EventId.RatingReceivedFromServer, OnRatingReceived);

        base.Dispose();
    }

    /// <summary>
    /// Not handled while the form animates.
    /// </summary>
    public override bool OnExitButton()
    {
        if (IsInAnimation)
            return false;

        CloseButtonClick();
        return true;
    }
}
