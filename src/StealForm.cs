/*
 * Runs the lobby steal mini-game form: it receives three target islands from the server, loads
 * them one after another and shows a button over each. It then sends the player's pick and plays
 * the steal sequence and its result. Server messages arrive through two transport callbacks
 * registered in Init. OnUpdate is hooked to the root control's update event and drives every step
 * that must wait for the camera, effects or animators. Show and Hide only raise flags, and
 * OnUpdate finishes them once the form is closed and the camera has stopped. Fields such as
 * SlotId, selectedIsland, stealSucess and IslandDatas carry state between these steps, and
 * selectedIsland is reset only when the transition back to the roulette ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal class StealForm : GuiForm
{
    /// <summary>
    /// Colors are written as hex values and turned into Unity colors by Utils.HexToColor. SetData
    /// uses the gold ribbon color for slot 3 and the spins ribbon color for slot 2.
    /// </summary>
    private const uint RIBBON_COLOR_GOLD = 0xFFAF02;
    private const uint RIBBON_COLOR_SPINS = 0xFF0000;
    private const uint TEXT_COLOR_GOLD = 0xFFDB08;
    /// <summary>
    /// This is the number of islands, buttons, holders and person infos. The holder names and the
    /// animator triggers reset in onEffectTransitionBackComplete are written out for indexes 0 to
    /// 2, so they must change along with this value.
    /// </summary>
    private const int ISLAND_COUNT = 3;
    /// <summary>
    /// Seconds the other players' steal info stays on screen before the theft animation for the
    /// chosen island starts.
    /// </summary>
    private const float PERSON_INFO_SHOW_TIME = 4;

    private Button ResultButton;
    private GuiControl AvatarRoot;
    private GuiControl TargetAvatarRoot;
    private GuiControl StealPanel;
    private Image Ribbon;
    private Image GoldIcon;
    private Image SpinsIcon;
    private ContentAligner StealPanelAligner;

    private TextMeshProUGUI ResultText;
    private TextMeshProUGUI RibbonText;
    private TextMeshProUGUI RichestText;
    private SmartNick NameText;
    private TextMeshProUGUI ValueText;
    private TextMeshProUGUI StealText;

    private ScaleControlEffect stealTextScaleEffect;
    private ScaleControlEffect resultButtonScaleEffect;

    /// <summary>
    /// The first Show call sets this flag. OnUpdate makes the second call that really opens the
    /// form, and IsInAnimation reports true in between.
    /// </summary>
    private bool isShowTriggered;
    /// <summary>
    /// Hide sets this flag. OnUpdate then unloads the islands once the form is closed and the
    /// camera is idle.
    /// </summary>
    private bool isHideTriggered;
    private bool isIslandReady;

    /// <summary>
    /// The wheel sector this steal comes from, read from the island info message; it stays -1 until
    /// then. SetData, the result texts, the tutorial events and the analytics all branch on it.
    /// </summary>
    private int SlotId = -1;
    private int Count = -1;
    private string source = string.Empty;

    /// <summary>
    /// Set when the steal fails. PlayAvatarBigAnimation plays the shield effect instead of the
    /// plain scale, then clears the flag.
    /// </summary>
    private bool playerHaveShild;

    private bool stealSucess;
    private bool foundCashKing;
    private int reward;
    private bool IsTargetInfoTriggered;
    private bool IsPersonInfoShowed;
    /// <summary>
    /// The Time.time at which the person infos are hidden and the theft animation starts. It is
    /// only read while IsPersonInfoShowed is true.
    /// </summary>
    private float PersonInfoTimer = -1;
    private Vector3 islandPosition = Vector3.zero;

    /// <summary>
    /// An island info message that arrived while the previous round's islands were still held in
    /// IslandDatas. OnUpdate replays it once they are cleared.
    /// </summary>
    private Command Command;
    private AvatarFrame AvatarFrame;
    private AvatarBigFrame TargetAvatarFrame;

    private int IslandReadyCount;
    /// <summary>
    /// The number of frames OnUpdate waits, after the hide conditions first hold, before it unloads
    /// the islands.
    /// </summary>
    private int skipFrames = 1;
    /// <summary>
    /// The index of the island the player picked, or -1 while there is none. It names animator
    /// triggers and indexes IslandDatas.
    /// </summary>
    private int selectedIsland = -1;
    private FxBehaviour stealFxBehaviour;
    private FxBehaviour confettiFx;
    /// <summary>
    /// OnStealIslandInfo fills this array and OnUpdate clears it after hiding. If any slot is
    /// non-null, a new island info message is queued instead of being handled.
    /// </summary>
    private IslandData[] IslandDatas = new IslandData[ISLAND_COUNT];
    private PersonStealInfo[] PersonStealInfos = new PersonStealInfo[ISLAND_COUNT];
    private Dictionary<int, StealButtonFrame> stealFrameDictionary = new Dictionary<int, StealButtonFrame>();
    private Dictionary<int, GuiControl> stealHoldersDictionary = new Dictionary<int, GuiControl>();

    private IPathBuilder pathBuilder;
    private IslandBuildingManager islandBuildingManager;
    private AppConfig config;
    private FxManager fxManager;

    public StealForm(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder,
        IslandBuildingManager islandBuildingManager, AppConfig config, FxManager fxManager) : base(formManager, localizationManager)
    {
        this.pathBuilder = pathBuilder;
        this.islandBuildingManager = islandBuildingManager;
        this.config = config;
        this.fxManager = fxManager;
    }


    #region override 


    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override FormType Type { get { return FormType.StealForm; } }

    public override string PrefabName { get { return "StealForm"; } }


    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null)
            return;
        InitControls();

        // The island list arrives on the first callback. The steal result arrives on the second,
        // after OnFrameClickReady sends the pick as stealisland.
        ClientTransportManager.Instance.Transport.AddCallback("stealislandinfo", OnStealIslandInfo);
        ClientTransportManager.Instance.Transport.AddCallback("stealisland", OnStealIsland);
    }
    #endregion
    public void InitControls()
    {
        var button = RootControl.Find("OkButton");
        if (button != null)
        {
            ResultButton = button.GetComponent<Button>();
            ResultButton.onClick.AddListener(new UnityAction(OnResultButtonClick));
            resultButtonScaleEffect = button.GetComponent<ScaleControlEffect>();
        }

        var resultTextControl = RootControl.Find("ResultText");
        if (resultTextControl != null)
        {
            ResultText = resultTextControl.GetComponent<TextMeshProUGUI>();
        }

        var ribbonControl = RootControl.Find("Ribbon");
        if (ribbonControl != null)
        {
            Ribbon = ribbonControl.GetComponent<Image>();
        }

        var ribbonTextControl = RootControl.Find("RibbonText");
        if (ribbonTextControl != null)
        {
            RibbonText = ribbonTextControl.GetComponent<TextMeshProUGUI>();
        }

        var richestTextControl = RootControl.Find("RichestText");
        if (richestTextControl != null)
        {
            RichestText = richestTextControl.GetComponent<TextMeshProUGUI>();
        }

        NameText = new SmartNick("NameText", config, RootControl);
        var valueTextControl = RootControl.Find("ValueText");
        if (valueTextControl != null)
        {
            ValueText = valueTextControl.GetComponent<TextMeshProUGUI>();
        }

        var basePanel = RootControl.Find("BasePanel");
        if (basePanel != null)
        {
            AvatarRoot = basePanel.Find("AvatarRoot");
        }

        StealPanel = RootControl.Find("StealPanel");
        if (StealPanel != null)
        {
            StealPanelAligner = StealPanel.GetComponent<ContentAligner>();
            stealTextScaleEffect = StealPanel.GetComponent<ScaleControlEffect>();
            // The panel starts at zero scale so ShowResult can pop it in from nothing.
            stealTextScaleEffect.transform.localScale = Vector3.zero;
            var stealTextControl = StealPanel.Find("StealText");
            if (stealTextControl != null)
            {
                StealText = stealTextControl.GetComponent<TextMeshProUGUI>();
                StealText.color = Utils.HexToColor(TEXT_COLOR_GOLD);
            }

            var goldIconControl = StealPanel.Find("Gold");
            if (goldIconControl != null)
            {
                GoldIcon = goldIconControl.GetComponent<Image>();
            }

            var spinsIconControl = StealPanel.Find("Spins");
            if (spinsIconControl != null)
            {
                SpinsIcon = spinsIconControl.GetComponent<Image>();
            }

            StealPanel.gameObject.SetActive(false);
        }

        var personStealInfos = RootControl.Find("PersonStealInfos");
        if (personStealInfos != null)
        {
            for (var i = 0; i < ISLAND_COUNT; i++)
            {
                var personStealInfoControl = personStealInfos.Find("PersonStealInfo_" + i);
                // Index i here matches the index of the same entry in the targets list of the
                // steal result.
                PersonStealInfos[i] = new PersonStealInfo(personStealInfoControl, formManager, localizationManager);
                PersonStealInfos[i].Reset();
            }
        }

        TargetAvatarRoot = RootControl.Find("TargetAvatarHolder"); 
        // The holders are the parents the steal buttons sit under. AddStealFrame moves them over
        // the islands each time the form shows.
        stealHoldersDictionary.Add(0, RootControl.Find("holder_0"));
        stealHoldersDictionary.Add(1, RootControl.Find("holder_1"));
        stealHoldersDictionary.Add(2, RootControl.Find("holder_2"));
        // From here on, OnUpdate runs on every update of the root control, whether or not the form
        // is open.
        RootGuiControl.OnUpdate += OnUpdate;
    }

    private void OnStealIslandInfo(Command cmd)
    {
        // If the previous round's islands are still in IslandDatas, the message is parked in
        // Command for OnUpdate to handle later. A second message arriving in that window replaces
        // the first.
        if (IsIslandDatasNull() == false)
        {
            Command = cmd;
            return;
        }

        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var body = cmd.Body as Hashtable;
            if (body != null)
            {
                SlotId = body.TryGet("slot", -1);
                Count = body.TryGet("count", -1);
                if (body.Contains("islandsinfo"))
                {
                    // The handler is subscribed before the first load so it sees that load finish.
                    // OnIslandLoadReady unsubscribes it after the last island.
                    IslandCollection.Instance.onIslandLoadReady += OnIslandLoadReady;
                    var islandDatas = body["islandsinfo"] as ArrayList;
                    if (islandDatas != null)
                    {
                        // i counts only the non-null entries, so each island's CustomData equals
                        // its slot in IslandDatas. ShowResult relies on CustomData to find the
                        // island again.
                        var i = 0;
                        foreach(Hashtable data in islandDatas)
                        {
                            if(data != null)
                            {
                                var islandData = new IslandData();
                                islandData.Read(data);
                                islandData.islandType = IslandType.Steal;
                                islandData.CustomData = i;
                                IslandDatas[i] = islandData;
                                ++i;
                            }
                        }
                    }
                    // Only the first island is requested here. OnIslandLoadReady requests each
                    // following one, so the islands load one at a time in order.
                    IslandCollection.Instance.LoadIslandDeferred(IslandDatas[0]);
                    ILogger.Instance.Send(string.Format("STEALFORM ~ TRY LOAD ISLAND ID = {0}", 0));
                }

                if (body.Contains("targetinfo"))
                {
                    var targetInfo = body["targetinfo"] as Hashtable;
                    if (targetInfo != null)
                    {
                        // The frame is built once and reused; later messages only replace its
                        // data.
                        if (AvatarFrame == null)
                        {
                            AvatarFrame = new AvatarFrame(formManager, localizationManager);
                            AvatarFrame.SetItemFrame(AvatarRoot.Transform);
                        }
                        AvatarFrame.Data = new AvatarFrameData(targetInfo);
                        AvatarFrame.ShowNameEnabled = false;
                        AvatarFrame.IsCashKing = true;
                        AvatarFrame.RemoveMedalCount();
                        AvatarFrame.Enable();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles the steal result. The entry in targets whose login name equals loginname is the
    /// target: its data goes to the big avatar frame and its person info is cleared. Every other
    /// entry gets its person info placed over the holders of the island with the same index.
    /// </summary>
    private void OnStealIsland(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var body = cmd.Body as Hashtable;
            if (body != null)
            {
                var targetName = body.TryGet("targetname", string.Empty);
                var loginName = body.TryGet("loginname", string.Empty);
                var cashKing = body.TryGet("cashking", string.Empty);
                reward = body.TryGet("reward", 0);
                source = body.TryGet("source", string.Empty);
                // Only a result of exactly 1 counts as success. A missing result defaults to 0 and
                // reads as failure.
                stealSucess = body.TryGet("result", 0) == 1;
                // The cash king was found when the cashking name equals the target's login name
                // under ordinal comparison.
                foundCashKing = String.CompareOrdinal(cashKing, loginName) == 0;

                var jsonList = body.TryGet<ArrayList>("targets", null);
                AvatarFrameData targetData = null;
                if(jsonList != null)
                {
                    for(var i = 0; i < jsonList.Count; ++i)
                    {
                        var personJson = (Hashtable)jsonList[i];
                        var data = personJson.TryGet<string>("loginname", string.Empty);
                        var count = personJson.TryGet("count", 0);
                        if(String.CompareOrdinal(data, loginName) == 0)
                        {
                            targetData = new AvatarFrameData(personJson);
                            if(TargetAvatarFrame == null)
                            {
                                var avatarBigFrame = new AvatarFrame(formManager, localizationManager);
                                avatarBigFrame.Data = targetData;
                                TargetAvatarFrame = new AvatarBigFrame(formManager, localizationManager, avatarBigFrame,
                                    config);
                                TargetAvatarFrame.SetItemFrame(TargetAvatarRoot.Transform);
                                avatarBigFrame.ShowNameEnabled = false;
                            }
                            else
                            {
                                TargetAvatarFrame.SetData(targetData);
                            }
                            TargetAvatarFrame.IsCashKing(foundCashKing);
                            PersonStealInfos[i].Reset();
                        }
                        else
                        {

                            PersonStealInfos[i].SetStealInfo((SectorType)SlotId, personJson, 
                                count, 
                                GetGuiScreenPosition(IslandCollection.Instance.stealCountHolderList[i].position),
                                GetGuiScreenPosition(IslandCollection.Instance.stealAvatarHolderList[i].position), 
                                cashKing);
                        }
                    }
                }

                if (ResultText != null)
                {
                    if (stealSucess)
                    {
                        ResultText.text = string.Format(localizationManager.Translate(SlotId == (int) SectorType.StealGold ? "stole_gold_success" : "stole_spin_success"),
                            Utils.GetFormattedPrice(reward), targetName);
                    }
                    else
                    {
                        ResultText.text = string.Format(localizationManager.Translate(SlotId == (int) SectorType.StealGold ? "stole_gold_fail" : "stole_spin_fail"),
                            Utils.GetFormattedPrice(reward), targetName);
                        // Failure is shown as a shield. PlayAvatarBigAnimation reads this flag
                        // later.
                        playerHaveShild = true;
                    }
                }

                if(StealText != null)
                {
                    if(stealSucess)
                    {
                        switch(SlotId)
                        {
                            case (int)SectorType.StealGold:
                                if(GoldIcon != null)
                                    GoldIcon.gameObject.SetActive(true);
                                if(SpinsIcon != null)
                                    SpinsIcon.gameObject.SetActive(false);
                            break;
                            case (int)SectorType.StealSpin:
                                if(GoldIcon != null)
                                    GoldIcon.gameObject.SetActive(false);
                                if(SpinsIcon != null)
                                    SpinsIcon.gameObject.SetActive(true);
                            break;
                        }
                        StealText.text = string.Format(Utils.GetFormattedPrice(reward));
                    }
                    else
                    {
                        // On failure the steal panel stays hidden, and ShowResult skips its
                        // pop-in.
                        if(StealPanel != null)
                            StealPanel.gameObject.SetActive(false);
                    }
                }
                // Person infos start 0.2 seconds apart: at 0, 0.2 and 0.4 seconds for the three
                // islands.
                var offset = 0f;
                for (var i = 0; i < ISLAND_COUNT; i++)
                {
                    PersonStealInfos[i].Play(offset);
                    offset += 0.2f;
                }
                // After four seconds, OnUpdate hides the person infos and starts the theft
                // animation.
                PersonInfoTimer = Time.time + PERSON_INFO_SHOW_TIME;
                IsPersonInfoShowed = true;
            }
        }
    }

    /// <summary>
    /// OnUpdate calls this once the theft animation for the picked island has nearly finished.
    /// OnUpdate then polls the returned effect and calls ShowResult when it ends, while
    /// PlayAvatarBigAnimation is passed to StartSteal as a callback. Each known slot sends two
    /// analytics events, one for the steal and one for the wheel sector; any other slot sends none.
    /// </summary>
    private void OnPersonStealInfoViewed()
    {
        var island = IslandCollection.Instance.GetIsland(selectedIsland, IslandType.Steal);
        stealFxBehaviour = islandBuildingManager.StartSteal(stealSucess, (SectorType) SlotId, island, PlayAvatarBigAnimation);

        if (SlotId == (int) SectorType.StealGold)
        {
            MonoSingleton<AnalyticsManager>.instance.SendMiniGameEvent("StealGold", stealSucess, "Gold", reward, source);
            MonoSingleton<AnalyticsManager>.instance.SendMiniGameEvent("FortuneWheel", SectorType.StealGold.ToString(), "Gold", reward, string.Empty);
        }
        else if (SlotId == (int) SectorType.StealSpin)
        {
            MonoSingleton<AnalyticsManager>.instance.SendMiniGameEvent("StealSpins", stealSucess, "Spins", reward, source);
            MonoSingleton<AnalyticsManager>.instance.SendMiniGameEvent("FortuneWheel", SectorType.StealSpin.ToString(), "Spins", reward, string.Empty);
        }
    }
    
    /// <summary>
    /// Disabling the button blocks further taps until onCompleteBtn turns it back on. The rest of
    /// the close runs when the button's scale effect reports that it has finished.
    /// </summary>
    private void OnResultButtonClick()
    {
        ResultButton.interactable = false;
        resultButtonScaleEffect.OnScaleFinish += ResultButtonScaleFinish;

        if (TargetAvatarFrame != null)
        {
            TargetAvatarFrame.PlayScaleHideAnim();
        }

        // Any slot other than spins, including gold, reports the gold tutorial event.
        if (SlotId == (int)SectorType.StealSpin)
        {
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.StillFirstSpinSuccessEvent, true);
        }
        else
        {
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.StillFirstGoldSuccessEvent, true);
        }
    }

    private void ResultButtonScaleFinish(object sender, EventArgs e)
    {
        // The handler unsubscribes itself first, so the next tap adds exactly one handler.
        resultButtonScaleEffect.OnScaleFinish -= ResultButtonScaleFinish;
        onCompleteBtn();
    }

    private void OnIslandLoadReady(object sender, EventArgs args)
    {
        var islandData = sender as IslandData;
        ILogger.Instance.Send(string.Format("STEALFORM ~ LOADED ISLAND ID = {0}", (int)islandData.CustomData));
        // For example, after the first island reports, IslandReadyCount is 1, so island 1 is
        // requested next. After the third report it is 3, which equals ISLAND_COUNT, so the form
        // manager is told the islands are ready.
        isIslandReady = ++IslandReadyCount == ISLAND_COUNT;
        if(isIslandReady)
        {
            formManager.SetEnemyIslandLoadReady();
            IslandCollection.Instance.onIslandLoadReady -= OnIslandLoadReady;
            ILogger.Instance.Send("STEALFORM ~ ISLANDS READY");
        }
        else
        {
            IslandCollection.Instance.LoadIslandDeferred(IslandDatas[IslandReadyCount]);
            ILogger.Instance.Send(string.Format("STEALFORM ~ TRY LOAD ISLAND ID = {0}", IslandReadyCount));
        }
    }

    /// <summary>
    /// OnUpdate calls this when the steal effect ends. Confetti and fireworks play only when the
    /// player both found the cash king and succeeded, and the confetti effect is kept so
    /// onCompleteBtn can stop it.
    /// </summary>
    private void ShowResult()
    {
        var island = IslandCollection.Instance.GetIsland((int)IslandDatas[selectedIsland].CustomData, IslandType.Steal);
        islandPosition = island.GetRoot().position;
        if (foundCashKing && stealSucess)
        {
            formManager.PlaySound("fireworks");
            formManager.PlaySound("fireworks_viking");
            confettiFx = formManager.CreateEffect("confetti", islandPosition);
        }

        if (formAnimator != null)
        {
            formAnimator.ResetTrigger("Show");
            formAnimator.SetTrigger("ShowResult");
        }

        if(stealTextScaleEffect != null && stealSucess && StealText != null && !string.IsNullOrEmpty(StealText.text))
        {
            stealTextScaleEffect.transform.localScale = Vector3.zero;
            // Scales and timers are paired by position. The text grows to 1.3, settles back
            // through 0.9 and 1.1 and ends at 1, with timers summing to 0.555 seconds.
            var scales = new List<Vector3> { new Vector3(0.1f, 0.1f, 1), new Vector3(1.3f, 1.3f, 1), new Vector3(0.9f, 0.9f, 1), new Vector3(1.1f, 1.1f, 1), new Vector3(1f, 1f, 1) };
            var timers = new List<float> { 0.05f, 0.4f, 0.05f, 0.04f, 0.015f };
            // This handler is anonymous and cannot be removed on its own, so Hide drops it with
            // RemoveAllListeners.
            stealTextScaleEffect.OnScaleFinish += delegate(object sender, EventArgs args)
            {
                stealTextScaleEffect.PlayBreathingAnimation();
            };
            if(StealPanel != null)
                StealPanel.gameObject.SetActive(true);
            stealTextScaleEffect.Scale(scales, timers);
            if (formManager != null)
            {
                formManager.PlaySound("money_total_win");
            }
        }
    }

    /// <summary>
    /// Runs as the callback given to StartSteal. SlotId picks the shield icon name, which stays
    /// empty for any other slot. A failure plays the shield effect and a success plays the plain
    /// scale; the flag is then cleared for the next round.
    /// </summary>
    private void PlayAvatarBigAnimation()
    {
        if (TargetAvatarFrame != null)
        {
            var effectFrameworkName = string.Empty;
            switch (SlotId)
            {
                case (int) SectorType.StealSpin:
                    effectFrameworkName = "shield_icon_spins";
                    break;
                case (int) SectorType.StealGold:
                    effectFrameworkName = "shield_icon_gold";
                    break;
            }

            if (playerHaveShild == true)
            {
                TargetAvatarFrame.PlayShieldEffect(effectFrameworkName);
            }
            else
            {
                TargetAvatarFrame.PlayScaleAnim();
            }
            TargetAvatarFrame.Enable();
            playerHaveShild = false;
        }
    }

    /// <summary>
    /// Polls on every update in a fixed order: finish a pending Show, start the result when the
    /// steal effect ends, finish a pending Hide, replay a parked island message, end the person
    /// info display, then watch the theft animation.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        var transitionBackFxBehaviour = fxManager.GetAttackTransitionFxBehaviour();
        var isFxBackFinished = transitionBackFxBehaviour.IsFinished;
        // The second Show call waits until the form is closed, the camera has stopped and the
        // attack transition effect has finished.
        if(isShowTriggered == true && IsOpen == false && CameraBehaviour.Instance.IsInAnimation == false && isFxBackFinished)
        {
            Show();
        }

        if(stealFxBehaviour != null && stealFxBehaviour.IsFinished)
        {
            stealFxBehaviour = null;
            ShowResult();
        }

        if (isHideTriggered == true && IsOpen == false && CameraBehaviour.Instance.IsInAnimation == false)
        {
            // The post-decrement gives a one-frame delay. On the first qualifying update
            // skipFrames goes from 1 to 0 and nothing happens; on the next it reads 0, the islands
            // unload and it is set back to 1.
            if(skipFrames-- == 0)
            {
                isHideTriggered = false;
                for(var i = 0; i < ISLAND_COUNT; ++i)
                {
                    IslandCollection.Instance.UnloadIsland(i, IslandType.Steal, 0, true);
                    // Clearing the array is what lets a parked Command be handled further down in
                    // this same update.
                    IslandDatas[i] = null;
                }
                isIslandReady = false;
                IslandReadyCount = 0;
                skipFrames = 1;
            }
        }

        if (Command != null && IsIslandDatasNull())
        {
            OnStealIslandInfo(Command);
            Command = null;
        }

        if(IsPersonInfoShowed && Time.time >= PersonInfoTimer)
        {
            IsPersonInfoShowed = false;
            for (var i = 0; i < ISLAND_COUNT; i++)
            {
                PersonStealInfos[i].Reset();
            }
            // The trigger name is built from selectedIsland; for example, island 2 gives
            // theft_island_2.
            this.stealRootAnimator.SetTrigger("theft_island_" + selectedIsland);

            IsTargetInfoTriggered = true;
        }

        if (IsTargetInfoTriggered)
        {
            if (stealRootAnimator.GetCurrentAnimatorStateInfo(0).IsName("theft_island_" + selectedIsland))
            {
                // Layer 0 must be in that state and past 99% of its normalized time. Clearing the
                // flag makes OnPersonStealInfoViewed run only once.
                if (stealRootAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.99f)
                {
                    OnPersonStealInfoViewed();
                    IsTargetInfoTriggered = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when all three slots are null, meaning no island round is loaded.
    /// </summary>
    private bool IsIslandDatasNull()
    {
        for(var i = 0; i < ISLAND_COUNT; ++i)
        {
            if(IslandDatas[i] != null)
            return false;
        }
        return true;
    }

    public override bool IsInAnimation
    {
        get
        {
            // The form reports itself busy while a Show is still pending.
            return base.IsInAnimation || isShowTriggered == true;
        }
    }

    /// <summary>
    /// Closes the round. It stops the confetti and fireworks if they were started, plays the
    /// transition back to the roulette and hides the form, which starts the island unload in
    /// OnUpdate.
    /// </summary>
    private void onCompleteBtn()
    {
        if(confettiFx != null)
        {
            confettiFx.Stop();
            formManager.StopSound("fireworks");
        }

        var transitionBack = fxManager.GetAttackTransitionBackFxBehaviour() as AttackFxTransitionBack;
        transitionBack.SetTriggerName("theft_roulette_start");
        transitionBack.Complete += onEffectTransitionBackComplete;
        transitionBack.Play();
        ResultButton.interactable = true;
        if(formManager != null)
        {
            formManager.PlaySound("tap");
            formManager.PlaySound("move_to_island");
        }
        Hide();
    }

    /// <summary>
    /// Unsubscribes itself and clears the per-island triggers so none of them fires later. It then
    /// sends the steal root animator to theft_island_base, forgets the pick and moves the camera to
    /// the roulette.
    /// </summary>
    private void onEffectTransitionBackComplete(object sender, EventArgs e)
    {
        var fx = sender as AttackFxTransitionBack;
        if(fx != null)
        {
            fx.Complete -= onEffectTransitionBackComplete;
        }

        stealRootAnimator.ResetTrigger("theft_island_0");
        stealRootAnimator.ResetTrigger("theft_island_1");
        stealRootAnimator.ResetTrigger("theft_island_2");
        stealRootAnimator.SetTrigger("theft_island_base");
        selectedIsland = -1;
        if (formManager != null)
        {
            formManager.MoveToScene(CameraPositions.Roulette, true);
        }
    }

    private Animator stealRootAnimator { get { return IslandCollection.Instance.StealRootAnimator; } }

    /// <summary>
    /// Projects a world point to screen space with the main camera, then converts it with
    /// Utils.GetGuiScreenPosition for GUI placement.
    /// </summary>
    private Vector3 GetGuiScreenPosition(Vector3 position)
    {
        return Utils.GetGuiScreenPosition(FormManager.GetMainCamera().WorldToScreenPoint(position));
    }

    /// <summary>
    /// Creates one button per index the first time and keeps it in stealFrameDictionary. On each
    /// Show it moves the holders over the islands, refreshes each button's id and plays their
    /// scale-in 0.1 seconds apart.
    /// </summary>
    private void AddStealFrame()
    {
        var delay = 0f;
        for (var i = 0; i < ISLAND_COUNT; ++i)
        {
            var point = GetGuiScreenPosition(IslandCollection.Instance.stealButtonHolderList[i].position);
            stealHoldersDictionary[i].transform.localPosition = point;
            if (!stealFrameDictionary.ContainsKey(i))
            {
                var stealButton = new StealButtonFrame(formManager, islandBuildingManager);
                stealButton.SetItemFrame(stealHoldersDictionary[i].transform);
                stealButton.OnClickReady += OnFrameClickReady;
                stealButton.OnButtonClick += OnButtonClick;
                stealFrameDictionary.Add(i, stealButton);
            }
            stealFrameDictionary[i].SetData(i);
            stealFrameDictionary[i].PlayScaleAnim(delay);
            delay += 0.1f;
        }
    }

    /// <summary>
    /// Fires for the chosen button. The pick is stored in selectedIsland and sent as stealisland,
    /// and the reply arrives in OnStealIsland.
    /// </summary>
    private void OnFrameClickReady(object sender, EventArgs e)
    {
        if (formAnimator != null && sender != null)
        {
            var buttonFrame = sender as StealButtonFrame;
            selectedIsland = buttonFrame.Id;
            formAnimator.SetTrigger("HideBase");
            ClientTransportManager.SendCommand("stealisland", selectedIsland);
            buttonFrame.PlayScaleHideAnim(0f);
        }
    }

    /// <summary>
    /// Every button, chosen or not, becomes unclickable. Only the other buttons scale out here, all
    /// with zero delay; the chosen one hides in OnFrameClickReady.
    /// </summary>
    private void OnButtonClick(object sender, EventArgs e)
    {
        if (formAnimator != null && sender != null)
        {
            var button = sender as StealButtonFrame;
            var delay = 0f;
            foreach (var stealButton in stealFrameDictionary.Values)
            {
                if (button.Id != stealButton.Id)
                {
                    stealButton.PlayScaleHideAnim(delay);
                }
                stealButton.CanClick = false;
            }
        }
    }

    /// <summary>
    /// Fills the base panel from SlotId and Count. Slot 3 gets the gold ribbon and texts, with
    /// Count formatted and followed by a dollar sign. Slot 2 gets the spins ribbon and texts, with
    /// the translated word in lower case. Any other slot leaves the panel unchanged.
    /// </summary>
    private void SetData()
    {
        switch (SlotId)
        {
            case 3:
                if (Ribbon != null)
                {
                    Ribbon.color = Utils.HexToColor(RIBBON_COLOR_GOLD);
                }

                if (RibbonText != null)
                {
                    RibbonText.text = localizationManager.Translate("try_steal_gold");
                }

                if (RichestText != null)
                {
                    RichestText.text = localizationManager.Translate("steal_richest_gold");
                }
                if (NameText != null && AvatarFrame != null && AvatarFrame.Data != null)
                {
                    NameText.text = AvatarFrame.Data.Name;
                }

                if (ValueText != null)
                {
                    ValueText.text = string.Format("{0}$", Utils.GetFormattedPrice(Count));
                    ValueText.color = Utils.HexToColor(TEXT_COLOR_GOLD);
                }
                break;
            case 2:
                if (Ribbon != null)
                {
                    Ribbon.color = Utils.HexToColor(RIBBON_COLOR_SPINS);
                }

                if (RibbonText != null)
                {
                    RibbonText.text = localizationManager.Translate("try_steal_spin");
                }

                if (RichestText != null)
                {
                    RichestText.text = localizationManager.Translate("steal_richest_spin");
                }

                if (NameText != null && AvatarFrame != null && AvatarFrame.Data != null)
                {
                    NameText.text = AvatarFrame.Data.Name;
                }

                if (ValueText != null)
                {
                    ValueText.text = string.Format("{0} {1}", Utils.GetFormattedPrice(Count), localizationManager.Translate("spins").ToLower());
                    ValueText.color = Utils.HexToColor(TEXT_COLOR_GOLD);
                }
                break;
        }
    }

    /// <summary>
    /// The first call only raises isShowTriggered. OnUpdate calls again when the scene is ready,
    /// and that call builds the buttons, fills the panel, resets the steal panel to hidden at zero
    /// scale and opens the form.
    /// </summary>
    public override void Show()
    {
        if (isShowTriggered == false)
        {
            isShowTriggered = true;
        }
        else
        {
            isShowTriggered = false;
            AddStealFrame();
            SetData();
            if(stealTextScaleEffect != null)
            {
                stealTextScaleEffect.transform.localScale = Vector3.zero;
            }
            if(StealPanel != null)
                StealPanel.gameObject.SetActive(false);
            base.Show();
        }
    }

    public override void Dispose()
    {
        ClientTransportManager.Instance.Transport.RemoveCallback("stealislandinfo", OnStealIslandInfo);
        ClientTransportManager.Instance.Transport.RemoveCallback("stealisland", OnStealIsland);
        base.Dispose();
    }

    public override void Hide()
    {
        // Raising this flag makes OnUpdate unload the islands once the form is closed and the
        // camera is still.
        isHideTriggered = true;
        if(stealTextScaleEffect != null)
        {
            stealTextScaleEffect.RemoveAllListeners();
            stealTextScaleEffect.SimpleHideAnimation();
        }
        base.Hide();
    }

    /// <summary>
    /// Fires both animator triggers so the form ends in its result state. It then runs the same
    /// close path as the result button before the base hide.
    /// </summary>
    public override void HideForce()
    {
        formAnimator.SetTrigger("HideBase");
        formAnimator.SetTrigger("ShowResult");
        if (TargetAvatarFrame != null)
        {
            TargetAvatarFrame.PlayScaleHideAnim();
        }
        onCompleteBtn();
        base.HideForce();
    }
}
