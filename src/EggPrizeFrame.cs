/*
 * Shows a lobby message box with a downloaded egg-present banner and a pulsing button.
 * InitFormControls finds the button, the background image with its URL loader, and the loading
 * indicator. Each Enable starts a banner download if one is still running or no sprite is shown
 * yet, then restarts the breathing animation. When the loader reports completion, ImageLoaded
 * hides the spinner and reveals the button. A button press chooses the next message box based on
 * login state, closes this one and fires the egg-gift tutorial event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class EggPrizeFrame : GuiFrame
{
    private ScaleControlEffect scale;

    private MoveControlEffect loadingEffect;
    private UrlImageLoader imageLoader;
    private Image image;
    private GuiControl Loading;
    private Button button;

    IPathBuilder pathBuilder;

    public EggPrizeFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder) : base(formManager, localizationManager)
    {
        this.pathBuilder = pathBuilder;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "EggPrizeFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl playButton = RootControl.Find("Button");
        if (playButton != null)
        {
            button = playButton.GetComponent<Button>();
            // При нажатии на кнопку - переходим к PresentListFrame.
            button.onClick.AddListener(() =>
            {
                // Logged-in players go on to the present list with the Egg type as its argument,
                // and everyone else is sent to the connect prompt. The choice is written into the
                // inherited nextMessageBox fields before this box is hidden.
                if (SocialNetworkManager.Instance.IsLoginned)
                {
                    nextMessageBox = MessageBoxType.PresentList;
                    nextMessageBoxArgs = new object[] { PresentType.Egg };
                }
                else
                {
                    nextMessageBox = MessageBoxType.FacebookConnect;
                }
                formManager.HideMessageBox();
                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.EggGiftPrepareEvent, true);
            });
            
            scale = playButton.GetComponent<ScaleControlEffect>();
        }

        GuiControl imageControl = RootControl.Find("backgroundImage");
        if (imageControl != null)
        {
            image = imageControl.GetComponent<Image>();
            imageLoader = imageControl.GetComponent<UrlImageLoader>();
            if (imageLoader != null)
            {
                imageLoader.OnLoadingComplete += ImageLoaded;
            }
        }

        Loading = RootControl.Find("Loading");
        if (Loading != null)
        {
            loadingEffect = Loading.Find("LoadingIndicator").GetComponent<MoveControlEffect>();
        }
    }

    private void ImageLoaded(bool success)
    {
        // This runs for every load result, successful or not. It relies on Loading and button
        // having been found in InitFormControls.
        Loading.gameObject.SetActive(false); 
        button.gameObject.SetActive(true); 
    }

    /// <summary>
    /// При открытии EggPrizeFrame делаем:
    /// 1. Проиграть анимацию "дыхание". 
    /// 2. Загрузить изображение с баннерами.
    /// </summary>
    public override void Enable()
    {
        base.Enable();
        // A loaded banner is kept and no download starts. Otherwise the spinner panel and its
        // indicator are switched on before the URL is set.
        if (imageLoader.InProgress || image.sprite == null)
        {
            Loading.gameObject.SetActive(true); 
            loadingEffect.gameObject.SetActive(true);
            loadingEffect.Rotate(-240);
            imageLoader.Url = formManager.GetBannerImagePath("egg_present");
        }

        // Enable runs on every opening and subscribes a new handler below, so listeners are
        // cleared first to keep handlers from piling up.
        scale.RemoveAllListeners();
        // Each finished scale run starts the breathing animation again, which keeps the pulse
        // looping while the frame is open.
        scale.OnScaleFinish += (object s, EventArgs a) =>
        {
            scale.PlayBreathingAnimation();
        };
        scale.PlayBreathingAnimation();
    }
}
