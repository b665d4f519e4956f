/*
 * Sale form offering infinite spins: it loads a sale image from a URL, shows a spinning indicator
 * until the load ends, then reveals a buy button that pulses in a loop. A buy click records the
 * click, tells SaleManager, closes the message box, sends analytics and listens for a failed
 * purchase to restore the sale button. When the form hides without a buy click, HideReady opens a
 * follow-up box that depends on login state, friend permission and a stored collect time. Every
 * control is wired only when the "imgSale" child exists.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

class InfinitySpinsFrame : GuiFrame
{
	private AppConfig config;

    protected UrlImageLoader imageLoader;

	protected UnityEngine.UI.Image imgSale;
    protected UnityEngine.UI.Image dragonImage;

    protected MoveControlEffect loadingEffect;

    protected enum SaleType
    {
        CommonSales,
        Attacks
    }

    protected SaleType saleType;

    protected string saleImageURL;

	/// <summary>
	/// Set by a buy click and cleared on each Enable; while it is set, HideReady opens no follow-up
	/// box.
	/// </summary>
	private bool isClickOnBuySpinButton = false;

	#region //Constructor

    public InfinitySpinsFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder, AppConfig config) : base(formManager, localizationManager)
	{
		this.config = config;
	}

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

	#endregion //Constructor

    public override string PrefabName
    {
        get { return "InfinitySpinsFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl tmp;

        // Every lookup and subscription in this block depends on "imgSale" being present; without
        // it, none of the fields below are assigned.
        if ((tmp = RootControl.Find("imgSale")) != null) 
		{
			this.imageLoader = tmp.GetComponent<UrlImageLoader>();

			this.imgSale = tmp.GetComponent<Image>();
			this.imageLoader.OnLoadingComplete += this.SaleImageLoaded;

            this.loadingEffect = RootControl.Find("LoadingIndicator").GetComponent<MoveControlEffect>();

			btnBuyNow = RootControl.Find ("btnBuyNow").GetComponent<Button> ();
			btnText = RootControl.Find ("tryButtonText").GetComponent<TextMeshProUGUI> ();
			scaleEffect = btnBuyNow.gameObject.GetComponent<ScaleControlEffect> ();

			// Because this handler is also the finish callback, calling it once starts a pulse
			// sequence that restarts itself each time it ends.
			scaleEffect.OnScaleFinish += OnScaleFinish;
			OnScaleFinish (null, null);

			btnBuyNow.onClick.AddListener (OnBuyNowClick);
			// The button stays hidden until SaleImageLoaded runs.
			btnBuyNow.gameObject.SetActive (false);

            GuiControl dragon = RootControl.Find("dragonImage");
            if (dragon != null)
            {
                dragonImage = dragon.GetComponent<Image>();
            }

            GuiControl mixiIcon = RootControl.Find("MixiIcon");
            if (mixiIcon != null)
            {
				if (config.NetworkType == SocialNetworks.Mixi)
					mixiIcon.gameObject.SetActive(true);
            }
        }
    }

    private ScaleControlEffect scaleEffect;

    private Button btnBuyNow;
    private TextMeshProUGUI btnText;

    #region Scale
    private void OnScaleFinish(object sender, System.EventArgs e)
	{
		List<Vector3> scales = new List<Vector3>()
		{
			Vector3.one,
			new Vector3(1.1f, 1.1f, 1),
			Vector3.one,
			new Vector3(1.1f, 1.1f, 1),
			Vector3.one
		};
		// With breathing off every step stays at scale one, so the loop keeps its timing but shows
		// no change.
		if (!formManager.BreathEnable)
		{
			for (int i = 0; i < scales.Count; i++)
			{
				scales[i] = Vector3.one;
			}
		}
		// One cycle holds for 2.0 seconds, then makes two quick 1.1 pulses in 0.15-second steps,
		// 2.6 seconds in all.
		List<float> times = new List<float>()
		{
			2.0f,
			0.15f,
			0.15f,
			0.15f,
			0.15f
		};
		scaleEffect.Scale(scales, times);
	}

	#endregion

	public override void HideReady()
	{
		base.HideReady();

		if (SocialNetworkManager.Instance.ExistFriendPermission() && isClickOnBuySpinButton == false
            && SocialNetworkManager.Instance.IsLoginned)
        {
			bool notCollectTime = false;
			// The stored value is parsed as a long and passed to ConvertUtilsDrag.GetEpochDate;
			// adding one day gives the time the spins can next be collected. For a time stored
			// yesterday at 10:00, notCollectTime stays true until today at 10:00.
			if (PlayerPrefs.HasKey("InvitesSpinsCollectTime"))
			{
				notCollectTime = ConvertUtilsDrag.GetEpochDate (long.Parse (PlayerPrefs.GetString("InvitesSpinsCollectTime"))).AddDays (1) >= DateTime.Now;
			}

			if (notCollectTime || !config.InviteBonus) 
			{
				// Inside the one-day window, or with the invite bonus off, the offer wall opens
				// only when the player has zero spins; otherwise nothing opens.
				if ((SocialNetworkManager.Instance.IsLoginned && formManager.Spins == 0)) {
					formManager.OpenMessageBox (MessageBoxType.OfferWall);
				}
            }
            else
            {
                formManager.AdsShowAfterFriends = true;
                formManager.OpenMessageBox(MessageBoxType.FriendList);
            }
		}
		else if (!SocialNetworkManager.Instance.IsLoginned && isClickOnBuySpinButton == false)
		{
			formManager.OpenMessageBox (MessageBoxType.FacebookConnect);
		}
	}

	private void SaleImageLoaded(bool success)
	{
        // This runs whether or not the load succeeded: the indicator and dragon image are hidden
        // and the buy button appears either way.
        loadingEffect.gameObject.SetActive(false);

		if (dragonImage != null)
			dragonImage.gameObject.SetActive (false);

		btnBuyNow.gameObject.SetActive (true);
    }

	protected virtual void OnBuyNowClick()
	{
		isClickOnBuySpinButton = true;
		this.formManager.PlaySound("tap");

		SaleManager.OnBuyInfinitySpinsClick();
		formManager.HideMessageBox();

		string saleId = SaleManager.InfinitySpinSaleId.ToString ();

		// An empty id is reported as "all".
		if (string.IsNullOrEmpty (saleId))
			saleId = "all";

		MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "SaleForm_" + saleId, "BuyNow");
		MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "BuyInfinitySpins", "BuyNow");

		// The handler is added on every click, so OnBuyCancelled runs for any purchase failure
		// that follows.
		this.formManager.InAppManager.OnPurchaseFailed += this.OnBuyCancelled;
	}

	protected virtual void OnBuyCancelled()
	{
		if (formManager != null)
		{
			// The sale button is enabled only while the sale timer is active.
			this.formManager.SaleButtonEnable(this.formManager.SaleTimerActive());
		}
	}

	#region Common Methods

    public override void Enable()
    {
        base.Enable();

		isClickOnBuySpinButton = false;

        // A new load starts only while one is still running or no sprite has arrived yet; a loaded
        // image is reused.
        if (imageLoader.InProgress || imgSale.sprite == null)
        {
        	loadingEffect.gameObject.SetActive(true);

        	loadingEffect.Rotate(-240);

			// The URL from SaleManager is read once and kept in saleImageURL, so later changes
			// there are not picked up.
			if (string.IsNullOrEmpty (saleImageURL))
			{
				saleImageURL = SaleManager.InfinitySpinsImageUrl;
			}

			imageLoader.Url = saleImageURL;
        }

		// The shown event uses SaleManager.PointItem as the id, whereas the click uses
		// InfinitySpinSaleId.
		string saleId = SaleManager.PointItem;

		if (string.IsNullOrEmpty (saleId))
			saleId = "all";

		string callToAction = "BuyNow";

		MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "SaleForm_" + saleId, callToAction);
		MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "BuyInfinitySpins", callToAction);
    }

    public override void Dispose()
    { 
        // Removing the image loader handler first keeps a late load from calling SaleImageLoaded
        // on a disposed form.
        imageLoader.OnLoadingComplete -= this.SaleImageLoaded;

        base.Dispose();
    }

    #endregion
}
