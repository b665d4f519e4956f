/*
 * Runs the lobby fortune wheel. A start press sends "rotate" and starts a spin driven by
 * FixedUpdate. The server's "rotate" reply fixes the target sector, and the wheel accelerates,
 * coasts, brakes inside a window before that sector and eases onto it. Server callbacks registered
 * in Init fill fields such as sector, addSpinCount, removeSpin, removeShield and
 * rouletteRewardCmd; the update loop and the effect handlers read them later, so a reward reply
 * that arrives mid-spin is held until the wheel stops. Each sector effect ends in a handler that
 * sets effectReady, which lets SectorEffectWaitUpdate or the next press call ResetState. Spin
 * counts, frozen-spin timers and an auto-spin mode, started by holding the start button, follow
 * the "gameData" replies.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

internal class RouletteForm : GuiForm
{
	#region Constants
	/// <summary>
	/// Delay after a start press before the auto-spin highlight may appear while the button is
	/// held.
	/// </summary>
	private const float WAIT_START_SPIN_TIME = 0.5f;
	/// <summary>
	/// Total duration of a spin count-up or count-down animation, split evenly over its steps: 5
	/// added spins give addSpinTime = 1.5 / 5 = 0.3 s per step.
	/// </summary>
	private const float WAIT_ADD_SPIN_TIME = 1.5f;
	/// <summary>
	/// Seconds AccelUpdate waits for a "rotate" reply before sending the command again.
	/// </summary>
	private const float WAIT_ROTATE_ANSWER_TIME = 3;
	/// <summary>
	/// How long the start button must stay held after a press before EnableAutoSpin(true) runs.
	/// </summary>
	private const float WAIT_AUTO_SPIN_TIME = 1.5f;
	private const float WAIT_AUTO_SPIN_EFFECT_TIME = 0.5f;
	/// <summary>
	/// Twelve sectors of 30 degrees each; GetAngleBySector and the "sec_N" child lookups rely on
	/// this count.
	/// </summary>
	private const int MAX_SECTOR_COUNT = 12;
	/// <summary>
	/// Number of RouletteAutoSpinFrame animations created in InitControls and played together while
	/// the button is held.
	/// </summary>
	private const int MAX_AUTO_SPIN_EFFECT = 3;

	private const uint YELLOW_SECTOR_COLOR = 0xffffca34; //(255, 202, 52)
	private const uint ORANGE_SECTOR_COLOR = 0xffff8000; //(255, 128, 0)
	#endregion

	#region Variables
	private GuiControl roulette;
	private GuiControl sectorPanel;
	private GuiControl warningText;
	private GuiControl windEffectPanel;
	private GuiControl smoothSectorsPanel;
	private GuiControl spinBonusText;
	private GuiControl goldBonusText;
	private GuiControl goldEffectHolder;
	private GuiControl cetnerEffectHolder;
	private GuiControl autoSpinEffectHolder;
	private Button startBtn;
	private Button islandClicker;
	private Button bottleClicker;
	private TextMeshProUGUI extraText;
	private TextMeshProUGUI warningTopText;
	private TextMeshProUGUI warningBottomText;
	private TextMeshProUGUI txtSpinBonus;
	private TextMeshProUGUI txtSpinInifinity;
	private TimerController timeController;
	private TimerController timeInfinityController;
	private VertexAttributeUIModifier timerVertexModifier;
	private VertexAttributeUIModifier extraVertexModifier;
	private VertexAttributeUIModifier infinityVertexModifier;

	private ScaleControlEffect dragonPawsScaleEffect;
	private ScaleControlEffect warningTextScaleEffect;
	private FadeSpriteEffect frozenBarFadeEffect;
	private FadeSpriteEffect windFadeEffect;
	private FadeSpriteEffect smoothSectorFadeEffect;
	private FadeSpriteEffect fadeFormEffect;
	private FadeSpriteEffect warningTextFadeEffect;
	private FadeSpriteEffect autoSpinFadeEffect;
	private FadeSpriteEffect autoSpinMiddleFadeEffect;
	private FadeSpriteEffect buttonDragonIconFadeEffect;

	private GuiControl Loading;
	private MoveControlEffect loadingEffect;

	private SpinBarFrame spinBarFrame;

	private SpinBottleFxBehaviour watchVideoBehaviour;

	private EvilDragonRouletteBehaviour evilDragonFxBehaviour;

	/// <summary>
	/// Filled in child order "sec_0".."sec_11"; a missing child is skipped, so later entries shift
	/// down and no longer match their sector index.
	/// </summary>
	private List<RouletteSectorFrame> sectorList = new List<RouletteSectorFrame>();
	/// <summary>
	/// Colour overlays for the blurred wheel, indexed in step with sectorList by SetFramesData.
	/// </summary>
	private readonly List<Image> smoothSectorList = new List<Image>();
	private List<RouletteAutoSpinFrame> autoSpinEffectList = new List<RouletteAutoSpinFrame>();
	/// <summary>
	/// Spins the server takes away with this reward; -1 until the first reward reply arrives, and
	/// reset to 0 when the removal effect completes.
	/// </summary>
	private int removeSpin = -1;
	private int removeShield = -1;
	private MainEnemyInfoState mainEnemyInfoState = MainEnemyInfoState.None;
	private RedButtonOnDownController startBtnController;
	private Image infinityBar;

	private FixedUpdateHelper fixedUpdateHelper;

	private Vector3 goldPos;
	private Vector3 centerPos;

	private readonly AppConfig config;
	private readonly FxManager fxManager;

	private List<string> uniqList;
	private List<int> percentList;
	private int maxFreeSpinCount;
	private int addSpinCount;
	private int infinitySpinCounter = 0;
	List<Vector2> slowdownAngles = new List<Vector2>
	{
		new Vector2(240, 300),
		new Vector2(150, 180),
		new Vector2(150, 160)
	};
	private float addSpinTime;
	private float waitRotateAnswerTime;
	private float addSpinWaitTime;
	/// <summary>
	/// Set from "gameData", -1 when the key is missing; a value above 0, or infinitySpinCounter
	/// above 0, lets a spin start even with no spins left.
	/// </summary>
	private int infinitySpinEndTime;
	float autoSpinActivateTime = 0;
	float autoSpinActivateDelay = 0.8f;
	float autoSpinEffectTime = 0;
	/// <summary>
	/// Counts start presses that reach the server; at the tenth the auto-spin message may be shown.
	/// Reset in Dispose.
	/// </summary>
	private int sessionSpinCounter;

	private float slowdownMinAngle = 170;
	private float slowdownMaxAngle = 180;
	private float fastStopShift = 23;
	private bool frozenBarEnabled = false;
	private bool infinitySpinTimerActive = false;
	private bool infinitySpinActive = false;
	private bool isSpinDragonAnimActive = false;

	private bool isMainDragonAttack;
	private bool waitForGetRoulleteReward = false;
	private bool isScreenshotUpdate = false;
	private bool isEvilDragonCome = false;
	private bool isEvilDragonSpins = false;
	private bool isEnemyIslandLoadReady = false;
	private bool needNewRotateRequest = false;

	/// <summary>
	/// Set by OnAbilityButtonClick before any gating, then read by ProcessRouletteReward and
	/// OnUseAbility to decide who creates the sector effect, and cleared back to None there.
	/// </summary>
	private Dragon.Ability activatedAbilityType = Dragon.Ability.None;

	#region flags
	/// <summary>
	/// started: the spin physics in RootControlUpdate are running. It stays true until ResetState.
	/// </summary>
	private bool started = false;
	/// <summary>
	/// inited: a "rotate" request is pending or running; it alone keeps IsInAnimation true and
	/// blocks further presses.
	/// </summary>
	private bool inited = false;
	private bool waitingЕffectReady = true;
	/// <summary>
	/// stable: the 0.2 s acceleration ramp has finished and the wheel turns at constant speed.
	/// </summary>
	private bool stable = false;
	private bool moveBack = false;
	/// <summary>
	/// stopPhase: easing onto stopAngle through SlowDownUpdate; effectPhase: stopped and waiting
	/// for the reward effect.
	/// </summary>
	private bool stopPhase = false;
	private bool effectPhase = false;
	/// <summary>
	/// effectReady: the reward effect has finished, so the next press or SectorEffectWaitUpdate may
	/// call ResetState.
	/// </summary>
	private bool effectReady = false;
	private bool isInAnimation = false;
	private bool lostConnection = false;
	private bool canStop = false;
	private bool centerArrowNeedStop = false;
	private bool forceSlowdown = false;
	private bool needCreateSectorEffect = false;
	private bool needStatrIninitySpinTimer = false;
	private bool isAutoSpinActive = false;
	private bool isAutoSpinAfterHide = false;
	private bool isAutoSpinEffectActive = false;
	private bool isFirstAutoSpin = false;
	private bool isAutoSpinMessageActive = false;
	private bool isPlayerMustSeeSomeShit = false;
	#endregion

	private DefendType rouletteShieldType = DefendType.None;

	#region Animation timeings 
	/// <summary>
	/// Reward reply kept by OnRotateInfoReady while the wheel is still turning; processed by
	/// SectorEffectWaitUpdate once the wheel stops.
	/// </summary>
	private Command rouletteRewardCmd;
	private float waitIslandRewardTime;
	private float startSpinTime = 0f;
	private float spinTime = SPIN_TIME;
	private float stableTime = STABLE_TIME;
	/// <summary>
	/// Target angle, in degrees within 0..360, that SlowDownUpdate eases towards.
	/// </summary>
	private float stopAngle = 0;
	private float angle = 0f;
	/// <summary>
	/// Degrees turned per fixed step during acceleration and coasting; the angle falls each step,
	/// so the wheel turns in the negative direction.
	/// </summary>
	private float spinSpeed = 0f;
	private float moveBackWaitTime = 0f;
	/// <summary>
	/// Degrees per second during the stop phase; GetSpinSlowdownSpeed lowers it and converts it
	/// back to degrees per step.
	/// </summary>
	private float spinSlowdownSpeed = 0;
	private float sectorEffectWaitTime = 0;
	private int spinTimeout = 0;
	#endregion

	#region int
	/// <summary>
	/// -1 means the server has not yet named the target; AccelUpdate keeps spinning as long as it
	/// stays -1. Values 0, 2, 3 and 5 also make IsInAnimation true until something sets it back to
	/// -1.
	/// </summary>
	private int sector = -1;
	/// <summary>
	/// Copy of the landed sector that OnGameData checks, then clears, to choose how the spin count
	/// is shown.
	/// </summary>
	private int effectSector = -1;
	#endregion

	private bool slowDownEffectStarted = false;

	#region Roulette Spin Physics
	private const int COUNT_SPINS = 12;
	private const float SPIN_TIME = 0.2f;
	private const float STABLE_TIME = 0.5f;
	private const float STOP_TIME = 2f;
	private const float MOVE_BACK_WAIT_TIME = 0.3f;
	private const float MAX_ANG = 360f;
	/// <summary>
	/// Acceleration ramp: spinSpeed = elapsed * 4225 * dt. At 0.2 s with a 0.02 s step that gives
	/// 0.2 * 4225 * 0.02 = 16.9 degrees per step.
	/// </summary>
	private const float ACCEL_COEFF = 4225f;
	/// <summary>
	/// Braking factor applied each step once the wheel is inside the target window: 16.9 drops
	/// below 10 after five steps (15.21, 13.69, 12.32, 11.09, 9.98).
	/// </summary>
	private const float SLOW_DOWN_COEFF = 0.9f;
	/// <summary>
	/// Per-step speed below which braking hands over to SlowDownUpdate; SlowDownUpdate also uses it
	/// as the distance, in degrees, at which it checks for the stop.
	/// </summary>
	private const float START_SLOWDOWN_SPEED = 10f;

	/// <summary>
	/// Duration of the paws scale-back, chosen by the integer value of slowdownType, so that enum's
	/// values must stay within these three entries.
	/// </summary>
	private List<float> pawsScaleTime = new List<float>() { 
		1.0f,
		0.5f,
		0.4f
	};
	private SlowdownType slowdownType = SlowdownType.None;
	#endregion

	#region Effects settings
	private const float WIND_SHOW_TIME = 0.8f;
	private const float WIND_HIDE_TIME = 0.3f;
	private const float SMOOTH_SECTOR_SHOW_TIME = 0.5f;
	private const float SMOOTH_SECTOR_HIDE_TIME = 0.5f;
	private const float SECTOR_EFFECT_WAIT_TIME = 0.15f;
	#endregion

	private bool useAbilityEffect = false;
	private int counter = 0;

	#region Sector waiting effects
	/// <summary>
	/// Saved by SetWaitingEffect and replayed by OnRestoreSector through PlayWaitingFx.
	/// </summary>
	SectorType waitingFxSector;
	bool waitingUseAbilityEffect;
	bool waitingIsPrizeEffectPlaying;
	#endregion
	/// <summary>
	/// True from PlayPrizeEffect until a completion handler clears it; it blocks presses and holds
	/// back the auto-spin timers.
	/// </summary>
	private bool isPrizeEffectPlaying = false;
	/// <summary>
	/// Most recent gold coin effect; IsCoinEffectPlaying checks it, and the evil-dragon and
	/// out-of-spins handlers attach to its half-life event.
	/// </summary>
	private CoinsSectorFxBehaviour CoinEffect;

	public event EventHandler onRotateComplete;
	public event EventHandler onStartRotate;
	public event EventHandler onFadeEffectComplete;
	public event EventHandler onHideRouletteForm;
	#endregion

	#region Constructor
	public RouletteForm(FormManager formManager, LocalizationManager localizationManager, AppConfig config, FxManager fxManager)
		: base(formManager, localizationManager)
	{
		this.fxManager = fxManager;
		this.config = config;
	}
	#endregion

	#region Properties
	public override bool IsInAnimation
	{
		get
		{
			// Also stores the result in isInAnimation. A pending spin, an unpaid reward, an
			// ability effect or a sector value of 0, 2, 3 or 5 each count as busy.
			isInAnimation = base.IsInAnimation || inited ||
			formManager.GiftEffectPlaying() || waitForGetRoulleteReward || useAbilityEffect || sector == 0 || sector == 3 || sector == 2 || sector == 5;
			return isInAnimation;
		}
	}

	/// <summary>
	/// Adds a running prize effect and an unfinished coin effect to IsInAnimation; used to refuse
	/// abilities and, together with an open message box, to refuse a spin.
	/// </summary>
	public bool IsInAnimationOrPrizeEffect
	{
		get
		{
			return IsInAnimation || isPrizeEffectPlaying || IsCoinEffectPlaying();
		}
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type
	{
		get { return FormType.RouletteForm; }
	}

	public override string PrefabName
	{
		get { return "RouletteForm"; }
	}
	#endregion

	#region Methods

	#region Init

	/// <summary>
	/// Returns before any controls or transport callbacks are set up when the prefab root is
	/// missing, so the other methods then have nothing to work on.
	/// </summary>
	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);

		if (Root == null || RootControl == null)
			return;

		InitControls();

		// Each callback added here is removed in Dispose; the handlers run whenever the server
		// sends the matching command.
		ClientTransportManager.Instance.Transport.AddCallback("rotate", OnRotate);
		ClientTransportManager.Instance.Transport.AddCallback("getroulettereward", OnRotateReady);
		ClientTransportManager.Instance.Transport.AddCallback("getRouletteRewardInfo", OnRotateInfoReady);
		ClientTransportManager.Instance.Transport.AddCallback("useability", OnUseAbility);
		ClientTransportManager.Instance.Transport.AddCallback("guestlogindata", OnGuestLoginData);
		ClientTransportManager.Instance.Transport.AddCallback("roulettegoldcounts", OnRouletteGoldCounts);
		ClientTransportManager.Instance.Transport.AddCallback("eggdropprize", OnEggDropPrize);

		// Labels by sector index. Entries 1, 4, 7 and 10 are gold amounts that
		// OnRouletteGoldCounts overwrites with server values.
		uniqList = new List<string>()
		{
			localizationManager.Translate("sector_0"),
			"25,000",
			localizationManager.Translate("sector_2"),
			localizationManager.Translate("sector_3"),
			"250,000",
			localizationManager.Translate("sector_5"),
			localizationManager.Translate("sector_6"),
			"5000",
			localizationManager.Translate("sector_8"),
			localizationManager.Translate("sector_9"),
			"500,000",
			localizationManager.Translate("sector_11"),
		};
		// Shown on a sector only for the Mixi and Mobage networks; SetFramesData passes -1
		// elsewhere.
		percentList = new List<int>()
		{
			6, 24, 2, 4, 16, 2, 4, 22, 2, 2, 12, 4
		};
	}

	/// <summary>
	/// Looks up every child control and wires input. Several lookups (SmoothSectorPanel,
	/// SectorPanel, WindEffect, BottleClicker, the auto-spin highlights) are used without null
	/// checks, so the prefab must contain them.
	/// </summary>
	public void InitControls()
	{
		fixedUpdateHelper = Root.GetComponent<FixedUpdateHelper>();
		if (fixedUpdateHelper == null)
		{
			fixedUpdateHelper = Root.AddComponent<FixedUpdateHelper>();
		}
		// The wheel physics run per fixed step, which makes the per-step speeds in AccelUpdate
		// independent of frame rate.
		fixedUpdateHelper.OnFixedUpdate += RootControlUpdate;

		roulette = RootControl.Find("Roulette");

		GuiControl startBtnGui = RootControl.Find("StartBtn");
		if (startBtnGui != null)
		{
			startBtn = startBtnGui.GetComponent<Button>();
			// Cancels auto-spin only when the click comes with a fresh mouse press in the same
			// frame; otherwise the click just starts the next spin. Clearing
			// isAutoSpinEffectActive lets the hold highlight replay.
			startBtn.onClick.AddListener(() =>
			{
				if (isAutoSpinActive && Input.GetMouseButtonDown(0))
				{
					isAutoSpinActive = false;
					isAutoSpinAfterHide = false;
				}
				isAutoSpinEffectActive = false;
				StartButtonClick(false);
			});

			startBtnController = startBtnGui.GetComponent<RedButtonOnDownController>();
			startBtnController.OnButtonExit += OnRedButtonExit;
		}

		sectorPanel = RootControl.Find("SectorPanel");

		smoothSectorsPanel = RootControl.Find("SmoothSectorPanel");
		smoothSectorFadeEffect = smoothSectorsPanel.GetComponent<FadeSpriteEffect>();

		GuiControl topWarningTextGui = RootControl.Find("TopText");
		if (topWarningTextGui != null)
		{
			warningTopText = topWarningTextGui.GetComponent<TextMeshProUGUI>();
		}

		GuiControl bottomWarningTextGui = RootControl.Find("BottomText");
		if (bottomWarningTextGui != null)
		{
			warningBottomText = bottomWarningTextGui.GetComponent<TextMeshProUGUI>();
		}

		warningText = RootControl.Find("WarningText");
		if (warningText != null)
		{
			warningTextFadeEffect = warningText.GetComponent<FadeSpriteEffect>();
			warningTextScaleEffect = warningText.GetComponent<ScaleControlEffect>();
			warningTextFadeEffect.SetAlpha(0.0f);
		}

		GuiControl spinBonusGui = RootControl.Find("SpinsBonusText");
		if (spinBonusGui != null)
		{
			txtSpinBonus = spinBonusGui.GetComponent<TextMeshProUGUI>();
			timeController = spinBonusGui.GetComponent<TimerController>();
			// When the free-spin refill countdown ends, onEndTimer asks for fresh "gameData".
			timeController.OnTimerEnd += onEndTimer;
			timeController.FormatedText = localizationManager.Translate("spins_in");
			timerVertexModifier = spinBonusGui.GetComponent<VertexAttributeUIModifier>();
			timerVertexModifier.enabled = false;
		}

		GuiControl spinBonusGuiInfinity = RootControl.Find("SpinsBonusTextInfinity");
		if (spinBonusGuiInfinity != null)
		{
			txtSpinInifinity = spinBonusGui.GetComponent<TextMeshProUGUI>();
			timeInfinityController = spinBonusGuiInfinity.GetComponent<TimerController>();
			timeInfinityController.OnTimerEnd += onEndInfinityTimer;
			timeInfinityController.FormatedText = localizationManager.Translate("frozen");
			infinityVertexModifier = spinBonusGuiInfinity.GetComponent<VertexAttributeUIModifier>();
			infinityVertexModifier.enabled = false;
		}

		GuiControl extraTextGui = RootControl.Find("SpinsBonusTextExtra");
		if (extraTextGui != null)
		{
			extraText = extraTextGui.GetComponent<TextMeshProUGUI>();
			extraVertexModifier = extraTextGui.GetComponent<VertexAttributeUIModifier>();
			extraVertexModifier.enabled = false;
		}

		windEffectPanel = RootControl.Find("WindEffect");
		if (windEffectPanel != null)
		{
			windFadeEffect = windEffectPanel.GetComponent<FadeSpriteEffect>();
		}

		GuiControl pawsGui = RootControl.Find("Paws");
		if (pawsGui != null)
		{
			dragonPawsScaleEffect = pawsGui.GetComponent<ScaleControlEffect>();
		}

		GuiControl autoSpinHiglightGui = RootControl.Find("HighlightBtn");
		if (autoSpinHiglightGui != null)
		{
			autoSpinFadeEffect = autoSpinHiglightGui.GetComponent<FadeSpriteEffect>();
			autoSpinFadeEffect.SetAlpha(0.0f);
		}

		GuiControl autoSpinMiddleHiglightGui = RootControl.Find("HighlightMiddleBtn");
		if (autoSpinMiddleHiglightGui != null)
		{
			autoSpinMiddleFadeEffect = autoSpinMiddleHiglightGui.GetComponent<FadeSpriteEffect>();
			autoSpinMiddleFadeEffect.SetAlpha(0.0f);
		}

		autoSpinEffectHolder = RootControl.Find("AutoSpinEffectHolder");
		// Creates the three hold-to-auto-spin animations up front, parented to
		// AutoSpinEffectHolder and reset.
		for (int i = 0; i < MAX_AUTO_SPIN_EFFECT; ++i)
		{
			RouletteAutoSpinFrame rouletteAutoSpinFrame = new RouletteAutoSpinFrame(formManager);
			rouletteAutoSpinFrame.SetItemFrame(autoSpinEffectHolder.Transform);
			rouletteAutoSpinFrame.Enable();
			rouletteAutoSpinFrame.Reset();
			autoSpinEffectList.Add(rouletteAutoSpinFrame);
		}

		// Отключаем эффекты автоспина
		if (!TutorialManager.Instance.Is50Spins())
		{
			// Also turns off the end-of-auto-spin clicker in formManager, so none of the auto-spin
			// UI appears before the tutorial allows it.
			autoSpinFadeEffect.gameObject.SetActive(false);
			autoSpinMiddleFadeEffect.gameObject.SetActive(false);
			formManager.EnableAutoSpinEndClicker(false);
			for (int i = 0; i < MAX_AUTO_SPIN_EFFECT; ++i)
			{
				autoSpinEffectList[i].Disable();
			}
		}

		GuiControl islandClickerGui = RootControl.Find("IslandClicker");
		if (islandClickerGui != null)
		{
			islandClicker = islandClickerGui.GetComponent<Button>();
			if (islandClicker != null)
			{
				islandClicker.onClick.AddListener(() =>
				{
					if (formManager != null)
						formManager.MoveToScene(CameraPositions.Island, true);
				});
			}
		}

		GuiControl bottleClickerGui = RootControl.Find("BottleClicker");
		if (bottleClickerGui != null)
		{
			bottleClicker = bottleClickerGui.GetComponent<Button>();
			if (bottleClicker != null)
			{
				bottleClicker.onClick.AddListener(WatchVideoButtonClick);
			}
		}

		goldEffectHolder = RootControl.Find("GoldEffectHolder");
		cetnerEffectHolder = RootControl.Find("CenterArrow");

		// Sector i is read from the child "sec_i" in both panels; the loop also feeds
		// smoothSectorList, which SetFramesData indexes in step with sectorList.
		for (int i = 0; i < MAX_SECTOR_COUNT; ++i)
		{
			if (smoothSectorsPanel != null)
			{
				GuiControl smoothSectorGui = smoothSectorsPanel.Find("sec_" + i);
				if (smoothSectorGui != null)
				{
					Image img = smoothSectorGui.GetComponent<Image>();
					if (img != null)
					{
						smoothSectorList.Add(img);
					}
				}
			}

			GuiControl sectorGui = sectorPanel.Find("sec_" + i);

			if (sectorGui != null)
			{
				RouletteSectorFrame sectorFrame = new RouletteSectorFrame(formManager, localizationManager);
				sectorFrame.SetItemFrame(sectorGui.Transform);
				sectorFrame.Enable();
				sectorFrame.Reset();
				sectorList.Add(sectorFrame);
			}
		}

		// The wind and blur panels start hidden; PlayWindFadeEffect and PlaySmoothSectorFadeEffect
		// turn them back on at the next spin.
		windEffectPanel.gameObject.SetActive(false);
		smoothSectorFadeEffect.gameObject.SetActive(false);

		GuiControl spinPanelHolder = RootControl.Find("SpinsPanel");
		if (spinPanelHolder != null)
		{
			spinBarFrame = new SpinBarFrame(formManager, localizationManager, config);
			spinBarFrame.SetItemFrame(spinPanelHolder.transform);
			spinBarFrame.Enable();
		}

		GuiControl contentHolder = RootControl.Find("Content");
		if (contentHolder != null)
		{
			fadeFormEffect = contentHolder.GetComponent<FadeSpriteEffect>();
		}

		GuiControl infinityImageIland = RootControl.Find("InfinityImage");
		if (infinityImageIland != null)
		{
			infinityBar = infinityImageIland.GetComponent<Image>();
			infinityBar.enabled = false;
			frozenBarFadeEffect = infinityImageIland.GetComponent<FadeSpriteEffect>();
		}

		GuiControl buttonDragonImageIland = RootControl.Find("ButtonDragonIcon");
		if (buttonDragonImageIland != null)
		{
			buttonDragonIconFadeEffect = buttonDragonImageIland.GetComponent<FadeSpriteEffect>();
			buttonDragonIconFadeEffect.SetAlpha(1);
		}

		Loading = RootControl.Find("Loading");
		if (Loading != null)
		{
			loadingEffect = Loading.FindComponent<MoveControlEffect>("LoadingIndicator");
			Loading.gameObject.SetActive(false);
		}

		// The bottle effect is placed at the bottle clicker's world position; VideoAdsButtonActive
		// later shows or hides it.
		Vector3 watchVideoPos = Utils.GetGuiWorldPosition(bottleClickerGui.Transform, config);
		watchVideoBehaviour = formManager.CreateEffect("spin_coin_fly", watchVideoPos) as SpinBottleFxBehaviour;

		spinBonusText = RootControl.Find("SpinsBonusText");

		// A stored value of 1, or no stored value, means the first-auto-spin message has not yet
		// been shown; ShowAutoSpinMessage stores 0.
		isFirstAutoSpin = PlayerPrefs.GetInt("FirstAutoSpin", 1) == 1;
	}
	#endregion

	#region Roullete Callbacks and logic
	/// <summary>
	/// Server answer to "rotate". It names the target slot, which PlaySector stores so the coasting
	/// wheel can start looking for its stop window.
	/// </summary>
	private void OnRotate(Command cmd)
	{
		if (cmd != null)
		{
			if (!System.String.IsNullOrEmpty(cmd.Json))
			{
				// Stops AccelUpdate from sending "rotate" again once an answer with a body has
				// arrived.
				needNewRotateRequest = false;
				Hashtable data = cmd.Body as Hashtable;
				// Slot 0 is used when the reply has no "slot" key.
				int sectorIndex = data.TryGet("slot", 0);
				PlaySector(sectorIndex);

				switch ((SectorType)sectorIndex)
				{
					case SectorType.Gold1:
					case SectorType.Gold2:
					case SectorType.Gold3:
					case SectorType.Gold4:
						formManager.ShowAttackNotification(true);
						break;

					case SectorType.Dragon:
						break;

					case SectorType.SpinBottle:
						break;
				}

				// Analytics
				Hashtable analyticsData = new Hashtable() { { "Sector", ((SectorType)sectorIndex).ToString() } };

				// Read fresh on each reply; CreateSectorEffect then plays the evil-dragon effect
				// in place of the normal sector effect.
				isMainDragonAttack = false;
				if (data.ContainsKey("maindragonattack"))
					isMainDragonAttack = (bool)data["maindragonattack"];

				// A tutorial id takes precedence over rotateCount as the rotation number reported
				// to analytics.
				if (data.ContainsKey("isTutorial"))
				{
					int tutorialId = data.TryGet("tutorialId", 0);
					formManager.SendEventToAnalytics(tutorialId);
					analyticsData.Add("RotationNumber", tutorialId);
				}
				else if (data.ContainsKey("rotateCount"))
				{
					int rotateCount = data.TryGet("rotateCount", 0);
					formManager.SendEventToAnalytics(rotateCount);
					analyticsData.Add("RotationNumber", rotateCount);
				}

				bool result = data.TryGet("result", 1) == 1;

				MonoSingleton<AnalyticsManager>.instance.SendMiniGameEvent("FortuneWheelAttackStealStart", result, "Sector", sectorIndex, string.Empty);
				MonoSingleton<AnalyticsManager>.instance.SendEventD2D("FortuneWheelSector", analyticsData);
			}
		}
	}

	private void OnRotateReady(Command cmd)
	{
	}

	/// <summary>
	/// Reward details for the current spin. If no spin is running, the reward is applied at once;
	/// otherwise the command is kept for SectorEffectWaitUpdate and only the spin counts are read
	/// now.
	/// </summary>
	private void OnRotateInfoReady(Command cmd)
	{
		formManager.SetTrickAbilityActive(false);
		if (!started)
		{
			ProcessRouletteReward(cmd);
		}
		else
		{
			// анимацию может не дождаться
			rouletteRewardCmd = cmd;
			// The counts are read ahead so the count-up or count-down steps are ready before the
			// effects start.
			if (cmd != null)
			{
				if (!System.String.IsNullOrEmpty(cmd.Json))
				{
					Hashtable data = cmd.Body as Hashtable;
					addSpinCount = data.TryGet("addSpin", 0);
					if (addSpinCount > 0)
					{
						// For example, 5 added spins give 1.5 / 5 = 0.3 s between visible
						// increments.
						addSpinTime = WAIT_ADD_SPIN_TIME / addSpinCount;
					}

					removeSpin = data.TryGet("removeSpin", 0);
					removeShield = data.TryGet("removeShield", 0);

					// When spins or a shield are taken, the gold sector effects wait for the
					// evil-dragon animation rather than finishing at once.
					isEvilDragonCome = removeSpin > 0 || removeShield > 0;

					// A removal overrides addSpinTime when both counts are present, so the
					// count-down uses removeSpin for its step length.
					if (removeSpin > 0)
					{
						isEvilDragonSpins = true;
						addSpinTime = WAIT_ADD_SPIN_TIME / removeSpin;

						var analyticsParam = new Dictionary<string, string> { { "StealSpin:", removeSpin.ToString() } };
						MonoSingleton<AnalyticsManager>.instance.SendEventPlaneScape("EvildragonSteal", analyticsParam);
						MonoSingleton<AnalyticsManager>.instance.SendGoogleEvent("Gameplay", "EvildragonSteal", "StealSpin:" + removeSpin, removeSpin);
					}

					if (removeShield > 0)
					{
						var analyticsParam = new Dictionary<string, string> { { "StealShild:", removeShield.ToString() } };
						MonoSingleton<AnalyticsManager>.instance.SendEventPlaneScape("EvildragonSteal", analyticsParam);
						MonoSingleton<AnalyticsManager>.instance.SendGoogleEvent("Gameplay", "EvildragonSteal", "StealShild:" + removeShield, removeShield);
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies a reward reply: it clears the pending-reward flag, reads shield data for the Defence
	/// sector, stops auto-spin when an ability fired, and starts the effect for the slot through
	/// CreateSectorEffect.
	/// </summary>
	private void ProcessRouletteReward(Command cmd)
	{
		if (cmd != null)
		{
			if (!System.String.IsNullOrEmpty(cmd.Json))
			{
				Hashtable data = cmd.Body as Hashtable;
				// Clearing this drops one of the conditions that keep IsInAnimation true.
				waitForGetRoulleteReward = false;
				int sectorIndex = data.TryGet("slot", 0);
				int shieldType = 0;
				bool addShield = false;
				// A shield from an ability is not reported as a wheel shield.
				if (sectorIndex == (int)SectorType.Defence)
				{
					shieldType = data.TryGet("defType", 0);
					addShield = data.TryGet("addDef", addShield);
					bool isAbility = data.TryGet("fromAbility", 0) == 1;
					if (!isAbility)
					{
						MonoSingleton<AnalyticsManager>.instance.SendEventD2D("ShieldRoulette", new Hashtable { { "Type", ((DefendType)shieldType).ToString() } });
					}
				}

				// An ability result in the reply ends auto-spin.
				int _abilityType = data.TryGet("abilityType", -1);
				if (_abilityType != -1)
				{
					StopAutoSpin();
				}

				// With Swiftness, OnUseAbility skipped the effect, so the spin count-up is set up
				// here. An "addSpin" of 0 makes the float division give infinity, not an
				// exception.
				if (activatedAbilityType == Dragon.Ability.Swiftness)
				{
					addSpinCount = data.TryGet("addSpin", 0);
					isSpinDragonAnimActive = true;
					addSpinTime = WAIT_ADD_SPIN_TIME / addSpinCount;
				}

				activatedAbilityType = Dragon.Ability.None;

				CreateSectorEffect(sectorIndex, shieldType, addShield);

				// Attack and steal sectors send none of the reward analytics below.
				if (sectorIndex != (int)SectorType.Attack && sectorIndex != (int)SectorType.StealGold && sectorIndex != (int)SectorType.StealSpin)
				{
					var addGold = data.TryGet("addGold", 0);
					var analyticsValue = 0;
					var analyticsCurrency = "other";

					if (addGold > 0)
					{
						analyticsCurrency = "Gold";
						analyticsValue = addGold;
					}
					else if (addSpinCount > 0)
					{
						analyticsCurrency = "Spins";
						analyticsValue = addSpinCount;
					}
					MonoSingleton<AnalyticsManager>.instance.SendMiniGameEvent("FortuneWheel", ((SectorType) sectorIndex).ToString(), analyticsCurrency, analyticsValue, string.Empty);

					MonoSingleton<AnalyticsManager>.instance.SendEventD2D("FortuneWheel", new Hashtable
					{
						{"Sector", ((SectorType) sectorIndex).ToString()},
						{"Currency", analyticsCurrency},
						{"Amount", analyticsValue}
					});
				}
			}
		}
	}

	/// <summary>
	/// Result of "useability". It sets useAbilityEffect, which keeps IsInAnimation true until an
	/// effect handler clears it, and plays the sector effect unless Swiftness is active, in which
	/// case ProcessRouletteReward does it.
	/// </summary>
	private void OnUseAbility(Command cmd)
	{
		if(cmd == null || String.IsNullOrEmpty(cmd.Json))
			return;
		
		formManager.SetTrickAbilityActive(false);
		Hashtable data = cmd.Body as Hashtable;
		// The local sector hides the field of the same name, so the wheel's target is left as it
		// was.
		int sector = data.TryGet("slot", -1);
		int shieldType = 0;
		bool addShield = false;
		if (sector == (int)SectorType.Defence)
		{
			shieldType = data.TryGet("defType", 0);
			addShield = data.TryGet("addDef", addShield);

			MonoSingleton<AnalyticsManager>.instance.SendEventD2D("ShieldAbility", new Hashtable { { "Type", ((DefendType) shieldType).ToString() } });
		}

		useAbilityEffect = true;
		if (activatedAbilityType != Dragon.Ability.Swiftness)
		{
			addSpinCount = data.TryGet("addSpin", 0);
			if (addSpinCount > 0)
			{
				isSpinDragonAnimActive = true;
				addSpinTime = WAIT_ADD_SPIN_TIME / addSpinCount;
			}

			CreateSectorEffect(sector, shieldType, addShield);
		}
		formManager.BonusButtonClicked(false);
	}

	private void OnGuestLoginData(Command cmd)
	{
	}

	bool eggPrize = false;
	private void OnEggDropPrize(Command cmd)
	{
		eggPrize = true;
	}

	/// <summary>
	/// Puts server gold amounts into the four gold labels and refreshes the frames. The reply order
	/// maps as element 0 to slot 7, 1 to slot 1, 2 to slot 4 and 3 to slot 10, so a non-empty list
	/// needs at least four entries.
	/// </summary>
	private void OnRouletteGoldCounts(Command cmd)
	{
		if (cmd != null)
		{
			if (!System.String.IsNullOrEmpty(cmd.Json))
			{
				ArrayList goldCounts = cmd.Body as ArrayList;
				if (goldCounts != null && goldCounts.Count > 0)
				{
					uniqList[1] = goldCounts[1].ToString();
					uniqList[4] = goldCounts[2].ToString();
					uniqList[7] = goldCounts[0].ToString();
					uniqList[10] = goldCounts[3].ToString();
				}
				SetFramesData();
			}
		}
	}

	public void SetMainEnemyInfoState(MainEnemyInfoState mainEnemyState)
	{
		mainEnemyInfoState = mainEnemyState;
	}

	/// <summary>
	/// Runs each fixed step but opens the queued evil-dragon message only once the wheel is idle;
	/// the state is then cleared, so each message shows once.
	/// </summary>
	private void UpdateMainEnemyInfoState()
	{
		if (mainEnemyInfoState != MainEnemyInfoState.None && !IsInAnimation)
		{
			switch (mainEnemyInfoState)
			{
				case MainEnemyInfoState.EnemyDestroyBuilding:
					formManager.OpenMessageBox(MessageBoxType.MainEnemyFrame, "evil_dragon_0", "main_enemy_collections", "main_enemy_info_1", mainEnemyInfoState);
					break;
				case MainEnemyInfoState.GoodDragonFight:
					formManager.OpenMessageBox(MessageBoxType.MainEnemyFrame, "evil_dragon_1", "main_enemy_collections", "main_enemy_info_2", mainEnemyInfoState);
					break;
				case MainEnemyInfoState.GoodDragonWin:
					formManager.OpenMessageBox(MessageBoxType.MainEnemyFrame, "evil_dragon_2", "main_enemy_celebrate", "main_enemy_info_3", mainEnemyInfoState);
					break;
			}
			mainEnemyInfoState = MainEnemyInfoState.None;
		}
	}

	public void SetEnemyIslandLoadReady()
	{
		isEnemyIslandLoadReady = true;
	}

	private void StartDayliBonus()
	{
		formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DayliBonusShowHand, true);
	}

	/// <summary>
	/// Handles a start press. After a list of gates it sends "rotate", starts the local spin at
	/// once without waiting for the answer, and raises onStartRotate; with no spins left it may
	/// instead show a buy or freeze message.
	/// </summary>
	public void StartButtonClick(bool isTutorial)
	{
		// Each press moves both auto-spin deadlines forward, so the hold time is measured from the
		// latest press.
		autoSpinEffectTime = Time.time + WAIT_AUTO_SPIN_EFFECT_TIME;
		autoSpinActivateTime = Time.time + WAIT_AUTO_SPIN_TIME;

		// Re-read only while still true, so once the message has been shown the flag stays false
		// for this form.
		if (isFirstAutoSpin)
		{
			isFirstAutoSpin = PlayerPrefs.GetInt("FirstAutoSpin", 1) == 1;
		}

		formManager.ShowAttackNotification(false);
		// если идет анимация или окно спинов открыто 
		// или открыто окно предложения использовать способность или актив какой-нибудь,
		if ((IsInAnimation && !isTutorial) || !formManager.canUseRouletteBtn
			|| (formManager.isAdvTutorialActive && !formManager.CanAdvUseBtn)
			|| ((formManager.IsMessageBoxOpen()) && IsInAnimationOrPrizeEffect)
			|| (CameraBehaviour.Instance.IsInAnimation) || (InTutorialLock)
		    || (formManager.IsTrickAbilityActive()))
        {
			return;
		}
		// бонус на спин, если анимация вывода открыта
		if(isPrizeEffectPlaying && !IsCoinEffectPlaying())
		{
			return;
		}
		// если любая форма находишься в процессе activating
		if(formManager.IsFormAnimationActive())
		{
			return;
		}

		formManager.CheckGameBonusButtons();

		// During the advanced tutorial a press may reset the third-egg step when the current event
		// cannot be closed.
		if (formManager.isAdvTutorialActive && formManager.CanAdvUseBtn)
		{
			if (!formManager.CanCloseAdvEvent(AdvancedTutorialStates.None))
			{
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ThirdEggReset, false);
			}
		}

		// Clears the finished previous spin before the new one starts.
		if(effectReady)
		{
			ResetState();
		}

		// Frozen spins (end time or counter above 0) allow spinning even when the visible count is
		// 0.
		if (spinBarFrame.SpinCount > 0 || infinitySpinEndTime > 0 ||
			infinitySpinCounter > 0)
		{
			// The tenth spin of the session offers the auto-spin message, but only after the first
			// island.
			if (sessionSpinCounter == 10 && IslandCollection.Instance.LastIslandId != 0)
			{
				ShowAutoSpinMessage();
			}
			sessionSpinCounter++;

			// inited keeps IsInAnimation true from here until ResetState, which blocks a second
			// press.
			ClientTransportManager.SendCommand("rotate");
			inited = true;

			// If no answer comes within 3 s, AccelUpdate sends "rotate" again.
			waitRotateAnswerTime = Time.time + WAIT_ROTATE_ANSWER_TIME;
			needNewRotateRequest = true;

			isEnemyIslandLoadReady = false;

			if (startBtnController != null)
				startBtnController.SetParams(inited);

			StartRotate();
			formManager.PlaySound("spin_wheel");

			formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.SpinWheelBeforeAttack, false);

			if (onStartRotate != null)
				onStartRotate.Invoke(this, EventArgs.Empty);
		}
		else
		{
			// The out-of-spins message is flagged only after the tutorial;
			// SorryBroYouMustSeeSomeShit then opens it, or only clears the flag.
			if(formManager.isTutorialComplete)
			{
				isPlayerMustSeeSomeShit = true;
				StopAutoSpin();
			}
			SorryBroYouMustSeeSomeShit();
		}
	}

	/// <summary>
	/// Opens the buy-spins box when an infinity sale is active, otherwise the freezing-spins box,
	/// but only when isPlayerMustSeeSomeShit is set. The flag is always cleared, so each request
	/// shows at most one box.
	/// </summary>
	public void SorryBroYouMustSeeSomeShit()
	{
		if (isPlayerMustSeeSomeShit && formManager != null)
		{
			formManager.OpenMessageBox(SaleManager.InfinitySaleActive ? MessageBoxType.BuySpinForm : MessageBoxType.FreezingSpins);
		}
		isPlayerMustSeeSomeShit = false;
	}

	/// <summary>
	/// Writes label, type, percentage and colour into every sector frame, then hides the wind and
	/// blur panels so the wheel shows its still face.
	/// </summary>
	private void SetFramesData()
	{
		for (int i = 0; i < sectorList.Count; ++i)
		{
			string uniqName = uniqList[i];
			int percent = -1;
			// A percentage of -1 means the frame shows no percentage.
			if (config.NetworkType == SocialNetworks.Mixi ||
				config.NetworkType == SocialNetworks.Mobage)
			{
				percent = percentList[i];
			}

			SectorType sectorType = SectorType.Gold;
			// The four gold slots all use the shared Gold type; every other slot is cast straight
			// from its index.
			if(i == 1 || i == 4 || i == 7 || i == 10)
			{
				sectorType = SectorType.Gold;
			}
			else
			{
				sectorType = (SectorType)i;
			}

			sectorList[i].SetData(uniqName, sectorType, percent);

			// Even slots are yellow and odd slots orange, so neighbouring sectors alternate.
			Color sectorColor = i % 2 == 0 ? Utils.HexToColor(YELLOW_SECTOR_COLOR) : Utils.HexToColor(ORANGE_SECTOR_COLOR);
			smoothSectorList[i].color = sectorColor;
		}

		if(windEffectPanel != null && windEffectPanel.gameObject.activeSelf)
		{
			windEffectPanel.gameObject.SetActive(false);
		}
		if(smoothSectorsPanel != null && smoothSectorsPanel.gameObject.activeSelf)
		{
			smoothSectorsPanel.gameObject.SetActive(false);
		}
		if(smoothSectorFadeEffect != null && smoothSectorFadeEffect.gameObject.activeSelf)
		{
			smoothSectorFadeEffect.gameObject.SetActive(false);
		}
	}

	private void WatchVideoButtonClick()
	{
		if (formManager != null)
		{
			if (formManager.isAdvTutorialActive || IsInAnimation)
				return;
			formManager.PlaySound("tap");
			formManager.OpenMessageBox(MessageBoxType.OfferWall);
			MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "WheelFortune", "BallonsVsBottle");
		}
	}

	/// <summary>
	/// After the tutorial, the bottle is shown once with a sound and stays clickable. Before it,
	/// the clicker follows whether spin video ads are available, with a disappear sound when they
	/// stop.
	/// </summary>
	private void VideoAdsButtonActive()
	{
		if(watchVideoBehaviour != null)
		{
			if (formManager.isTutorialComplete)
			{
				if (!watchVideoBehaviour.isShowed)
				{
					watchVideoBehaviour.ShowBottle();
					formManager.PlaySound("spins_appear");
					bottleClicker.enabled = true;
				}
				return;
			}
			
			
			if(!formManager.IsActiveSpinVideoAds() && watchVideoBehaviour.isShowed)
			{
				formManager.PlaySound("spins_disapp");
				bottleClicker.enabled = false;
			}
			else
			{
				bottleClicker.enabled = formManager.IsActiveSpinVideoAds();
			}
		}
	}

	/// <summary>
	/// Starts the daily-bonus hint once the player has 5 spins or fewer.
	/// </summary>
	private void CheckDailyBonus()
	{
		if(formManager.Spins <= 5)
		{
			StartDayliBonus();
		}
	}

	/// <summary>
	/// Shows the sale button when on the roulette camera with 15 spins or fewer and hides it above
	/// 15, only calling formManager when the state changes.
	/// </summary>
	private void SaleButtonActive()
	{
		if(formManager != null && SaleManager.SaleEnabled)
		if(formManager.CheckCurrentCameraPosition(CameraPositions.Roulette))
		{
			if(formManager.Spins <= 15)
			{
				if(!formManager.SaleButtonActive())
				{
					formManager.SaleButtonEnable(true);
				}
			}
			else if(formManager.Spins > 15)
			{
				if(formManager.SaleButtonActive())
				{
					formManager.SaleButtonEnable(false);
				}
			}
		}
	}

	/// <summary>
	/// One-shot update handler added in OnFocus; it waits until the spin gold shop is closed,
	/// refreshes the frames, then unsubscribes itself.
	/// </summary>
	private void OnWaitRouletteOpen(object sender, EventArgs e)
	{
		if (formManager.IsOpened(FormType.SpinGoldShop))
		{
			return;
		}
		SetFramesData();
		RootGuiControl.OnUpdate -= OnWaitRouletteOpen;
	}

	/// <summary>
	/// Added by Show when an island reward is due. It waits at least 1 s and until the form is idle
	/// with no message box or tournament open, then sends "newIslandSpins" once and runs a 15-spin
	/// count-up.
	/// </summary>
	private void OnWaitFuckingNewIslandRewardUpdate(object sender, EventArgs e)
	{
		if(Time.time < waitIslandRewardTime)
		{
			return;
		}

		if(base.IsInAnimation || !formManager.canUseRouletteBtn
			|| (formManager.isAdvTutorialActive && !formManager.CanAdvUseBtn)
			|| (formManager.IsMessageBoxOpen()) || (CameraBehaviour.Instance.IsInAnimation)
			|| (InTutorialLock) || formManager.IsTournamentFormOpen())
		{
			return;
		}

		ClientTransportManager.SendCommand("newIslandSpins");

		RootGuiControl.OnUpdate -= OnWaitFuckingNewIslandRewardUpdate;

		// 15 spins give addSpinTime = 1.5 / 15 = 0.1 s per increment.
		addSpinCount = 15;
		isSpinDragonAnimActive = true;
		addSpinTime = WAIT_ADD_SPIN_TIME / addSpinCount;

		activatedAbilityType = Dragon.Ability.None;
		// Plays the effect for sector index 9 with no shield.
		CreateSectorEffect(9, 0, false);
	}

	public override void OnFocus(bool focus)
	{
		if (focus)
		{
			RootGuiControl.OnUpdate += OnWaitRouletteOpen;
		}
	}

	/// <summary>
	/// Asks for "gameData" first so OnGameData refreshes counts and timers, then restores the
	/// frames and any auto-spin that was running when the form was hidden.
	/// </summary>
	public override void Show()
	{
		ClientTransportManager.SendCommand("gameData");
		if(formManager != null)
		{
			formManager.PlaySound("move_to_spin");
		}
		VideoAdsButtonActive();
		SetFramesData();
		base.Show();
		CheckAutoSpinAfterShow();
		autoSpinMiddleFadeEffect.SetAlpha(0.0f);

		SorryBroYouMustSeeSomeShit();

		// A pending island reward is consumed here and handed to the update handler with a 1 s
		// delay.
		if(formManager.IslandRewardSpinActive)
		{
			formManager.IslandRewardSpinActive = false;
			RootGuiControl.OnUpdate += OnWaitFuckingNewIslandRewardUpdate;
			waitIslandRewardTime = Time.time + 1.0f;
			return;
		}
	}

	public override void ShowSimple()
	{
		base.ShowSimple();
		CheckAutoSpinAfterShow();
		autoSpinMiddleFadeEffect.SetAlpha(0.0f);

		SorryBroYouMustSeeSomeShit();
	}

	/// <summary>
	/// Clears auto-spin state, then removes listeners, update hooks and every transport callback
	/// added in Init before the base class disposes.
	/// </summary>
	public override void Dispose()
	{
		sessionSpinCounter = 0;

		isAutoSpinActive = false;
		isAutoSpinAfterHide = false;
		isAutoSpinEffectActive = false;
		isAutoSpinMessageActive = false;
		if(startBtn != null)
		{
			startBtn.onClick.RemoveAllListeners();
		}

		if (fixedUpdateHelper != null)
		{
			fixedUpdateHelper.OnFixedUpdate -= RootControlUpdate;
		}
		if(RootGuiControl != null)
		{
			RootGuiControl.OnUpdate -= OnWaitRouletteOpen;
		}

		if(timeController != null)
		{
			timeController.OnTimerEnd -= onEndTimer;
		}
		if(timeInfinityController != null)
		{
			timeInfinityController.OnTimerEnd -= onEndInfinityTimer;
		}
		
		if(startBtnController != null)
		{
			startBtnController.OnButtonExit -= OnRedButtonExit;
		}

		ClientTransportManager.Instance.Transport.RemoveCallback("rotate", OnRotate);
		ClientTransportManager.Instance.Transport.RemoveCallback("getroulettereward", OnRotateReady);
		ClientTransportManager.Instance.Transport.RemoveCallback("getRouletteRewardInfo", OnRotateInfoReady);
		ClientTransportManager.Instance.Transport.RemoveCallback("useability", OnUseAbility);
		ClientTransportManager.Instance.Transport.RemoveCallback("guestlogindata", OnGuestLoginData);
		ClientTransportManager.Instance.Transport.RemoveCallback("roulettegoldcounts", OnRouletteGoldCounts);
		ClientTransportManager.Instance.Transport.RemoveCallback("eggdropprize", OnEggDropPrize);
		startBtnController = null;

		base.Dispose();
	}

	public bool UseAbiityEffect
	{
		get
		{
			return useAbilityEffect;
		}
		set
		{
			useAbilityEffect = value;
		}
	}
	#endregion
	#region Dragons Ability

	/// <summary>
	/// Records the ability before any gating, so even a refused click changes activatedAbilityType.
	/// Auto and Swiftness send nothing here: Auto does nothing, and Swiftness is handled when the
	/// reward arrives.
	/// </summary>
	public void OnAbilityButtonClick(int abilityId)
	{
		activatedAbilityType = (Dragon.Ability)abilityId;

		formManager.ShowAttackNotification(false);
		if (IsInAnimationOrPrizeEffect)
		{
			return;
		}

		if (abilityId == (int)Dragon.Ability.Auto)
		{
			return;
		}
		else if (abilityId != (int)Dragon.Ability.Swiftness)
		{
			ClientTransportManager.SendCommand("useability", abilityId);
		}
	}

	#endregion

	#region Push<chinese_tea>
	/// <summary>
	/// Fixed-step driver. While a spin runs, exactly one phase advances per step, with effectPhase
	/// taking precedence over stopPhase, and the wheel transform is redrawn. The enemy message and
	/// auto-spin checks run every step.
	/// </summary>
	private void RootControlUpdate(object sender, EventArgs e)
	{
		if (started)
		{
			if (effectPhase)
			{
				SectorEffectWaitUpdate();
			}
			else if (stopPhase)
			{
				SlowDownUpdate();
			}
			else
			{
				AccelUpdate();
			}
			DrawTransform();
		}

		UpdateMainEnemyInfoState();
		UpdateAutoSpinCheck();
	}

	private void DrawTransform()
	{
		roulette.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
	}
	/// <summary>
	/// Two stages. Unstable: for spinTime (0.2 s) the speed ramps linearly with elapsed time.
	/// Stable: it coasts at that speed until the server names a sector, waits for the angle to
	/// enter that sector's window, brakes by 0.9 per step, and below 10 degrees per step hands over
	/// to SlowDownUpdate.
	/// </summary>
	private void AccelUpdate()
	{
		if (stable)
		{
			// The wheel coasts at least 0.7 s after the press, and indefinitely while the sector
			// is unknown.
			if (Time.time - startSpinTime <= spinTime + stableTime || sector == -1)
			{
				angle -= spinSpeed;  // не учитывать dt при фризах
                // Resends "rotate" every 3 s until OnRotate clears needNewRotateRequest.
                if (Time.time > waitRotateAnswerTime && needNewRotateRequest)
				{
					ClientTransportManager.SendCommand("rotate");
					waitRotateAnswerTime = Time.time + WAIT_ROTATE_ANSWER_TIME;
				}
			}
			else if (!canStop)
			{
				// Braking starts only inside the window for the target sector, so the stop lands
				// within a predictable distance.
				canStop = CanRouletteSlowdown((SectorType)sector, angle);
				angle -= spinSpeed;  // не учитывать dt при фризах
			}
			else
			{
				spinSpeed *= SLOW_DOWN_COEFF;  // не учитывать dt при фризах
				if (spinSpeed < START_SLOWDOWN_SPEED)
				{
					if (sector > -1)
					{
						// Normalising the angle to 0..360 here lets SlowDownUpdate compare it
						// directly with stopAngle.
						stopAngle = GetAngleBySector(sector);
						startSpinTime = Time.time;
						angle = GetAngle(angle);
						// Converts degrees per step to degrees per second: 9.98 at a 0.02 s step
						// gives about 499.
						spinSlowdownSpeed = spinSpeed / Time.deltaTime;
						stopPhase = true;
						// Called right away so the handover step still moves the wheel.
						SlowDownUpdate();
					}
				}
				else
				{
					angle -= spinSpeed;  // не учитывать dt при фризах
				}
			}
		}
		else
		{
			if (Time.time - startSpinTime <= spinTime)
			{
				// Speed grows with elapsed time: at 0.1 s and a 0.02 s step, 0.1 * 4225 * 0.02 =
				// 8.45 degrees per step.
				spinSpeed = (Time.time - startSpinTime) * ACCEL_COEFF * Time.deltaTime;
				angle -= spinSpeed;
			}
			else
			{
				// Re-enters once so this step runs the stable logic and the wheel does not stall
				// for a frame.
				stable = true;
				AccelUpdate();
			}
		}
	}

	/// <summary>
	/// Eases onto stopAngle. The first call fades out the wind, the blur and the paws. Within 10
	/// degrees it either snaps and finishes (under 2.5 degrees) or switches to forced braking.
	/// </summary>
	private void SlowDownUpdate()
	{
		if (!slowDownEffectStarted)
		{
			PlayWindFadeEffect(false, WIND_HIDE_TIME);
			PlaySmoothSectorFadeEffect(false, SMOOTH_SECTOR_HIDE_TIME);
			PlayDragonPawsScaleEffect(false);
			slowDownEffectStarted = true;
		}

		// Per-step distance from GetSpinSlowdownSpeed.
		spinSpeed = GetSpinSlowdownSpeed();

		angle -= spinSpeed;
		angle = GetAngle(angle);
		if (Math.Abs(angle - stopAngle) < START_SLOWDOWN_SPEED)
		{
			// Final stop: the angle snaps to the target, the reward is marked pending, and the
			// effect is created 0.15 s later in effectPhase.
			if(Mathf.Abs(angle - stopAngle) < 2.5f)
			{
				waitForGetRoulleteReward = true;
				needCreateSectorEffect = true;
				if(formManager.isTutorialComplete)
				{
					// Only after the tutorial is the reward requested from the server.
					GetRouletteReward();
				}
				sectorEffectWaitTime = Time.time + SECTOR_EFFECT_WAIT_TIME;
				effectPhase = true;
				angle = stopAngle;
				if (onRotateComplete != null)
				{
					onRotateComplete(this, EventArgs.Empty);
				}
				if (formManager != null)
				{
					formManager.ShowGameBonusButtons();
				}
				// After a lost connection the stop resets the wheel at once, so no reward effect
				// is waited for.
				if (lostConnection)
				{
					ResetState();
				}
			}
			else
			{
				// Within 10 degrees but not yet 2.5: GetSpinSlowdownSpeed now multiplies the speed
				// by 0.6 each step, down to its 30 degrees per second floor.
				forceSlowdown = true;
			}

		}
	}

	public void GetRouletteReward()
	{
		ClientTransportManager.SendCommand("getroulettereward");
	}

	/// <summary>
	/// Runs while stopped. After the 0.15 s delay, and only while no auto-spin message is open, it
	/// processes the reward reply kept by OnRotateInfoReady once; when an effect handler sets
	/// effectReady, the spin state is reset.
	/// </summary>
	private void SectorEffectWaitUpdate()
	{
		if (needCreateSectorEffect && Time.time > sectorEffectWaitTime && !isAutoSpinMessageActive)
		{
			needCreateSectorEffect = false;
			ProcessRouletteReward(rouletteRewardCmd);
		}

		if (effectReady)
		{
			ResetState();
		}
	}

	/// <summary>
	/// Returns every spin flag and timing to its starting value. The sector is kept, so
	/// IsInAnimation may stay true for sectors 0, 2, 3 and 5.
	/// </summary>
	private void ResetState()
	{
		started = false;
		inited = false;
		stable = false;
		stopPhase = false;
		canStop = false;
		effectPhase = false;
		effectReady = false;
		lostConnection = false;
		slowDownEffectStarted = false;
		centerArrowNeedStop = false;
		forceSlowdown = false;
		needCreateSectorEffect = false;

		startSpinTime = 0f;
		spinTime = SPIN_TIME;
		stableTime = STABLE_TIME;
		spinSpeed = 0f;
		moveBackWaitTime = 0f;
		spinSlowdownSpeed = 0;

		// inited is already false here, so the button parameters follow only the sector.
		if (startBtnController != null)
			startBtnController.SetParams(inited || sector == 0 || sector == 3 || sector == 2);
	}

	/// <summary>
	/// Gives the wheel sector 1 as its target so a running spin can stop; lostConnection then makes
	/// SlowDownUpdate reset at the stop.
	/// </summary>
	public override void LostConnection()
	{
		PlaySector(1);
		lostConnection = true;
		startBtnController.SetParams(false);
	}

	/// <summary>
	/// The lost-connection flag is kept during a spin so that spin still resets when it stops.
	/// </summary>
	public override void EstablishConnection()
	{
		if (!started)
		{
			lostConnection = false;
		}
		waitForGetRoulleteReward = false;
	}

	/// <summary>
	/// Sets the target and the copy OnGameData checks, and selects the Normal paws timing for the
	/// scale-back.
	/// </summary>
	public void PlaySector(int sectorIndex)
	{
		sector = sectorIndex;
		effectSector = sector;
		slowdownType = SlowdownType.Normal;

	}

	private void StartRotate()
	{
		startSpinTime = Time.time;

		started = true;
		// Sector -1 makes AccelUpdate coast until OnRotate or LostConnection supplies a target.
		sector = -1;
		PlayDragonPawsScaleEffect(true);
		PlayWindFadeEffect(true, WIND_SHOW_TIME);
		PlaySmoothSectorFadeEffect(true, SMOOTH_SECTOR_SHOW_TIME);
	}

	/// <summary>
	/// Maps a sector to its stop angle at 30 degrees each: (12 - index) * 30, with 360 wrapped to
	/// 0. Index 0 gives 0 and index 3 gives 270.
	/// </summary>
	private float GetAngleBySector(int sectorIndex)
	{
		float angleForProceed = 30f;
		float answerAngle = (12 - sectorIndex) * angleForProceed;
		return answerAngle >= MAX_ANG ? answerAngle - MAX_ANG : answerAngle;
	}

	/// <summary>
	/// Adds 360 until the value is not negative; values of 360 or more are returned unchanged.
	/// Since the angle only decreases from 0, it always ends in 0..360.
	/// </summary>
	private float GetAngle(float input)
	{
		float output = input;
		for (; output < 0; output += MAX_ANG)
		{ }

		return output;
	}

	/// <summary>
	/// Returns degrees for this step. At or above 15 degrees per second the speed drops by 345 per
	/// second each second (6.9 per 0.02 s step), or by a factor of 0.6 when forced. Below 15 a
	/// fixed 30 degrees per second keeps the wheel moving until it reaches the stop.
	/// </summary>
	float GetSpinSlowdownSpeed()
	{
		float calcSpinSpeed = 0;
		if (spinSlowdownSpeed < 15)
		{
			calcSpinSpeed = 30;
		}
		else
		{
			if (forceSlowdown)
			{
				spinSlowdownSpeed *= 0.6f;
			}
			else
			{
				spinSlowdownSpeed -= 345 * Time.deltaTime;
			}
			calcSpinSpeed = spinSlowdownSpeed;
		}
		return calcSpinSpeed * Time.deltaTime;
	}

	/// <summary>
	/// Reports whether the wheel angle is inside the 60-degree window from which braking should
	/// start for the given sector. A sector value outside these cases never allows braking, so the
	/// wheel keeps coasting.
	/// </summary>
	private bool CanRouletteSlowdown(SectorType sector, float rouletteAngle)
	{
		int sectorAngle = (int)GetAngleBySector((int)sector);
		// Reads the field angle, normalised and truncated to whole degrees.
		int currentAngle = (int)GetAngle(this.angle);

		bool ret = false;

		switch(sector)
		{
			case SectorType.Attack:
				ret = (currentAngle >= 0 && currentAngle <= 30) ||
					(currentAngle >= 330 && currentAngle <= 360);
				break;

			case SectorType.Gold1:
				ret = (currentAngle >= 300 && currentAngle <= 359);
				break;
				
			case SectorType.StealSpin:
				ret = (currentAngle >= 270 && currentAngle <= 330);
				break;
				
			case SectorType.StealGold:
				ret = (currentAngle >= 240 && currentAngle <= 300);
				break;

			case SectorType.Gold2:
				ret = (currentAngle >= 210 && currentAngle <= 270);
				break;

			case SectorType.Egg:
				ret = (currentAngle >= 180 && currentAngle <= 240);
				break;

			case SectorType.PvP:
				ret = (currentAngle >= 150 && currentAngle <= 210);
				break;

			case SectorType.Gold3:
				ret = (currentAngle >= 120 && currentAngle <= 180);
				break;

			case SectorType.Dragon:
				ret = (currentAngle >= 90 && currentAngle <= 150);
				break;

			case SectorType.SpinBottle:
				ret = (currentAngle >= 60 && currentAngle <= 120);
				break;

			case SectorType.Gold4:
				ret = (currentAngle >= 30 && currentAngle <= 90);	
				break;

			case SectorType.Defence:
				ret = (currentAngle >= 0 && currentAngle <= 60);
				break;
		}

		if (ret)
		{
			ILogger.Instance.Send("fTest Sector == " + sector + "  CurAngle == " + currentAngle);
		}
		
		return ret;
	}
	#endregion

	#region Events
	/// <summary>
	/// Applies the server's game data: spin count, frozen-spin state and timers, free-spin maximum
	/// and refill timeout, then the extra or countdown text, the auto-spin stop and the
	/// out-of-spins message flag.
	/// </summary>
	public override void OnGameData(Command cmd)
	{
		if(cmd != null)
		{
			if(!String.IsNullOrEmpty(cmd.Json))
			{
				Hashtable data = cmd.Body as Hashtable;
				// After a spin-bottle win or an evil-dragon removal the new count is written and
				// the count animation is marked active. While any other count animation runs, the
				// value is not overwritten.
				if(effectSector == (int)SectorType.SpinBottle || isEvilDragonSpins)
				{
					spinBarFrame.SetSpinCount(data.TryGet("spinCount", 0), data.TryGet("maxFreeSpinCount", 0));
					isSpinDragonAnimActive = true;
				}
				else if(!isSpinDragonAnimActive)
				{
					spinBarFrame.SetSpinCount(data.TryGet("spinCount", 0), data.TryGet("maxFreeSpinCount", 0));
				}

				// -1 when the key is missing, which DeactivateInfinitySpins treats as no frozen
				// time.
				infinitySpinEndTime = data.TryGet("infinitySpinEndTime", -1);
				infinitySpinCounter = data.TryGet("infinitySpinCounter", 0);
				needStatrIninitySpinTimer = data.TryGet("infinityTimerActive", false);

				// A positive counter shows the frozen bar; otherwise a non-positive end time turns
				// frozen spins off.
				if(infinitySpinCounter > 0)
				{
					// activate freeze
					ActivateInfinitySpins();
					infinitySpinTimerActive = true;
				}
				else if(infinitySpinEndTime <= 0)
				{
					DeactivateInfinitySpins();
				}

				if (needStatrIninitySpinTimer)
				{
					StartInfinitySpins();
				}

				// One-shot markers: cleared so the next reply uses the normal path.
				isEvilDragonSpins = false;

				effectSector = -1;

				maxFreeSpinCount = data.TryGet("maxFreeSpinCount", 0);
                spinTimeout = data.TryGet("spinTimeout", 0);

                // The extra or countdown text is refreshed unless both an add and a removal are
                // still pending; the count animations refresh it when they end.
                if (addSpinCount <= 0 || removeSpin <= 0)
				{
					SetExtraInfo();
				}
			}
		}

		// Runs even for an empty reply, using the last known count.
		if (spinBarFrame.SpinCount == 0 && isAutoSpinActive)
		{
			StopAutoSpin();
		}

		// Out of spins during a spin sets the message flag; any frozen time clears it.
		if (formManager.isTutorialComplete)
		{
			if (spinBarFrame.SpinCount == 0 &&
				infinitySpinEndTime <= 0 &&
				infinitySpinCounter <= 0 && started)
			{
				isPlayerMustSeeSomeShit = true;
			}
			else if(infinitySpinEndTime > 0 || infinitySpinCounter > 0)
			{
				isPlayerMustSeeSomeShit = false;
			}
		}

		VideoAdsButtonActive();
		SaleButtonActive();
	}

	/// <summary>
	/// Chooses the spin panel text. With frozen spins active the frozen timer is shown. Above the
	/// free maximum it shows the extra count (23 spins with a maximum of 20 shows "extra 3"); at
	/// the maximum it shows "filled"; below it the refill countdown runs with spinTimeout.
	/// </summary>
	void SetExtraInfo()
	{
		if (needStatrIninitySpinTimer)
		{
			if (timeInfinityController != null && !infinitySpinTimerActive)
			{
				timeInfinityController.StartTimer(infinitySpinEndTime);
			}

			infinityVertexModifier.enabled = true;
		}
		else
		{
			if(spinBarFrame.SpinCount > maxFreeSpinCount)
			{
				if(timeController != null && !infinitySpinTimerActive)
				{
					timeController.StopTimer();
				}

				if (extraText != null)
				{
					extraText.text = String.Format("{0} {1}", localizationManager.Translate("extra"), spinBarFrame.SpinCount - maxFreeSpinCount);
				}
				extraVertexModifier.enabled = true;
			}
			else if(spinBarFrame.SpinCount == maxFreeSpinCount)
			{
				if(timeController != null && !infinitySpinTimerActive)
				{
					timeController.StopTimer();
				}
				extraVertexModifier.enabled = true;
				extraText.text = localizationManager.Translate("filled");
			}
			else
			{
				if(extraText != null)
				{
					extraText.text = String.Empty;
				}

				if(timeController != null)
				{
					if(!infinitySpinTimerActive)
					{
						txtSpinBonus.enabled = true;
					}
					timeController.StartTimer(spinTimeout);
				}

				timerVertexModifier.enabled = true;
			}
		}
	}

	/// <summary>
	/// frozenBarEnabled prevents repeated fades: the bar fades in from alpha 0 over 0.5 s, and
	/// fades out once when disabled.
	/// </summary>
	void ShowFrozenBar(bool enabled)
	{
		if (frozenBarFadeEffect != null)
		{
			if (enabled && !frozenBarEnabled)
			{
				frozenBarFadeEffect.SetAlpha(0.0f);
				infinityBar.enabled = true;
				frozenBarEnabled = true;

				if (frozenBarFadeEffect != null)
				{
					frozenBarFadeEffect.AlphaShow(true, 0.5f);
				}
			}
			else if (!enabled && frozenBarEnabled)
			{
				frozenBarFadeEffect.AlphaShow(false, 0.5f);
				frozenBarEnabled = false;
			}
		}
	}

	/// <summary>
	/// Puts the frozen timer at the end time without starting it, hides the normal bonus text and
	/// shows the frozen bar.
	/// </summary>
	private void ActivateInfinitySpins()
	{
		timeInfinityController.StopTimer();
		timeInfinityController.SetTimer(infinitySpinEndTime);
		txtSpinBonus.enabled = false;
		infinityVertexModifier.enabled = true;
		ShowFrozenBar(true);
	}

	/// <summary>
	/// The countdown restarts only on the first call; later calls keep the running timer.
	/// </summary>
	private void StartInfinitySpins()
	{
		if (!infinitySpinActive)
		{
			timeInfinityController.StopTimer();
			timeInfinityController.StartTimer(infinitySpinEndTime);
		}

		ShowFrozenBar(true);

		infinitySpinActive = true;
		infinitySpinTimerActive = true;
	}

	/// <summary>
	/// Also zeroes the end time and counter, so StartButtonClick no longer lets a spin start on
	/// frozen time.
	/// </summary>
	private void DeactivateInfinitySpins()
	{
		timeInfinityController.StopTimer();
		txtSpinBonus.enabled = true;
		ShowFrozenBar(false);

		infinitySpinActive = false;
		infinitySpinTimerActive = false;
		infinitySpinEndTime = 0;
		infinitySpinCounter = 0;
	}

	private void onEndTimer()
	{
		ClientTransportManager.SendCommand("gameData");
	}

	/// <summary>
	/// Frozen time has run out: it clears the frozen state locally, then asks the server for
	/// current counts.
	/// </summary>
	private void onEndInfinityTimer()
	{
		DeactivateInfinitySpins();
		ClientTransportManager.SendCommand("gameData");
	}
	#endregion

	#region Auto spins mode
	/// <summary>
	/// Enabling fades in the highlight, keeps the start button pressed and sets auto-spin.
	/// Disabling only moves the hold deadlines and clears the button's auto flag; isAutoSpinActive
	/// stays set, which lets a hidden form resume auto-spin, and StopAutoSpin clears it.
	/// </summary>
	public void EnableAutoSpin(bool isEnable)
	{
		if (isEnable)
		{
			if (!isAutoSpinActive)
			{
				if (!autoSpinFadeEffect.gameObject.activeSelf)
				{
					autoSpinFadeEffect.gameObject.SetActive(true);
				}

				autoSpinFadeEffect.AlphaShow(true, 0.5f);
				formManager.EnableAutoSpinEndClicker(true);
			}

			// CanUnpress false keeps the button down so every fixed step looks like a held press.
			startBtnController.IsAutoSpinActive = true;
			startBtnController.CanUnpress = false;
			if (!startBtnController.IsPressed)
			{
				startBtnController.OnDownEvent(true);
			}
			isAutoSpinActive = true;
			isAutoSpinAfterHide = false;
		}
		else
		{
			autoSpinEffectTime = Time.time + WAIT_AUTO_SPIN_EFFECT_TIME;
			autoSpinActivateTime = Time.time + WAIT_AUTO_SPIN_TIME;

			if (isAutoSpinActive)
			{
				startBtnController.IsAutoSpinActive = false;
			}
		}
	}

	/// <summary>
	/// Ends auto-spin completely. EnableAutoSpin(false) runs while isAutoSpinActive is still true
	/// so the button's auto flag clears; the flag itself is cleared last.
	/// </summary>
	public void StopAutoSpin()
	{
		EnableAutoSpin(false);

		if (isAutoSpinActive)
		{
			startBtnController.CanUnpress = true;
			if (startBtnController.IsPressed)
			{
				startBtnController.OnDownEvent(false);
			}
			autoSpinFadeEffect.AlphaShow(false, 0.3f);
			isAutoSpinEffectActive = false;
		}

		autoSpinMiddleFadeEffect.Reset();
		autoSpinMiddleFadeEffect.SetAlpha(0.0f);

		formManager.EnableAutoSpinEndClicker(false);
		isAutoSpinActive = false;
	}

	/// <summary>
	/// Runs every fixed step. It updates the dragon icon, then handles hold-to-auto-spin: after 0.5
	/// s of holding it shows the middle highlight and three staggered animations, and after the
	/// activation delay it turns on auto-spin.
	/// </summary>
	private void UpdateAutoSpinCheck()
	{
		SetDragonButtonImageState();
		
		// Nothing happens before the first island or before the tutorial ends.
		if (IslandCollection.Instance.LastIslandId == 0 || !formManager.isTutorialComplete)
			return;


		// While a prize or coin effect runs the deadlines keep moving, so the hold is measured
		// from when the effect ends.
		if (isPrizeEffectPlaying || IsCoinEffectPlaying())
		{
			autoSpinEffectTime = Time.time + WAIT_AUTO_SPIN_EFFECT_TIME;
			autoSpinActivateTime = Time.time + WAIT_AUTO_SPIN_TIME;
			return;
		}

		// Continues only when the button is held and auto-spin is off, or when auto-spin is being
		// resumed after the form was shown again.
		if (!startBtnController.IsPressed || isAutoSpinActive)
		{
			if (!isAutoSpinAfterHide)
			{
				return;
			}
		}

		if (base.IsInAnimation || CameraBehaviour.Instance.IsInAnimation || formManager.IsMessageBoxOpen())
		{
			return;
		}

		if (!isAutoSpinEffectActive && Time.time > autoSpinEffectTime)
		{
			isAutoSpinEffectActive = true;
			if (!autoSpinMiddleFadeEffect.gameObject.activeSelf)
			{
				autoSpinMiddleFadeEffect.gameObject.SetActive(true);
			}

			autoSpinMiddleFadeEffect.AlphaShow(true, 0.5f);
			ILogger.Instance.Send("fTest AUTO SPIN MIDDLE == " + Time.time);

			if (Input.GetMouseButton(0))
			{
				float effectTime = 0.0f;
				float midDelta = 100f;

				// Starts 0.6 s apart, with midDelta 100, 85 and 70.
				for (int i = 0; i < MAX_AUTO_SPIN_EFFECT; ++i)
				{
					autoSpinEffectList[i].Enable();
					autoSpinEffectList[i].PlayAnim(effectTime, midDelta);
					effectTime += 0.6f;
					midDelta -= 15f;
				}
			}
		}
		// Reaching the deadline turns on auto-spin and may show the first-time message.
		if (Time.time > autoSpinActivateTime)
		{
			EnableAutoSpin(true);
			ShowAutoSpinMessage();
		}

		// Releasing before auto-spin starts fades the middle highlight out.
		if (Input.GetMouseButtonUp(0) && isAutoSpinEffectActive && !isAutoSpinActive)
		{
			autoSpinMiddleFadeEffect.AlphaShow(false, 0.3f);
		}
	}

	/// <summary>
	/// If auto-spin was on when the form was hidden, it resumes after autoSpinActivateDelay rather
	/// than the full hold time.
	/// </summary>
	private void CheckAutoSpinAfterShow()
	{
		if (isAutoSpinActive)
		{
			isAutoSpinAfterHide = true;
			autoSpinEffectTime = Time.time + WAIT_AUTO_SPIN_EFFECT_TIME;
			autoSpinActivateTime = Time.time + autoSpinActivateDelay;
		}
	}

	public void SetWaitAnimationTime(FormType formType)
	{
		switch(formType)
		{
			// Что бы моментальный спин не выключал автоспин
			case FormType.MapForm:
				// 1.7 s after the map form, 0.8 s (WIND_SHOW_TIME) otherwise.
				autoSpinActivateDelay = 1.7f;
				break;
			default:
				autoSpinActivateDelay = WIND_SHOW_TIME;
				break;
		}
	}

	public void AutoSpinMessageDisable()
	{
		isAutoSpinMessageActive = false;
	}

	/// <summary>
	/// Shows the auto-spin explanation once across sessions by storing the preference. While it is
	/// open, SectorEffectWaitUpdate holds back the reward until AutoSpinMessageDisable is called.
	/// </summary>
	void ShowAutoSpinMessage()
	{
		if (isFirstAutoSpin && !isAutoSpinMessageActive)
		{
			PlayerPrefs.SetInt("FirstAutoSpin", 0);
			PlayerPrefs.Save();
			isAutoSpinMessageActive = true;
			formManager.OpenMessageBox(MessageBoxType.AutoSpinMode);
		}
	}
	#endregion

	/// <summary>
	/// Uses the same gates as StartButtonClick, except the trick ability, to dim the dragon icon to
	/// half alpha when a press would be ignored. During auto-spin a blocked state leaves the alpha
	/// unchanged.
	/// </summary>
	void SetDragonButtonImageState()
	{
		bool isEnable = true;
		if (IsInAnimation || !formManager.canUseRouletteBtn
			|| (formManager.isAdvTutorialActive && !formManager.CanAdvUseBtn)
			|| ((formManager.IsMessageBoxOpen()) && IsInAnimationOrPrizeEffect)
			|| (CameraBehaviour.Instance.IsInAnimation) || (InTutorialLock))
		{
			isEnable = false;
		}
		// бонус на спин, если анимация вывода открыта
		if (isPrizeEffectPlaying && !IsCoinEffectPlaying())
		{
			isEnable = false;
		}
		// если любая форма находишься в процессе activating
		if (formManager.IsFormAnimationActive())
		{
			isEnable = false;
		}

		if (!isEnable)
		{
			if (!isAutoSpinActive)
			{
				buttonDragonIconFadeEffect.SetAlpha(0.5f);
			}
		}
		else
		{
			buttonDragonIconFadeEffect.SetAlpha(1);
		}
	}

	/// <summary>
	/// Leaving the button before auto-spin has started cancels the pending hold.
	/// </summary>
	private void OnRedButtonExit(object sender, EventArgs e)
	{
		if (!isAutoSpinActive)
		{
			StopAutoSpin();
		}
	}

	#region Effects
	private void PlayWindFadeEffect(bool show, float time)
	{
		if (windFadeEffect != null)
		{
			// The panel is re-enabled before fading, since SetFramesData deactivates it.
			if (!windEffectPanel.gameObject.activeSelf)
			{
				windEffectPanel.gameObject.SetActive(true);
			}

			windFadeEffect.AlphaShow(show, time);
		}
	}

	private void PlaySmoothSectorFadeEffect(bool show, float time)
	{
		if(smoothSectorFadeEffect != null)
		{
			if(!smoothSectorFadeEffect.gameObject.activeSelf)
			{
				smoothSectorFadeEffect.gameObject.SetActive(true);
			}

			smoothSectorFadeEffect.AlphaShow(show, time);
		}

	}

	/// <summary>
	/// Grows the paws to 1.05 over 1 s when a spin starts, and returns them to 1.0 over the time
	/// for the current slowdownType.
	/// </summary>
	private void PlayDragonPawsScaleEffect(bool rouletteStart)
	{
		if (rouletteStart)
		{
			List<Vector3> scales = new List<Vector3>() 
			{
				new Vector3(1.05f, 1.05f, 1.05f)
			};

			List<float> scaleTime = new List<float>()
			{
				1f
			};

			dragonPawsScaleEffect.Scale(scales, scaleTime);
		}
		else
		{
			List<Vector3> scales = new List<Vector3>()
			{
				new Vector3(1.0f, 1.0f, 1.0f)
			};

			List<float> scaleTime = new List<float>()
			{
				pawsScaleTime[(int)slowdownType]
			};

			dragonPawsScaleEffect.Scale(scales, scaleTime);
		}
	}

	#endregion

	private void CheckSectorToShowMessageToBuild()
	{
	}

	/// <summary>
	/// Restores busy and effect state for a sector and replays the prize effect for Attack,
	/// StealSpin and StealGold only; other types only set the state.
	/// </summary>
	public void PlayWaitingFx(SectorType type, bool fxReady, bool useAbil, bool isPrizeFx)
	{
		effectReady = fxReady;
		useAbilityEffect = useAbil;
		isPrizeEffectPlaying = isPrizeFx;
		sector = (int)type;

		switch (type)
		{
			case SectorType.Attack:
				formManager.PlaySound("rune_attack");
				PlayPrizeEffect("roulette_attack", centerPos, type, DefendType.None);
				 break;
			case SectorType.StealSpin:
				formManager.PlaySound("rune_steal");
				PlayPrizeEffect("roulette_spin_steal", centerPos, type, DefendType.None);
				break;
			case SectorType.StealGold:
				formManager.PlaySound("rune_steal");
				PlayPrizeEffect("roulette_gold_steal", centerPos, type, DefendType.None);
				break;
		}
	}

	/// <summary>
	/// Starts the effect for a landed sector. Gold sectors play coins and finish at once, unless
	/// the evil dragon comes, in which case OnCoinEffectReady finishes them. Other sectors go
	/// through PlayPrizeEffect, whose completion handler sets effectReady.
	/// </summary>
	private void CreateSectorEffect(int sector, int shieldType, bool addShield)
	{
		// Positions are recomputed each time because the form may have moved.
		goldPos = Utils.GetGuiWorldPosition(goldEffectHolder.transform, config);
		centerPos = Utils.GetGuiWorldPosition(cetnerEffectHolder.transform, config);
		rouletteShieldType = (DefendType)shieldType;

		SectorType sceterType = (SectorType)sector;

		// An evil-dragon attack replaces the sector effect and plays only when the player owns
		// dragons.
		if(isMainDragonAttack)
		{
			if(DragonsManager.Instance.DragonsDictionary != null && DragonsManager.Instance.DragonsDictionary.Count > 0)
			{
				formManager.PlaySound("rune_evil_dragon");
				PlayPrizeEffect("roulette_enemy", centerPos, sceterType, DefendType.None);
			}
			else
			{
				formManager.PlaySound("steal_impossible");
			}
		}
		else
		{
			switch (sceterType)
			{
				case SectorType.Attack:
					formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.AttackFirstSector, true);
					formManager.PlaySound("rune_attack");
					PlayPrizeEffect("roulette_attack", centerPos, sceterType, DefendType.None);
					break;
				case SectorType.Gold1:
					formManager.PlaySound("win_medium");
					CoinEffect = formManager.CreateEffect("coins2", goldPos) as CoinsSectorFxBehaviour;
					if(isEvilDragonCome)
					{
						CoinEffect.onHalfLifeTime += OnCoinEffectReady;
					}
					else
					{
						// With no spins left, the out-of-spins box is shown at the coin effect's
						// half-life.
						if(spinBarFrame.SpinCount == 0) 
							CoinEffect.onHalfLifeTime += OnSimpleCoinEffectReady;

						effectReady = true;
						useAbilityEffect = false;
					}
					formManager.BonusButtonClicked(false);
					CheckSectorToShowMessageToBuild();
					CheckDailyBonus();
					break;
				case SectorType.StealSpin:
					formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.SpinFirstSector, true);
					formManager.PlaySound("rune_steal");
					PlayPrizeEffect("roulette_spin_steal", centerPos, sceterType, DefendType.None);
					break;
				case SectorType.StealGold:
					formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.GoldFirstSector, true);
					formManager.PlaySound("rune_steal");
					PlayPrizeEffect("roulette_gold_steal", centerPos, sceterType, DefendType.None);
					break;
				case SectorType.Gold2:
					formManager.PlaySound("win_big");
					CoinEffect = formManager.CreateEffect("coins3", goldPos) as CoinsSectorFxBehaviour;
					if(isEvilDragonCome)
					{
						CoinEffect.onHalfLifeTime += OnCoinEffectReady;
					}
					else
					{
						if (spinBarFrame.SpinCount == 0)
							CoinEffect.onHalfLifeTime += OnSimpleCoinEffectReady;

						effectReady = true;
						useAbilityEffect = false;
					}
					formManager.BonusButtonClicked(false);
					CheckDailyBonus();

					break;
				case SectorType.Egg:
					formManager.PlaySound("rune_egg");
					PlayPrizeEffect("roulette_egg", centerPos, sceterType, DefendType.None);
					formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.Egg4Event, true);
					formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ThirdEggStart, true);
					formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.SecondEgg, true);
					formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.EggFirstMessage, true);
					break;
				case SectorType.PvP:
					if (DragonsManager.Instance.DragonsDictionary != null && DragonsManager.Instance.DragonsDictionary.Count > 0)
					{
						formManager.PlaySound("rune_arena");
						PlayPrizeEffect("roulette_versus", centerPos, sceterType, DefendType.None);
					}
					else
					{
						formManager.PlaySound("steal_impossible");
					}
					break;
				case SectorType.Gold3:
					formManager.PlaySound("win_small");
					CoinEffect = formManager.CreateEffect("coins1", goldPos) as CoinsSectorFxBehaviour;
					if(isEvilDragonCome)
					{
						CoinEffect.onHalfLifeTime += OnCoinEffectReady;
					}
					else
					{
						if (spinBarFrame.SpinCount == 0)
							CoinEffect.onHalfLifeTime += OnSimpleCoinEffectReady;

						effectReady = true;
						useAbilityEffect = false;
					}
					formManager.BonusButtonClicked(false);
					CheckSectorToShowMessageToBuild();
					CheckDailyBonus();

					break;
				case SectorType.Dragon:
					formManager.PlaySound("rune_assault");
					PlayPrizeEffect("roulette_dragon", centerPos, sceterType, DefendType.None);
					formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PveEventPrepare, true);
					break;
				case SectorType.SpinBottle:
					formManager.PlaySound("rune_spin");
					PlayPrizeEffect("roulette_spin", centerPos, sceterType, DefendType.None);
					break;
				case SectorType.Gold4:
					formManager.PlaySound("win_big");
					CoinEffect = formManager.CreateEffect("coins4", goldPos) as CoinsSectorFxBehaviour;
					if(isEvilDragonCome)
					{
						CoinEffect.onHalfLifeTime += OnCoinEffectReady;
					}
					else
					{
						if (spinBarFrame.SpinCount == 0)
							CoinEffect.onHalfLifeTime += OnSimpleCoinEffectReady;

						effectReady = true;
						useAbilityEffect = false;
					}
					formManager.BonusButtonClicked(false);
					CheckDailyBonus();

					break;
				case SectorType.Defence:
					formManager.PlaySound("rune_defence");
					PlayPrizeEffect("roulette_shield", centerPos, sceterType, (DefendType)shieldType);
					break;
			}
		}
	}

	/// <summary>
	/// Marks the effect finished and clears the busy sector so a tutorial step can continue.
	/// </summary>
	private void ResetStateForTutorial()
	{
		effectReady = true;
		useAbilityEffect = false;
		isPrizeEffectPlaying = false;
		formManager.BonusButtonClicked(false);
		sector = -1;
	}
	#region Sector waiting effects
	/// <summary>
	/// Only stores the parameters; RestoreWaitingEffect replays them after the server confirms.
	/// </summary>
	public void SetWaitingEffect(SectorType type, bool fxReady, bool useAbil, bool isPrizeFx)
	{
		waitingFxSector = type;
		waitingЕffectReady = fxReady;
		waitingUseAbilityEffect = useAbil;
		waitingIsPrizeEffectPlaying = isPrizeFx;
	}

	public void RestoreWaitingEffect()
	{
		// The callback is added just before sending and removed in OnRestoreSector, so it fires
		// once per restore.
		ClientTransportManager.Instance.Transport.AddCallback("repeatSectorEffect", OnRestoreSector);
		ClientTransportManager.Instance.Transport.SendCommand("repeatSectorEffect");
	}

	private void OnRestoreSector(Command cmd)
	{
		PlayWaitingFx(waitingFxSector, waitingЕffectReady, waitingUseAbilityEffect, waitingIsPrizeEffectPlaying);
		ClientTransportManager.Instance.Transport.RemoveCallback("repeatSectorEffect", OnRestoreSector);
	}
	#endregion
	/// <summary>
	/// Plays the shine at pos and the sector badge above the centre arrow, then attaches the
	/// completion handler for the sector type. Each handler detaches itself and sets or chains to
	/// effectReady.
	/// </summary>
	private void PlayPrizeEffect(string effectName, Vector3 pos, SectorType sectorType, DefendType defType)
	{
		// This local position, with the extra 15 offset, hides the field centerPos.
		Vector3 centerPos = Utils.GetGuiWorldPosition(cetnerEffectHolder.transform, config, 15.0f);

		// Set before the effects start so presses and auto-spin stay blocked until a handler
		// clears it.
		isPrizeEffectPlaying = true;
		fxManager.CreateEffect("bonus_roulette_shine", pos);
		RouletteSectorFxBehavior rouletteEffect = fxManager.CreateEffect("bonus_roulette", centerPos) as RouletteSectorFxBehavior;
		if (rouletteEffect != null)
		{
			rouletteEffect.SetParams(effectName, defType);
			switch (sectorType)
			{
				case SectorType.Attack:
					rouletteEffect.onBehaviorComplete += OnAttackEffectReady;
					break;

				case SectorType.StealSpin:
				case SectorType.StealGold:
					rouletteEffect.onBehaviorComplete += OnStealEffectReady;
					break;

				case SectorType.Defence:
					rouletteEffect.onBehaviorComplete += OnDefenceEffectReady;
					break;

				case SectorType.SpinBottle:
					rouletteEffect.onBehaviorComplete += OnSpinsEffectReady;
					break;

				case SectorType.Egg:
					rouletteEffect.onBehaviorComplete += OnEggEffectReady;
					rouletteEffect.onScaleDownStart += OnEggEffectScaleDown;
					break;

				case SectorType.PvP:
					rouletteEffect.onBehaviorComplete += OnAttackPVPEffectReady;
					break;

				// An evil-dragon attack landing on the dragon sector moves to the PvP scene rather
				// than the dragon map.
				case SectorType.Dragon:
					if (isMainDragonAttack)
					{
						rouletteEffect.onBehaviorComplete += OnAttackPVPEffectReady;
					}
					else
					{
						rouletteEffect.onBehaviorComplete += OnDragonEffectReady;
					}
					break;
					
				default:
					rouletteEffect.onBehaviorComplete += OnPrizeEffectReady;
					break;
			}
		}
	}

	/// <summary>
	/// Plays the failed-sector badge and shows the warning text with a scale and fade. Setting
	/// sector to -1 frees IsInAnimation.
	/// </summary>
	private void PlayHaveNoBuildEffect(string topText, string bottomText, string effectName, Vector3 pos, SectorType sectorType)
	{
		Vector3 centerPos = Utils.GetGuiWorldPosition(cetnerEffectHolder.transform, config, 15.0f);
		RouletteBrokenSectorFxBehavior brokenRouletteEffect = fxManager.CreateEffect("bonus_roulette_fail", centerPos) as RouletteBrokenSectorFxBehavior;
		if (brokenRouletteEffect != null)
		{
			brokenRouletteEffect.SetParams(effectName);
			brokenRouletteEffect.onBehaviorComplete += OnPrizeEffectReady;
			brokenRouletteEffect.onAnimationComplete += OnPrizeAnimationReady;
		}

		warningText.gameObject.SetActive(true);
		warningTopText.text = localizationManager.Translate(topText);
		warningBottomText.text = localizationManager.Translate(bottomText);
		warningTextScaleEffect.transform.localScale = Vector3.zero;
		warningTextScaleEffect.PlayFormShowScaleAnimation();
		warningTextFadeEffect.AlphaShow(true, 0.3f);
		sector = -1;
	}

	/// <summary>
	/// Moves to the attack scene once the enemy island is loaded. Otherwise it keeps the sender,
	/// shows the loading indicator and polls OnWaitAttackIsladUpdate, which calls back here when
	/// the island is ready.
	/// </summary>
	private void OnAttackEffectReady(object sender, EventArgs e)
	{
		if (isEnemyIslandLoadReady)
		{
			effectReady = true;
			useAbilityEffect = false;
			isPrizeEffectPlaying = false;
			fxBehaviourCompleteSender = null;

			SetLoadingVisible(false);

			IslandCollection.Instance.InstantiateDeferredIslands();
			RouletteSectorFxBehavior rouletteEffect = sender as RouletteSectorFxBehavior;
			if (rouletteEffect != null)
			{
				rouletteEffect.onBehaviorComplete -= OnAttackEffectReady;
				AttackFxTransition attackFxBehavior = fxManager.GetAttackTransitionFxBehaviour() as AttackFxTransition;
				attackFxBehavior.SetAdditionalParams("roulette_attack_start", "roulette_attack_end");
				attackFxBehavior.Play();
				formManager.MoveToScene(CameraPositions.Attack, true);
			}
			// isPrizeEffectPlaying is already false here, so the bonus buttons are released.
			formManager.BonusButtonClicked(isPrizeEffectPlaying);
		}
		else
		{
			fxBehaviourCompleteSender = sender;
			SetLoadingVisible(true);
			RootGuiControl.OnUpdate += OnWaitAttackIsladUpdate;
		}
	}

	/// <summary>
	/// Shared by the attack and steal waits to pass the finished effect back to its handler.
	/// </summary>
	object fxBehaviourCompleteSender;
	private void OnWaitAttackIsladUpdate(object sender, EventArgs e)
	{
		if (isEnemyIslandLoadReady)
		{
			RootGuiControl.OnUpdate -= OnWaitAttackIsladUpdate;
			OnAttackEffectReady(fxBehaviourCompleteSender, e);
			// Cleared after the re-entry so the next attack waits for a new load signal.
			isEnemyIslandLoadReady = false;
		}
	}

	/// <summary>
	/// Marks the effect done and starts the coliseum transition to the PvP scene; it also ends the
	/// evil-dragon attack state.
	/// </summary>
	private void OnAttackPVPEffectReady(object sender, EventArgs e)
	{
		effectReady = true;
		useAbilityEffect = false;
		isPrizeEffectPlaying = false;
		isMainDragonAttack = false;
		RouletteSectorFxBehavior rouletteEffect = sender as RouletteSectorFxBehavior;
		if (rouletteEffect != null)
		{
			rouletteEffect.onBehaviorComplete -= OnAttackPVPEffectReady;
			AttackFxTransition attackFxBehavior = fxManager.GetAttackTransitionFxBehaviour() as AttackFxTransition;
			attackFxBehavior.SetAdditionalParams("roulette_coliseum_start", "roulette_coliseum_end");
			attackFxBehavior.Play();
			formManager.MoveToScene(CameraPositions.PvP, true);
		}
	}

	/// <summary>
	/// Marks the effect done and hides the scene forms for the map, flagging that the invasion came
	/// from the wheel.
	/// </summary>
	private void OnDragonEffectReady(object sender, EventArgs e)
	{
		effectReady = true;
		useAbilityEffect = false;
		isPrizeEffectPlaying = false;
		RouletteSectorFxBehavior rouletteEffect = sender as RouletteSectorFxBehavior;
		if (rouletteEffect != null)
		{
			rouletteEffect.onBehaviorComplete -= OnDragonEffectReady;
			formManager.FromInvasionRouletteSector = true;
			formManager.HideSceneForms(FormType.MapForm);
		}
	}

	/// <summary>
	/// Same flow as OnAttackEffectReady, but with the theft transition and scene.
	/// </summary>
	private void OnStealEffectReady(object sender, EventArgs e)
	{
		if (isEnemyIslandLoadReady)
		{
			effectReady = true;
			useAbilityEffect = false;
			isPrizeEffectPlaying = false;
			fxBehaviourCompleteSender = null;

			SetLoadingVisible(false);

			IslandCollection.Instance.InstantiateDeferredIslands();
			RouletteSectorFxBehavior rouletteEffect = sender as RouletteSectorFxBehavior;
			if (rouletteEffect != null)
			{
				rouletteEffect.onBehaviorComplete -= OnStealEffectReady;
				AttackFxTransition attackFxBehavior = fxManager.GetAttackTransitionFxBehaviour() as AttackFxTransition;
				attackFxBehavior.SetAdditionalParams("roulette_theft_start", "roulette_theft_end");
				attackFxBehavior.Play();
				formManager.MoveToScene(CameraPositions.Theft, true);
			}
			formManager.BonusButtonClicked(isPrizeEffectPlaying);
		}
		else
		{
			fxBehaviourCompleteSender = sender;
			SetLoadingVisible(true);
			RootGuiControl.OnUpdate += OnWaitStealIsladUpdate;
		}
	}

	private void OnWaitStealIsladUpdate(object sender, EventArgs e)
	{
		if (isEnemyIslandLoadReady)
		{
			RootGuiControl.OnUpdate -= OnWaitStealIsladUpdate;
			OnStealEffectReady(fxBehaviourCompleteSender, e);
			isEnemyIslandLoadReady = false;
		}
	}

	/// <summary>
	/// Chains into the dragon animation with the shield type stored by CreateSectorEffect.
	/// effectReady is set only when that animation finishes, in OnDragonRouletteFxReady.
	/// </summary>
	private void OnDefenceEffectReady(object sender, EventArgs e)
	{
		RouletteSectorFxBehavior rouletteEffect = sender as RouletteSectorFxBehavior;
		if (rouletteEffect != null)
		{
			rouletteEffect.onBehaviorComplete -= OnDefenceEffectReady;
			DragonRouletteFxBehaviour defenceFxBehaviour = fxManager.GetDragonRouletteFxBehaviour() as DragonRouletteFxBehaviour;
			defenceFxBehaviour.onBehaviorComplete += OnDragonRouletteFxReady;
			defenceFxBehaviour.Play();
			defenceFxBehaviour.PlayShieldAnimation(rouletteShieldType);
		}
		formManager.BonusButtonClicked(false);
		SorryBroYouMustSeeSomeShit();
	}

	/// <summary>
	/// Chains into the dragon spin animation and starts the count-up after 0.5 s, stepping every
	/// addSpinTime.
	/// </summary>
	private void OnSpinsEffectReady(object sender, EventArgs e)
	{
		RouletteSectorFxBehavior rouletteEffect = sender as RouletteSectorFxBehavior;
		if (rouletteEffect != null)
		{
			rouletteEffect.onBehaviorComplete -= OnSpinsEffectReady;
			DragonRouletteFxBehaviour defenceFxBehaviour = fxManager.GetDragonRouletteFxBehaviour() as DragonRouletteFxBehaviour;
			defenceFxBehaviour.onBehaviorComplete += OnDragonRouletteFxReady;
			defenceFxBehaviour.Play();
			defenceFxBehaviour.PlaySpinAnimation();
			RootGuiControl.OnUpdate += OnAddSpinsUpdate;
			addSpinWaitTime = Time.time + 0.5f;
		}
	}

	/// <summary>
	/// At the coins' half-life the evil dragon takes spins, with a count-down, or a shield.
	/// OnRemoveShieldOrSpinComplete then ends the effect.
	/// </summary>
	private void OnCoinEffectReady(object sender, EventArgs e)
	{
		CoinEffect.onHalfLifeTime -= OnCoinEffectReady;
		evilDragonFxBehaviour = fxManager.GetEvilDragonRouletteFxBehaviour() as EvilDragonRouletteBehaviour;
		useAbilityEffect = false;
		if (evilDragonFxBehaviour != null)
		{
			if (removeSpin > 0)
			{
				evilDragonFxBehaviour.RemoveSpins();
				evilDragonFxBehaviour.onBehaviorComplete += OnRemoveShieldOrSpinComplete;
				RootGuiControl.OnUpdate += OnRemoveSpinsUpdate;
				addSpinWaitTime = Time.time + 0.5f;
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.EvilDragonEatSpinsMes, true);
			}
			else if (removeShield > 0)
			{
				if (formManager != null)
				{
					formManager.PlaySound("rune_defence_dragon");
				}
				evilDragonFxBehaviour.RemoveShield();
				evilDragonFxBehaviour.onBehaviorComplete += OnRemoveShieldOrSpinComplete;
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.EvilDragonEatShieldMes, true);
			}
		}
	}

	/// <summary>
	/// One-shot: shows the out-of-spins box if one is flagged.
	/// </summary>
	private void OnSimpleCoinEffectReady(object sender, EventArgs e)
	{
		CoinEffect.onHalfLifeTime -= OnSimpleCoinEffectReady;

		SorryBroYouMustSeeSomeShit();
	}

	/// <summary>
	/// Final step of the evil-dragon chain: zeroes both removal counts and marks the effect
	/// finished.
	/// </summary>
	private void OnRemoveShieldOrSpinComplete(object sender, EventArgs e)
	{
		evilDragonFxBehaviour.onBehaviorComplete -= OnRemoveShieldOrSpinComplete;
		removeShield = 0;
		removeSpin = 0;
		effectReady = true;
		useAbilityEffect = false;

		SorryBroYouMustSeeSomeShit();
	}

	/// <summary>
	/// Counts the panel down to the server total. formManager.Spins already excludes the removed
	/// spins, so it shows Spins plus the remaining removeSpin. With Spins 7 and removeSpin 3 the
	/// panel shows 9, 8, then 7.
	/// </summary>
	private void OnRemoveSpinsUpdate(object sender, EventArgs e)
	{
		if (Time.time > addSpinWaitTime)
		{
			removeSpin--;

			// The last step stops the animation flag, so OnGameData may write counts again.
			if (removeSpin <= 0)
			{
				isSpinDragonAnimActive = false;
				RootGuiControl.OnUpdate -= OnRemoveSpinsUpdate;
			}
			else
			{
				addSpinWaitTime = Time.time + addSpinTime;
			}

			if (formManager.Spins > maxFreeSpinCount)
			{
				if (timeController != null && !infinitySpinTimerActive)
				{
					timeController.StopTimer();
				}

				if (extraText != null)
				{
					extraText.text = String.Format("{0} {1}", localizationManager.Translate("extra"), formManager.Spins + removeSpin - maxFreeSpinCount);
				}
				extraVertexModifier.enabled = true;
				spinBarFrame.SetSpinCount(formManager.Spins + removeSpin, maxFreeSpinCount);
			}
			else
			{
				spinBarFrame.SetSpinCount(formManager.Spins + removeSpin, maxFreeSpinCount);
			}

			if (removeSpin <= 0)
			{
				SetExtraInfo();
			}
		}
	}


	/// <summary>
	/// Counts the panel up. formManager.Spins already includes the new spins, so it shows Spins
	/// minus the remaining addSpinCount. With Spins 12, 3 added and a maximum of 10: 10 plain, then
	/// "extra 1", then "extra 2".
	/// </summary>
	private void OnAddSpinsUpdate(object sender, EventArgs e)
	{
		if (Time.time > addSpinWaitTime)
		{
			addSpinCount--;

			if (addSpinCount <= 0)
			{
				isSpinDragonAnimActive = false;
				RootGuiControl.OnUpdate -= OnAddSpinsUpdate;
			}
			else
			{
				addSpinWaitTime = Time.time + addSpinTime;
			}

			// The extra text is used only once the shown value passes the free maximum.
			if (formManager.Spins - addSpinCount > maxFreeSpinCount)
			{
				if (timeController != null && !infinitySpinTimerActive)
				{
					timeController.StopTimer();
				}

				if (extraText != null)
				{
					extraText.text = String.Format("{0} {1}", localizationManager.Translate("extra"), formManager.Spins - addSpinCount - maxFreeSpinCount);
				}
				extraVertexModifier.enabled = true;
				spinBarFrame.SetSpinCount(formManager.Spins - addSpinCount, maxFreeSpinCount);
			}
			else
			{
				spinBarFrame.SetSpinCount(formManager.Spins - addSpinCount, maxFreeSpinCount);
			}

			if (addSpinCount <= 0)
			{
				SetExtraInfo();
			}
		}
	}

	/// <summary>
	/// Common end for the defence and spin dragon animations: it clears every busy flag, detaches
	/// itself and releases the bonus buttons.
	/// </summary>
	private void OnDragonRouletteFxReady(object sender, EventArgs e)
	{
		effectReady = true;
		useAbilityEffect = false;
		isPrizeEffectPlaying = false;
		DragonRouletteFxBehaviour rouletteEffect = sender as DragonRouletteFxBehaviour;
		if (rouletteEffect != null)
		{
			rouletteEffect.onBehaviorComplete -= OnDragonRouletteFxReady;
		}
		formManager.BonusButtonClicked(false);
		SorryBroYouMustSeeSomeShit();
	}

	private void OnEggEffectReady(object sender, EventArgs e)
	{
		effectReady = true;
		useAbilityEffect = false;
		isPrizeEffectPlaying = false;
		RouletteSectorFxBehavior rouletteEffect = sender as RouletteSectorFxBehavior;
		if (rouletteEffect != null)
		{
			rouletteEffect.onBehaviorComplete -= OnEggEffectReady;
		}
		formManager.BonusButtonClicked(false);
	}

	/// <summary>
	/// As the egg badge shrinks it opens the dragons box, with the tap hand only when no ability
	/// caused the win, passes the egg-drop flag and clears it. Sector -1 frees IsInAnimation.
	/// </summary>
	private void OnEggEffectScaleDown(object sender, EventArgs e)
	{
		RouletteSectorFxBehavior rouletteEffect = sender as RouletteSectorFxBehavior;
		if (rouletteEffect != null)
		{
			rouletteEffect.onScaleDownStart -= OnEggEffectScaleDown;
		}
		bool showTapHand = !useAbilityEffect;
		formManager.OpenMessageBox(MessageBoxType.Dragons, showTapHand, eggPrize);
		eggPrize = false;
		sector = -1;
	}

	/// <summary>
	/// Default completion: clears the busy flags and releases the bonus buttons.
	/// </summary>
	private void OnPrizeEffectReady(object sender, EventArgs e)
	{
		effectReady = true;
		useAbilityEffect = false;
		isPrizeEffectPlaying = false;
		RouletteSectorFxBehavior rouletteEffect = sender as RouletteSectorFxBehavior;
		if (rouletteEffect != null)
		{
			rouletteEffect.onBehaviorComplete -= OnPrizeEffectReady;
		}

		formManager.BonusButtonClicked(isPrizeEffectPlaying);
	}

	/// <summary>
	/// After the failed-sector animation it plays the "no_possible" effect and fades the warning
	/// text out over 1.5 s.
	/// </summary>
	private void OnPrizeAnimationReady(object sender, EventArgs e)
	{
		isPrizeEffectPlaying = false;
		RouletteBrokenSectorFxBehavior rouletteEffect = sender as RouletteBrokenSectorFxBehavior;
		if (rouletteEffect != null)
		{
			rouletteEffect.onAnimationComplete -= OnPrizeAnimationReady;
			fxManager.CreateEffect("no_possible", centerPos);

			warningTextFadeEffect.AlphaShow(false, 1.5f);
		}
	}

	/// <summary>
	/// False when no coin effect has been created.
	/// </summary>
	private bool IsCoinEffectPlaying()
	{
		if (CoinEffect == null)
			return false;
			
		return !CoinEffect.IsFinished;
	}

	/// <summary>
	/// Clears the sector so the hidden form stops reporting busy. EnableAutoSpin(false) leaves
	/// isAutoSpinActive set, so CheckAutoSpinAfterShow can resume auto-spin on the next show.
	/// </summary>
	public override void Hide()
	{
		sector = -1;
		base.Hide();
		InTutorialLock = false;

		if (isAutoSpinActive)
		{
			EnableAutoSpin(false);
		}

		if(onHideRouletteForm != null)
		{
			onHideRouletteForm(this, EventArgs.Empty);
		}

		formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.AttackCantWaitingChangeDisplay, false);
		formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.GoldCantWaitingChangeDisplay, false);
		formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.SpinCantWaitingChangeDisplay, false);
		formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.BuildTutWaitingChangeDisplay, false);

	}

	public override void HideSimple()
	{
		if (isAutoSpinActive)
		{
			EnableAutoSpin(false);
		}
		base.HideSimple();
	}

	#region Form animation
	public void ShowFadeEffect()
	{
		if(fadeFormEffect != null)
		{
			fadeFormEffect.AlphaShow(true, WIND_SHOW_TIME);
		}
	}

	/// <summary>
	/// Refreshes the frames, then fades the content out; onAlphaEvent forwards the finish once and
	/// detaches.
	/// </summary>
	public void PrepareToFade()
	{
		SetFramesData();
		if(fadeFormEffect != null)
		{
			fadeFormEffect.AlphaShow(false, SPIN_TIME);
			fadeFormEffect.OnFadeFinish += onAlphaEvent;
		}
	}

	private void onAlphaEvent(object obj, EventArgs args)
	{
		if(onFadeEffectComplete != null)
		{
			onFadeEffectComplete(obj, args);
		}

		fadeFormEffect.OnFadeFinish -= onAlphaEvent;
	}
	#endregion
	public void SpinPanelActive(bool val)
	{
		spinBonusText.gameObject.SetActive(val);
	}

	/// <summary>
	/// Stored on the start button controller; reads false when there is no controller.
	/// </summary>
	public bool InTutorialLock
	{
		set
		{
			if (startBtnController != null)
				startBtnController.InTutorialLock = value;
		}

		get
		{
			if (startBtnController != null)
				return startBtnController.InTutorialLock;
			return false;
		}
	}

	public void PlayShakeAnimation()
	{
		if(formAnimator != null)
		{
			// Clears queued show and hide triggers so they do not fire after the shake.
			formAnimator.ResetTrigger("Show");
			formAnimator.ResetTrigger("Hide");
			formAnimator.SetTrigger("Shake");
		}
	}

	#region Loading
	void SetLoadingVisible(bool val)
	{
		if (Loading != null)
		{
			Loading.gameObject.SetActive(val);

			if (loadingEffect != null)
			{
				loadingEffect.gameObject.SetActive(val);
				if(val)
				{
					// The indicator is turned by -240 each time it is shown.
					loadingEffect.Rotate(-240);
				}
			}
				
		}
	}
	#endregion
	#endregion
}
