/*
 * Card for a player in a news event, with a button to retaliate. Setting Data fills an avatar
 * (created on first use), a name and a news message. A button press plays a sound and raises
 * OnRevengeButtonClick. It then sends a target-info request chosen by frameMode and disables the
 * event system. SetRandomTarget and SetFriendTarget relabel and recolor that button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

class RevengeFrame : GuiFrame
{
    private const uint CONTENT_COLOR_BROWN = 0xAA8F6C;
    private const uint BUTTON_COLOR_RED = 0xFF0818;
    private const uint BUTTON_COLOR_YELLOW = 0xFFC508;

    private Button RevengeButton;
    private TextMeshProUGUI RevengeButtonText;
    private TextMeshProUGUI NameText;
    private TextMeshProUGUI RevengeText;
    private GuiControl AvatarRoot;
    private AvatarFrame AvatarFrame;
    GuiControl contentPanel;

    public event EventHandler OnRevengeButtonClick;

    /// <summary>
    /// Read at click time, so changing this field after construction changes which request the
    /// button sends.
    /// </summary>
    public RevengeFrameMode frameMode = RevengeFrameMode.None;
    
    private AvatarFrameData data;

    public RevengeFrame(FormManager formManager, LocalizationManager localizationManager, RevengeFrameMode frameMode) : base(formManager, localizationManager)
    {
        this.frameMode = frameMode;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "RevengeFrame"; }
    }

    public Transform RootTransform
    {
        get
        {
            if (Root != null)
            {
                return Root.transform;
            }
            return null;
        }
    }

    public void SetRandomTarget(bool value)
    {
        if (RevengeButtonText != null)
        {
            var locKey = (value) ? "random" : "revenge";
            RevengeButtonText.text = localizationManager.Translate(locKey);
        }
        // Only the label is null-checked. The button itself must have been found by
        // InitFormControls.
        if (RevengeButton.image != null)
        {
            // true gives the "random" label with the yellow color; false gives the "revenge" label
            // with the red color.
            RevengeButton.image.color = (value) ? Utils.HexToColor(BUTTON_COLOR_YELLOW) : Utils.HexToColor(BUTTON_COLOR_RED);
        }
    }

    public void SetFriendTarget()
    {
        if (RevengeButtonText != null)
        {
            RevengeButtonText.text = localizationManager.Translate("sector_0");
        }
        if (RevengeButton.image != null)
        {
            RevengeButton.image.color = Utils.HexToColor(BUTTON_COLOR_RED);
        }
    }

    public AvatarFrameData Data
    {
        get { return data; }
        set
        {
            data = value;
            if (data != null)
            {
                // The avatar frame is created on the first non-null Data. AvatarRoot must already
                // be found by then.
                if (AvatarFrame == null)
                {
                    AvatarFrame = new AvatarFrame(formManager, localizationManager);
                    AvatarFrame.SetItemFrame(AvatarRoot.Transform);
                    AvatarFrame.ShowNameEnabled = false;
                }

                AvatarFrame.Data = data;
                AvatarFrame.Enable();
                if (NameText != null)
                {
                    NameText.text = data.Name;
                }
                if (RevengeText != null)
                {
                    // The news message is built by the form manager from the event type, count and
                    // island id in the data.
                    RevengeText.text = formManager.GetNewsMessage(data.Event, data.Count, data.IslandId);
                }
            }
        }
    }
    protected override void InitFormControls()
    {
        var child = RootControl.Find("RevengeButton");
        if (child != null)
        {
            RevengeButton = child.GetComponent<Button>();
            if (RevengeButton != null)
            {
                // Order on press: sound, then external listeners, then the server request, then UI
                // input is disabled. Listeners run before input is turned off.
                RevengeButton.onClick.AddListener(() =>
                {
                    formManager.PlaySound("tap");
                    if (OnRevengeButtonClick != null)
                    {
                        OnRevengeButtonClick(this, EventArgs.Empty);
                    }
                    // Only Attack and PVP send a request. Any other mode, including None, sends
                    // nothing but still disables input.
                    switch (frameMode)
                    {
                        case RevengeFrameMode.Attack:
                            // Uses the login from the Data set most recently, so Data must be set
                            // before the button can be pressed.
                            ClientTransportManager.SendCommand("revengetargetinfo", data.Login);
                            break;
                        case RevengeFrameMode.PVP:
                            ClientTransportManager.SendCommand("pvprevengetargetinfo", data.Login);
                            break;
                    }
                    
                    // Turns off the whole event system, not just this frame. Further UI input
                    // stays blocked until code elsewhere enables it again.
                    FormManager.GetEventSystem().enabled = false;
                });
            }

            // This child is the button's label text, not a button.
            var button = child.Find("Text");
            if (button != null)
            {
                RevengeButtonText = button.GetComponent<TextMeshProUGUI>();
            }
        }
        var txtChild = RootControl.Find("NameText");
        if (txtChild != null)
        {
            NameText = txtChild.GetComponent<TextMeshProUGUI>();
        }
        txtChild = RootControl.Find("RevengeText");
        if (txtChild != null)
        {
            RevengeText = txtChild.GetComponent<TextMeshProUGUI>();
        }

        AvatarRoot = RootControl.Find("AvatarRoot");

        contentPanel = RootControl.Find("Content");
    }

    public void ActivateContent(bool isActive)
    {
        if (contentPanel == null)
        {
            return;
        }
        if (isActive)
        {
            if (!contentPanel.gameObject.activeSelf)
            {
                contentPanel.gameObject.SetActive(true);
            }
        }
        else
        {
            if (contentPanel.gameObject.activeSelf)
            {
                contentPanel.gameObject.SetActive(false);
            }
        }
    }

    public override void Dispose()
    {
        // Assumes the button was found. Removing all listeners also drops the press handler added
        // in InitFormControls.
        RevengeButton.onClick.RemoveAllListeners();
        base.Dispose();
    }
}
