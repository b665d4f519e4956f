/// <summary>
/// Shows a lobby reward panel and, while it is open, periodically flashes a pointing hand over it.
/// Init locates the reward and hand holders and builds their frames. Show starts the reward
/// animation and hooks OnUpdate, which runs the hand through a timed state cycle. Clicking the
/// reward button moves the camera to the roulette position and then calls Hide, which unhooks the
/// update, disables the hand and hides the form once.
/// </summary>
internal class IslandRewardForm : GuiForm
{
	private GuiControl islandRewardHolder;

	private GuiControl handHolder;

	private IslandRewardFrame islandRewardFrame;

	private HandFrame frameHand;

	/// <summary>
	/// Makes Hide's teardown run once per Show; Show clears it again.
	/// </summary>
	private bool closingActive;

	/// <summary>
	/// Seconds before the first hand appearance and between a fade-out and the next cycle.
	/// </summary>
	private float WAIT_HAND_TIME = 5f;

	/// <summary>
	/// Absolute Time.time deadline that the current hand state waits for.
	/// </summary>
	private float handWaitTime;

	private IslandRewardHandState handState = IslandRewardHandState.None;

	private AppConfig config;

	private FxManager fxManager;

	private IPathBuilder pathBuilder;

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type
	{
		get { return FormType.IslandRewardForm; }
	}

	public override string PrefabName
	{
		get { return "IslandRewardForm"; }
	}

	public IslandRewardForm(FormManager formManager, LocalizationManager localizationManager, AppConfig config, FxManager fxManager, IPathBuilder pathBuilder) : base(formManager, localizationManager)
	{
		this.config = config;
		this.fxManager = fxManager;
		this.pathBuilder = pathBuilder;
	}

	public override void Init(UnityEngine.GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		// If the base Init left no root, the controls stay unset.
		if (Root == null || RootControl == null)
		{
			return;
		}
		
		InitControls();
	}

	public void InitControls()
	{
		islandRewardHolder = RootControl.Find("IslandRewardHolder");
		if (islandRewardHolder != null)
		{
			islandRewardFrame = new IslandRewardFrame(formManager, localizationManager, config);
			islandRewardFrame.SetItemFrame(islandRewardHolder.transform);
			islandRewardFrame.OnRewardButtonClick += OnRewardButtonClick;
		}

		handHolder = RootControl.Find("HandHolder");
		if (handHolder != null)
		{
			frameHand = new HandFrame(formManager, localizationManager);
			frameHand.SetItemFrame(RootControl.Find("HandHolder").transform);
		}
	}

	private void OnRewardButtonClick(object sender, System.EventArgs e)
	{
		if(formManager != null)
		{
			formManager.MoveToScene(CameraPositions.Roulette, true);
		}
		Hide();
	}

	private void OnUpdate(object sender, System.EventArgs e)
	{
		// Example: Show at time 10 brings the hand in at 15 and fades it at 16. At 21 the state
		// returns to None, whose deadline has already passed, so the hand shows again on the next
		// frame.
		switch (handState)
		{
			case IslandRewardHandState.None:
				if(UnityEngine.Time.time >= handWaitTime)
				{
					frameHand.Enable();
					frameHand.PlayHandScale();
					frameHand.FadeShow();
					handWaitTime = UnityEngine.Time.time + 1;
					handState = IslandRewardHandState.Wait;
				}
				break;
			case IslandRewardHandState.Wait:
				if (UnityEngine.Time.time > handWaitTime)
				{
					frameHand.PlayHandScale();
					frameHand.FadeHide();
					handWaitTime = UnityEngine.Time.time + WAIT_HAND_TIME;
					handState = IslandRewardHandState.Hide;
				}
				break;
			case IslandRewardHandState.Hide:
				if (UnityEngine.Time.time > handWaitTime)
				{
					handState = IslandRewardHandState.None;
				}
				break;
		}
	}
	
	public override void Show()
	{
		base.Show();

		closingActive = false;
		islandRewardFrame.PlayShowAnimation();
		handWaitTime = UnityEngine.Time.time + WAIT_HAND_TIME;
		// Subscribed on every Show; any earlier subscription is removed first so only one is active.
		RootGuiControl.OnUpdate -= OnUpdate;
		RootGuiControl.OnUpdate += OnUpdate;
	}

	public override void Hide()
	{
		// While formManager.canCloseDragonMessage is false, Hide does nothing and the hand cycle
		// keeps running.
		if (!formManager.canCloseDragonMessage)
		{
			return;
		}
		
		if (!closingActive)
		{
			RootGuiControl.OnUpdate -= OnUpdate;
			frameHand.Disable();
			closingActive = true;
			base.Hide();
		}
	}

	public override void Dispose()
	{
		// Removing a handler that isn't attached has no effect, so this is harmless after Hide.
		RootGuiControl.OnUpdate -= OnUpdate;
		if (islandRewardFrame != null)
		{
			islandRewardFrame.OnRewardButtonClick -= OnRewardButtonClick;
		}
		islandRewardFrame = null;
		islandRewardHolder = null;
		frameHand = null;
		handHolder = null;
		base.Dispose();
	}
}
