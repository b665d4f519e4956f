/*
 * Lobby prompt inviting the player to log in to the social network. Pressing login only sets the
 * connect flag and closes the box. The real work then happens in HideReady: it resets advanced
 * tutorial states, shows an empty login form, restarts the game and starts the login. The login
 * callbacks restart the lobby and then either complete the login or show the cannot-connect form.
 * Closing without logging in opens the offer wall when no spins are left. Enable and Disable also
 * clear or replay tutorial states tied to gift and attack hints.
 */
using UnityEngine;
using UnityEngine.UI;

class FacebookConnectFrame : GuiFrame
{
    MessageBox messageBox;

    /// <summary>
    /// Set only by the login button and cleared on its first read in HideReady. It tells a
    /// login-driven close apart from a plain close.
    /// </summary>
    private bool connect;

    public FacebookConnectFrame(FormManager formManager, LocalizationManager localizationManager, MessageBox messageBox) : base(formManager, localizationManager)
    {
        this.messageBox = messageBox;
    }

    protected override void InitFormControls()
    {
        GuiControl _loginButton = RootControl.Find("LoginButton");
        if (_loginButton != null)
        {
            Button button = _loginButton.GetComponent<Button>();
            button.onClick.AddListener(OnLoginButtonClick);
            Image connectButtonImage = _loginButton.GetComponent<Image>();
            if (connectButtonImage != null)
            {
                connectButtonImage.color = GuiCustomer.Instance.GetColorCurrectNetworkBtn();
            }
        }

        GuiControl _changeSocialImage = RootControl.Find("SocialImage");
        if (_changeSocialImage != null)
        {
            Image _connectSocialButtonImage = _changeSocialImage.GetComponent<Image>();
            if (_connectSocialButtonImage != null)
            {
                _connectSocialButtonImage.sprite = formManager.GetItemSprite(GuiCustomer.Instance.GetNameCurrentNetworkSprite());
            }
        }
    }

    private void OnLoginButtonClick()
    {
        formManager.PlaySound("tap");
        connect = true;
        // Login is not started here. The box is closed first, and HideReady sees the connect flag
        // and runs the login sequence.
        messageBox.OnCloseClick();
        // The false first argument marks this as the click event; Enable sends the same names with
        // true when the prompt is shown.
        AnalyticsManager.instance.SendCallToAction
        (
            false,
            "FbConnect",
            "FbLogin"
        );
    }

    public override void HideReady()
    {
        if (this.connect)
        {
            // The flag is cleared before anything else, so a later hide of this frame takes the
            // plain path.
            this.connect = false;
            formManager.ResetAdvencedStates();
            formManager.ShowEmptyLoginForm();
            // The restart is called before the login request, so the login callbacks below run
            // after the restart has been started.
            StartGameManager.Instance.Restart();

            SocialNetworkManager.Instance.Login(OnLoginSuccess, OnLoginFailure);
        }
        else
        {
            // On a plain close with exactly zero spins, the player is sent to the offer wall
            // instead.
            if (formManager.Spins == 0)
            {
                formManager.OpenMessageBox(MessageBoxType.OfferWall);
            }
        }
        base.HideReady();
    }

    private void OnLoginSuccess(object sender, SocialEventArgs e)
    {
        // Both callbacks go through LobbyManager.Start and pass the follow-up as the action to
        // run. On success that action completes the login with the original sender and args.
        LobbyManager.Instance.Start(delegate 
        {
            LoginManager.Instance.onLoginCompleted(sender, e);
        });
    }

    private void OnLoginFailure(object sender, SocialEventArgs e)
    {
        // On failure the follow-up is the form manager's method that shows the login form together
        // with the cannot-connect message.
        LobbyManager.Instance.Start(FormManager.Instance.ShowLoginFormAndCantConnetc);
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "FacebookConnectFrame"; }
    }

    public override void Enable()
    {
        base.Enable();

        formManager.PlaySound("open_money_shop"); 

        string store = "FbLogin";

        AnalyticsManager.instance.SendCallToAction
        (
            true,
            "FbConnect",
            store
        );

        //---------------------------
        // Сброс состояний на случай,
        // если было отменено задание с кнопки подключения к фб
        //---------------------------
        // frame показывается в меню - всегда сбрасываем
        if (TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.AttackCantLineHand
            || TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.NoAttackBuildShowMes 

            || TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.GiftPepareEvent
            || TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.EggGiftPrepareEvent
            )
        {
            // Resets all advanced states, not just the one that matched.
            TutorialManager.Instance.ResetAdvencedStates();            
        }

    }

    public override void Dispose()
    {
        messageBox = null;
        base.Dispose();
    }

    public override void Disable()
    {
        // The gift event is cancelled on every close without condition. The attack hint is
        // replayed only when InfoAttackFace was the last state.
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.GiftEventCancel, false);

        //Если есть активное задание по анимации аттаки на кнопку шеров (автоматически)
        if (TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.InfoAttackFace)
        {
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.InfoAttackShow, false);
        }

        base.Disable();
    }
}
