/*
 * Shows the lobby's daily-bonus list and a confirmation dialog for disconnecting a social account.
 * DailyBonusFrame listens for the server replies "dailybonusinfo" and "getdailybonus". It parses
 * the info reply into DailyBonusGetInfo and BonusGetInfo records, then creates or reuses one
 * DailyBonusGetFrame card per day, resizes the grid and scrolls it to the current day. A card's
 * get button raises OnGetClick, which sends at most one "getdailybonus" per info reply; a
 * successful reply restyles the claimed card and the next day's card. Each card drives its own
 * countdown from its update handler, while DisconnectFBFrame stores which button closed it and
 * acts on that when hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

class DailyBonusFrame : GuiFrame
{
    private TextMeshProUGUI RibbonText;
    private ScrollRect ItemsScroll;
    private GuiControl BonusItemsRoot;
    private GridLayoutGroup BonusItemsGrid;
    private RectTransform BonusItemsRootRect;

    /// <summary>
    /// Parsed from the latest info reply in key order "1", "2", …; index i is day i+1 only while
    /// the keys are consecutive.
    /// </summary>
    private List<DailyBonusGetInfo> Items = new List<DailyBonusGetInfo>();
    /// <summary>
    /// Card pool that grows but is never shrunk; cards beyond the current item count are disabled
    /// rather than removed, so frames[i] keeps lining up with Items[i].
    /// </summary>
    private List<DailyBonusGetFrame> frames = new List<DailyBonusGetFrame>();
    private int nextDaySeconds;
    /// <summary>
    /// One-based day from the server; the card for it is frames[currentDay - 1].
    /// </summary>
    private int currentDay;
    /// <summary>
    /// True when today's bonus is already taken, i.e. the server sent "available" as false.
    /// </summary>
    private bool isGet;
    /// <summary>
    /// Blocks duplicate claim requests; set when a request is sent and cleared only by the next
    /// info reply.
    /// </summary>
    private bool getInited;

    public DailyBonusFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {

    }

    #region FormProperies

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "DailyBonusFrame";
        }
    }

    #endregion

    #region GuiFormControl Methods

    protected override void InitFormControls()
    {
        BonusItemsRoot = RootControl.Find("BonusItemsRoot");
        if (BonusItemsRoot != null)
        {
            BonusItemsGrid = BonusItemsRoot.GetComponent<GridLayoutGroup>();
            BonusItemsRootRect = BonusItemsRoot.RectTransform;
        }

        GuiControl itemsScroll = RootControl.Find("BonusItemsScroll");
        if (itemsScroll != null)
        {
            ItemsScroll = itemsScroll.GetComponent<ScrollRect>();
            // Each scroll movement re-evaluates which cards show their content.
            ItemsScroll.onValueChanged.AddListener(OnScrollValueChange);
        }

        GuiControl ribbonControl = RootControl.Find("RibbonText");
        if (ribbonControl != null)
        {
            RibbonText = ribbonControl.GetComponent<TextMeshProUGUI>();
        }

        scrollbar = SetScrollBar(RootControl);

        RootGuiControl.OnUpdate += onUpdate;
        // Both callbacks are registered here once; replies are routed to them by command name.
        ClientTransportManager.Instance.Transport.AddCallback("dailybonusinfo", OnDailyBonusInfo);
        ClientTransportManager.Instance.Transport.AddCallback("getdailybonus", OnGetDailyBonus);

    }

    private void OnDailyBonusInfo(Command cmd)
    {
        // Cleared before any validation, so even a malformed info reply re-allows one claim
        // request.
        getInited = false;
        Items.Clear();
        if ((cmd != null) && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable h = cmd.Body as Hashtable;
            // A body that is not a table leaves Items empty but keeps the existing cards as they
            // were.
            if (h == null) return;

            nextDaySeconds = h.TryGet("secondsToNext", 0);
            currentDay = h.TryGet("currentBonus", 0);
            // "available" defaults to true, so a missing key reads as not yet claimed.
            isGet = !h.TryGet("available", true);

            // The bonuses value is turned back into JSON text and decoded a second time into a
            // table keyed by day-number strings.
            string bonusesJson = h["bonuses"].ToString();
            Hashtable bonusesTable = JSON.JsonDecode(bonusesJson) as Hashtable;
            if (bonusesTable != null)
            {
                int count = bonusesTable.Count;
                // Probes keys "1" to count. With keys "1", "2" and "4", count is 3, so days 1 and
                // 2 are added, "3" is skipped and "4" is never checked.
                for (int i = 1; i < count + 1; i++)
                {
                    string day = i.ToString();
                    if (bonusesTable.ContainsKey(day))
                    {
                        Items.Add(new DailyBonusGetInfo(i, bonusesTable[day] as ArrayList));
                    }
                }
            }

            if (RibbonText != null)
            {
                // The translated ribbon template receives currentDay as its {0} argument.
                RibbonText.text = string.Format(localizationManager.Translate("daily_bonus_ribbon"), currentDay);
            }

            SetData();
        }

    }

    private void OnGetDailyBonus(Command cmd)
    {
        if ((cmd != null) && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable h = cmd.Body as Hashtable;
            if (h == null) return;
           
            if (h.TryGet("success", false))
            {
                // Requires currentDay to be 1 or more and within the card pool. The same
                // currentDay goes to both cards: today's card turns green, and the following card
                // takes the branch that shows a disabled button.
                frames[currentDay - 1].OnGetResponse(currentDay);
                if (currentDay < frames.Count)
                {
                    frames[currentDay].OnGetResponse(currentDay);
                }
            }
        }
    }
    #endregion


    #region Private Methods

    private void OnScrollValueChange(Vector2 scrollPos)
    {
        CheckFrames();
    }

    /// <summary>
    /// Turns the content's vertical offset into a first visible row and shows content for seven
    /// rows from there. With a cell height of 150 and spacing of 10, the pitch is 160; an offset of
    /// 500 gives index 3, so cards 3 to 9 are shown and the rest hidden.
    /// </summary>
    private void CheckFrames()
    {
        if (BonusItemsRoot == null || BonusItemsGrid == null) return;

        int framesCount = BonusItemsRoot.Transform.childCount;
        float offset = BonusItemsGrid.cellSize.y + BonusItemsGrid.spacing.y;

        int index = (int)(BonusItemsRootRect.localPosition.y / offset);
        int cnt = 7;
        int i = 0;

        if (frames != null && frames.Count > 0)
        {
            for (int n = 0; n < frames.Count; n++)
            {
                bool isActive = (i >= index && (i < index + cnt));
                frames[n].ActivateContent(isActive);
                i++;
            }

        }

        // Called after every visibility pass, and also from the update handler.
        SetScrollBarStaticSize(scrollbar);
    }

    private void onUpdate(object sender, EventArgs e)
    {
        SetScrollBarStaticSize(scrollbar);
    }

    #endregion

    #region Logic

    /// <summary>
    /// New cards are parented under the grid root and subscribed to OnGetBonus only once, when they
    /// are created. Each card shows only the first bonus entry of its day.
    /// </summary>
    private void SetData()
    {
        int i = 0;
        for (i = 0; i < Items.Count; i++)
        {
            if (frames.Count <= i)
            {
                DailyBonusGetFrame frame = new DailyBonusGetFrame(formManager, localizationManager); ;
                frame.SetItemFrame(BonusItemsRoot.Transform);
                frame.OnGetClick += OnGetBonus;

                frames.Add(frame);
            }

            frames[i].SetData(currentDay, i + 1, nextDaySeconds, isGet, Items[i].BonusList[0]);
            frames[i].Enable();
        }

        // j begins at Items.Count, so cards left over from a longer earlier reply are disabled.
        for (int j = i; j < frames.Count; j++)
        {
            frames[j].Disable();
        }

        // Must run before CheckFrames, because the visible rows are computed from the content
        // position set here.
        UpdatePanelSize();
        CheckFrames();
    }

    /// <summary>
    /// Height counts only active children. With padding 20+20, a cell height of 150, spacing of 10
    /// and 7 active cards: 40 + 1050 + 60 = 1150. For currentDay 4, scrollY = 20 + 160*3 − 10 =
    /// 490. With a 600 viewport, yMax = 550, so the content is offset 490 and day 4 sits near the
    /// top without the list scrolling past its end.
    /// </summary>
    private void UpdatePanelSize()
    {
        if (BonusItemsRoot == null || BonusItemsGrid == null) return;

        int framesCount = BonusItemsRoot.Transform.childCount;
        int inactiveFrames = 0;

        for (int i = 0; i < framesCount; i++)
        {
            if (!BonusItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
            {
                inactiveFrames++;
            }
        }

        framesCount -= inactiveFrames;

        float height = BonusItemsGrid.padding.top + BonusItemsGrid.padding.bottom;
        height += (BonusItemsGrid.cellSize.y * framesCount) + (BonusItemsGrid.spacing.y * (framesCount - 1));

        BonusItemsRoot.RectTransform.sizeDelta = new Vector2(BonusItemsRoot.RectTransform.sizeDelta.x, height);

        float scrollY = BonusItemsGrid.padding.top + (BonusItemsGrid.cellSize.y + BonusItemsGrid.spacing.y) * (currentDay - 1) - BonusItemsGrid.spacing.y;
        float yMax = height - ItemsScroll.viewport.sizeDelta.y;

        BonusItemsRoot.RectTransform.anchoredPosition = new Vector2(BonusItemsRoot.RectTransform.anchoredPosition.x, Math.Min(scrollY, yMax));
    }
    #endregion


    #region EventHandlers

    /// <summary>
    /// While the advanced tutorial runs, claims are accepted only in its DailySecondGet state. The
    /// tutorial event below is raised whether or not the tutorial is active.
    /// </summary>
    private void OnGetBonus()
    {
        if (formManager.isAdvTutorialActive)
        {
            if (TutorialManager.Instance.LastAdvTutorialState != AdvancedTutorialStates.DailySecondGet)
            {
                return;
            }
        }

        if (!getInited)
        {
            getInited = true;
            ClientTransportManager.SendCommand("getdailybonus");
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DailySecondCloseWait, true);
        }
    }


    #endregion


    #region AdvancedTutorialControl

    public override void Enable()
    {
        base.Enable();
        // Recomputing the size on each show also re-scrolls the list to the current day.
        UpdatePanelSize();
        TutorialCheck();
    }

    public override void Disable()
    {
        base.Disable();
        TutorialCheck();
    }

    /// <summary>
    /// Flips the ScrollRect's enabled flag instead of setting it, and is called on both Enable and
    /// Disable. Scrolling therefore alternates on and off with each show and hide, and depends on
    /// the starting state.
    /// </summary>
    public void TutorialCheck()
    {
        if (formManager.isAdvTutorialActive)
        {
            GuiControl itemsScroll = RootControl.Find("BonusItemsScroll");
            if (itemsScroll != null)
            {
                ItemsScroll = itemsScroll.GetComponent<ScrollRect>();
                ItemsScroll.enabled = !ItemsScroll.enabled;
            }
        }
    }

    #endregion
}

/// <summary>
/// Only Hashtable entries are kept; a missing bonusType or count becomes 0.
/// </summary>
class DailyBonusGetInfo
{
    public int Day;
    public List<BonusGetInfo> BonusList = new List<BonusGetInfo>();

    public DailyBonusGetInfo(int day, ArrayList list)
    {
        Day = day;
        for (int i = 0; i < list.Count; i++)
        {
            Hashtable hash = list[i] as Hashtable;
            if (hash != null)
            {
                // The raw integer is cast to the enum without a range check, so an unknown value
                // matches no case in SetPrize.
                DailyBonusType type = (DailyBonusType)hash.TryGet("bonusType", 0);
                int count = hash.TryGet("count", 0);

                BonusList.Add(new BonusGetInfo(type, count));
            }
        }
    }
}

class BonusGetInfo
{
    public DailyBonusType BonusType;
    public int Count;

    public BonusGetInfo(DailyBonusType type, int count)
    {
        BonusType = type;
        Count = count;
    }

}

class DailyBonusGetFrame : GuiFrame
{
    private TextMeshProUGUI DayText;
    private TextMeshProUGUI GoldText;
    private TextMeshProUGUI ValueText;
    private Image Tick;
    private Button GetButton;
    private HoverEffect GetButtonHover;
    private TextMeshProUGUI GetButtonText;
    private Image Icon;
    private GuiControl contentPanel;
    private Image contentImage;

    /// <summary>
    /// Brown marks unclaimed days, green marks claimed days, and grey marks a disabled button or
    /// label.
    /// </summary>
    private Color brown = Utils.HexToColor(0xFFBB9E79);
    private Color green = Utils.HexToColor(0xFF8EE10A);
    private Color grey = Utils.HexToColor(0xFFB4B4B4);

    /// <summary>
    /// Starts at -1 so the first timer tick always writes the label.
    /// </summary>
    private int prevElapsedHours = -1;
    private int prevElapsedMinutes = -1;

    /// <summary>
    /// Absolute Time.time at which the countdown ends; -1 means this card runs no countdown.
    /// </summary>
    private float dayEndTime = -1; // seconds
    private string hour = string.Empty;
    private string minute = string.Empty;

    public int Day
    {
        get;
        private set;
    }
    

    public delegate void OnDailyBonusGetClickHandler();
    public event OnDailyBonusGetClickHandler OnGetClick;
    

    public DailyBonusGetFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {

    }

    #region FormProperies

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "DailyBonusGetFrame";
        }
    }

    #endregion

    #region GuiFormControl Methods

    protected override void InitFormControls()
    {

        GuiControl dayTextControl = RootControl.Find("DayText");
        if (dayTextControl != null)
        {
            DayText = dayTextControl.GetComponent<TextMeshProUGUI>();
        }

        GuiControl goldTextControl = RootControl.Find("GoldText");
        if (goldTextControl != null)
        {
            GoldText = goldTextControl.GetComponent<TextMeshProUGUI>();
        }

        GuiControl valueTextControl = RootControl.Find("ValueText");
        if (valueTextControl != null)
        {
            ValueText = valueTextControl.GetComponent<TextMeshProUGUI>();
        }

        GuiControl getButtonControl = RootControl.Find("GetButton");
        if (getButtonControl != null)
        {
            GetButton = getButtonControl.GetComponent<Button>();
            if (GetButton != null)
            {
                // Forwards the click to subscribers; the null check covers a card with none.
                GetButton.onClick.AddListener(() =>
                {
                    if (OnGetClick != null) OnGetClick();
                });
            }

            GuiControl getButtonTextControl = getButtonControl.Find("GetButtonText");
            if (getButtonTextControl != null)
            {
                GetButtonText = getButtonTextControl.GetComponent<TextMeshProUGUI>();
            }

            GetButtonHover = getButtonControl.GetComponent<HoverEffect>();
        }

        GuiControl tickControl = RootControl.Find("Tick");
        if (tickControl != null)
        {
            Tick = tickControl.GetComponent<Image>();
        }

        GuiControl iconControl = RootControl.Find("Icon");
        if (iconControl != null)
        {
            Icon = iconControl.GetComponent<Image>();
        }

        contentPanel = RootControl.Find("Content");
        if (contentPanel != null)
        {
            contentImage = contentPanel.GetComponent<Image>();
        }

        hour = localizationManager.Translate("hour");
        minute = localizationManager.Translate("minute");

        // The update tick drives the countdown display.
        RootGuiControl.OnUpdate += OnUpdate;
    }

    private void OnUpdate(object sender, EventArgs e)
    {
        ShowTimer();
    }
    #endregion

    #region EventHandlers

    /// <summary>
    /// Only two cards change: the claimed card hides its button, shows the tick and turns green,
    /// and the next card shows a grey, non-interactive button. Its countdown is already running
    /// from SetData.
    /// </summary>
    public void OnGetResponse(int currentDay)
    {
        if (currentDay == Day)
        {
            // если текущий день получен, то делаем его зеленым
            if (GetButton != null)
            {
                GetButton.gameObject.SetActive(false);
            }

            if (Tick != null)
            {
                Tick.enabled = true;
            }

            if (contentImage != null)
            {
                contentImage.color = green;
            }
        }
        else
        {
            // на следующем дне показываем неактивную кнопку "получить"
            if ((currentDay + 1) == Day)
            {
                if (GetButton != null)
                {
                    GetButton.gameObject.SetActive(true);
                    GetButton.interactable = false;
                    GetButton.image.color = grey;
                    if (GetButtonHover != null) GetButtonHover.SetActive(false);
                }
            }
        }
    }
    #endregion

    #region Logic

    /// <summary>
    /// Example with currentDay 3 and isGet false: days 1–2 are green with a tick, and day 3 is
    /// brown with a white, clickable button. Day 4 hides its button but starts its timer. With
    /// isGet true, day 3 is green with no button, and day 4 shows a grey, disabled button with the
    /// countdown.
    /// </summary>
    public void SetData(int currentDay, int day, int nextDaySeconds, bool isGet, BonusGetInfo bonusInfo)
    {
        Day = day;
        // Reset so a reused card does not keep a countdown from an earlier reply.
        dayEndTime = -1;

        if (DayText != null)
        {
            DayText.text = string.Format(localizationManager.Translate("daily_bonus_day"), day);
        }

        if (Tick != null)
        {
            Tick.enabled = ((day < currentDay) || ((day == currentDay) && isGet));
        }

        if (contentImage != null)
        {
            contentImage.color = ((day < currentDay) || ((day == currentDay) && isGet)) ? green : brown;
        }

        if (GetButton != null)
        {
            // && binds tighter than ||, so the button shows for today when unclaimed, or for
            // tomorrow once today is claimed.
            GetButton.gameObject.SetActive((day == currentDay) && !isGet || (currentDay + 1 == day) && isGet);

            if (GetButton.gameObject.activeSelf)
            {
                GetButton.interactable = ((day == currentDay) && !isGet);
                GetButton.image.color = GetButton.interactable ? Color.white : grey;
                if (GetButtonHover != null) GetButtonHover.SetActive(GetButton.interactable);
            }
        }

        if (GetButtonText != null)
        {
            if (currentDay == day)
            {
                // An empty argument fills the template's slot, giving the plain get label.
                GetButtonText.text = string.Format(localizationManager.Translate("daily_bonus_get"), string.Empty);
                GetButtonText.color = Color.white;
            }
            else if (currentDay + 1 == day)
            {
                // Starts even while the button is hidden, so the label is already counting down
                // when OnGetResponse reveals the button.
                dayEndTime = Time.time + nextDaySeconds;
                GetButtonText.color = grey;
            }
            else
            {
                GetButtonText.text = string.Empty;
            }
        }

        if ((Icon != null) && (GoldText != null) && (ValueText != null))
        {
            SetPrize(bonusInfo);
        }
    }

    /// <summary>
    /// An unmatched type leaves the sprite name empty, and the icon is hidden whenever the lookup
    /// returns no sprite. Gold amounts go through the price formatter into GoldText; any other type
    /// shows its raw count in ValueText.
    /// </summary>
    private void SetPrize(BonusGetInfo bonusInfo)
    {
        string spriteName = string.Empty;
        switch (bonusInfo.BonusType)
        {
            case DailyBonusType.Spin:
                spriteName = "icon_roulette_spin";
                break;
            case DailyBonusType.Attack:
                spriteName = "icon_roulette_attack";
                break;
            case DailyBonusType.StealGold:
                spriteName = "roulette_gold_steal";
                break;
            case DailyBonusType.StealSpin:
                spriteName = "roulette_spin_steal";
                break;
            case DailyBonusType.DragonEgg:
                spriteName = "icon_roulette_egg";
                break;

            case DailyBonusType.Gold:
                spriteName = "icon_roulette_gold";
                break;

            case DailyBonusType.BlueShield:
                spriteName = "shield_icon_attack";
                break;
            case DailyBonusType.GoldShield:
                spriteName = "shield_icon_gold";
                break;
            case DailyBonusType.RedShield:
                spriteName = "shield_icon_spins";
                break;
        }

        Icon.sprite = FormManager.Instance.GetItemSprite(spriteName);
        FormManager.Instance.CorrectAlphaMaterial(Icon);
        Icon.enabled = (Icon.sprite != null);

        if (bonusInfo.BonusType == DailyBonusType.Gold)
        {
            GoldText.text = Utils.GetFormattedPrice(bonusInfo.Count);
            ValueText.text = string.Empty;
        }
        else
        {
            GoldText.text = string.Empty;
            ValueText.text = bonusInfo.Count.ToString();
        }
    }

    

    /// <summary>
    /// Both times are truncated to whole seconds. With 3725 seconds left, this gives 1 hour and 2
    /// minutes, shown as "1" + hour + ":02" + minute. The label is rewritten only when the hour or
    /// minute changes. Under a minute it shows "&lt; 1" plus the minute unit. At zero it shows the
    /// plain get label and stops, but it does not change the button's interactable state.
    /// </summary>
    private void ShowTimer()
    {
        if ((dayEndTime < 0) || (GetButtonText == null)) return;

        int f_dayEndTime = (int)dayEndTime;
        int f_time = (int)Time.time;
        int elapsed = f_dayEndTime - f_time;
        if (elapsed <= 0)
        {
            GetButtonText.text = string.Format(localizationManager.Translate("daily_bonus_get"), string.Empty);
            dayEndTime = -1;
            return;
        }

        int elapsedHours = elapsed / 3600;
        int elapsedMinutes = elapsed / 60 % 60;

        if ((elapsedHours != prevElapsedHours) || (elapsedMinutes != prevElapsedMinutes))
        {
            prevElapsedHours = elapsedHours;
            prevElapsedMinutes = elapsedMinutes;

            if ((elapsedHours <= 0) && (elapsedMinutes <= 0))
            {
                GetButtonText.text = string.Format(localizationManager.Translate("daily_bonus_get"), "< 1" + minute);
                return;
            }

            GetButtonText.text = string.Format(localizationManager.Translate("daily_bonus_get"), 
                elapsedHours + hour + ":" + (elapsedMinutes < 10 ? "0" : string.Empty) + elapsedMinutes + minute);
        }
    }

    // метод нужен для того, чтобы "выключить" фрэйм из лейаута. полноценном Disable/Enable у фрэйма не используем, 
    // т.к. они вызывают массу дополнительных действий (перерасчеты и пр.)
    public void ActivateContent(bool isActive)
    {
        // Only the Content child is toggled, and SetActive is skipped when the state already
        // matches.
        if (contentPanel == null) return;
        if (isActive)
        {
            if (!contentPanel.gameObject.activeSelf) contentPanel.gameObject.SetActive(true);
        }
        else
        {
            if (contentPanel.gameObject.activeSelf) contentPanel.gameObject.SetActive(false);
        }
    }
    #endregion
}


class DisconnectFBFrame : GuiFrame
{
    /// <summary>
    /// Records whether the dialog was closed by the disconnect button; HideReady reads it.
    /// </summary>
    private bool disconnectClick = false;

    public DisconnectFBFrame(FormManager formManager, LocalizationManager localizationManager)
		: base(formManager, localizationManager)
	{

	}
    
    #region FormProperies

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "DisconnectFBFrame";
        }
    }

    #endregion

    #region GuiFormControl Methods

    protected override void InitFormControls()
    {
        GuiControl okControl = RootControl.Find("DisconnectButton");
        if (okControl != null)
        {
            Button okBtn = okControl.GetComponent<Button>();
            okBtn.onClick.AddListener(OnOkClick);
        }

        GuiControl cancelControl = RootControl.Find("CancelButton");
        if (cancelControl != null)
        {
            Button cancelBtn = cancelControl.GetComponent<Button>();
            cancelBtn.onClick.AddListener(OnCancelClick);
        }
    }

    #endregion


    #region EventHandlers
    private void OnOkClick()
    {
        formManager.PlaySound("tap");
        formManager.HideMessageBox();
        // Nothing is done here besides closing the dialog; the logout waits until HideReady runs.
        disconnectClick = true;
    }

    private void OnCancelClick()
    {
        formManager.PlaySound("tap");
        formManager.HideMessageBox();
        disconnectClick = false;
    }
    #endregion

    #region Logic
    public override void Enable()
    {
        base.Enable();
        // Reset on every show, so a previous confirmation does not carry over.
        disconnectClick = false;
    }

    /// <summary>
    /// Closing by cancel, or any path that leaves the flag false, does nothing. On confirm, the
    /// steps run in order: loading screen, logout, restart of the social-network and game managers,
    /// then the lobby restarts with the login form as its callback.
    /// </summary>
    public override void HideReady()
    {
        if (disconnectClick)
        {
            formManager.ShowLoadingScreen();
            formManager.LogOut();

            StartGameManager.Instance.RestartSocialNetworkManager();
            StartGameManager.Instance.Restart();

            LobbyManager.Instance.Start(FormManager.Instance.ShowLoginForm);
        }
    }
    #endregion
}
