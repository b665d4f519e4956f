/*
 * Lobby message box shown when the player has no keys. It offers a key purchase and counts down
 * until a key becomes available. The countdown length comes from the first message box argument
 * when the frame is enabled, or from a "dailyBonusDataAnswer" server reply. When the timer ends,
 * the top message box is hidden. InitFormControls wires the controls and the server callback, and
 * it must run before Enable for the timer to start.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

internal class OutOfKeysFrame : GuiFrame
{
  private Button buyKeyButton;
  private TimerController timerCtrl;
  private GuiControl buyKeysPanel;
  private MessageBox messageBox;
  /// <summary>
  /// Seconds until a key is granted; -1 means the value is not yet known.
  /// </summary>
  private int getKeySeconds;

  public OutOfKeysFrame(
    FormManager formManager,
    LocalizationManager localizationManager,
    MessageBox messageBox)
    : base(formManager, localizationManager)
  {
    this.messageBox = messageBox;
    getKeySeconds = -1;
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
      return "OutOfKeysFrame";
    }
  }

  protected override void InitFormControls()
  {
    buyKeysPanel = RootControl.Find("buyKeysPanel");
    // The buy button is wired only when buyKeysPanel exists, even though the button itself is
    // searched from the root.
    if (buyKeysPanel != null)
    {
      GuiControl control = RootControl.Find("BuyKeyButton");
      if (control != null)
      {
        buyKeyButton = control.GetComponent<Button>();
        if (buyKeyButton != null)
          buyKeyButton.onClick.AddListener(OnBuyKeyButtonClick);
      }
    }
    GuiControl control1 = RootControl.Find("timerText");
    if (control1 != null)
    {
      timerCtrl = control1.GetComponent<TimerController>();
      timerCtrl.OnTimerEnd += () =>
      {
        formManager.HideTopMessageBox();
      };
    }
    ClientTransportManager.Instance.Transport.AddCallback("dailyBonusDataAnswer", new CommandHandler(OnDailyBonusDataAnswer));
  }

  public override void Enable()
  {
    // The first argument goes through Convert.ToInt32; a value of 0 or less leaves the timer
    // stopped.
    if (messageBox.args.Length > 0)
    {
      getKeySeconds = Convert.ToInt32(messageBox.args[0]);
      if (getKeySeconds > 0 && timerCtrl != null)
        timerCtrl.StartTimer(getKeySeconds);
    }
    base.Enable();
  }

  private void OnBuyKeyButtonClick()
  {
    formManager.PlaySound("buy");
    // 31 is passed as the item to buy.
    formManager.InAppManager.BuyPPoint(31);
    AnalyticsManager.instance.SendCallToAction(false, "DailyReward", "BuyKeys");
    formManager.HideTopMessageBox();
  }

  private void OnDailyBonusDataAnswer(Command cmd)
  {
    if (cmd == null || string.IsNullOrEmpty(cmd.Json))
      return;
    Hashtable body = cmd.Body as Hashtable;
    // A missing "getKeySeconds" key yields 0, which is passed straight to StartTimer.
    getKeySeconds = body.TryGet("getKeySeconds", 0);
    if (!(timerCtrl != null))
      return;
    timerCtrl.StartTimer(getKeySeconds);
  }
}
