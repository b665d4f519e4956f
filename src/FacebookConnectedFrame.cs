/*
 * Confirms a finished social login. On open it plays a sound and sends the fblogin command, and
 * its play button closes the message box.
 */
using UnityEngine;
using UnityEngine.UI;

class FacebookConnectedFrame : GuiFrame
{
    public FacebookConnectedFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
    {
    }

    protected override void InitFormControls()
    {
        GuiControl _playButton = RootControl.Find("PlayButton");
        if (_playButton != null)
        {
            Button playButton = _playButton.GetComponent<Button>();
            playButton.onClick.AddListener(PlayButtonClick);
        }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "FacebookConnectedFrame"; }
    }

    private void PlayButtonClick()
    {
        // The hide is skipped without a form manager, so the click does nothing in that case.
        if (formManager != null)
            formManager.HideMessageBox();
    }

    public override void Enable()
    {
        base.Enable();

        formManager.PlaySound("open_money_shop");

        // This is sent on every Enable, so each showing of the frame issues the command again.
        ClientTransportManager.SendCommand("fblogin");
    }
}
