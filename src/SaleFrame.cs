/*
 * Base sale popup that loads a sale banner from a URL, shows a spinner until the load finishes and
 * then reveals a pulsing Buy Now button. InitFormControls wires the image loader, the button and
 * the scale effect. Enable starts the download and sends "shown" analytics, and the loader's
 * completion callback hides the spinner. OnBuyNowClick starts the purchase through SaleManager,
 * reports the click, and listens for purchase failure so the sale button state can be restored.
 * Subclasses change the behaviour through saleType and the virtual click and cancel handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

class SaleFrame : GuiFrame
{
	protected UrlImageLoader imageLoader;

    protected Image imgSale;
    protected Image dragonImage;
	protected MoveControlEffect loadingEffect;

    private ScaleControlEffect scaleEffect;
    private Button btnBuyNow;

    protected enum SaleType
    {
        CommonSales = 0,
        Attacks = 1,
    }

    /// <summary>
    /// Once set, this URL is reused on later Enable calls. It is filled from SaleManager only while
    /// it is empty.
    /// </summary>
    protected string saleImageURL;
    private TMPro.TextMeshProUGUI btnText;

    /// <summary>
    /// Only CommonSales makes Enable load SaleManager's image and send the common-sale analytics.
    /// </summary>
    protected SaleType saleType = SaleType.CommonSales;

    private AppConfig cfg;

    public SaleFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder, AppConfig config) : base(formManager, localizationManager)
	{
        cfg = config;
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
            return "SaleFrame";
		}
	}



	protected override void InitFormControls()
	{
        GuiControl control = RootControl.Find("imgSale");

        // Without the imgSale control the method stops here, leaving the loader, the button and
        // the effects unassigned.
        if (control == null) return;

        imageLoader = control.GetComponent<UrlImageLoader>();
        imgSale = control.GetComponent<Image>();
        imageLoader.OnLoadingComplete += SaleImageLoaded;

        loadingEffect = RootControl.Find("LoadingIndicator").GetComponent<MoveControlEffect>(); 
        
        btnBuyNow = RootControl.Find("btnBuyNow").GetComponent<Button>();
        btnText = RootControl.Find("tryButtonText").GetComponent<TMPro.TextMeshProUGUI>();
        
        scaleEffect = btnBuyNow.gameObject.GetComponent<ScaleControlEffect>();
        // Subscribing to the finish event and then calling the handler once starts a loop: each
        // finished scale sequence queues the next.
        scaleEffect.OnScaleFinish += OnScaleFinish;
        OnScaleFinish(null, null); //setup first scaling

        btnBuyNow.onClick.AddListener(OnBuyNowClick);   
        // The button stays hidden until SaleImageLoaded runs.
        btnBuyNow.gameObject.SetActive(false);

        var dragonCtrl = RootControl.Find("dragonImage");
        if(dragonCtrl != null)
        {
            dragonImage = dragonCtrl.GetComponent<Image>();
        }
	}

    private void OnScaleFinish(object sender, System.EventArgs e)
    {
        // One cycle holds normal size for 2 s, then pulses to 110% and back twice at 0.15 s per
        // step. With breathing off, every step is set to unit scale, so the loop keeps running
        // without visible change.
        var scales = new List<Vector3>() { Vector3.one, new Vector3(1.1f, 1.1f, 1f), Vector3.one, new Vector3(1.1f, 1.1f, 1f), Vector3.one};

        if (!formManager.BreathEnable)
        {
            for (int i = 0; i < scales.Count; i++)
            {
                scales[i] = Vector3.one;
            }
        }

        var time = new List<float>() { 2f, .15f, .15f, .15f, .15f };
        scaleEffect.Scale(scales, time);
    }
    
    /// <summary>
    /// The success flag is ignored, so the button appears even when the download fails.
    /// </summary>
    private void SaleImageLoaded(bool success)
    {
        loadingEffect.gameObject.SetActive(false);
        if (dragonImage != null)
        {
            dragonImage.gameObject.SetActive(false);
        }
        btnBuyNow.gameObject.SetActive(true);

    }


    
    protected virtual void OnBuyNowClick()
    {
        formManager.PlaySound("tap");

        SaleManager.OnBuyNowClick();

        formManager.HideMessageBox();

        // An empty PointItem is reported as "all" in the event name, as in "SaleForm_all".
        var analyticsName = SaleManager.PointItem; // "all"

        if (string.IsNullOrEmpty(analyticsName))
        {
            analyticsName = "all";
        }

        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "SaleForm_" + analyticsName, "BuyNow");

        // The offer category comes from a substring of the banner URL. When the URL contains more
        // than one marker, the first matching branch wins.
        if (SaleManager.SaleImageUrl.Contains("banner_egg"))
        {
            MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "SpecialOffer_eggs", "BuyNow");
        }
        else if (SaleManager.SaleImageUrl.Contains("banner_spins"))
        {
            MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "SpecialOffer_spins", "BuyNow");
        }
        else if (SaleManager.SaleImageUrl.Contains("banner_gold"))
        {
            MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "SpecialOffer_gold", "BuyNow");
        }
        else
        {
            MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "SpecialOffer_other", "BuyNow");
        }

        // The subscription is made after the purchase has started. A failed purchase then calls
        // OnBuyCancelled.
        formManager.InAppManager.OnPurchaseFailed += OnBuyCancelled;
    }

    protected virtual void OnBuyCancelled()
    {
        if(formManager != null)
        {
            // Re-enables the sale button only while the sale timer is still active.
            formManager.SaleButtonEnable(formManager.SaleTimerActive());
        }
    }

	public override void Enable ()
	{
		base.Enable ();

        if (saleType == SaleType.CommonSales)
        {
            if (imageLoader.InProgress || imgSale.sprite == null)
            {
                loadingEffect.gameObject.SetActive(true);
                loadingEffect.Rotate(-240.0f);

                if (string.IsNullOrEmpty(saleImageURL))
                {
                    saleImageURL = SaleManager.SaleImageUrl;
                }

                imageLoader.Url = saleImageURL;
            }

            var analyticsName = SaleManager.PointItem; // "all"

            if (string.IsNullOrEmpty(analyticsName))
            {
                analyticsName = "all";
            }

            string callName = "BuyNow";
            MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "SaleForm_" + analyticsName, callName);

            if (SaleManager.SaleImageUrl.Contains("banner_spins"))
            {
                MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "SpecialOffer_spins", callName);
            }
            else if (SaleManager.SaleImageUrl.Contains("banner_egg"))
            {
                MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "SpecialOffer_eggs", callName);
            }
            else if (SaleManager.SaleImageUrl.Contains("banner_gold"))
            {
                MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "SpecialOffer_gold", callName);
            }
            else
            {
                MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "SpecialOffer_other", callName);
            }

            GuiControl mixiIcon = RootControl.Find("MixiIcon");
            if (mixiIcon != null)
            {
                // The Mixi icon is only ever switched on here, and only for the Mixi network with
                // a positive sale item id. Nothing in this method hides it.
                if (cfg.NetworkType == SocialNetworks.Mixi)
                {
                    if (SaleManager.SaleItemId > 0)
						mixiIcon.gameObject.SetActive (true);
                }
            }
        
        }
	}
	
    public override void Dispose()
    {
        // Unsubscribes from the loader so a disposed frame no longer receives load-completion
        // callbacks.
        imageLoader.OnLoadingComplete -= SaleImageLoaded;
        base.Dispose();
    }
}
