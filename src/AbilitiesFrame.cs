/*
 * Shows the lobby shop list of dragon abilities that cost more than zero, keeps one row per
 * ability under a grid, and sends a learn-ability command when a row's buy button is pressed.
 * Enable filters the ability list from DragonsManager and calls SetData. SetData reuses or creates
 * rows, disables leftover rows, sets the grid's height from the active rows and then calls
 * CheckFrames. On each scroll, CheckFrames shows the content of only a window of seven rows. The
 * price of the last buy request is kept so that a later learn failure for lack of gold can open an
 * out-of-gold box showing that amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Dragon;
using TMPro;

internal class AbilitiesFrame : GuiFrame
{
    private Button CloseButton;

    private ScrollRect ItemsScroll;
    private GuiControl NewsItemsRoot;

    private GridLayoutGroup NewsItemsGrid;
    private RectTransform NewsItemsRootRect;

    private TextMeshProUGUI RibbonText;
    private GuiControl NoNewsText;

    /// <summary>
    /// Set in OnBuyAbility and read only when the learn result reports a gold error, so a second
    /// buy before the reply overwrites it.
    /// </summary>
    private int abilityPrice;

    private TextMeshProUGUI ValueText;
    private ContentAligner BalanceAligner;

    private AppConfig cfg;

    /// <summary>
    /// Row pool kept across Enable calls; rows are only ever added, so rows past the current item
    /// count stay in the pool disabled.
    /// </summary>
    private List<AbilityShopItemFrame> frames = new List<AbilityShopItemFrame>();

    public AbilitiesFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig cfg)
        : base(formManager, localizationManager)
    {
        this.cfg = cfg;
    }

    private List<AbilityData> Items { get; set; }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "AbilitiesFrame"; }
    }

    protected override void InitFormControls()
    {
        base.InitFormControls();

        NewsItemsRoot = RootControl.Find("NewsItemsRoot");
        if (NewsItemsRoot != null)
        {
            NewsItemsGrid = NewsItemsRoot.GetComponent<GridLayoutGroup>();
            NewsItemsRootRect = NewsItemsRoot.RectTransform;
        }

        NoNewsText = RootControl.Find("NoNewsText");

        GuiControl scrollControl = RootControl.Find("NewsItemsScroll");
        if (scrollControl != null)
        {
            ItemsScroll = scrollControl.GetComponent<ScrollRect>();
            ItemsScroll.onValueChanged.AddListener(OnScrollValueChange);
        }

        GuiControl valueControl = RootControl.Find("ValueText");
        if (valueControl != null)
        {
            ValueText = valueControl.GetComponent<TextMeshProUGUI>();
        }

        GuiControl balanceControl = RootControl.Find("BalancePanel");
        if (balanceControl != null)
        {
            BalanceAligner = balanceControl.GetComponent<ContentAligner>();
        }

        scrollbar = SetScrollBar(RootControl);

        // Resets the scrollbar size every frame, not only when the list scrolls.
        RootGuiControl.OnUpdate += onUpdate; 

        // Learn results arrive through this event as (ability, dragonId), whichever row or dragon
        // sent the request.
        DragonsManager.Instance.OnDragonLearntAbility += OnDragonLearntAbility;
    }

    private void OnScrollValueChange(Vector2 scrollPos)
    {
        CheckFrames();
    }

    void CheckFrames()
    {
        if (NewsItemsRoot == null || NewsItemsGrid == null)
            return;

        int size = NewsItemsRoot.Transform.childCount;
        var cellSizeY = NewsItemsGrid.cellSize.y + NewsItemsGrid.spacing.y;
        // Row index at the top of the view, from the content offset divided by the row pitch.
        // Example: cell 200 and spacing 20 give a pitch of 220, and y = 500 gives 500 / 220 =
        // 2.27, truncated to 2, so rows 2 to 8 get their content. The int cast truncates toward
        // zero, so a small negative overscroll also gives 0.
        var firstVisibleItemId = (int)(NewsItemsRootRect.localPosition.y / cellSizeY);
        int visibleItemsCount = 7;
        int i = 0;

        if (frames != null && frames.Count > 0)
        {
            for (i = 0; i < frames.Count; i++)
            {
                var isVisible = i >= firstVisibleItemId && i < firstVisibleItemId + visibleItemsCount;
                // Only the row's inner content panel is toggled; the row stays active, so the grid
                // height and positions do not shift.
                frames[i].ActivateContent(isVisible);
            }
        }

        SetScrollBarStaticSize(scrollbar);
    }

    private void onUpdate(object sender, EventArgs e)
    {
        SetScrollBarStaticSize(scrollbar);
    }

    private void SetData()
    {
        int i = 0;
        // Items must already be set, which Enable does just before calling this.
        for (i = 0; i < Items.Count; i++)
        {
            // New rows are created only when the pool is shorter than the item list; each new row
            // is wired to OnBuyAbility once.
            if (frames.Count <= i)
            {
                AbilityShopItemFrame frame = new AbilityShopItemFrame(formManager, localizationManager, cfg);
                frame.SetItemFrame(NewsItemsRoot.Transform);
                frame.OnBuyClick += OnBuyAbility;
                frames.Add(frame);
            }

            frames[i].Data = Items[i];
            frames[i].Enable();
        }

        // i equals Items.Count here, so every pooled row past the data is disabled.
        for (int j = i; j < frames.Count; j++)
        {
            frames[j].Disable();
        }

        // Must run after the enable and disable loops because it measures by counting active
        // children.
        UpdatePanelSize();

        if (NoNewsText != null)
            NoNewsText.gameObject.SetActive(Items.Count == 0);

        CheckFrames();
    }

    private void UpdatePanelSize()
    {
        if (NewsItemsRoot == null || NewsItemsGrid == null)
            return;

        // Counts every child of the root, not only pooled rows, then subtracts the inactive ones.
        int size = NewsItemsRoot.Transform.childCount;
        int hidedCnt = 0;
        for (int i = 0; i < size; i++)
        {
            if (!NewsItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
            {
                hidedCnt++;
            }
        }
        size -= hidedCnt;

        float spaceHeight = NewsItemsGrid.padding.top + NewsItemsGrid.padding.bottom;
        // Example: padding 10 + 10, cell 200, spacing 20 and 3 active rows give 20 + 600 + 40 =
        // 660. With 0 rows the spacing term is -20, so the height comes to 0.
        spaceHeight += NewsItemsGrid.cellSize.y * size + NewsItemsGrid.spacing.y * (size - 1);
        NewsItemsRoot.RectTransform.sizeDelta = new Vector2(NewsItemsRoot.RectTransform.sizeDelta.x, spaceHeight);
    }

    private void OnBuyAbility(AbilityData ability)
    {
        int dragonId = DragonsManager.Instance.SelectedDragon.Id;
        // The request uses whichever dragon is selected now; the reply comes back through
        // OnDragonLearntAbility.
        ClientTransportManager.SendCommand("dragonlearnability", dragonId, (int)ability.AbilityType);
        abilityPrice = ability.Price;
    }

    private void OnDragonLearntAbility(int ability, int dragonId)
    {
        // A negative value carries an error code as its negation; only NoGold opens a box, and any
        // other error is ignored.
        if (ability < 0)
        {
            int err = -ability;
            if (err == (int)DragonErrors.NoGold)
            {
                formManager.OpenMessageBox(MessageBoxType.OutOfGold, abilityPrice);
            }
        }
        else
        {
            if (formManager != null)
            {
                formManager.PlaySound("buy");
                formManager.HideMessageBox();
            }
        }
    }

    public override void OnHideStart()
    {
        // Set before calling the base so that it is in place when base.OnHideStart runs.
        nextMessageBox = MessageBoxType.Dragons;
        base.OnHideStart();
    }

    public override void OnGameData(Hashtable data)
    {
        if (ValueText != null)
        {
            // Refreshes the gold balance text and flags the aligner to lay the balance panel out
            // again for the new text width.
            ValueText.text = Utils.GetFormattedPrice(formManager.Gold);
        }

        if (BalanceAligner != null)
        {
            BalanceAligner.Refresh = true;
        }
    }

    public override void Enable()
    {
        base.Enable();

        if (formManager != null)
        {
            formManager.PlaySound("open_menu");
        }

        var tmp = DragonsManager.Instance.AbilitiesList;
        // FindAll also drops negative prices and returns a new list, so the manager's own list is
        // left as it is.
        Items = tmp.FindAll(a => a.Price > 0); // remove all zero-price abilities

        SetData();
    }

    public override void Disable()
    {
        // Plays the same sound as Enable, before the base hides the frame.
        if (formManager != null)
        {
            formManager.PlaySound("open_menu");
        }

        base.Disable();
    }
}
