/*
 * Lobby dialog that offers a rewarded video ad in exchange for free spins or gold, with the reward
 * kind fixed by the int passed to the constructor. Each Enable resets the click guard, and
 * FillAdsInfo reads how many views are left. With no views it starts a countdown to the refresh;
 * otherwise it fills the reward, bonus and views-left texts and precaches a video. The first click
 * either plays a cached ad, requests a precache and plays later, or only logs that the limit was
 * reached. When a video is fully watched, DisplayEnded asks the server for the reward and records
 * analytics. The button pulses through a scale loop that OnScaleFinish keeps restarting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

class FreeSpinFrame : GuiFrame
{
    /// <summary>
    /// Values follow declaration order, so 0 is Spins and 1 is Gold. The value's name is also sent
    /// to the server and to analytics as the currency.
    /// </summary>
    enum RewardType
    {
        Spins,
        Gold
    }

    private Button getSpintButton;
    private ScaleControlEffect scaleEffect;
    /// <summary>
    /// Lets only one click act per opening; only Enable resets it.
    /// </summary>
    private bool isButtonClicked;

    private TextMeshProUGUI TimerText;
    private TimerController timerController;
    private TextMeshProUGUI MessageText;
    private TextMeshProUGUI ButtonText;
    private Image RewardImage;
    private TextMeshProUGUI BonusText;
    private TextMeshProUGUI AdsLeftText;
    private Image BonusImage;
    //Подложка под бонусной панелью с наградой на просмотр видео 
    private GuiControl BonusPanel;
    private TextMeshProUGUI SpinAmountText;
    private TextMeshProUGUI GoldAmountText;

    /// <summary>
    /// Fixed for the life of the frame and chooses icons, texts, counts, timers and analytics names
    /// throughout.
    /// </summary>
    private RewardType FrameType;

    /// <summary>
    /// Views remaining for this reward kind. FillAdsInfo sets it on each Enable and the click
    /// handler checks it.
    /// </summary>
    private int AdsVideosLeft;

    public FreeSpinFrame(FormManager formManager, LocalizationManager localizationManager, int type) : base(formManager, localizationManager)
    {
        // The cast is not range-checked. An int other than 0 or 1 matches neither case in
        // FillAdsInfo, so views stay at zero and the no-video layout is shown.
        FrameType = (RewardType)type;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "FreeSpinFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl _getSpintButton = RootControl.Find("GetSpinButton");
        if (_getSpintButton != null)
        {
            getSpintButton = _getSpintButton.GetComponent<Button>();
            getSpintButton.onClick.AddListener(OnSpinButtonClick);

            scaleEffect = _getSpintButton.GetComponent<ScaleControlEffect>();
            // Subscribed once here and removed in Dispose. Each finished run starts the next,
            // which keeps the pulse repeating.
            scaleEffect.OnScaleFinish += OnScaleFinish;
        }

        GuiControl _timerText = RootControl.Find("TimerText");
        if (_timerText != null)
        {
            TimerText = _timerText.GetComponent<TextMeshProUGUI>();

            timerController = _timerText.GetComponent<TimerController>();
            // When the refresh countdown ends, the dialog closes itself.
            timerController.OnTimerEnd += onEndTimer;

            // Translated prefix handed to the controller, with a trailing space that separates it
            // from the time it shows.
            timerController.FormatedText = localizationManager.Translate("more_in") + " ";

        }

        GuiControl _messageText = RootControl.Find("MessageText");
        if (_messageText != null)
        {
            MessageText = _messageText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl _buttonText = RootControl.Find("ButtonText");
        if (_buttonText != null)
        {

            ButtonText = _buttonText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl _spinImage = RootControl.Find("SpinImage");
        if (_spinImage != null)
        {

            RewardImage = _spinImage.GetComponent<Image>();
        }

        BonusPanel = RootControl.Find("BonusPanel");

        if (BonusPanel)
        {
            //панель бонуса

            GuiControl _BonusText = BonusPanel.Find("BonusText");
            if (_BonusText != null)
            {

                BonusText = _BonusText.GetComponent<TextMeshProUGUI>();

            }

            GuiControl _BonusImage = BonusPanel.Find("BonusImage");
            if (_BonusImage != null)
            {
                BonusImage = _BonusImage.GetComponent<Image>();
            }
        }

        //Кол-во просмотренных/Доступных ads
        GuiControl _AdsLeftText = RootControl.Find("AdsLeftText");
        if (_AdsLeftText != null)
        {

            AdsLeftText = _AdsLeftText.GetComponent<TextMeshProUGUI>();

        }

        GuiControl _spinAmountText = RootControl.Find("SpinAmountText");
        if (_spinAmountText != null)
        {
            SpinAmountText = _spinAmountText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl _goldAmountText = RootControl.Find("GoldAmountText");
        if (_goldAmountText != null)
        {
            GoldAmountText = _goldAmountText.GetComponent<TextMeshProUGUI>();
        }

        // The pulse starts as soon as the controls are found, before the frame is first enabled.
        ClickToMeAnimation();
    }

    private void onEndTimer()
    {
        // Only the box is closed here; the next opening recomputes availability in FillAdsInfo.
        formManager.HideMessageBox();
    }

    private void DisplayEnded(AdsShowResult s)
    {
        // Every result is logged, but only DisplayEnded, meaning the video played to the end,
        // leads to a reward request.
        ILogger.Instance.Send("Ads :: VideosDisplayEnded: " + s);

        //Дать Монет или Спинов в зависимости от того на какой FreeSpinFrame(Spins or Gold) смотрели видео
        if (s == AdsShowResult.DisplayEnded)
        {
            // The reward is requested from the server with the reward kind name as the argument;
            // nothing is credited locally here.
            ClientTransportManager.SendCommand("getviewadsreward", FrameType.ToString());
            string store = (FrameType == RewardType.Spins) ? "GetFreeSpins" : "GetFreeGold";
            string name = (FrameType == RewardType.Spins) ? "GetSpins" : "GetGold";

            AnalyticsManager.instance.SendCallToAction(false, store, name);

            // Records one AdsClick unit as withdrawn, pairing with the accrual made in the click
            // handler when views were left.
            AnalyticsManager.instance.CurrencyOperationWithdraw(1, AnalyticsCurrencyType.AdsClick, string.Empty, store, 0);

            AnalyticsManager.instance.SendEventD2D("AdsFlow",
                new System.Collections.Hashtable
                {
                    { "Action", "DisplayEnded" },
                    { "AdsShowResult", s.ToString() },
                    { "Currency", FrameType.ToString() },
                });
        }
    }

    private void OnScaleFinish(object sender, EventArgs e)
    {
        ClickToMeAnimation();
    }

    private void ClickToMeAnimation()
    {
        // The scale and timing lists run in parallel over five steps: a hold at normal size for 2,
        // then two 10 percent pulses of 0.15 per step. That totals 2 + 4 × 0.15 = 2.6 before
        // OnScaleFinish starts it again.
        var scales = new List<Vector3>() { Vector3.one, new Vector3(1.1f, 1.1f, 1f), Vector3.one, new Vector3(1.1f, 1.1f, 1f), Vector3.one };
        var timings = new List<float>() { 2f, 0.15f, 0.15f, 0.15f, 0.15f };
        scaleEffect.Scale(scales, timings);
    }

    private void OnSpinButtonClick()
    {
        // Later clicks are ignored until Enable clears the flag on the next opening.
        if (!isButtonClicked)
        {
            formManager.PlaySound("tap");

            // This stays true except in the precache path, where the callback closes the box
            // itself on success.
            bool CloseFormNow = true;

            isButtonClicked = true;
            string store = (FrameType == RewardType.Spins) ? "GetFreeSpins" : "GetFreeGold";
            string name = (FrameType == RewardType.Spins) ? "OnSpinButtonClick" : "OnGoldButtonClick";

            // This call-to-action uses the fixed name BallonsVsBottles, while the ads flow events
            // below use the per-kind click name.
            AnalyticsManager.instance.SendCallToAction(false, store, "BallonsVsBottles");

            if (AdsVideosLeft > 0) // Если есть доступные для просмотра видео
            {
                AnalyticsManager.instance.CurrencyOperationAccural(1, AnalyticsCurrencyType.AdsClick, CurrencyAccuralType.Earned);

                //Отправка события фиксации нажатия на кнопку получения награды(AdsClick)
                AnalyticsManager.instance.SendEventD2D("AdsFlow",
                new System.Collections.Hashtable
                {
                    { "Action", name },
                    { "Currency", FrameType.ToString() },
                });

                // No ad is cached, so one is requested and the decision to play is made inside the
                // callback.
                if (!formManager.Adsmanager.IsAdAvailable(AdsManagerType.Appodeal))
                {
                    CloseFormNow = false;

                    ILogger.Instance.Send("Ads :: OnSpinButtonClick, IsAdAvailable false, call precaching..");
                    formManager.Adsmanager.PrecacheVideoAd((res) =>
                    {
                        ILogger.Instance.Send("Ads :: OnSpinButtonClick, precaching result: " + res);
                        // The precache counts as a success if it reports true or if an ad is
                        // available by the time the callback runs.
                        var success = res || formManager.Adsmanager.IsAdAvailable(AdsManagerType.Appodeal);
                        if (success)
                        {
                            formManager.Adsmanager.ShowVideo((result) => { DisplayEnded(result); }, AdsManagerType.Appodeal);
                            // Playback starts before the box is hidden; when the callback fails,
                            // only the analytics event is sent.
                            formManager.HideMessageBox();
                        }

                        AnalyticsManager.instance.SendEventD2D("AdsFlow",
                            new System.Collections.Hashtable
                            {
                                { "Action", "AdNotAvailable" },
                                { "LaunchPrecacheSuccessful", success },
                                { "Currency", FrameType.ToString() },
                            });

                    }, AdsManagerType.Appodeal);

                    // These two lines run as soon as the precache request is made, not after its
                    // callback. So OutOfAds is queued every time this branch is taken, and the
                    // callback may still play a video later.
                    nextMessageBox = MessageBoxType.OutOfAds;
                    formManager.HideTopMessageBox();
                }

                else
                {
                    // An ad is ready, so it plays at once and CloseFormNow closes the box below.
                    formManager.Adsmanager.ShowVideo((result) => { DisplayEnded(result); }, AdsManagerType.Appodeal);

                    AnalyticsManager.instance.SendEventD2D("AdsFlow",
                    new System.Collections.Hashtable
                    {
                        { "Action", "LaunchAds" },
                        { "Currency", FrameType.ToString() },
                    });
                }
            }
            else
            {
                // With no views left, only the limit event is sent. The box then closes, which is
                // what the ok label set by FillAdsInfo leads the player to expect.
                AnalyticsManager.instance.SendEventD2D("AdsFlow",
               new System.Collections.Hashtable
               {
                    { "Action", "AdsLimitReached" },
                    { "Currency", FrameType.ToString() },
               });
            }

            if (CloseFormNow)
                formManager.HideMessageBox();
        }
    }

    public override void Enable()
    {
        // Cleared before filling so each opening accepts one click again. FillAdsInfo runs before
        // base.Enable.
        isButtonClicked = false;

        FillAdsInfo();
        base.Enable();

        string store = (FrameType == RewardType.Spins) ? "GetFreeSpins" : "GetFreeGold";
        string name = (FrameType == RewardType.Spins) ? "GetSpins" : "GetGold";
        AnalyticsManager.instance.SendCallToAction(true, store, name);
    }

    public override void Disable()
    {
        // Stopped so the countdown cannot fire onEndTimer after the frame is hidden.
        timerController.StopTimer();

        // The cast result is used without a check, so a ShopForm must be registered under
        // FormType.ShopForm.
        ShopForm shopForm = formManager.Get(FormType.ShopForm) as ShopForm;
        shopForm.CheckBuildings();

        base.Disable();
    }

    public override void Dispose()
    {
        if (scaleEffect != null)
        {
            scaleEffect.OnScaleFinish -= OnScaleFinish;
            scaleEffect = null;
        }
        // Unsubscribed without a null check, so Dispose needs TimerText to have been found at
        // init.
        timerController.OnTimerEnd -= onEndTimer;
        getSpintButton = null;
        
        base.Dispose();
    }

    /// <summary>
    /// Заполнения информации о Видео 
    /// </summary>
    private void FillAdsInfo()
    {
        // Both strings are format templates. The bonus template takes the number of views needed
        // for the bonus, and the views-left template takes the remaining count.
        string mesBonus = localizationManager.Translate("view_for_reward");
        string mesAdsLiwt = localizationManager.Translate("views_left");

        // Seconds until views refresh, computed as the stored end time minus local now. The cast
        // truncates, so 90.7 becomes 90, and an end time in the past gives a negative number.
        int timeTillRefresh = 0;

        // Reset before the switch so an unmatched reward kind leaves zero views and takes the
        // no-video layout.
        AdsVideosLeft = 0;
        string rewardSprite = String.Empty;

        switch (FrameType)
        {
            case RewardType.Gold:
                rewardSprite = "BTN_coin";
                AdsVideosLeft = formManager.AdsGoldVideosAvailable;
                ButtonText.text = localizationManager.Translate("get_gold");

                GoldAmountText.gameObject.SetActive(true);
                SpinAmountText.gameObject.SetActive(false);

                timeTillRefresh = (int)(formManager.AdsGoldTimerEnd - DateTime.Now).TotalSeconds;
                break;
            case RewardType.Spins:
                rewardSprite = "icon_roulette_spin";
                AdsVideosLeft = formManager.AdsSpinVideosAvailable;
                ButtonText.text = localizationManager.Translate("get_spin");

                GoldAmountText.gameObject.SetActive(false);
                SpinAmountText.gameObject.SetActive(true);

                timeTillRefresh = (int)(formManager.AdsSpinTimerEnd - DateTime.Now).TotalSeconds;
                break;
        }

        //Assign icon for reward
        RewardImage.sprite = formManager.GetItemSprite(rewardSprite);

        // The material is corrected only when a sprite was found for the name.
        if (RewardImage.sprite != null)
        {
            formManager.CorrectAlphaMaterial(RewardImage);
        }

        // Formatted on every call, but shown only when views remain, through AdsLeftText.
        mesAdsLiwt = String.Format(mesAdsLiwt, AdsVideosLeft);

        // With no views, the button reads ok, the countdown runs until the refresh, and the bonus,
        // views-left and both amount texts are hidden. A click then only closes the box.
        if (AdsVideosLeft == 0) // Если нету доступных для просмотра видео
        {
            timerController.StartTimer(timeTillRefresh);
            ButtonText.text = localizationManager.Translate("ok");
            MessageText.text = localizationManager.Translate("no_video_avaliable_now");
            BonusPanel.gameObject.SetActive(false);
            AdsLeftText.gameObject.SetActive(false);

            GoldAmountText.gameObject.SetActive(false);
            SpinAmountText.gameObject.SetActive(false);
        }

        else // Если есть доступные для показа видео
        {
            // With views available, any running countdown is stopped and its label cleared, so a
            // stale time from an earlier opening does not remain.
            timerController.StopTimer();
            TimerText.text = String.Empty;

            MessageText.text = localizationManager.Translate("watch_and_get");
            BonusPanel.gameObject.SetActive(true);
            AdsLeftText.gameObject.SetActive(true);

            // The bonus icon follows the bonus kind held by the form manager. The attack icon
            // serves both Attack and any kind not listed.
            DailyBonusType bonusType = formManager.AdsRewardType;
            string bonusSprite = String.Empty;

            //type setted in gamemenu
            switch (bonusType)
            {
                case DailyBonusType.BlueShield:
                    bonusSprite = "shield_icon_attack";
                    break;
                case DailyBonusType.GoldShield:
                    bonusSprite = "shield_icon_gold";
                    break;
                case DailyBonusType.RedShield:
                    bonusSprite = "shield_icon_spins";
                    break;
                case DailyBonusType.Attack:
                    bonusSprite = "icon_roulette_attack";
                    break;
                default:
                    bonusSprite = "icon_roulette_attack";
                    break;
            }

            //Assign icon for reward
            BonusImage.sprite = formManager.GetItemSprite(bonusSprite);
            if (BonusImage.sprite != null)
            {
                formManager.CorrectAlphaMaterial(BonusImage);
            }

            // Both amounts are filled although only one of the two texts was made visible in the
            // switch above. Spins read as x followed by the count, for example x3 for 3.
            GoldAmountText.text = formManager.AdsGoldReward.ToString();
            SpinAmountText.text = String.Format("x{0}", formManager.AdsSpinReward);

            AdsLeftText.text = mesAdsLiwt;
            // For example, an AdsViewsForReward of 5 is placed at the template's {0} position.
            BonusText.text = String.Format(mesBonus, formManager.AdsViewsForReward);

            //GUI элементы заполнены, запуск предкеширования видео.
            formManager.Adsmanager.PrecacheVideoAd(null, AdsManagerType.Appodeal);
        }


    }

}
