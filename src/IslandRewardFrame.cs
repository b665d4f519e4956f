/*
 * A lobby frame shows a reward button with a blinking star behind it and raises an event when the
 * button is pressed. InitFormControls finds the child controls and caches their effect components.
 * PlayShowAnimation then starts a star fade and a breathing scale on the button, and each effect's
 * finish event starts it again. The star waits two seconds between fades through a per-frame
 * update handler. A click fades the star out, ends the breathing loop, hides the button and raises
 * OnRewardButtonClick; Dispose detaches handlers and hides and unparents the root.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

internal class IslandRewardFrame : GuiFrame
{
	/// <summary>
	/// Angle given to the star image's RotateControlEffect with Vector3.forward, right after the
	/// effect is stopped.
	/// </summary>
	private const int ROTATE_ANGLE = -240;

	private GuiControl starBlinkPanel = null;
	private GuiControl islandRewardPanel = null;
	private Image clickBlockerImage = null;

	private FadeSpriteEffect starBlinkFadeEffect = null;
	private RotateControlEffect starRotateEffect = null;
	private Button spinRewardButton = null;
	private ScaleControlEffect spinButtonScaleEffect = null;

	/// <summary>
	/// Lets onSpinRewardButtonClick act only once per PlayShowAnimation, which resets it.
	/// </summary>
	bool alreadyClicked = false;
	/// <summary>
	/// Absolute Time.time at which the next star fade may start.
	/// </summary>
	float starBlinkWaitTime = 0f;

	AppConfig config;

	public event EventHandler OnRewardButtonClick = null;

	public  IslandRewardFrame (FormManager formManager, LocalizationManager localizationManager, AppConfig config) : base(formManager, localizationManager)
	{
		this.config = config;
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
		get { return "IslandRewardFrame"; }
	}

	protected override void InitFormControls()
	{
		this.starBlinkPanel = RootControl.Find ("StarBlinkPanel");
		if (starBlinkPanel != null) 
		{
			starBlinkFadeEffect = starBlinkPanel.GetComponent<FadeSpriteEffect> ();
			// The star starts fully transparent, so it stays hidden until PlayShowAnimation fades
			// it in.
			starBlinkFadeEffect.SetAlpha (0f);

			GuiControl starBlinkImage = starBlinkPanel.Find ("StarBlinkImage");
			if (starBlinkImage != null) 
			{
				starRotateEffect = starBlinkImage.GetComponent<RotateControlEffect> ();
				if (starRotateEffect != null) 
				{
					starRotateEffect.Stop ();
					starRotateEffect.Rotate (Vector3.forward, ROTATE_ANGLE);
				}
			}
		}

		this.islandRewardPanel = RootControl.Find("IslandRewardPanel");
		if (islandRewardPanel != null) 
		{
			spinButtonScaleEffect = islandRewardPanel.GetComponent<ScaleControlEffect> ();
		}

		GuiControl spinRewardBtn = RootControl.Find ("SpinRewardButton");
		if (spinRewardBtn != null) 
		{
			spinRewardButton = spinRewardBtn.GetComponent<Button> ();
			if (spinRewardButton != null) 
			{
				spinRewardButton.onClick.AddListener(this.onSpinRewardButtonClick);
			}
		}

		GuiControl spinBottleClicker = RootControl.Find ("SpinBottleClicker");
		if (spinBottleClicker != null) 
		{
			clickBlockerImage = RootControl.GetComponent<Image> ();
		}
	}

	public void PlayShowAnimation()
	{
		Enable ();

		alreadyClicked = false;
		starBlinkFadeEffect.AlphaShow (true, 0.5f, 2);
		// Unsubscribed first so repeated shows keep a single handler.
		starBlinkFadeEffect.OnFadeFinish -= OnStarBlickFadeFinish;
		starBlinkFadeEffect.OnFadeFinish += OnStarBlickFadeFinish;

		// Because onRewardButtonScaleFinish replays the animation, breathing continues until a
		// click removes that handler.
		spinButtonScaleEffect.PlayForceBreathingAnimation ();
		spinButtonScaleEffect.OnScaleFinish -= onRewardButtonScaleFinish;
		spinButtonScaleEffect.OnScaleFinish += onRewardButtonScaleFinish;
	}

	void onRewardButtonScaleFinish(object sender, EventArgs e)
	{
		spinButtonScaleEffect.PlayForceBreathingAnimation ();
	}

	void OnStarBlickFadeFinish(object sender, EventArgs e)
	{
		// If a fade finishes at Time.time 10, OnStarBlinkUpdate waits until 12, starts another
		// fade and unhooks itself, so each fade schedules the next.
		this.RootGuiControl.OnUpdate += OnStarBlinkUpdate;
		starBlinkWaitTime = Time.time + 2f;
	}

	void OnStarBlinkUpdate(object sender, EventArgs e)
	{
		if (Time.time >= starBlinkWaitTime)
		{
			starBlinkFadeEffect.AlphaShow (true, 0.5f, 2);
			this.RootGuiControl.OnUpdate -= OnStarBlinkUpdate;
		}
	}

	void onSpinRewardButtonClick()
	{
		if (alreadyClicked)
		{
			return;
		}
		alreadyClicked = true;

		starBlinkFadeEffect.AlphaShow (false, 0.2f);

		// Unhooked before the hide animation so its finish does not restart breathing.
		spinButtonScaleEffect.OnScaleFinish -= onRewardButtonScaleFinish;
		spinButtonScaleEffect.PlayButtonScaleHideAnimation ();

		if (OnRewardButtonClick != null)
		{
			OnRewardButtonClick.Invoke (this, EventArgs.Empty);
		}
	}

	public override void Dispose()
	{
		if (spinButtonScaleEffect != null) {
			spinButtonScaleEffect.OnScaleFinish -= onRewardButtonScaleFinish;
		}
		if (starBlinkFadeEffect != null) {
			starBlinkFadeEffect.OnFadeFinish -= OnStarBlickFadeFinish;
		}
		if (starRotateEffect != null) {
			starRotateEffect.Stop ();
		}
		if (spinRewardButton != null) {
			spinRewardButton.onClick.RemoveAllListeners ();
		}
		// The root is deactivated and taken out of its parent before the base disposal runs.
		if (Root != null) {
			Root.SetActive (false);
			Root.transform.SetParent (null);
		}

		clickBlockerImage = null;
		base.Dispose ();
	}
}
