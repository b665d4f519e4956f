/*
 * Lobby form that lists tournament ratings in two modes, overall (Total) and current (Now), picked
 * with two toggles. Init finds the controls, builds a pool of rating frames under the grid,
 * subscribes to the tournament-received event and registers the "engageTournament" transport
 * callback; Dispose removes both. The engage callback stores the tournament type, remaining
 * seconds and prize bands, which Show uses to pick the starting mode and RefreshFrames and GetCup
 * use to label rows and hand out cups. Mode changes go through MakeTransition, which either plays
 * a collapse animation and waits for it in UpdateTransition or refreshes at once. RefreshFrames
 * fills frames from TournamentsManager ratings over several frames, while CheckFrames turns on
 * content only for rows near the visible scroll area.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Events;

/// <summary>
/// Форма турнирной таблицы
/// </summary>
class TournamentsForm : GuiForm
{
    /// <summary>
    /// Количество фреймов в пуле
    /// </summary>
    private const int FRAMES_POOL_COUNT = 26;
    /// <summary>
    /// Used twice: CheckFrames keeps ROWS_PER_FRAME + 2 = 7 rows active around the scroll position,
    /// and RefreshFrames yields after every index where i % 5 == 0.
    /// </summary>
    private const int ROWS_PER_FRAME = 5;

    private Button closeButton;
    private Toggle totalToggle;
    private Toggle nowToggle;
    private TextMeshProUGUI lblRibbon;

    private GuiControl ratingItemsRoot;
    private GridLayoutGroup ratingItemsGrid;
    private ScrollRect ratingItemsScroll;
    /// <summary>
    /// Starting value only; Show overwrites it from tournamentSeconds each time the form opens.
    /// </summary>
    private TournamentsManager.TournamentsRatingType currentTournamentsRatingType = TournamentsManager.TournamentsRatingType.Total;
    private RectTransform ratingItemsRootRect;
    private GuiControl NoItemsText;
    private Scrollbar scrollbar;

    private GuiControl TournamentInfoPanel;
    private TextMeshProUGUI InfoText;
    private TextMeshProUGUI NeedMoarPeopleText;
    private TextMeshProUGUI EngagedCountText;
    private TextMeshProUGUI TimerText;
    private ContentAligner EngagedCountPanel;
    private ContentAligner TimerPanel;

    /// <summary>
    /// Фреймы
    /// </summary>
    private List<TournamentsFrame> frames = new List<TournamentsFrame>();

    /// <summary>
    /// Localized suffixes filled in InitControls and appended by GetTime.
    /// </summary>
    private string hour = string.Empty;
    private string minute = string.Empty;

    /// <summary>
    /// Prize bands from the latest engageTournament message carrying "prizes"; while null, GetCup
    /// returns -1 for every position.
    /// </summary>
    private TournamentsPrizesData prizesData;

    /// <summary>
    /// Number of ratings read by the latest RefreshFrames pass.
    /// </summary>
    private int ratignsCount;

    public TournamentsForm(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {
    }
    /// <summary>
    /// Сцена, к которой принадлежит форма
    /// </summary>
    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }
    /// <summary>
    /// Тип формы
    /// </summary>
    public override FormType Type
    {
        get { return FormType.TournamentsForm; }
    }
    /// <summary>
    /// Префаб формы
    /// </summary>
    public override string PrefabName
    {
        get { return "TournamentsForm"; }
    }



    /// <summary>
    /// Инициализация формы
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // If the base class could not build the root, the form stays without controls, frames or
        // server subscriptions.
        if (Root == null || RootControl == null)
            return;

        InitControls();
        // Both subscriptions stay active until Dispose removes them, so replies arrive even while
        // the form is hidden.
        EventDispatcher.Subscribe(EventId.TournamentReceivedFromServer, OnTournamentReceived, SubscribePriority.Normal);
        ClientTransportManager.Instance.Transport.AddCallback("engageTournament", OnEngageTournament);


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
        GuiControl _totalToggle = RootControl.Find("TopToggle");
        if (_totalToggle != null)
        {
            totalToggle = _totalToggle.GetComponent<Toggle>();
            if (totalToggle != null)
            {
                // Reacts only when the toggle turns on, the mode actually changes and the form is
                // open. Because RefreshModeSwitcher sets isOn to match the current mode, the
                // events it raises fail the mode check and do not start another transition.
                totalToggle.onValueChanged.AddListener(delegate (bool value)
                {
                    if (value && currentTournamentsRatingType != TournamentsManager.TournamentsRatingType.Total && IsOpen)
                    {
                        MakeTransition(TournamentsManager.TournamentsRatingType.Total);
                        formManager.PlaySound("tap");
                    }
                });
            }
        }
        GuiControl _nowToggle = RootControl.Find("NowToggle");
        if (_nowToggle != null)
        {
            nowToggle = _nowToggle.GetComponent<Toggle>();
            if (nowToggle != null)
            {
                nowToggle.onValueChanged.AddListener(delegate (bool value)
                {
                    if (value && currentTournamentsRatingType != TournamentsManager.TournamentsRatingType.Now && IsOpen)
                    {
                        MakeTransition(TournamentsManager.TournamentsRatingType.Now);
                        formManager.PlaySound("tap");
                    }
                });
            }
        }

        GuiControl _lblRibbon = RootControl.Find("RibbonText");
        if (_lblRibbon != null)
        {
            lblRibbon = _lblRibbon.GetComponent<TextMeshProUGUI>();
        }

        ratingItemsRoot = RootControl.Find("RatingItemsRoot");
        if (ratingItemsRoot != null)
        {
            ratingItemsGrid = ratingItemsRoot.GetComponent<GridLayoutGroup>();
            ratingItemsRootRect = ratingItemsRoot.RectTransform;
            // Every scroll movement re-runs CheckFrames, so frame activation follows the viewport.
            ratingItemsScroll = RootControl.Find("RatingItemsScroll").GetComponent<ScrollRect>();
            ratingItemsScroll.onValueChanged.AddListener(this.OnScrollValueChange);
        }
        NoItemsText = RootControl.Find("NoItemsText");
        TournamentInfoPanel = RootControl.Find("TournamentInfoPanel");

        if (TournamentInfoPanel != null)
        {
            GuiControl _inftTxt = TournamentInfoPanel.Find("InfoText");
            if (_inftTxt != null)
            {
                InfoText = _inftTxt.GetComponent<TextMeshProUGUI>();
            }
            GuiControl _NeedMoarPeopleText = TournamentInfoPanel.Find("NeedMoarPeopleText");
            if (_NeedMoarPeopleText != null)
            {
                NeedMoarPeopleText = _NeedMoarPeopleText.GetComponent<TextMeshProUGUI>();
            }
            GuiControl _EngagedCountText = TournamentInfoPanel.Find("EngagedCountText");
            if (_EngagedCountText != null)
            {
                EngagedCountText = _EngagedCountText.GetComponent<TextMeshProUGUI>();
            }
            GuiControl _TimerText = TournamentInfoPanel.Find("TimerText");
            if (_TimerText != null)
            {
                TimerText = _TimerText.GetComponent<TextMeshProUGUI>();
            }
            GuiControl _EngagedCountPanel= TournamentInfoPanel.Find("EngagedCountPanel");
            if (_EngagedCountPanel != null)
            {
                EngagedCountPanel = _EngagedCountPanel.GetComponent<ContentAligner>();
            }

            // Looked up from the form root rather than from the info panel.
            GuiControl _TimerPanel = RootControl.Find("TimerPanel");
            if (_TimerPanel != null)
            {
                TimerPanel = _TimerPanel.GetComponent<ContentAligner>();
            }

        }

        hour = this.localizationManager.Translate("hour");
        minute = this.localizationManager.Translate("minute");

        scrollbar = SetScrollBar(RootControl);

        // Pre-creates 26 frames under the grid. The Count == i check adds a frame only when the
        // list is exactly that long, so frames already in the list are kept, not duplicated.
        // RefreshFrames grows the pool further when there are more ratings.
        for (int i = 0; i < FRAMES_POOL_COUNT; i++)
        {
            if (frames.Count == i)
            {
                frames.Add(new TournamentsFrame(formManager, localizationManager));
                frames[i].SetItemFrame(ratingItemsRoot.Transform);
            }
        }
    }

    /// <summary>
    /// Обработка нажатия на кнопку "Закрыть"
    /// </summary>
    private void CloseButtonClick()
    {
        if (formManager != null)
        {
            formManager.PlaySound("tap");
            // Hands control back to the form manager with this form's type to bring up the scene's
            // other forms.
            formManager.ShowSceneForms(Type);
        }
    }
    /// <summary>
    /// Обработка прокрутки скролла
    /// </summary>
    private void OnScrollValueChange(Vector2 scrollPos)
    {
        CheckFrames();
    }

    /// <summary>
    /// Обновление активности фреймов
    /// </summary>
    private void CheckFrames()
    {
        // Не видим форму - не обновляемся
        if (!IsOpen)
            return;

        if (ratingItemsRoot == null || ratingItemsGrid == null)
            return;

        // Количество дочерних элементов
        int activeChildCount = ratingItemsRoot.Transform.childCount;
        // Высота фрейма
        float frameSize = ratingItemsGrid.cellSize.y + ratingItemsGrid.spacing.y;
        // Количество отступивших строчек при прокрутке списка вверх
        int clipRow = (int)(ratingItemsRootRect.localPosition.y / frameSize);
        // Количество активных строк фреймов высветлившихся при прокрутке
        int activeRowPerFrame = ROWS_PER_FRAME + 2;

        int rowCounter = 0;
        int framesCount = frames.Count;
        if (frames != null && framesCount > 0)
        {
            // The frame index is used as its row number, so with clipRow 3 frames 3 to 9 get their
            // content activated and all others are deactivated.
            for (int index = 0; index < framesCount; index++)
            {
                frames[index].ActivateContent(rowCounter >= clipRow && rowCounter < clipRow + activeRowPerFrame);
                rowCounter++;
            }
        }
        // Resets the scrollbar handle size after the content or scroll position changes.
        SetScrollBarStaticSize(scrollbar);
    }

    /// <summary>
    /// Переключение формы турнирной таблицы
    /// </summary>
    private void MakeTransition(TournamentsManager.TournamentsRatingType ratingType)
    {
        // Repeating the current mode does nothing, which also stops the toggle listeners from
        // looping.
        if (currentTournamentsRatingType == ratingType)
            return;
        currentTournamentsRatingType = ratingType;

        if (formAnimator != null)
        {
            // Clearing pending Show and Hide triggers keeps them from firing after Collapse. Input
            // stays disabled until UpdateTransition re-enables it once the animation ends.
            formAnimator.ResetTrigger("Show");
            formAnimator.ResetTrigger("Hide");
            formAnimator.SetTrigger("Collapse");
            IsAnimationTriggered = true;
            FormManager.GetEventSystem().enabled = false;
            this.RootGuiControl.OnUpdate += UpdateTransition;
        }
        else
        {
            // Without an animator the mode switch and refresh happen at once.
            RefreshModeSwitcher();
            RootControl.StartCoroutine(RefreshFrames());
        }

    }
        /// <summary>
        /// Обновление при смене формы турнирной таблицы
        /// </summary>
        private void UpdateTransition(object sender, System.EventArgs e)
    {
        // Polled every update. It waits until IsAnimationTriggered is false again and layer 0's
        // current state has reached normalizedTime 1, meaning the state has played through once.
        // Only then does it unsubscribe, refresh and give input back.
        if (!IsAnimationTriggered && formAnimator != null)
        {
            if (formAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                this.RootGuiControl.OnUpdate -= UpdateTransition;
                RefreshModeSwitcher();
                RootControl.StartCoroutine(RefreshFrames());
                FormManager.GetEventSystem().enabled = true;
            }
        }
    }

    private void RefreshModeSwitcher()
    {

        // A normalized position of 1 is the top of the list; StopMovement removes leftover scroll
        // inertia so the new list starts at rest.
        ratingItemsScroll.verticalNormalizedPosition = 1f;
        ratingItemsScroll.StopMovement();
        NoItemsText.gameObject.SetActive(false);

        // Keeps the toggles in step with the mode; this matters when the mode changes from code
        // (Show) rather than by tapping.
        switch (currentTournamentsRatingType)
        {
            case TournamentsManager.TournamentsRatingType.Total:
                if (totalToggle != null)
                {
                    totalToggle.isOn = true;
                }
                if (nowToggle != null)
                {
                    nowToggle.isOn = false;
                }
                break;
            case TournamentsManager.TournamentsRatingType.Now:
                if (totalToggle != null)
                {
                    totalToggle.isOn = false;
                }
                if (nowToggle != null)
                {
                    nowToggle.isOn = true;
                }
                break;

        }
    }

    /// <summary>
    /// Обновление информации во фреймах
    /// </summary>
    private IEnumerator RefreshFrames()
    {
        // Only one refresh runs at a time. A refresh requested while another is in progress waits
        // for it to finish and then reads the ratings again.
        while (framesRefreshing)
            yield return null;
        // Held until the end of the coroutine, so a second refresh started in between waits in the
        // loop above.
        framesRefreshing = true;
        if (currentTournamentsRatingType == TournamentsManager.TournamentsRatingType.Total)
        {
            lblRibbon.text = localizationManager.Translate("settings_menu_12");
        }
        else
        {
            // The ribbon key is built from the numeric tournament type, for example "tournament_2"
            // when the type's value is 2.
            lblRibbon.text = localizationManager.Translate("tournament_" + (int)tournamentsType);
        }
        List<TournamentsInfo> ratings = TournamentsManager.Instance.GetRatings(currentTournamentsRatingType);
        ratignsCount = ratings.Count;
        int i;
        for (i = 0; i < ratings.Count; i++)
        {
            // Grows the pool when there are more ratings than frames; frames are never removed
            // here, only disabled.
            if (frames.Count == i)
            {
                frames.Add(new TournamentsFrame(formManager, localizationManager));
                frames[i].SetItemFrame(ratingItemsRoot.Transform);
            }

            frames[i].TournamentsType = tournamentsType;
            frames[i].RatingInfo = ratings[i];
            // Cups use 1-based places, so index 0 is asked for place 1.
            frames[i].SetCup(GetCup(i + 1));
            frames[i].Enable();

            // Каждые {ROWS_PER_FRAME} фреймов - переключение корутин
            if (i % ROWS_PER_FRAME == 0)
                yield return null;
        }
        // Surplus frames from a longer earlier list are disabled. This must run before
        // UpdatePanelSize, which counts only active children.
        for (int j = i; j < frames.Count; j++)
        {
            frames[j].Disable();
        }
        UpdatePanelSize();
        ratingItemsScroll.verticalNormalizedPosition = 1f;
        // The info panel is shown only in Now mode and only when no end time is known
        // (tournamentSeconds is -1).
        TournamentInfoPanel.gameObject.SetActive(tournamentSeconds == -1 && currentTournamentsRatingType == TournamentsManager.TournamentsRatingType.Now);
        // The flag is cleared before CheckFrames so a waiting refresh can proceed. CheckFrames
        // does nothing while the form is closed.
        framesRefreshing = false;
        CheckFrames();
    }

    /// <summary>
    ///  Изменение размера панели с фреймами в соответствии с количеством активных фреймов
    /// </summary>
    public void UpdatePanelSize()
    {
        if (ratingItemsRoot == null || ratingItemsGrid == null)
            return;

        // Counts children by activeSelf, so frames disabled by RefreshFrames do not add height.
        int childCount = ratingItemsRoot.Transform.childCount;
        int inactiveChildCount = 0;
        for (int i = 0; i < childCount; i++)
        {
            if (!ratingItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
            {
                inactiveChildCount++;
            }
        }
        childCount -= inactiveChildCount;

        float size = ratingItemsGrid.padding.top + ratingItemsGrid.padding.bottom;
        // For example, with padding 10 + 10, cell 100, spacing 10 and 3 active rows: 20 + 300 + 20
        // = 340. The width is left as it is.
        size += (ratingItemsGrid.cellSize.y * childCount) + ratingItemsGrid.spacing.y * (childCount - 1);

        ratingItemsRootRect.sizeDelta = new Vector2(ratingItemsRootRect.sizeDelta.x, size);
    }

    /// <summary>
    /// Subscribed by Show. It rechecks frames on every update while the show animation runs, then
    /// unsubscribes itself when the animation ends.
    /// </summary>
    private void OnScrollShowUpdate(object sender, System.EventArgs e)
    {
        if (IsInAnimation)
        {
            CheckFrames();
        }
        else
        {
            this.RootGuiControl.OnUpdate -= OnScrollShowUpdate;
        }
    }
    /// <summary>
    /// Получение индекса кубка
    /// </summary>
    /// <param name="position">Позиция рейтинга</param>
    int GetCup(int position)
    {
        // Total ratings never show cups; -1 means no cup.
        if (currentTournamentsRatingType == TournamentsManager.TournamentsRatingType.Total)
            return -1;

        if (prizesData == null || prizesData.CupPrizes == null)
            return -1;
        int count = prizesData.CupPrizes.Count;
        for (int i = 0; i < count; i++)
        {
            // Bands are inclusive and the first matching band wins. With bands [1,1] and [2,3],
            // position 3 returns index 1, and position 4 returns -1.
            if (position >= prizesData.CupPrizes[i].MinPlace && position <= prizesData.CupPrizes[i].MaxPlace)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// -1 means the server sent no "endSeconds", which is also the default when the key is missing.
    /// Show uses it to choose the starting mode, and RefreshFrames uses it to decide whether to
    /// show the info panel.
    /// </summary>
    private int tournamentSeconds = -1;

    private TournamentsType tournamentsType;
    /// <summary>
    /// Обработка сообщения о получении турнирной таблицы
    /// </summary>

    void OnTournamentReceived(EventInfo ei)
    {

        // Parameter 0 is cast through int to the rating type. This local name hides the
        // tournamentsType field inside this method.
        TournamentsManager.TournamentsRatingType tournamentsType = (TournamentsManager.TournamentsRatingType)(int)ei.GetParameter(0);

        if (tournamentsType == currentTournamentsRatingType)
        {
            // Refreshes only when the received table belongs to the mode on screen; the other mode
            // is read again when the user switches to it.
            StartGameManager.Instance.StartCoroutine(RefreshFrames());
        }

    }

    private void OnEngageTournament(Command cmd)
    {
        // Needs a non-empty Json string and a Hashtable body; otherwise the stored tournament
        // state stays as it was.
        if (cmd != null && string.IsNullOrEmpty(cmd.Json) == false)
        {
            Hashtable data = cmd.Body as Hashtable;
            if (data != null)
            {
                // Missing keys fall back to the TryGet defaults: type 0, seconds -1, counts 0,
                // time -1.
                tournamentsType = (TournamentsType)data.TryGet("tType", 0);
                tournamentSeconds = data.TryGet("endSeconds", -1);
                int entersCount = data.TryGet("size", 0);
                int entersMaxCount = data.TryGet("max", 0);
                int hours = data.TryGet("tTime", -1);

                if (tournamentSeconds == -1)
                {
                    InfoText.text = localizationManager.Translate(string.Format("tournament_info_{0}", (int)tournamentsType));
                    // Shows how many players are still needed: max 10 and size 7 give 3, and the
                    // counter reads "7/10".
                    NeedMoarPeopleText.text = string.Format(localizationManager.Translate("tournament_moar_ppl"), entersMaxCount - entersCount);
                    EngagedCountText.text = string.Format("{0}/{1}", entersCount, entersMaxCount);
                    // GetTime returns an empty string for values of zero or below.
                    TimerText.text = GetTime(hours);
                    // Setting Refresh asks the ContentAligner components to lay out their contents
                    // again after the texts changed.
                    EngagedCountPanel.Refresh = true;
                    TimerPanel.Refresh = true;
                }
                else
                {
                    InfoText.text = string.Empty;
                    NeedMoarPeopleText.text = string.Empty;
                    EngagedCountText.text = string.Empty;
                    TimerText.text = string.Empty;
                    TournamentInfoPanel.gameObject.SetActive(false);

                }
				// Prize data is replaced only when the message contains "prizes"; otherwise the
				// previous bands stay in use.
				if (data.ContainsKey("prizes"))
				{
					Hashtable prizes = data ["prizes"] as Hashtable;
					if (prizes != null)
					{
						prizesData = new TournamentsPrizesData (prizes);
					}
				}
            }
        }

    }
    private string GetTime(int seconds)
    {
        if (seconds > 0)
        {
            // Worked cases: 5400 gives 1 hour and 30 minutes, shown as "1" + hour + ":30" +
            // minute. 3900 gives minutes padded to "05". 45 gives 0 and 0, shown as "< 1" +
            // minute.
            int hourse = seconds / 3600;
            int min = (seconds / 60) % 60;
            if (hourse <= 0 && min <= 0)
            {
                return "< 1" + minute;
            }
            else
            {
                return (hourse + hour + ":" + (min < 10 ? "0" : string.Empty) + min + minute);
            }

        }
        else
        {
            return string.Empty;
        }
    }


    public bool IsFormOpen()
    {
        return IsOpen;
    }

    /// <summary>
    /// Stops Show from subscribing OnScrollShowUpdate twice. Only Hide sets it back to true;
    /// OnScrollShowUpdate unsubscribing itself does not.
    /// </summary>
    bool needSubscribeUpdate = true;
    /// <summary>
    /// Открытие формы
    /// </summary>
    public override void Show()
    {
        formManager.PlaySound("open_menu");

        // An active tournament with a known end time opens in Now mode; otherwise the form opens
        // in Total mode.
        currentTournamentsRatingType = tournamentSeconds == -1 ? TournamentsManager.TournamentsRatingType.Total : TournamentsManager.TournamentsRatingType.Now;

        // The refresh coroutine starts before base.Show, and RefreshModeSwitcher below resets the
        // scroll and toggles for the chosen mode.
        RootControl.StartCoroutine(RefreshFrames());
        if (needSubscribeUpdate)
        {
            needSubscribeUpdate = false;
            this.RootGuiControl.OnUpdate += OnScrollShowUpdate;
        }
        RefreshModeSwitcher();
        base.Show();
        SetScrollBarStaticSize(scrollbar);
        const string sid = "FbInvite";
        // Reports a call-to-action view to the analytics manager, tagged with the form name and
        // the "FbInvite" id.
        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "RatingForm", sid);
    }
    /// <summary>
    /// Закрытие формы
    /// </summary>
    public override void Hide()
    {
        // Resetting the flag lets the next Show subscribe the scroll-update handler again.
        needSubscribeUpdate = true;
        this.RootGuiControl.OnUpdate -= OnScrollShowUpdate;
        base.Hide();
    }
    /// <summary>
    /// Освобождение ресурсов формы
    /// </summary>
    public override void Dispose()
    {
        // Frames are disabled before the list is cleared; the transport callback and event
        // subscription are removed so they stop reaching this form.
        foreach(TournamentsFrame tf in frames)
        {
            tf.Disable();
        }
        frames.Clear();
        EventDispatcher.Unsubscribe(EventId.TournamentReceivedFromServer, OnTournamentReceived);
        ClientTransportManager.Instance.Transport.RemoveCallback("engageTournament", OnEngageTournament);
        base.Dispose();
    }
    /// <summary>
    /// Обработка нажатия кнопки Exit
    /// </summary>
    public override bool OnExitButton()
    {
        // During an animation the Exit press is refused and false is returned, so the caller knows
        // the press was not handled.
        if (IsInAnimation)
            return false;
        CloseButtonClick();
        return true;
    }
}
