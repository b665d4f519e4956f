/*
 * A yes/no dialog for the lobby scene: Enable reads a title, body and two callbacks from the
 * shared MessageBox args, and either button asks the form manager to hide the box. HideReady then
 * runs the yes or no callback, chosen by the answer flag. Dispose detaches the button listeners
 * and clears text and callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

class DialogFrame : GuiFrame
{
    UnityEngine.UI.Button YesButton;
    UnityEngine.UI.Button NoButton;
    TextMeshProUGUI TitleText;
    TextMeshProUGUI BodyText;
    Action YesButtonClick;
    Action NoButtonClick;

    /// <summary>
    /// True only after Yes is clicked; any other hide, No included, leaves it false and so runs the
    /// no callback.
    /// </summary>
    bool answer;
    MessageBox messageBox;

    public DialogFrame(FormManager formManager,
        LocalizationManager localizationManager, MessageBox messageBox)
    : base(formManager, localizationManager)
    {
        this.messageBox = messageBox;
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
            return "DialogFrame";
        }
    }

    protected override void InitFormControls()
    {
        YesButton = RootControl.FindComponent<Button>("YesButton");
        NoButton = RootControl.FindComponent<Button>("NoButton");

        TitleText = RootControl.FindComponent<TextMeshProUGUI>("TitleText");
        BodyText = RootControl.FindComponent<TextMeshProUGUI>("BodyText");

        if (YesButton != null)
        {
            YesButton.onClick.AddListener(
                () =>
                {
                    // Set before hiding so that HideReady, reached through the hide, picks the yes
                    // callback.
                    answer = true;
                    formManager.HideMessageBox();
                });
        }

        if (NoButton != null)
        {
            NoButton.onClick.AddListener(
                () =>
                {
                    formManager.HideMessageBox();
                });
        }
    }

    void Reset()
    {
        if (TitleText != null)
        {
            TitleText.text = string.Empty;
        }

        if (BodyText != null)
        {
            BodyText.text = string.Empty;
        }

        YesButtonClick = null;
        NoButtonClick = null;
    }

    public override void Enable()
    {
        // Args are read only when exactly four are given (title, body, yes action, no action);
        // otherwise text and callbacks from the previous show remain. Because of the `as` casts,
        // an arg that is not an Action becomes null and that callback is skipped.
        if (messageBox.args.Length == 4)
        {
            if (TitleText != null)
            {
                TitleText.text = messageBox.args[0].ToString();
            }
            if (BodyText != null)
            {
                BodyText.text = messageBox.args[1].ToString();
            }
            YesButtonClick = messageBox.args[2] as System.Action;
            NoButtonClick = messageBox.args[3] as System.Action;
        }

        // Cleared on every show so that a Yes from an earlier dialog does not carry over.
        answer = false;
        base.Enable();
    }

    public override void HideReady()
    {
        base.HideReady();

        if (answer)
        {
            if (YesButtonClick != null)
            {
                YesButtonClick();
            }
        }
        else
        {
            if (NoButtonClick != null)
            {
                NoButtonClick();
            }
        }
    }

    public override void Dispose()
    {
        if (YesButton != null)
        {
            YesButton.onClick.RemoveAllListeners();
        }
        if (NoButton != null)
        {
            NoButton.onClick.RemoveAllListeners();
        }

        // Drops the stored callbacks so a disposed dialog holds no actions.
        Reset();

        base.Dispose();
    }
}
