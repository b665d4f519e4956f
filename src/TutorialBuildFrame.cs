/*
 * Lobby tutorial banner frame. The constructor resolves the banner URL. InitFormControls finds the
 * image loader, loading indicator, buy button and texts, and starts a looping pulse on the button.
 * Enable starts loading and the spinner when no sprite is present yet. SaleImageLoaded hides the
 * spinner and shows the button and info text. Disable moves the tutorial from BuildBanner to
 * ShowHandToBuy, and Dispose unsubscribes from the loader.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/**
 * Класс фрейма туториала
 */
internal class TutorialBuildFrame : GuiFrame
{
    #region Controls
    private ScaleControlEffect scale;

    private UrlImageLoader imageLoader;

    private Image imgSale;

    private Image dragonImage;

    private MoveControlEffect loadingEffect;

    private ScaleControlEffect scaleEffect;
    
    private Button btnBuyNow;
    #endregion

    #region Fields
    
    /// <summary>
    /// Resolved in the constructor. Enable falls back to SaleManager.SaleImageUrl if this is empty.
    /// </summary>
    private string tutorialImageURL;

    private int timer;

    private TextMeshProUGUI btnText;
    
    private TextMeshProUGUI infoText;
    #endregion

    public TutorialBuildFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder) 
        : base(formManager, localizationManager)
    {
        tutorialImageURL = formManager.GetBannerImagePath("tutorial_build");
    }
    
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    
    public override string PrefabName { get { return "BuildTutorialFrame"; } }

    protected override void InitFormControls()
    {
        GuiControl imageControl;
        // Without the sale image control, nothing else in the frame is wired up.
        if ((imageControl = RootControl.Find("imgSale")) == null)
        {
            return;   
        }

        imageLoader = imageControl.GetComponent<UrlImageLoader>();
        imgSale = imageControl.GetComponent<Image>();

        imageLoader.OnLoadingComplete += SaleImageLoaded;
        
        var loadingIndicator = RootControl.Find("LoadingIndicator");
        loadingEffect = loadingIndicator.GetComponent<MoveControlEffect>();

        btnBuyNow = RootControl.Find("btnBuyNow").GetComponent<Button>();
        btnText =  RootControl.Find("tryButtonText").GetComponent<TextMeshProUGUI>();
        
        scaleEffect = btnBuyNow.gameObject.GetComponent<ScaleControlEffect>();
        // Each finished pulse starts the next one; the direct call below starts the first.
        scaleEffect.OnScaleFinish += OnScaleFinish;
        OnScaleFinish(null, null);
        
        btnBuyNow.onClick.AddListener(OnBuyNowClick);
        
        // Hidden until the image loader reports completion.
        btnBuyNow.gameObject.SetActive(false);

        GuiControl dragonImageControl = RootControl.Find("dragonImage");
        if (dragonImageControl != null)

        {
            dragonImage = dragonImageControl.GetComponent<Image>();
        }
        
        GuiControl infoTextControl = RootControl.Find("infoText");
        if (infoTextControl != null)
        {
            infoText = infoTextControl.GetComponent<TextMeshProUGUI>();
            var infoMessage = localizationManager.Translate("build_all_objects_get_spins");

            // The number 15 fills the {0} placeholder of the translated message.
            infoText.text = string.Format(infoMessage, 15);
        }
    }

    private void OnScaleFinish(object sender, System.EventArgs e)
    {
        // Keyframes are paired with the durations below: rest at 1 for 2 s, then two quick 1.1×
        // pulses of 0.15 s per step, about 2.6 s per cycle.
        var scale = new List<Vector3>
        {
              Vector3.one,
              new Vector3(1.1f, 1.1f, 1),
              Vector3.one,
              new Vector3(1.1f, 1.1f, 1),
              Vector3.one
        };

        var duration = new List<float>
        {
            2,
            0.15f,
            0.15f,
            0.15f,
            0.15f
        };

        if (!formManager.BreathEnable)
        {
            // With breathing off, every keyframe is 1, so the timing loop keeps running but
            // nothing changes size.
            for (var i = 0; i < scale.Count; i++)
            {
                scale[i] = Vector3.one;
            }
        }
        scaleEffect.Scale(scale, duration);
    }
    
    public void OnBuyNowClick()
    {
        formManager.PlaySound("tap");
        formManager.HideMessageBox();
    }

    private void SaleImageLoaded(bool success)
    {
        // Runs on either outcome, since the success flag is not checked here.
        loadingEffect.gameObject.SetActive(false);
        
        if (dragonImage != null)
        {
            dragonImage.gameObject.SetActive(false);
        }
        btnBuyNow.gameObject.SetActive(true);
        infoText.gameObject.SetActive(true);
    }
    
    public override void Enable()
    {
        base.Enable();

        // A sprite that is already loaded is kept across re-enables without reloading it.
        if (imageLoader.InProgress || imgSale.sprite == null)
        {
            loadingEffect.gameObject.SetActive(true);
            loadingEffect.Rotate(-240);

            if (string.IsNullOrEmpty(tutorialImageURL))
            {
                tutorialImageURL = SaleManager.SaleImageUrl;
            }

            imageLoader.Url = tutorialImageURL;
        }
    }

    public override void Disable()
    {
        // Closing the banner during the BuildBanner step moves the tutorial on to ShowHandToBuy.
        if (TutorialManager.Instance.GetCurrentState() == TutorialState.BuildBanner)
        {
            TutorialManager.Instance.SetStateTutorial(TutorialState.ShowHandToBuy);
        }
        
        base.Disable();
    }

    public override void Dispose()
    {
        // Unsubscribes before base disposal so the loader no longer calls into this frame.
        imageLoader.OnLoadingComplete -= SaleImageLoaded;
        base.Dispose();
    }
}
