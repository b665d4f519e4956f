/*
 * Lobby message box shown when the player runs out of spins. It shows the current spin offer
 * (amount, price and a limited-offer badge), a countdown to the next free spins, and a buy button.
 * Enable resets the purchase flag and fills the texts; on the first show, the timeout is read from
 * the cached last game data through OnGameData. When the box finishes hiding, HideReady either
 * asks once about notifications or goes straight to SomeMoreShitToGo. That routine picks the next
 * box (friend list or offer wall) from login state, friend permission, whether invite spins were
 * collected within a day, and the remaining spin count.
 */
using System.Text;
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

internal class OutOfSpinsFrame : GuiFrame
{
  private Animator limitedOfferAnimator;
  private Button buyButton;
  private TimerController timer;
  private GuiControl limitOfferContent;
  private TextMeshProUGUI titleText;
  private TextMeshProUGUI spinCount;
  private TextMeshProUGUI buyButtonText;
  private TextMeshProUGUI limitedOffer;
  private MessageBox messageBox;
  /// <summary>
  /// Seconds until spins refill; -1 means no game data has been applied yet, so SetData pulls it
  /// from the cached last game data.
  /// </summary>
  private int spinTimeout;
  private AppConfig config;
  private bool isRateAppFormShow;
  /// <summary>
  /// Set by a buy click and cleared on each Enable, so the follow-up offers are skipped only for
  /// the showing in which the player bought.
  /// </summary>
  private bool isClickOnBuySpinButton;

