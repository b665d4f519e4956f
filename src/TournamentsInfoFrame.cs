/*
 * Shows a tournament invitation banner in the lobby. The banner image loads from a URL while a
 * loading indicator runs, and when the loader reports completion the info text and the join button
 * appear. Enable restarts the button's breathing scale animation as a loop. Clicking the button
 * sets the form manager's engaged flag and sends the "engageTournament" command through
 * ClientTransportManager. It then hides the message box and the tournaments form. Enable relies on
 * InitFormControls having found the loader, the loading indicator and the button's scale effect.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class TournamentsInfoFrame : GuiFrame
{
    private ScaleControlEffect scale;

    private MoveControlEffect loadingEffect;
    private UrlImageLoader imageLoader;

    private Image image;
    private GuiControl Loading;
    private Button button;
    private TextMeshProUGUI infoText;

    /// <summary>
    /// Set once the banner loader reports completion, so later Enable calls do not restart the
    /// loading indicator.
    /// </summary>
    private bool isLoaded;

    private IPathBuilder pathBuilder;

    public TournamentsInfoFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder)
        : base(formManager, localizationManager)
    {
        this.pathBuilder = pathBuilder;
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
            return "TournamentsInfoFrame";
        }
    }

    protected override void InitFormControls()
    {
        GuiControl btn = RootControl.Find("tournamentButton");
        if (btn != null)
        {
            button = btn.GetComponent<Button>();
            button.onClick.AddListener(TournamentButtonClick);
            // The button and the info text stay hidden until ImageLoaded runs.
            button.gameObject.SetActive(false);
            scale = btn.GetComponent<ScaleControlEffect>();
        }

        GuiControl img = RootControl.Find("imgBackground");
        if (img != null)
        {
            image = img.GetComponent<Image>();
            imageLoader = img.GetComponent<UrlImageLoader>();
            if (imageLoader != null)
            {
                imageLoader.OnLoadingComplete += ImageLoaded;
            }
        }

        GuiControl txt = RootControl.Find("InfoText");
        if (txt != null)
        {
            infoText = txt.GetComponent<TextMeshProUGUI>();
            infoText.enabled = false;
        }

        Loading = RootControl.Find("Loading");
        if (Loading != null)
        {
            loadingEffect = Loading.Find("LoadingIndicator").GetComponent<MoveControlEffect>();
        }
    }

    void TournamentButtonClick()
    {
        formManager.IsEngagedInTournament = true;
        ClientTransportManager.SendCommand("engageTournament");
        formManager.HideMessageBox();
        formManager.HideSceneForms(FormType.TournamentsForm);
    }

    /// <summary>
    /// The success flag is not checked, so a failed load still hides the indicator, shows the
    /// button and text, and marks the banner as loaded.
    /// </summary>
    void ImageLoaded(bool success)
    {
        Loading.gameObject.SetActive(false);
        button.gameObject.SetActive(true);
        infoText.enabled = true;
        isLoaded = true;
    }

    public override void Enable()
    {
        base.Enable();

        // The indicator is started only while the banner has not loaded yet.
        if (!isLoaded)
            loadingEffect.Rotate(-240f);

        imageLoader.Url = formManager.GetBannerImagePath("tournaments_banner");

        // Listeners are cleared before the lambda is added, so repeated Enable calls leave one
        // restart handler. Each finished scale then starts the breathing animation again, which
        // makes it loop.
        scale.RemoveAllListeners();
        scale.OnScaleFinish += (s, a) => scale.PlayBreathingAnimation();
        scale.PlayBreathingAnimation();
    }
}
