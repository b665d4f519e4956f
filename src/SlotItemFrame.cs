/*
 * Shows one level slot of an island building: its sprite, price, a tick for built levels, a
 * spanner for repair, and idle pulsing when the level is affordable. SetData works out the state
 * from current level, slot level, broken flag and gold. It then picks the texts, tint and whether
 * clicks are accepted, and prepares a squash keyframe list. A click passes tutorial checks, plays
 * the squash and waits BUY_WAIT_TIME through RootGuiControl.OnUpdate. It then sends a buy or
 * repair command. The idle pulse repeats by restarting from the OnScaleFinish callback.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

internal class SlotItemFrame : GuiFrame
{
	/// <summary>
	/// Also used as the duration of each of the three squash keyframes.
	/// </summary>
	private const float BUY_WAIT_TIME = 0.1f;
	private const int SCALE_PIXELS = 20;


	public event EventHandler OnSlotItemFrameClick;

	public bool IsBuyingAvailable
	{
		get { return buildingIsAvaliable; }
	}

	public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

	public override string PrefabName { get { return "SlotItemFrame"; } }

	private Image imageRoot;
	private Button imageButton;
	private Image tool;
	private Image tick;
	private TextMeshProUGUI disabledPriceText;
	private TextMeshProUGUI availablePriceText;
	private ScaleControlEffect imageScaleEffect;

	private Color disabledTextColor = Color.clear;
	private int currentIslandId = -1;
	private int currentLevel = 0;
	private int buildingType = -1;
	private bool broken = false;
	private bool buildingIsAvaliable = false;
	private bool available; //Don't equal buildingIsAvaliable;

	private List<Vector3> defaultScaleList = new List<Vector3>();
	private List<float> defaultTimeList = new List<float>() { 0.1f, 0.1f, 0.1f };
	private float scale = 1f;

	private float buyWaitTime;
	private IslandBuildingManager islandBuildingManager;
	private int price = -1;
	private int level = -1;

	public SlotItemFrame(FormManager formManager, IslandBuildingManager islandBuildingManager, ILogger logger)
		: base(formManager, null)
	{
		this.islandBuildingManager = islandBuildingManager;
		this.logger = logger;
	}

	private ILogger logger;

	#region Static fields

	private static readonly Color DARK_COLOR = new Color(0f, 0f, 0f, 0.5882353f);
	#endregion

	protected override void InitFormControls()
	{
		GuiControl imageRoot = RootControl.Find("ImageRoot");
		if(imageRoot != null)
		{
			this.imageRoot = imageRoot.GetComponent<Image>();
			imageScaleEffect = imageRoot.GetComponent<ScaleControlEffect>();
			if(imageScaleEffect == null)
			{
				imageScaleEffect = imageRoot.gameObject.AddComponent<ScaleControlEffect>();
			}
		}
		var clickHeandler = RootControl.Find("ClickHandler");
		if (clickHeandler != null)
		{
			imageButton = clickHeandler.GetComponent<Button>();
			if (imageButton != null)
			{
				imageButton.onClick.AddListener(OnImageButtonClick);
			}
		}
		GuiControl tool = RootControl.Find("Tool");
		if(tool != null)
		{
			this.tool = tool.GetComponent<Image>();
		}
		GuiControl tick = RootControl.Find("Tick");
		if (tick != null)
		{
			this.tick = tick.GetComponent<Image>();
		}
		GuiControl disabledPriceText = RootControl.Find("DisabledPriceText");
		if(disabledPriceText != null)
		{
			this.disabledPriceText = disabledPriceText.GetComponent<TextMeshProUGUI>();
		}
		GuiControl availablePriceText = RootControl.Find("AvailablePriceText");
		if(availablePriceText != null)
		{
			this.availablePriceText = availablePriceText.GetComponent<TextMeshProUGUI>();
		}
		imageScaleEffect.OnScaleFinish += IdleImageScaleAnimation;
	}

	private void OnImageButtonClick()
	{
		// Because && binds tighter than ||, the click is ignored in either case: the advanced
		// tutorial is active and refuses this type, or the basic tutorial is unfinished and
		// refuses this building.
		if(formManager.isAdvTutorialActive && !formManager.CheckBuy((BuildingType)buildingType) || !formManager.isTutorialComplete && !formManager.CheckBuyTutorialBuilding((BuildingType)buildingType))
			return;
		if(!available) return;

		// A purchase starts only while the building manager is not inited. Any build still in
		// progress is completed instantly first, and IsInited is set to true. The squash plays,
		// the server command is delayed to OnBuyWaitUpdate, and the event is raised with the boxed
		// building type as sender.
		if (!islandBuildingManager.IsInited)
		{
			if (islandBuildingManager.IsInProgress)
			{
				islandBuildingManager.CompleteBuildInstant();
			}
			islandBuildingManager.IsInited = true;
			imageScaleEffect.Scale(defaultScaleList, defaultTimeList);
			buyWaitTime = Time.time + BUY_WAIT_TIME;
			RootGuiControl.OnUpdate += OnBuyWaitUpdate;
			if (OnSlotItemFrameClick != null)
			{
				OnSlotItemFrameClick(buildingType, EventArgs.Empty);
			}
		}

		// These two steps run even when the purchase block above was skipped.
		imageScaleEffect.OnScaleFinish -= IdleImageScaleAnimation;
		formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.Build44EventSuccess, true);
	}

	/// <summary>
	/// Polled every GUI update until the delay passes, then unsubscribes so the command is sent
	/// once. A broken building above level 0 is repaired; every other case is bought.
	/// </summary>
	private void OnBuyWaitUpdate(object sender, EventArgs e)
	{
		if (Time.time > buyWaitTime)
		{
			RootGuiControl.OnUpdate -= OnBuyWaitUpdate;
			var typePayload = broken && currentLevel > 0 ? "repairitem" : "buyitem";
			ClientTransportManager.SendCommand(typePayload, currentIslandId, buildingType);
		}
	}

	public void SetData(int currentIslandId, int buildingType, int currentLevel, int level, int price, bool broken, float repairCoef, float scale)
	{
		// The repair cost applies only to the slot matching the current level of a broken, built
		// building. For example, a price of 1000 with repairCoef 0.3 becomes 300.
		if (broken && currentLevel > 0 && currentLevel == level)
			price = (int)(price * repairCoef);

		this.currentIslandId = currentIslandId;
		this.currentLevel = currentLevel;
		this.buildingType = buildingType;
		this.broken = broken;
		this.scale = scale;
		this.price = price;
		this.level = level;
		imageRoot.sprite = formManager.GetIslandBuildingSprite(currentIslandId, (BuildingType)buildingType, level);
		imageRoot.material = FormManager.Instance.GetIslandBuildingMaterial(currentIslandId);
		// With no sprite the method stops after logging. Tool, texts, flags and animation keep
		// their previous state.
		if(imageRoot.sprite == null)
		{
			logger.Send("Error: No sprite for shop. IslandID == " + currentIslandId + "  building == " + ((BuildingType)buildingType).ToString(), ErrorLevel.error);
			return;
		}

		if (tool.sprite == null)
		{
			tool.sprite = formManager.GetItemSprite("icon_spanner");
			tool.material = null;
		}

		imageRoot.SetNativeSize();
		imageRoot.rectTransform.localScale = new Vector3(scale, scale);

		tool.enabled = (broken && currentLevel == level && currentLevel > 0);
		// Buyable when affordable and either this is the repair slot (spanner shown), or this is
		// the next level of a building that is intact or broken at level 0.
		buildingIsAvaliable = (price <= formManager.Gold && ((broken && currentLevel > 0 && tool.enabled) || ((!broken || (broken && currentLevel == 0)) && (currentLevel + 1 == level))));

		// Darkened for levels beyond the next one, and for the next level of a broken built
		// building, which must be repaired first.
		imageRoot.color = ((currentLevel + 1 < level || (currentLevel != 0 && currentLevel + 1 == level && broken)) ? DARK_COLOR : Color.white);
		tick.enabled = (currentLevel >= level && !tool.enabled);
		availablePriceText.text = (buildingIsAvaliable && !tick.enabled) ? Utils.GetFormattedPrice(price) : string.Empty;
		disabledPriceText.text = (!buildingIsAvaliable && !tick.enabled) ? Utils.GetFormattedPrice(price) : string.Empty;
		disabledTextColor = disabledPriceText.color;

		available = (!string.IsNullOrEmpty(availablePriceText.text) || tool.enabled);

		float alpha;
		// Unaffordable but otherwise actionable slots show the price fully opaque and still accept
		// clicks. Example: current level 2, slot level 3, not broken, price 800, gold 500 gives
		// alpha 1 and available true. Other disabled prices are drawn at half opacity.
		if((formManager.Gold < price && currentLevel+1 == level && !broken) || 
		   (formManager.Gold < price && (currentLevel == level || (currentLevel == 0 && level == 1)) && broken))
		{
			alpha = 1f;
			available = true;
		}
		else
		{
			alpha = 0.5f;
		}

		disabledPriceText.color = new Color(disabledTextColor.r, disabledTextColor.g, disabledTextColor.b, alpha);
		if(buildingIsAvaliable)
		{
			imageScaleEffect.OnScaleFinish += IdleImageScaleAnimation;
			PlayIdleAnimation();
		}
		else
		{
			imageScaleEffect.OnScaleFinish -= IdleImageScaleAnimation;
			imageScaleEffect.Reset();
			imageRoot.SetNativeSize();
			imageRoot.rectTransform.localScale = new Vector3(scale, scale);
		}

		defaultTimeList = new List<float>() { BUY_WAIT_TIME, BUY_WAIT_TIME, BUY_WAIT_TIME };
		// Squash keyframes: widen by 20 source pixels, then heighten by 20, then return. Example:
		// a 200 px wide sprite at scale 0.5 gives x = (1 + 0.1) × 0.5 = 0.55.
		defaultScaleList = new List<Vector3>()
		{new Vector3((1f + ((float)SCALE_PIXELS / (float)imageRoot.sprite.rect.width)) * scale, scale, 1f), 
		 new Vector3(scale, (1f + ((float)SCALE_PIXELS / (float)imageRoot.sprite.rect.height)) * scale, 1f), 
		 new Vector3(scale, scale)};

		// With breathing disabled, every keyframe is the base scale, so the click animation only
		// waits and does not change size.
		if (!formManager.BreathEnable)
		{
			for (int i = 0; i < defaultScaleList.Count; i++)
				defaultScaleList[i] = new Vector3(scale, scale, 1f);
		}
	}

	public void ResetData()
	{
		imageRoot.material = null;
		imageRoot.sprite = null;
	}

	private void PlayIdleAnimation()
	{
		// A random start delay of 0 to 0.495 s keeps neighbouring slots from pulsing in step. The
		// pulse then grows to 1.2× over 1 s and shrinks back over 1 s.
		float interval = UnityEngine.Random.Range(0, 100) / 200f;

		imageScaleEffect.transform.localScale = new Vector3(scale, scale, 1f);
		var scaleList = new List<Vector3>() { new Vector3(scale, scale, 1f), new Vector3(scale * 1.2f, scale * 1.2f, 1f), new Vector3(scale, scale, 1f) };
		var timeList = new List<float>() { interval, 1f, 1f };
		if(!formManager.BreathEnable)
		{
			for (int i = 0; i < scaleList.Count; i++)
				scaleList[i] = new Vector3(scale, scale, 1f);
		}

		imageScaleEffect.Scale(scaleList, timeList);
	}

	/// <summary>
	/// Restarts the pulse each time it finishes. The pulse stops looping once the slot is built up
	/// to this level or the player can no longer afford it.
	/// </summary>
	private void IdleImageScaleAnimation(object sender, EventArgs e)
	{
		PlayIdleAnimation();
		if (currentLevel == level || formManager.Gold < price)
			imageScaleEffect.OnScaleFinish -= IdleImageScaleAnimation;
	}
}