  public OutOfSpinsFrame(
    FormManager formManager,
    LocalizationManager localizationManager,
    MessageBox messageBox,
    AppConfig config)
    : base(formManager, localizationManager)
  {
    this.messageBox = messageBox;
    this.config = config;
    spinTimeout = -1;
  }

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
      return "OutOfSpinsFrame";
    }
  }

  protected override void InitFormControls()
  {
    GuiControl control1 = RootControl.Find("BuyButton");
    if (control1 != null)
    {
      buyButton = control1.GetComponent<Button>();
      buyButton.onClick.AddListener(OnBuyButtonClick);
    }
    limitOfferContent = RootControl.Find("LimitOffer");
    if (limitOfferContent != null)
      limitedOfferAnimator = limitOfferContent.GetComponent<Animator>();
    GuiControl control2 = RootControl.Find("TimerText");
    if (control2 != null)
    {
      timer = control2.GetComponent<TimerController>();
      // The timer uses the translated "or_wait" text as its format.
      timer.FormatedText = localizationManager.Translate("or_wait");
    }
    GuiControl control3 = RootControl.Find("offerText");
    if (control3 != null)
      limitedOffer = control3.GetComponent<TextMeshProUGUI>();
    GuiControl control4 = RootControl.Find("TitleText");
    if (control4 != null)
      titleText = control4.GetComponent<TextMeshProUGUI>();
    GuiControl control5 = RootControl.Find("spinsText");
    if (control5 != null)
      spinCount = control5.GetComponent<TextMeshProUGUI>();
    GuiControl control6 = RootControl.Find("buyButtonText");
    if (control6 != null)
      buyButtonText = control6.GetComponent<TextMeshProUGUI>();
    GuiControl control7 = RootControl.Find("MixiIcon");
    // The icon is switched on only for the Mixi network; otherwise it keeps its prefab state.
    if (!(control7 != null) || config.NetworkType != SocialNetworks.Mixi)
      return;
    control7.gameObject.SetActive(true);
  }

  private void OnBuyButtonClick()
  {
    formManager.PlaySound("buy");
    formManager.InAppManager.BuyPPoint(formManager.InAppManager.GetSpinOfferItem);
    isClickOnBuySpinButton = true;
    AnalyticsManager.instance.SendCallToAction(false, "OutOfSpins", "BuySpins");
    formManager.HideMessageBox();
    // The tutorial step is notified after the box is hidden.
    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.Spins10ByForm, true);
  }

  private void SetData()
  {
    if (spinTimeout == -1)
    {
      Command lastGameData = formManager.GetLastGameData();
      if (lastGameData != null && !string.IsNullOrEmpty(lastGameData.Json))
      {
        Hashtable body = lastGameData.Body as Hashtable;
        // A body that is not a Hashtable ends SetData here, so the texts and analytics below are
        // skipped.
        if (body == null)
          return;
        OnGameData(body);
      }
    }
    titleText.text = localizationManager.Translate("out_of_spins");
    limitedOffer.text = localizationManager.Translate("limited_offer");
    ShopPointItem getSpinOfferItem = formManager.InAppManager.GetSpinOfferItem;
    if (getSpinOfferItem != null)
    {
      spinCount.text = "+" + getSpinOfferItem.PointSumm.ToString();
      buyButtonText.text = getSpinOfferItem.FormattedPrice;
      // PointAction holds a string flag; only the exact text "true" shows the limited-offer badge,
      // and no other value hides it here.
      if (getSpinOfferItem.PointAction == "true")
        limitOfferContent.gameObject.SetActive(true);
    }
    string eventAction = "BuySpins";
    // The first argument true marks this as a view of the offer, while the click handler sends
    // false.
    AnalyticsManager.instance.SendCallToAction(true, "OutOfSpins", eventAction);
  }

  public override void OnGameData(Hashtable data)
  {
    // A missing "spinTimeout" gives 0, which still replaces the -1 marker, so later SetData calls
    // stop reading cached data.
    spinTimeout = data.TryGet("spinTimeout", 0);
    timer.StartTimer(spinTimeout);
  }

  public void ShowLimitedOffer(bool enable)
  {
    // Showing activates the panel before triggering the animation, while hiding triggers "Default"
    // first and deactivates afterwards. Each branch resets the opposite trigger so a queued one
    // does not fire later. Showing also asks the server for fresh "gameData".
    if (enable)
    {
      limitOfferContent.gameObject.SetActive(enable);
      if (limitedOfferAnimator != null)
      {
        limitedOfferAnimator.ResetTrigger("Default");
        limitedOfferAnimator.SetTrigger("Show");
      }
      ClientTransportManager.SendCommand("gameData");
    }
    else
    {
      if (limitedOfferAnimator != null)
      {
        limitedOfferAnimator.ResetTrigger("Show");
        limitedOfferAnimator.SetTrigger("Default");
      }
      limitOfferContent.gameObject.SetActive(enable);
    }
  }

  private void SomeMoreShitToGo()
  {
    // The friend-invite path needs friend permission, a logged-in player, and no purchase during
    // this showing.
    if (SocialNetworkManager.Instance.ExistFriendPermission() && !isClickOnBuySpinButton && SocialNetworkManager.Instance.IsLoginned)
    {
      bool collectedRecently = false;
      if (PlayerPrefs.HasKey("InvitesSpinsCollectTime"))
        collectedRecently = ConvertUtilsDrag.GetEpochDate(long.Parse(PlayerPrefs.GetString("InvitesSpinsCollectTime"))).AddDays(1.0) >= System.DateTime.Now;
      if (collectedRecently || !config.InviteBonus)
      {
        // When invites are not offered, the offer wall opens only if the player has exactly zero
        // spins.
        if (formManager.Spins != 0)
          return;
        formManager.OpenMessageBox(MessageBoxType.OfferWall);
      }
      else
      {
        formManager.AdsShowAfterFriends = true;
        formManager.OpenMessageBox(MessageBoxType.FriendList);
      }
    }
    else
    {
      // Outside the invite path, the offer wall is shown only to players who are not logged in and
      // did not buy.
      if (SocialNetworkManager.Instance.IsLoginned || isClickOnBuySpinButton)
        return;
      formManager.OpenMessageBox(MessageBoxType.OfferWall);
    }
  }

  public override void HideReady()
  {
    base.HideReady();
    // The notification question is asked only while it has not been shown and the player has an
    // island id above 0. Both answers then continue to SomeMoreShitToGo.
    if (!formManager.IsNotificationDialogShowed && IslandCollection.Instance.LastIslandId > 0)
      formManager.OpenDialogBox(string.Empty, localizationManager.Translate("dialog_notification_title"), new Action(NotificationDialogYes), new Action(NotificationDialogNo));
    else
      SomeMoreShitToGo();
  }

  private void NotificationDialogYes()
  {
    if (config != null)
      config.Settings.GeneralNotification = true;
    ClientTransportManager.SendCommand("notificationDialogShowed");
    formManager.IsNotificationDialogShowed = true;
    SomeMoreShitToGo();
  }

  private void NotificationDialogNo()
  {
    if (config != null)
    {
      config.Settings.GeneralNotification = false;
      // Declining also turns off attack notifications, while accepting only turns on the general
      // ones.
      config.Settings.AttackNotification = false;
    }
    ClientTransportManager.SendCommand("notificationDialogShowed");
    formManager.IsNotificationDialogShowed = true;
    SomeMoreShitToGo();
  }

  public override void Enable()
  {
    // Cleared before base.Enable so each showing starts without a recorded purchase.
    isClickOnBuySpinButton = false;
    base.Enable();
    SetData();
  }

  public override void Dispose()
  {
    buyButton = null;
    timer = null;
    limitOfferContent = null;
    titleText = null;
    spinCount = null;
    buyButtonText = null;
    limitedOffer = null;
    limitedOfferAnimator = null;
    messageBox = null;
    base.Dispose();
  }
}
