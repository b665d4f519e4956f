/*
 * Shows an invitation to join the game's community on the lobby scene. InitFormControls styles the
 * join button and icon for the current network and hooks the banner loader. Enable starts loading
 * the banner when needed and keeps the button and title hidden until ImageLoaded reveals them.
 * Clicking join notifies the server, opens the community URL and closes the message box.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

internal class JoinCommunityFrame : GuiFrame
{
    private Button joinButton;

    private AppConfig config;

    private ScaleControlEffect scale;

    private MoveControlEffect loadingEffect;

    private UrlImageLoader imageLoader;

    private Image image;

    private GuiControl Loading;

    private TextMeshProUGUI titleText;

    private IPathBuilder pathBuilder;

    public JoinCommunityFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config, IPathBuilder pathBuilder)
        : base(formManager, localizationManager)
    {
        this.config = config;
        this.pathBuilder = pathBuilder;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "JoinCommunityFrame"; }
    }

    /// <summary>
    /// The button colour and icon sprite both come from GuiCustomer for the current network.
    /// </summary>
    protected override void InitFormControls()
    {
        var joinControl = this.RootControl.Find("JoinButton");
        if (joinControl != null)
        {
            joinButton = joinControl.GetComponent<Button>();
            joinButton.onClick.AddListener(JoinButtonClick);
            scale = joinControl.GetComponent<ScaleControlEffect>();
            var btn = joinButton.GetComponent<Image>();
            if (btn != null)
            {
                btn.color = GuiCustomer.Instance.GetColorCurrectNetworkBtn();
            }
        }

        var socialIconImage = this.RootControl.Find("fbImage");
        if (socialIconImage != null)
        {
            var image = socialIconImage.GetComponent<Image>();
            if (image != null)
            {
                image.sprite = formManager.GetItemSprite(GuiCustomer.Instance.GetNameCurrentNetworkSprite());
            }
        }

        var diskControl = this.RootControl.Find("backgroundImage");
        if (diskControl != null)
        {
            image = diskControl.GetComponent<Image>();
            imageLoader = diskControl.GetComponent<UrlImageLoader>();
            if (imageLoader != null)
            {
                imageLoader.OnLoadingComplete += ImageLoaded;
            }
        }

        var titleControl = this.RootControl.Find("TitleText");
        if (titleControl != null)
        {
            titleText = titleControl.GetComponent<TextMeshProUGUI>();
        }

        Loading = RootControl.Find("Loading");
        if (Loading != null)
        {
            loadingEffect = Loading.Find("LoadingIndicator")
                .GetComponent<MoveControlEffect>();
        }
    }

    /// <summary>
    /// The success flag is not consulted: the loading panel hides and the button and title appear
    /// in either case. The translated text is used as a format string with the social network name
    /// in {0}.
    /// </summary>
    private void ImageLoaded(bool success)
    {
        Loading.gameObject.SetActive(false);
        joinButton.gameObject.SetActive(true);
        titleText.gameObject.SetActive(true);
        titleText.text = string.Format(localizationManager.Translate("join_community_text"), localizationManager.GetSocialNetwork());
    }

    /// <summary>
    /// Sends joinCommunity, opens config.CommunityUrl, closes the message box and records that the
    /// player joined. The analytics call differs from the one in Enable only by its false flag.
    /// </summary>
    private void JoinButtonClick()
    {
        if (formManager != null)
        {
            formManager.PlaySound("tap");
            ClientTransportManager.SendCommand("joinCommunity");

            Application.OpenURL(config.CommunityUrl);

            formManager.HideMessageBox();
            formManager.IsPlayerJoinToCommunity = true;

            AnalyticsManager.instance.SendCallToAction(false, "JoinCommunity", "Join");
        }
    }

    /// <summary>
    /// Unsubscribes from the loader so it no longer calls ImageLoaded on this frame.
    /// </summary>
    public override void Dispose()
    {
        if (imageLoader != null)
        {
            imageLoader.OnLoadingComplete -= ImageLoaded;
        }

        joinButton = null;

        base.Dispose();
    }

    /// <summary>
    /// Relies on InitFormControls having found the loader, image, loading panel, scale effect and
    /// join button. A banner is requested when a load is still running or no sprite is set yet. The
    /// same test then decides whether the button and title stay hidden until ImageLoaded.
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        if ((imageLoader.InProgress) || (image.sprite == null))
        {
            Loading.gameObject.SetActive(true);
            loadingEffect.gameObject.SetActive(true);
            loadingEffect.Rotate(-240);
            imageLoader.Url = formManager.GetBannerImagePath("join_community");
        }

        // Clearing listeners before adding the lambda stops repeated Enable calls from stacking
        // handlers. The lambda restarts breathing each time a sequence finishes, which forms a
        // loop.
        scale.RemoveAllListeners();
        scale.OnScaleFinish += (s, a) => { scale.PlayBreathingAnimation(); };
        scale.PlayBreathingAnimation();

        if (imageLoader.InProgress || image.sprite == null)
        {
            joinButton.gameObject.SetActive(false);
            titleText.gameObject.SetActive(false);
        }
        else
        {
            joinButton.gameObject.SetActive(true);
            titleText.gameObject.SetActive(true);
        }

        AnalyticsManager.instance.SendCallToAction(true, "JoinCommunity", "Join");
    }
}
