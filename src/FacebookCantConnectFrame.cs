/*
 * Lobby dialog shown when a social network login could not connect. It offers a retry or a guest
 * continue. The connect button colour and the network image are taken from GuiCustomer for
 * whichever network is current. A retry starts the social login with two callbacks: on success the
 * result is passed to LoginManager and the dialog closes, and on failure the CantConnectToFb box
 * is opened.
 */
using UnityEngine;
using UnityEngine.UI;

class FacebookCantConnectFrame : GuiFrame
{
    private Button connectButton;
    private Button guestLoginButton;

    public FacebookCantConnectFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "FacebookCantConnectFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl _connectButton = RootControl.Find("ConnectButton");
        if (_connectButton != null)
        {
            connectButton = _connectButton.GetComponent<Button>();
            connectButton.onClick.AddListener(ConnectButtonClick);
            Image connectButtonImage = _connectButton.GetComponent<Image>();
            if (connectButtonImage != null)
            {
                // The tint is applied only when the button has an Image, so a prefab without one
                // keeps its default look.
                connectButtonImage.color = GuiCustomer.Instance.GetColorCurrectNetworkBtn();
            }
        }

        GuiControl _connectSocialImage = RootControl.Find("facebookImage");
        if (_connectSocialImage != null)
        {
            Image _connectSocialButtonImage = _connectSocialImage.GetComponent<Image>();
            if (_connectSocialButtonImage != null)
            {
                // The sprite name comes from the current network and is resolved through the form
                // manager's item sprites.
                _connectSocialButtonImage.sprite = formManager.GetItemSprite(GuiCustomer.Instance.GetNameCurrentNetworkSprite());
            }
        }

        GuiControl _guestLoginPlayButton = RootControl.Find("GuestLoginPlayButton");
        if (_guestLoginPlayButton != null)
        {
            guestLoginButton = _guestLoginPlayButton.GetComponent<Button>();
            guestLoginButton.onClick.AddListener(GuestLoginButtonClick);
        }
    }

    private void ConnectButtonClick()
    {
        formManager.PlaySound("tap");
        SocialNetworkManager.Instance.Login(OnLoginSuccess, OnLoginFailure);
    }

    private void GuestLoginButtonClick()
    {
        formManager.PlaySound("tap");
        // The guest path only closes the dialog; no login is attempted.
        formManager.HideMessageBox();
    }

    private void OnLoginSuccess(object sender, SocialEventArgs e)
    {
        // Login completion is handed to LoginManager before the box is hidden, using the sender
        // and args from the social callback.
        LoginManager.Instance.onLoginCompleted(sender, e);

        formManager.HideMessageBox();
    }

    private void OnLoginFailure(object sender, SocialEventArgs e)
    {
        // Failure opens the CantConnectToFb box, so the player can retry again from there.
        formManager.OpenMessageBox(MessageBoxType.CantConnectToFb);
    }
}
