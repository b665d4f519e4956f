/*
 * Shows a dragon that can be unlocked with keys, along with the player's key count and a panel to
 * buy a key or claim a free one. Enable reads the dragon id from the shared message box arguments,
 * shows the dragon and asks the server for daily bonus data. The answer sets the key count, starts
 * the countdown to the next free key and picks which key panel is visible. The open button sends
 * an unlock request when keys remain, and a successful unlock answer closes the message box. The
 * key count and timer are fields shared between the server callbacks and the click handlers.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine.UI;

internal class DragonArenaUnlockFrame : GuiFrame
{
    private Button buyKeyButton;
    private Button freeKeyButton;
    private Button openButton;
    private TextMeshProUGUI keysCountText;
    private TextMeshProUGUI buyButtonText;
    private TimerController timerCtrl;
    /// <summary>
    /// Dragon id taken from the message box arguments in Enable; it stays -1 until Enable sees at
    /// least one argument.
    /// </summary>
    private int Id = -1;
    /// <summary>
    /// Starts at -1, so until the first daily bonus answer arrives the open button treats the
    /// player as having no keys.
    /// </summary>
    private int currentKeyCount = -1;
    private int getKeySeconds = -1;
    private GuiControl keyCountPanel;
    private GuiControl buyKeysPanel;
    private GuiControl freeKeysPanel;
    private GuiControl DragonRoot;
    private DragonItemCentralFrame DragonFrame;
    private MessageBox messageBox;
    private AppConfig config;

    public override GuiSceneType Scene => GuiSceneType.Lobby;

    public override string PrefabName => "DragonArenaUnlockFrame";

    public DragonArenaUnlockFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config, MessageBox messageBox)
        : base(formManager, localizationManager)
    {
        this.messageBox = messageBox;
        this.config = config;
    }

    protected override void InitFormControls()
    {
        this.buyKeysPanel = RootControl.Find("buyKeysPanel");
        if (this.buyKeysPanel != null)
        {
            // The buy button is searched from the root, not inside buyKeysPanel, but it is wired
            // only when that panel exists.
            GuiControl guiControl = RootControl.Find("BuyKeyButton");
            if (guiControl != null)
            {
                buyButtonText = guiControl.FindComponent<TextMeshProUGUI>("buyButtonText");
                this.buyKeyButton = guiControl.GetComponent<Button>();
                if (this.buyKeyButton != null)
                    this.buyKeyButton.onClick.AddListener(OnBuyKeyButtonClick);
            }
            this.buyKeysPanel.gameObject.SetActive(false);
        }

        GuiControl guiControl2 = RootControl.Find("timerText");
        if (guiControl2 != null)
        {
            timerCtrl = guiControl2.GetComponent<TimerController>();
            // When the free key countdown finishes, the buy panel gives way to the free key panel
            // without waiting for a new server answer.
            timerCtrl.OnTimerEnd += delegate
            {
                buyKeysPanel.gameObject.SetActive(false);
                freeKeysPanel.gameObject.SetActive(true);
            };
        }
        keyCountPanel = RootControl.Find("KeyCountPanel");
        if (keyCountPanel != null)
        {
            GuiControl guiControl3 = keyCountPanel.Find("keyCountText");
            if (guiControl3 != null)
            {
                keysCountText = guiControl3.GetComponent<TextMeshProUGUI>();
            }
        }
        freeKeysPanel = RootControl.Find("freeKeysPanel");
        if (freeKeysPanel != null)
        {
            GuiControl guiControl4 = freeKeysPanel.Find("GetFreeKeyButton");
            if (guiControl4 != null)
            {
                freeKeyButton = guiControl4.GetComponent<Button>();
                if (freeKeyButton != null)
                {
                    freeKeyButton.onClick.AddListener(OnFreeKeyButtonClick);
                }
            }
            freeKeysPanel.gameObject.SetActive(false);
        }
        GuiControl guiControl5 = RootControl.Find("OpenKeyButton");
        if (guiControl5 != null)
        {
            openButton = guiControl5.GetComponent<Button>();
            if (openButton != null)
            {
                openButton.onClick.AddListener(OnOpenButtonClick);
            }
        }
        DragonRoot = RootControl.Find("DragonRoot");
        // Server messages are routed by name; the unlockdragon answer shares its name with the
        // command the open button sends.
        ClientTransportManager.Instance.Transport.AddCallback("dailyBonusDataAnswer", OnDailyBonusDataAnswer);
        ClientTransportManager.Instance.Transport.AddCallback("unlockdragon", OnUnlockDragon);
    }

    private void OnBuyKeyButtonClick()
    {
        formManager.PlaySound("buy");
        // Both key panels stay hidden after a purchase starts, until a daily bonus answer or the
        // timer end handler turns one back on.
        buyKeysPanel.gameObject.SetActive(false);
        freeKeysPanel.gameObject.SetActive(false);
        formManager.InAppManager.BuyPPoint(31);
        AnalyticsManager.instance.SendCallToAction(false, "DailyReward", "BuyKeys");
    }

    private void OnFreeKeyButtonClick()
    {
        formManager.PlaySound("get_key");
        ClientTransportManager.SendCommand("getDailyBonusKey");
    }

    private void OnOpenButtonClick()
    {
        formManager.PlaySound("buy");
        // Example: with keyCount 2 from the last answer the unlock is sent. With 0, or the initial
        // -1, the out-of-keys box opens instead and gets the seconds left on the free key timer.
        if (currentKeyCount > 0)
        {
            ClientTransportManager.SendCommand("unlockdragon", Id);
        }
        else
        {
            formManager.OpenMessageBox(MessageBoxType.OutOfKeys, timerCtrl.LeftTime);
        }
    }

    private void OnDailyBonusDataAnswer(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable hashtable = cmd.Body as Hashtable;
            // Missing fields fall back to the defaults passed here: 0 keys, 0 seconds and no
            // buying.
            currentKeyCount = hashtable.TryGet("keyCount", 0);
            getKeySeconds = hashtable.TryGet("getKeySeconds", 0);
            bool canBuyKey = hashtable.TryGet<bool>("canBuyKey", false);
            // On these two social networks the button shows the store's formatted price; elsewhere
            // it shows a translated label.
            if (config.NetworkType == SocialNetworks.Mixi || config.NetworkType == SocialNetworks.Mobage)
            {
                this.buyButtonText.text = formManager.InAppManager.GetDailyBonusKeysBaseId.FormattedPrice;
            }
            else
            {
                this.buyButtonText.text = localizationManager.Translate("buy_key");
            }
            keysCountText.text = "x" + currentKeyCount;
            if (timerCtrl != null)
            {
                // Started on every answer, even with 0 seconds, so the timer always follows the
                // latest server value.
                timerCtrl.StartTimer(getKeySeconds);
            }
            // Panel choice: 0 seconds means a free key can be claimed now; otherwise the buy panel
            // shows only if buying is allowed. For example, getKeySeconds 3600 with canBuyKey true
            // shows the buy panel until the timer ends and the end handler swaps in the free
            // panel. With canBuyKey false, both panels stay hidden.
            if (getKeySeconds == 0)
            {
                buyKeysPanel.gameObject.SetActive(false);
                freeKeysPanel.gameObject.SetActive(true);
            }
            else if (canBuyKey)
            {
                buyKeysPanel.gameObject.SetActive(true);
                freeKeysPanel.gameObject.SetActive(false);
            }
            else
            {
                buyKeysPanel.gameObject.SetActive(false);
                freeKeysPanel.gameObject.SetActive(false);
            }
        }
    }

    private void OnUnlockDragon(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable hashtable = cmd.Body as Hashtable;
            // Only a successful unlock closes the message box; a failed or empty answer leaves the
            // frame as it is.
            if (hashtable.TryGet<bool>("success", false))
            {
                formManager.HideMessageBox();
            }
        }
    }

    public override void Enable()
    {
        // Without arguments the dragon view is not refreshed and no request is sent, but the base
        // frame is still enabled.
        if (messageBox.args.Length > 0)
        {
            Id = Convert.ToInt32(messageBox.args[0]);
            // The central dragon frame is built once and reused across openings; only its data
            // changes.
            if (DragonFrame == null)
            {
                DragonFrame = new DragonItemCentralFrame(formManager, localizationManager);
                DragonFrame.SetItemFrame(DragonRoot.Transform);
            }
            // -1 equals DragonsFrameItemData.CENTRAL_POSITION. Creating new data resets the icon
            // state, so it is set to DragonIcon right after.
            DragonFrame.Data = new DragonsFrameItemData(DragonsManager.Instance.DragonsDictionary[Id], -1);
            DragonFrame.SetIconState(DragonItemIconState.DragonIcon);
            DragonFrame.RefreshLockState();
            DragonFrame.Enable();
            // The key count and panels are only updated later, by the dailyBonusDataAnswer
            // callback registered in InitFormControls.
            ClientTransportManager.SendCommand("dailyBonusDataRequest");
        }
        base.Enable();
    }
}
