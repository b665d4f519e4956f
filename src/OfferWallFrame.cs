/*
 * Shows a lobby grid of offer buttons, one for each enabled AdsManagerType, created on first need
 * and cached in frames. Enable makes the buttons visible, and a click swaps them for a loading
 * indicator. The click then shows the chosen offer wall, precaching it first when it is not yet
 * available. The isButtonClicked flag drops further clicks while a show or precache is in flight.
 * DisplayEnded records analytics only for a successful display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class OfferWallFrame : GuiFrame
{
	private GridLayoutGroup ButtonsRoot;
	private GuiControl Loading;
	private MoveControlEffect loadingEffect;
	private Dictionary<AdsManagerType, OfferButtonFrame> frames = new Dictionary<AdsManagerType, OfferButtonFrame>();
	/// <summary>
	/// Set by the first accepted click; cleared by DisplayEnded, by a failed precache or by Enable.
	/// </summary>
	private bool isButtonClicked = false;

	public OfferWallFrame(FormManager formManager, LocalizationManager localizationManager)
		: base(formManager, localizationManager)
	{
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override string PrefabName
	{
		get { return "OfferWallFrame"; }
	}

	protected override void InitFormControls()
	{
		ButtonsRoot = RootControl.FindComponent<GridLayoutGroup>("ButtonsRoot");

		Loading = RootControl.Find("Loading");
		if (Loading != null) loadingEffect = Loading.FindComponent<MoveControlEffect>("LoadingIndicator");
	}

	private void OnOfferButtonClick(AdsManagerType type)
	{
		if (isButtonClicked)
			return;

		bool hideMessageBox = true;
		isButtonClicked = true;
		SetButtonsVisible (false);

		if (!formManager.Adsmanager.IsOfferWallAvailable (type)) 
		{
			// The message box stays up while precaching runs; the callback hides it once precaching
			// finishes.
			hideMessageBox = false;
			ILogger.Instance.Send ("Ads :: OnOfferButtonClick " + type.ToString () + ", IsOfferWallAvailable false, call precaching..");

			formManager.Adsmanager.PrecacheOfferWall (delegate(bool res) {
				
				ILogger.Instance.Send ("Ads :: OnOfferButtonClick " + type.ToString () + ", precaching result: " + res);

				// A false precache result still counts as success when the wall has become
				// available meanwhile, e.g. res false and IsOfferWallAvailable true gives true.
				bool success = res || formManager.Adsmanager.IsOfferWallAvailable (type);
				if (success) 
				{
					formManager.Adsmanager.ShowOfferWall (delegate(AdsShowResult result) {
						DisplayEnded (result);
					},type);
					formManager.HideMessageBox ();
				}
				else
				{
					// Lifting the guard and restoring the buttons lets the player try again after
					// a failed precache.
					isButtonClicked = false;
					SetButtonsVisible (true);
					formManager.HideMessageBox ();
				}

				// Sent for both outcomes of the precache path, with LaunchPrecacheSuccessful
				// telling whether a show was started.
				MonoSingleton<AnalyticsManager>.instance.SendEventD2D("AdsFlow", new System.Collections.Hashtable{
					{"Action", "AdNotAvailable"}, 
					{"LaunchPrecacheSuccessful", success},
					{"Currency", "1"}});
			},type);
		} 
		else 
		{
			ILogger.Instance.Send ("Ads :: OnOfferButtonClick " + type.ToString ());

			formManager.Adsmanager.ShowOfferWall (delegate(AdsShowResult result) {
				DisplayEnded (result);
			},type);

			MonoSingleton<AnalyticsManager>.instance.SendEventD2D("AdsFlow", new System.Collections.Hashtable{
				{"Action", "LaunchAds"}, 
				{"Currency", "1"}});
		}

		if (hideMessageBox)
			formManager.HideMessageBox ();
	}

	private void DisplayEnded(AdsShowResult s) 
	{
		isButtonClicked = false;
		ILogger.Instance.Send ("OfferWall :: OfferWallClosed: " + s);

		// Any result other than Success ends here, after the guard has already been cleared, so no
		// reward analytics are sent for it.
		if (s != AdsShowResult.Success) 
		{
			return;
		}

		string AssetTypeName = "GetFreeGold";
		string actionName = "GetGold";
		MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, AssetTypeName, actionName);
		MonoSingleton<AnalyticsManager>.instance.CurrencyOperationWithdraw (1, AnalyticsCurrencyType.AdsClick, string.Empty, AssetTypeName, 0);

		MonoSingleton<AnalyticsManager>.instance.SendEventD2D("AdsFlow", new System.Collections.Hashtable{
			{"Action", "DisplayEnded"}, 
			{"AdsShowResult", s.ToString()}, 
			{"Currency", "1"}});
	}

	/// <summary>
	/// True shows the buttons and hides the loading indicator; false does the reverse and starts
	/// the indicator rotating.
	/// </summary>
	private void SetButtonsVisible(bool val)
	{
		if (Loading != null) 
		{
			Loading.gameObject.SetActive (!val);
			if (loadingEffect != null) 
			{
				loadingEffect.gameObject.SetActive (!val);
				if (!val)
					loadingEffect.Rotate (-240);
			}
		}
		
		// Walks every enum value but skips disabled managers, so only enabled providers get a
		// button; buttons already created stay cached in frames.
		foreach (AdsManagerType type in System.Enum.GetValues(typeof(AdsManagerType)))
		{
			if (!formManager.Adsmanager.GetAdsManger (type).IsEnabled)
				continue;

			OfferButtonFrame frame = null;
			frames.TryGetValue(type, out frame);
			if (frame == null)
			{
				// A new button is parented under ButtonsRoot and subscribed to clicks only once,
				// when it is created and cached.
				frame = new OfferButtonFrame(formManager, localizationManager);
				frame.SetItemFrame(ButtonsRoot.transform);
				frame.OnOfferButtonHandler += OnOfferButtonClick;
				frames.Add(type, frame);
			}

			// SetData runs only when the cached Type differs from the wanted type, as on a newly
			// created frame.
			if (frame.Type != type) 
				frame.SetData (type);

			if (val)
				frame.Enable();
			else
				frame.Disable();
		}
	}
	
	public override void Enable()
	{
		// The guard is cleared first, so a reopened wall accepts clicks even if an earlier show
		// never reported back.
		isButtonClicked = false;
		SetButtonsVisible (true);
		base.Enable ();
	}
}
