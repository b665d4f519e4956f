/*
 * Runs a lobby form for a special event that shows a banner loaded from a URL, a result button and
 * five prize slots, and keeps those slots updated from server progress messages. InitFormControls
 * finds the child controls, starts the button's pulse loop, creates the prize frames under the
 * items root and registers the "specialEventProgress" callback. Enable clears the click flag,
 * starts the banner load when no sprite is ready, sets the button caption from the event state and
 * places each reward into the slot matching its threshold. When the banner load finishes, the
 * loading view is hidden and the button appears. Dispose removes the callback and the image
 * handler that InitFormControls added. HalloweenPrizeData turns one reward hashtable into a
 * threshold plus a bonus-type-to-count map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

class HalloweenFrame : GuiFrame
{
    protected enum SaleType
    {
        CommonSales,
        Attacks
    }

    /// <summary>
    /// Passed with Vector3.forward to the loading indicator's rotate effect.
    /// </summary>
    private const int ROTATE_ANGLE = -240;
    /// <summary>
    /// Enable writes to slots 0 to 4 by fixed index, so this count must stay at least five.
    /// </summary>
    private const int PRIZE_FRAME_COUNT = 5;
    protected UrlImageLoader imageLoader;
    private GuiControl loadingGui;
    protected Image imgHalloween;
    private GuiControl PrizeItemsRoot;
    private GridLayoutGroup PrizeItemsGrid;
    protected RotateControlEffect loadingEffect;
    private ScaleControlEffect resultButtonScaleEffect;

    private Button resultButton;
    private TextMeshProUGUI resultButtonText;
    private TextMeshProUGUI infoText;
    /// <summary>
    /// Set on every click and cleared on every Enable.
    /// </summary>
    private bool isClickOnResultButton;
    private AppConfig config;
    private List<HalloweenPrizeFrame> prizeFrameList = new List<HalloweenPrizeFrame>();
    private IPathBuilder pathBuilder;

    public HalloweenFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder, AppConfig config)
        : base(formManager, localizationManager)
    {
        this.config = config;
        this.pathBuilder = pathBuilder;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "HalloweenFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl image = RootControl.Find("imgHalloween");
        if (image == null)
            return;
        imageLoader = image.GetComponent<UrlImageLoader>();
        imgHalloween = image.GetComponent<Image>();
        imageLoader.OnLoadingComplete += HalloweenImageLoaded;

        loadingGui = RootControl.Find("Loading");

        GuiControl loadingIndicator = RootControl.Find("LoadingIndicator");
        if (loadingIndicator != null)
        {
            loadingEffect = loadingIndicator.GetComponent<RotateControlEffect>();
            if (loadingEffect != null)
            {
                loadingEffect.Stop();
                loadingEffect.Rotate(Vector3.forward, ROTATE_ANGLE);
            }
        }

        infoText = RootControl.Find("InfoText").GetComponent<TextMeshProUGUI>();
        resultButton = RootControl.Find("ResultButton").GetComponent<Button>();
        resultButtonText = RootControl.Find("ResultButtonText").GetComponent<TextMeshProUGUI>();
        resultButtonScaleEffect = resultButton.gameObject.GetComponent<ScaleControlEffect>();
        resultButtonScaleEffect.OnScaleFinish += OnResultButtonScaleFinish;

        // Calling the finish handler directly starts the first pulse cycle. Each later
        // OnScaleFinish starts the next one, so the button keeps pulsing.
        OnResultButtonScaleFinish(null, null);

        resultButton.onClick.AddListener(OnResultButtonClick);
        // Stays hidden until HalloweenImageLoaded reveals it.
        resultButton.gameObject.SetActive(false);

        PrizeItemsRoot = RootControl.Find("ItemsRoot");

        if (PrizeItemsRoot != null)
        {
            PrizeItemsGrid = PrizeItemsRoot.GetComponent<GridLayoutGroup>();
        }

        // Each frame is parented to the items root and starts with no data. Enable fills the slots
        // later.
        for (int i = 0; i < PRIZE_FRAME_COUNT; i++)
        {
            HalloweenPrizeFrame prizeFrame = new HalloweenPrizeFrame(formManager, localizationManager);

            prizeFrame.SetItemFrame(PrizeItemsRoot.Transform);
            prizeFrame.Data = null;
            prizeFrame.Enable();

            prizeFrameList.Add(prizeFrame);
        }


        ClientTransportManager.Instance.Transport.AddCallback("specialEventProgress", OnSpecialEventProgress);
    }

    private void OnResultButtonScaleFinish(object sender, EventArgs e)
    {
        // One cycle is five keyframes: scale 1 held for 2 s as a pause, then 1.1, 1, 1.1 and 1 at
        // 0.15 s each, so a cycle lasts 2.6 s.
        List<Vector3> scaleList = new List<Vector3>()
        {
            Vector3.one, 
            new Vector3(1.1f, 1.1f, 1), 
            Vector3.one, 
            new Vector3(1.1f, 1.1f, 1), 
            Vector3.one
        };

        // With breathing turned off, every keyframe becomes scale 1. The timed loop keeps running
        // but shows no visible change.
        if (!formManager.BreathEnable)
        {
            for (int i = 0; i < scaleList.Count; i++)
            {
                scaleList[i] = Vector3.one;                
            } 
        }

        List<float> timeList = new List<float>()
        {
            2f, 0.15f, 0.15f, 0.15f, 0.15f
        };

        resultButtonScaleEffect.Scale(scaleList, timeList);
    }

    public override void HideReady()
    {
        base.HideReady();
    }

    private void HalloweenImageLoaded(bool success)
    {
        // The success flag is ignored, so the loading view is hidden and the button shown even
        // when the load fails.
        loadingGui.gameObject.SetActive(false);
        resultButton.gameObject.SetActive(true);
    }

    protected virtual void OnResultButtonClick()
    {
        isClickOnResultButton = true;
        formManager.PlaySound("tap");
        // When the event is inactive, the click sends a subscription for the current event id.
        // When it is active, the click closes the rating form scene. Both paths close the message
        // box.
        if (!SpecialEventManager.Instance.IsEventActive)
        {
            ClientTransportManager.SendCommand("subscribeOnEvent", SpecialEventManager.Instance.EventId);
            formManager.HideMessageBox();
        }
        else
        {
            formManager.HideMessageBox();
            formManager.HideSceneForms(FormType.SpecialEventRatingForm);
        }
    }

    private void OnSpecialEventProgress(Command cmd)
    {
        if (cmd != null)
        {
            // An update is applied only when the command has non-empty Json and a hashtable Body.
            // A missing "value" key counts as progress 0.
            if (!String.IsNullOrEmpty(cmd.Json))
            {
                Hashtable info = cmd.Body as Hashtable;
                if (info != null)
                {
                    int progress = info.TryGet("value", 0);

                    for (int i = 0; i < prizeFrameList.Count; i++)
                    {
                        // Every slot receives the same total progress value.
                        prizeFrameList[i].SetProgress(progress);
                    }                    
                }
            }
        }
    }

    public override void Enable()
    {
        base.Enable();

        isClickOnResultButton = false;
        // The banner is reloaded while a load is still running or while no sprite exists. Once a
        // sprite is shown and the loader is idle, reopening the form does not load it again.
        if (imageLoader.InProgress || imgHalloween.sprite == null)
        {
            loadingGui.gameObject.SetActive(true);
            imageLoader.Url = formManager.GetBannerImagePath("halloween_banner");
        }


        if (SpecialEventManager.Instance.IsEventActive)
        {
            resultButtonText.text = localizationManager.Translate("results");
        }
        else
        {
            resultButtonText.text = localizationManager.Translate("participate");
        }

        // Slots that no reward matches keep their earlier Data, which is null on first open.
        if (SpecialEventManager.Instance.RewardList != null)
        {
            for (int i = 0; i < SpecialEventManager.Instance.RewardList.Count; i++)
            {
                HalloweenPrizeData data = new HalloweenPrizeData(SpecialEventManager.Instance.RewardList[i] as Hashtable);

                // Thresholds map to slots in reverse order: 30 goes to slot 0 and 3 goes to slot
                // 4. For example, a reward with Count 10 lands in slot 2. Other counts are
                // dropped, and a repeated threshold overwrites the earlier reward.
                switch (data.MaxProgress)
                {
                    case 3:
                        prizeFrameList[4].Data = data;
                        break;
                    case 5:
                        prizeFrameList[3].Data = data;
                        break;
                    case 10:
                        prizeFrameList[2].Data = data;
                        break;
                    case 20:
                        prizeFrameList[1].Data = data;
                        break;
                    case 30:
                        prizeFrameList[0].Data = data;
                        break;
                }
            }

        }
    }

    public override void Dispose()
    {
        loadingEffect = null;
        // Must mirror the AddCallback in InitFormControls.
        ClientTransportManager.Instance.Transport.RemoveCallback("specialEventProgress", OnSpecialEventProgress);
        imageLoader.OnLoadingComplete -= HalloweenImageLoaded;
        base.Dispose();
    }
}

class HalloweenPrizeData
{
    /// <summary>
    /// Read from "Count". It stays 0 when the hashtable is null or the key is missing, and 0
    /// matches no slot in Enable.
    /// </summary>
    public int MaxProgress { get; private set; }
    public int Progress;
    public int PrizeCount;
    public int AdditionalPrizeCount;

    public Dictionary<DailyBonusType, int> prizeList = new Dictionary<DailyBonusType, int>();

    public HalloweenPrizeData(Hashtable data)
    {
        if (data == null)
            return;

        MaxProgress = data.TryGet("Count", 0);
        Progress = 0;

        // A missing or non-list "bonusList" leaves prizeList empty while keeping MaxProgress.
        ArrayList bonusList = data["bonusList"] as ArrayList;
        if (bonusList == null)
            return;

        for (int i = 0; i < bonusList.Count; i++)
        {
            Hashtable prizeData = bonusList[i] as Hashtable;

            if (prizeData != null)
            {
                int count = prizeData.TryGet("count", 0);
                // -1 marks a missing type, and that entry is skipped. An entry with a
                // non-hashtable value is skipped too.
                int bounsType = prizeData.TryGet("bonusType", -1);

                if (bounsType != -1)
                {
                    // Dictionary.Add throws if one reward lists the same bonus type twice.
                    prizeList.Add((DailyBonusType)bounsType, count);
                }
            }
        }
    }
}
