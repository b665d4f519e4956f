/*
 * Shows a princess banner whose image, texts and rune row depend on formManager.PrincessProgress,
 * and reports progress back with a "freePrincess" command. Enable resets the view and picks one of
 * three banner names. It then either starts a URL image load or, when the right sprite is already
 * shown, calls ImageLoaded directly. ImageLoaded fills the texts, lights the runes, chooses the
 * island id to send and may set this frame again as nextMessageBox.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

internal class PrincessFrame : GuiFrame
{
	private const int RUNES_COUNT = 5; 
    
	private ScaleControlEffect  scale;
	private MoveControlEffect loadingEffect;
	private UrlImageLoader      imageLoader;
	private Image               image;
	private GuiControl          Loading;

	private Button button;
	private TextMeshProUGUI titleText;
	private TextMeshProUGUI infoText;

	// Runes panel
	private GuiControl RunesPanel;
	private Image[] runes = new Image[RUNES_COUNT];

	private IPathBuilder pathBuilder;

	public PrincessFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder) : base(formManager, localizationManager)
	{
		this.pathBuilder = pathBuilder;
	}

	public override GuiSceneType Scene      { get { return GuiSceneType.Lobby; } }
	public override string       PrefabName { get { return "PrincessFrame";    } }

	protected override void InitFormControls()
	{
		button = RootControl.FindComponent<Button>("Button");
		if (button != null)
		{
			button.onClick.AddListener(() => formManager.HideMessageBox());
			scale = button.gameObject.GetComponent<ScaleControlEffect>();
		}
		
		image = RootControl.FindComponent<Image>("backgroundImage");
		if (image != null)
		{
			imageLoader = image.gameObject.GetComponent<UrlImageLoader>();
			if (imageLoader != null)
				imageLoader.OnLoadingComplete += ImageLoaded;
		}

		titleText = RootControl.FindComponent<TextMeshProUGUI>("TitleText");
		infoText = RootControl.FindComponent<TextMeshProUGUI>("InfoText");

		RunesPanel = RootControl.Find("RunesPanel");
		if (RunesPanel != null)
		{
			for (int i = 0; i < RUNES_COUNT; i++)
			{
				runes[i] = RunesPanel.FindComponent<Image>("Rune_" + i);
			}
		}

		Loading = RootControl.Find("Loading");
		if (Loading != null)
		{
			loadingEffect = Loading.FindComponent<MoveControlEffect>("LoadingIndicator");
		}
	}

	/// <summary>
	/// The success flag is not read, so a failed load still shows the button and the texts.
	/// </summary>
	private void ImageLoaded(bool success)
	{
		Loading.gameObject.SetActive(false);
		button.gameObject.SetActive(true);
		
		// Island id sent to the server is LastIslandId - 1 before any progress, and otherwise
		// progress + 1. Example: progress 2 sends 3.
		int rewritedIslandId = formManager.PrincessProgress;
		if (formManager.PrincessProgress <= -1)
		{
			titleText.text = localizationManager.Translate("princess_1_title");
			infoText.text = localizationManager.Translate("princess_1_info");
			rewritedIslandId = IslandCollection.Instance.LastIslandId - 1;
			nextMessageBox = MessageBoxType.PrincessFrame;
		}
		else if (formManager.PrincessProgress >= 0 && formManager.PrincessProgress <= 4)
		{
			titleText.text = localizationManager.Translate("princess_2_title");
			infoText.text = localizationManager.Translate("princess_2_info");
			// Runes up to the progress index are lit; progress 2 shows runes 0, 1 and 2 and hides
			// 3 and 4.
			for (int i = 0; i < 5; i++)
				runes[i].enabled = (i <= formManager.PrincessProgress);
			RunesPanel.gameObject.SetActive(true);
			rewritedIslandId++;
			// At progress 4, nextMessageBox is set to this frame again, as it is at progress -1.
			if (formManager.PrincessProgress == 4)
				nextMessageBox = MessageBoxType.PrincessFrame;
		}
		else
		{
			titleText.text = localizationManager.Translate("princess_3_title");
			rewritedIslandId++;
		}

		ClientTransportManager.SendCommand("freePrincess", new object[] {rewritedIslandId});
	}

	public override void HideReady()
	{
		// Hiding with PlayerProfile as the next box also shows the bonus spins message before the
		// base hide logic runs.
		if (nextMessageBox == MessageBoxType.PlayerProfile)
			formManager.ShowBonusSpinsMessage();

		base.HideReady();
	}

	public override void Enable()
	{
		button.gameObject.SetActive(false);
		titleText.text = string.Empty;
		infoText.text = string.Empty;
		RunesPanel.gameObject.SetActive(false);
		base.Enable();

		string imageName = "princess_";
		if (formManager.PrincessProgress <= -1)
			imageName += "1";
		else if (formManager.PrincessProgress >= 0 && formManager.PrincessProgress <= 4)
			imageName += "2";
		else
			imageName += "3";
		// A new load starts when one is already running, when no sprite is shown, or when the
		// shown sprite has another name. Otherwise ImageLoaded runs at once and sends freePrincess
		// again.
		if (imageLoader.InProgress || image.sprite == null || image.sprite.name != imageName)
		{
			image.sprite = null;
			Loading.gameObject.SetActive(true);
			loadingEffect.gameObject.SetActive(true);
			loadingEffect.Rotate(-240);
			imageLoader.Url = formManager.GetBannerImagePath(imageName);
		}
		else
		{
			ImageLoaded(true);
		}

		// Listeners are removed before subscribing because Enable runs on each showing. The
		// handler replays the breathing animation each time one ends, which keeps it looping.
		scale.RemoveAllListeners();
		scale.OnScaleFinish += (s, a) =>
		{
			scale.PlayBreathingAnimation();
		};
		scale.PlayBreathingAnimation();
	}
}
