using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's news: what others did to them and what happened to their dragons, one NewsFrame row
/// each, invitations to a battle first and then the newest. It is a scene form, opened by
/// FormManager.HideSceneForms(FormType.NewsForm). Each opening asks the server for the list
/// ("newsinfo"); the answer is an array of entries as NewsFrameData reads them.
/// </summary>
internal class NewsForm : GuiForm
{
    private const int ROWS_PER_FRAME = 5;

    private AppConfig config;

    private Button closeButton;
    private GuiControl newsItemsRoot;
    private GridLayoutGroup newsItemsGrid;
    private ScrollRect newsItemsScroll;
    private RectTransform newsItemsRootRect;
    private GuiControl noItemsText;

    private List<NewsFrameData> news = new List<NewsFrameData>();
    private List<NewsFrame> frames = new List<NewsFrame>();
    private NewsFrameDataComparer newsComparer = new NewsFrameDataComparer();

    public NewsForm(FormManager formManager, LocalizationManager localizationManager, AppConfig config)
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
        get { return FormType.NewsForm; }
    }

    public override string PrefabName
    {
        get { return "NewsForm"; }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Without a root, the form stays without controls and server callbacks.
        if (Root == null || RootControl == null)
            return;

        InitControls();

        ClientTransportManager.Instance.Transport.AddCallback("newsinfo", OnNewsInfo);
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

        newsItemsRoot = RootControl.Find("NewsItemsRoot");
        if (newsItemsRoot != null)
        {
            newsItemsGrid = newsItemsRoot.GetComponent<GridLayoutGroup>();
            newsItemsRootRect = newsItemsRoot.RectTransform;
            // The scroll must be there whenever NewsItemsRoot is.
            newsItemsScroll = RootControl.Find("NewsItemsScroll").GetComponent<ScrollRect>();
        }

        noItemsText = RootControl.Find("NoItemsText");

        SetScrollBar(RootControl);
    }

    /// <summary>
    /// Shows the news already received and asks for the current ones.
    /// </summary>
    public override void Show()
    {
        formManager.PlaySound("open_menu");

        newsItemsScroll.verticalNormalizedPosition = 1f;
        newsItemsScroll.StopMovement();
        RootControl.StartCoroutine(RefreshFrames());
        ClientTransportManager.SendCommand("newsinfo");

        base.Show();
    }

    private void OnNewsInfo(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
            return;

        ArrayList data = cmd.Body as ArrayList;
        if (data == null)
            return;

        news.Clear();
        foreach (object item in data)
        {
            Hashtable entry = item as Hashtable;
            if (entry != null)
            {
                news.Add(new NewsFrameData(entry));
            }
        }
        news.Sort(newsComparer);

        if (IsOpen)
        {
            RootControl.StartCoroutine(RefreshFrames());
        }
    }

    private IEnumerator RefreshFrames()
    {
        // One refresh at a time; one asked for meanwhile waits for it, so news that arrive while
        // the rows are filled are shown too.
        while (framesRefreshing)
            yield return null;
        framesRefreshing = true;

        int i;
        for (i = 0; i < news.Count; i++)
        {
            // Rows are made when first needed and kept for later refreshes.
            if (frames.Count == i)
            {
                frames.Add(new NewsFrame(formManager, localizationManager, config));
                frames[i].SetItemFrame(newsItemsRoot.Transform);
            }

            frames[i].Data = news[i];
            frames[i].Enable();

            // The rows are filled a few per frame.
            if (i % ROWS_PER_FRAME == 0)
                yield return null;
        }

        for (int j = i; j < frames.Count; j++)
        {
            frames[j].Disable();
        }

        if (noItemsText != null)
        {
            noItemsText.gameObject.SetActive(news.Count == 0);
        }

        UpdatePanelSize();
        newsItemsScroll.verticalNormalizedPosition = 1f;

        framesRefreshing = false;
    }

    /// <summary>
    /// Sizes the list to its active rows: both paddings, the cells and the gaps between them.
    /// </summary>
    public void UpdatePanelSize()
    {
        if (newsItemsRoot == null || newsItemsGrid == null)
            return;

        int count = 0;
        for (int i = 0; i < newsItemsRoot.Transform.childCount; i++)
        {
            if (newsItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
                count++;
        }

        float height = newsItemsGrid.padding.top + newsItemsGrid.padding.bottom;
        height += newsItemsGrid.cellSize.y * count + newsItemsGrid.spacing.y * (count - 1);

        newsItemsRootRect.sizeDelta = new Vector2(newsItemsRootRect.sizeDelta.x, height);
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
        foreach (NewsFrame frame in frames)
        {
            frame.Disable();
        }
        frames.Clear();
        news.Clear();

        ClientTransportManager.Instance.Transport.RemoveCallback("newsinfo", OnNewsInfo);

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
