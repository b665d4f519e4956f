/*
 * Asks the player whether they like the app and routes the answer. Enable hides both buttons until
 * the banner is available, clears two form-manager flags and reports the LikeGameForm tutorial
 * state. Yes marks the next message box as RateApp and closes this one. No, or any hide not caused
 * by Yes, marks the app as rated, sends rateapp and reports the RateforeGameFormNot state.
 */
using UnityEngine;
using UnityEngine.UI;

internal class LikeAppFrame : GuiFrame
{
    private Button yesButton;

    private Button noButton;

    private MoveControlEffect loadingEffect;

    private UrlImageLoader imageLoader;

    private Image image;

    private GuiControl Loading;

    private IPathBuilder pathBuilder;

    public LikeAppFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder)
        : base(formManager, localizationManager)
    {
        this.pathBuilder = pathBuilder;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "LikeAppFrame"; }
    }

    /// <summary>
    /// Both buttons and the banner loader are wired by name, and later methods assume they were
    /// found.
    /// </summary>
    protected override void InitFormControls()
    {
        GuiControl buttonControl = this.RootControl.Find("YesButton");
        if (buttonControl != null)
        {
            this.yesButton = buttonControl.GetComponent<Button>();
            this.yesButton.onClick.AddListener(OnYesButtonClick);
        }

        buttonControl = this.RootControl.Find("NoButton");
        if (buttonControl != null)
        {
            this.noButton = buttonControl.GetComponent<Button>();
            this.noButton.onClick.AddListener(OnNoButtonClick);
        }

        var diskControl = this.RootControl.Find("bannerImage");
        if (diskControl != null)
        {
            image = diskControl.GetComponent<Image>();
            imageLoader = diskControl.GetComponent<UrlImageLoader>();
            if (imageLoader != null)
            {
                imageLoader.OnLoadingComplete += ImageLoaded;
            }
        }

        Loading = RootControl.Find("Loading");
        if (Loading != null)
        {
            loadingEffect = Loading.Find("LoadingIndicator")
                .GetComponent<MoveControlEffect>();
        }
    }

    /// <summary>
    /// The success flag is ignored: the loading panel hides and both buttons appear in either case.
    /// </summary>
    private void ImageLoaded(bool success)
    {
        Loading.gameObject.SetActive(false);
        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Setting nextMessageBox to RateApp before HideMessageBox lets Disable see that Yes was chosen
    /// and skip the decline steps.
    /// </summary>
    private void OnYesButtonClick()
    {
        formManager.PlaySound("tap");
        nextMessageBox = MessageBoxType.RateApp;
        formManager.HideMessageBox();

        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.RateforeGameForm, true);
    }

    /// <summary>
    /// Declines by flagging IsRateApp and sending rateapp before the box closes.
    /// </summary>
    private void OnNoButtonClick()
    {
        formManager.PlaySound("tap");
        formManager.IsRateApp = true;
        ClientTransportManager.Instance.Transport.SendCommand("rateapp");
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.RateforeGameFormNot, true);
        formManager.HideMessageBox();
    }

    /// <summary>
    /// The buttons are hidden before base.Enable, and they appear here only when a sprite already
    /// exists and no load is running.
    /// </summary>
    public override void Enable()
    {
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);

        formManager.ShowLikeAppOnRoulette = false;
        formManager.MainEnemyDragonMBInited = false;

        base.Enable();

        if ((imageLoader.InProgress) || (image.sprite == null))
        {
            Loading.gameObject.SetActive(true);
            loadingEffect.gameObject.SetActive(true);
            loadingEffect.Rotate(-240);
            imageLoader.Url = formManager.GetBannerImagePath("like_app");
        }
        else
        {
            yesButton.gameObject.SetActive(true);
            noButton.gameObject.SetActive(true);
        }

        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.LikeGameForm, true);
    }

    /// <summary>
    /// Runs on every hide unless the Yes button led on to the rate-app box. It plays the tap
    /// sound, sets IsRateApp, sends "rateapp" and fires the RateforeGameFormNot tutorial state.
    /// </summary>
    public override void Disable()
    {
        // Read before base.Disable, so the decision uses the value Yes set, whatever base.Disable
        // may do to the field.
        bool goingToRateApp = nextMessageBox == MessageBoxType.RateApp;
        base.Disable();

        if (goingToRateApp)
        {
            return;
        }

        formManager.PlaySound("tap");
        formManager.IsRateApp = true;
        ClientTransportManager.Instance.Transport.SendCommand("rateapp");
        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.RateforeGameFormNot, true);
    }

    /// <summary>
    /// Removes every click listener, including those added in InitFormControls, before dropping the
    /// buttons.
    /// </summary>
    public override void Dispose()
    {
        if (yesButton != null)
        {
            this.yesButton.onClick.RemoveAllListeners();
            this.yesButton = null;
        }

        if (noButton != null)
        {
            noButton.onClick.RemoveAllListeners();
            noButton = null;
        }

        base.Dispose();
    }
}
