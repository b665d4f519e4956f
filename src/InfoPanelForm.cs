/*
 * Runs a lobby header panel that shows the player's gold, level and up to five defence shield
 * slots, and animates changes to them. OnGameData is the entry point for server data: it takes
 * shield names from the command body, snapshots the previous names and either sets the gold text
 * or starts a timed count-up that Update advances each frame through RootGuiControl.OnUpdate.
 * Three StarRatingFrame sprites carry the flights: a shield thrown from the 3D scene, an axe that
 * knocks off the top shield, and the knocked-off shield falling away. Their finish callbacks end
 * in SetShield, which redraws the slot icons from ShieldNames. InitControls must run before any
 * other method, because every method reads the controls it looks up.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using Random = UnityEngine.Random;

/// <summary>
/// Lobby info panel form; besides drawing the header it raises onShowScaleComplete after the intro
/// scale animation and OnAddEffect after a level-up medal effect.
/// </summary>
internal class InfoPanelForm : GuiForm
{
	public event EventHandler onShowScaleComplete;

	public event EventHandler OnAddEffect;

	public override GuiSceneType	Scene	    { get { return GuiSceneType.Lobby; } }
    public override FormType	    Type		{ get { return FormType.InfoPanelForm; } }
	public override string		    PrefabName	{ get { return "InfoPanelForm"; } }

    /// <summary>
    /// Number of shield slots; the slots are looked up as "Shield_1" to "Shield_5", and every
    /// per-slot array is sized by this.
    /// </summary>
    const int SHIELD_COUNT = 5;
    const string THROWING_ITEM_SPRITE_NAME = "evil_axe";
    private FxManager fxManager;

    private AppConfig config;
    private IslandBuildingManager islandBuildingManager;

    private TMPro.TextMeshProUGUI GoldText;
	private TMPro.TextMeshProUGUI LevelText;
   	private Button PlusButton;
	private Button ClickHandler;
   	private GuiControl goldIcon;
   	private GuiControl starIcon;
    private ScaleControlEffect starScaleEfffect;
   	private FadeSpriteEffect goldIconFadeEffect;
    private ScaleControlEffect scaleContentFx;
    private Image[] Shields = new Image[SHIELD_COUNT];
    private ScaleControlEffect[] ShieldScaleEffects = new ScaleControlEffect[SHIELD_COUNT];
    private Animator shieldPanelAnimator;

   	private StarRatingFrame shieldFlyFrame;
    private StarRatingFrame evilAxeFrame;
    private StarRatingFrame removingShield;

    /// <summary>
    /// Start and end times of the current gold count-up, in Time.time seconds; -1 until the first
    /// transition starts.
    /// </summary>
    private float startTime = -1;
    private float finalTime = -1;
    /// <summary>
    /// Gold values the count-up runs between; finalValue also serves as the snap-to value when a
    /// new transition replaces an unfinished one.
    /// </summary>
    private long startValue;
    private long finalValue;
    /// <summary>
    /// Last gold amount shown; -1 means nothing has been shown yet, so the first OnGameData sets
    /// the text directly without animating.
    /// </summary>
    private long GoldCount = -1;

    /// <summary>
    /// Number of non-empty shield names from the latest data; OnGameData can raise it to
    /// SHIELD_COUNT + 1 to mark a full panel, which sends the next thrown shield into the fly-away
    /// branch.
    /// </summary>
    private int currentShieldCount = 0;
    private int prevShieldCount = 0;   

    private bool firstShow = true;
    /// <summary>
    /// Cleared by each throw and set by the first shield flight to finish afterwards, so
    /// "rune_defence_end" plays once per throw.
    /// </summary>
    private bool playShielSound = false;
    private bool goldCoinEffectActive = false;
    private bool inTransition = false;
    /// <summary>
    /// Set just before OnShieldMoveFinish calls SetShield, so the tutorial events in SetShield fire
    /// only on that redraw; SetShield clears it again.
    /// </summary>
    private bool shieldMoveFinish = false;

    /// <summary>
    /// Shield names from before the latest OnGameData; SetShieldsAnimated compares them with
    /// ShieldNames to find the slot that broke.
    /// </summary>
    private string[] PrevShieldNames = new string[SHIELD_COUNT];
    private string[] ShieldNames = new string[SHIELD_COUNT];

    private GuiControl levelPanel;
    private GuiControl shieldsContainer;

    /// <summary>
    /// Tracks the thrown shield's flight so OnShieldMoveFinish can tell a landing on the panel from
    /// the end of a later move.
    /// </summary>
    private ShieldFlyState shieldFlyState = ShieldFlyState.None;

    public InfoPanelForm(FormManager formManager, LocalizationManager localizationManager, FxManager fxManager, AppConfig config, IslandBuildingManager islandBuildingManager)
        : base(formManager, localizationManager)
    {
        this.fxManager = fxManager;
        this.config = config;
        this.islandBuildingManager = islandBuildingManager;
    }
    
    /// <summary>
    /// Controls are looked up only when the base class produced both roots; otherwise every control
    /// field stays null.
    /// </summary>
    public override void Init(GameObject sceneRoot)
	{
 		base.Init(sceneRoot);
        if (Root == null || RootControl == null)
            return;
		
		InitControls();
	}

   	/// <summary>
   	/// Looks up controls by name under the root; a missing control leaves its field null, and most
   	/// later uses check for that. "Content" is looked up twice: once for the shield panel animator
   	/// and once for the intro scale effect.
   	/// </summary>
   	public void InitControls()
	{
		var containerControl = RootControl.Find("Content");
		if (containerControl != null)
		{
			shieldPanelAnimator = containerControl.GetComponent<Animator>();
		}

        GuiControl goldTextControl = RootControl.Find("GoldText");

        if (goldTextControl != null)
         	GoldText = goldTextControl.GetComponent<TMPro.TextMeshProUGUI>();
		
		goldIcon = RootControl.Find("GoldIcon");
		starIcon = RootControl.Find("StarImage");
		if (starIcon != null)
            starScaleEfffect = starIcon.GetComponent<ScaleControlEffect>();
		GuiControl goldIconFadeControl = RootControl.Find("GoldIconGlow");
		if (goldIconFadeControl != null)
		{
			goldIconFadeEffect = goldIconFadeControl.GetComponent<FadeSpriteEffect>();
			// The glow starts fully transparent and is faded in only while a gold count-up plays.
			if(goldIconFadeEffect != null)
				goldIconFadeEffect.SetAlpha(0.0f);
		}

		GuiControl lvlTextControl = RootControl.Find("LevelText");
        if (lvlTextControl != null)
         	LevelText = lvlTextControl.GetComponent<TMPro.TextMeshProUGUI>();
		
		
		GuiControl clickHandlerControl = RootControl.Find("ClickHandler");
		if(clickHandlerControl != null)
		{
			ClickHandler = clickHandlerControl.GetComponent<Button>();
			if(ClickHandler != null)
         		ClickHandler.onClick.AddListener(ShowSpinGoldShop);
		}
		
		GuiControl plusButtonControl = RootControl.Find("PlusButton");
		if(plusButtonControl != null)
		{
			PlusButton = plusButtonControl.GetComponent<Button>();
			if(PlusButton != null)
         		PlusButton.onClick.AddListener(ShowSpinGoldShop);
		}

        // Slot i is looked up as "Shield_" + (i + 1), so array index 0 is "Shield_1".
        for (int i = 0; i < SHIELD_COUNT; i++)
        {
            GuiControl shield = RootControl.Find("Shield_" + (i + 1));
            if (shield != null)
            {
                Shields[i] = shield.GetComponent<Image>();
                ShieldScaleEffects[i] = shield.GetComponent<ScaleControlEffect>();
            }
        }

        // All three flying sprites share the panel root as their frame. The thrown-shield and axe
        // frames keep one finish handler for their lifetime, while the removing-shield handler is
        // attached per removal and detached when it lands.
        shieldFlyFrame = new StarRatingFrame(formManager);
        shieldFlyFrame.SetItemFrame(RootControl.transform);
        shieldFlyFrame.onMoveFinish += OnShieldMoveFinish;
        
        evilAxeFrame = new StarRatingFrame(formManager);
        evilAxeFrame.SetItemFrame(RootControl.transform);
        evilAxeFrame.onMoveFinish += OnEvilAxeFrameMoveFinish;

        removingShield = new StarRatingFrame(formManager);
        removingShield.SetItemFrame(RootControl.transform);

        GuiControl fxContainer = RootControl.Find("Content");
        if(fxContainer != null)
		    scaleContentFx = fxContainer.GetComponent<ScaleControlEffect>();
        levelPanel = RootControl.Find("LevelPanel");
        shieldsContainer = RootControl.Find("ShieldsContainer");
    }

    /// <summary>
    /// Relies on InitControls having found "LevelPanel" and "ShieldsContainer".
    /// </summary>
    public void HideShieldPanel()
    {
        levelPanel.gameObject.SetActive(false);
        shieldsContainer.gameObject.SetActive(false);
    }

    public void ShowShieldPanel()
    {
        levelPanel.gameObject.SetActive(true);
        shieldsContainer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Handles a game data command by refreshing shield names, level and gold. Shield count is
    /// reset first, so a command without a "shields" key leaves ShieldNames as they were but counts
    /// zero shields.
    /// </summary>
    public override void OnGameData(Command cmd)
    {
        currentShieldCount = 0;
        // Copy of ShieldNames before this update, kept so the names can move into PrevShieldNames
        // after parsing.
        string[] prevShieldCoutn = new string[SHIELD_COUNT];

        for(int i = 0; i < SHIELD_COUNT; i++)
        {
            prevShieldCoutn[i] = ShieldNames[i];
        }

        if (cmd != null && !String.IsNullOrEmpty(cmd.Json))
        {
            Hashtable table = cmd.Body as Hashtable;
        
            if (table != null && table.Contains("shields"))
            {
                // The value is a comma list with one name per slot. For example "1,3," splits to
                // ["1","3",""], giving names 1, 3 and three empty slots and a count of 2; entries
                // after the fifth are ignored.
                string[] shields = table["shields"].ToString().Split(',');
                for (int i = 0; i < SHIELD_COUNT; i++)
                {
                    if (shields.Length > i)
                    {
                        ShieldNames[i] = shields[i];
                        if (!string.IsNullOrEmpty(shields[i]))
                            currentShieldCount++;
                    }
                    else
                        ShieldNames[i] = string.Empty;
                }
            }
        }

        bool isChanged = PrevShieldNames != prevShieldCoutn;
        if (isChanged)
        {
            // Moves the snapshot taken before parsing into PrevShieldNames.
            for (int i = 0; i < SHIELD_COUNT; i++)
            {
                PrevShieldNames[i] = prevShieldCoutn[i];
            }
        }

        // The level text is written here only while the island building manager is not
        // initialised.
        if (!islandBuildingManager.IsInited)
            ApplyLevel();

        if (GoldCount == -1)
        {
            GoldText.text = Utils.GetFormattedPrice(formManager.Gold);
            GoldCount = formManager.Gold;
        }
        else
        {
            // After the first update, gold changes animate from the last shown value to the
            // current one.
            SetupTransition(GoldCount, formManager.Gold);
            GoldCount = formManager.Gold;
        }
  
        // Shield icons are drawn directly only on the first data; after that they are redrawn from
        // the flight, axe and break callbacks.
        if (firstShow)
        {
            SetShield();
        }
        
        firstShow = false;

        // Two updates in a row with a full panel push the count to SHIELD_COUNT + 1. For example
        // counts 4 then 5 store prevShieldCount 5, and a further 5 gives 6; a throw then flies to
        // slot 0, and on landing index 5 is out of range, so the shield bounces away instead.
        if (currentShieldCount == Shields.Length && prevShieldCount == currentShieldCount)
        {
            currentShieldCount += 1;
            prevShieldCount = Shields.Length;
        }
        else
        {
            prevShieldCount = currentShieldCount;
        }
    }

    /// <summary>
    /// Redraws every found slot from ShieldNames: an empty name hides the image, and "1", "2" and
    /// "3" select the attack, spins and gold icons. Tutorial events are sent only when
    /// shieldMoveFinish is set.
    /// </summary>
    public void SetShield()
    {
        for (int i = 0; i < SHIELD_COUNT; ++i)
        {
            if (Shields[i] != null)
            {
                Shields[i].enabled = !string.IsNullOrEmpty(ShieldNames[i]);
                if (Shields[i].enabled)
                {
                    string itemType = string.Empty;
                    switch (ShieldNames[i])
                    {
                        case "1":
                            itemType = "shield_icon_attack";
                            if(shieldMoveFinish)
                                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ShieldAttack, true);
                            break;
                        
                        case "2":
                            itemType = "shield_icon_spins";
                            if (shieldMoveFinish)
                                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ShieldSpins, true);
                            break;
                        
                        case "3":
                            itemType = "shield_icon_gold";
                            if (shieldMoveFinish)
                            {
                                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DefenceGold2Event, true);
                                formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ShieldGold, true);
                            }
                            break;
                    }

                    Shields[i].sprite = formManager.GetItemSprite(itemType);
                    // The sprite is set first, so the alpha correction applies to the new sprite.
                    formManager.CorrectAlphaMaterial(Shields[i]);
                }
            }
        }
      
        shieldMoveFinish = false;
    }

    /// <summary>
    /// Starts a count-up from one gold value to another. If one is already running toward the same
    /// target it keeps running; any other running count-up is snapped to its final value and
    /// unhooked before the new one starts.
    /// </summary>
    private void SetupTransition(long from, long to)
    {
        if (inTransition)
        {
            if (to == finalValue)
            {
                return;
            }
       
            GoldText.text = Utils.GetFormattedPrice(finalValue);
            this.RootGuiControl.OnUpdate -= this.Update;
        }
        
        if (from == to)
        {
            return;
        }

        float delayTime = 0f;
        // Duration grows with the size of the change: under 1,000 takes 0.5 s, under 100,000 takes
        // 1 s, under 1,000,000 takes 1.5 s, otherwise 2 s. For example 2,500 to 152,500 is a delta
        // of 150,000, giving 1.5 s.
        long delta = Math.Abs(to - from);
        
        if (delta < 1000)
        {
            delayTime = 0.5f;
        }
        else if (delta >= 1000 && delta < 100000)
        {
            delayTime = 1.0f;
        }
        else if (delta >= 100000 && delta < 1000000)
        {
            delayTime = 1.5f;
        }
        else if (delta >= 1000000)
        {
            delayTime = 2.0f;
        }

        startTime = Time.time;
        finalTime = Time.time + delayTime;

        startValue = from;
        finalValue = to;

        // Update runs every frame from here until Time.time reaches finalTime.
        RootGuiControl.OnUpdate += Update;

        inTransition = true;
        // The coin effect lives as long as the count-up.
        ShowGoldCoinEffect(delayTime);
    }

    /// <summary>
    /// Each frame reads the number back from the text with its commas removed and adds the share of
    /// the total change for this frame's delta time. For example 500 to 1,500 over 1 s adds about
    /// 1,000 × deltaTime per frame; once time is up the text is set exactly to finalValue.
    /// </summary>
    public void Update(object sender, EventArgs e)
    {
        float t = Time.deltaTime / (finalTime - startTime);
        long newVal = long.Parse(GoldText.text.Replace(",", string.Empty));
        newVal += (int)((finalValue - startValue) * t);

        // Called every frame so the glow can start fading 0.4 s before the count-up ends.
        HideGoldCoinEffect();

        if (Time.time >= finalTime)
        {
            GoldText.text = Utils.GetFormattedPrice(finalValue);
            RootGuiControl.OnUpdate -= this.Update;

            inTransition = false;
            return;
        }

        if (GoldText.text != newVal.ToString())
        {
            GoldText.text = Utils.GetFormattedPrice(newVal);
        }
    }
    
    private void ApplyLevel()
    {
        if (LevelText != null)
        {
            LevelText.text = formManager.Level.ToString();
        }
    }

    //PUBLIC ROUTINES
    public override Vector3 GetFormControlPosition(string controlName)
	{
		GuiControl control = RootControl.Find(controlName);
		
		Vector3 worldPos = Vector3.zero;
		if (control != null)
		{
			worldPos = Utils.GetGuiWorldPosition(control.transform, config);
		}
		
		return worldPos;
	}

	/// <summary>
	/// Raises the shown level by one but never above formManager.Level. For example 4 with Level 6
	/// shows 5, and 6 stays 6. It then plays the medal effect on the star, passes that level to
	/// AddMedalToPlayer and raises OnAddEffect.
	/// </summary>
	public void ShowInfoPanelEffect()
	{
		int lvl = Convert.ToInt32(LevelText.text);
		if (LevelText != null)
        {
            lvl = lvl + 1;
            if (lvl > formManager.Level)
                lvl = formManager.Level;
            
			LevelText.text = lvl.ToString();
		}
		
		Vector3 pos = Utils.GetGuiWorldPosition(starIcon.transform, config);
		formManager.CreateEffect("receive_medals", pos);

        if (starScaleEfffect != null)
        {
            starScaleEfffect.PlayGemAnimation(0.0f, 0.2f);
        }
        
		formManager.AddMedalToPlayer(lvl);
		if(OnAddEffect != null)
			OnAddEffect(this, EventArgs.Empty);
	}

	void ShowSpinGoldShop()
	{
		// While the tutorial waits in DayliBonusWaitDrive, the shop does not open.
		if (TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.DayliBonusWaitDrive)
			return;

		if(formManager != null)
			formManager.OpenSpinGoldShop();
	}

	private void ShowGoldCoinEffect(float lifeTime)
	{
		// During island building no coins or glow are shown, and goldCoinEffectActive stays false,
		// so HideGoldCoinEffect also does nothing.
		if (islandBuildingManager.IsInProgress)
		{
			return;
		}

		goldCoinEffectActive = true;
		
		Vector3 pos = Utils.GetGuiWorldPosition(goldIcon.transform, config);

		FxBehaviour coinEffect = formManager.CreateEffect("receive_coins", pos);
		if(coinEffect != null)
			coinEffect.SetLifeTime(lifeTime);

		if (goldIconFadeEffect != null)
			goldIconFadeEffect.AlphaShow(true, 0.5f);
	}

    /// <summary>
    /// Flies a shield icon from a 3D world point to the slot of the newest shield, at index
    /// currentShieldCount - 1 from the latest data, over 0.6 s. A full-panel marker count wraps the
    /// target to slot 0, and a count of zero gives -1, which skips the flight.
    /// </summary>
    public void ThrowRouletteShield(Transform throwPointTransform, DefendType rouletteShieldType)
    {
        if (formManager != null)
        {
            int soundNumber = Random.Range(0, 2); //0 или 1
            formManager.PlaySound("rune_defence_viking_" + soundNumber);
        }

        int index = currentShieldCount -1;
        if (index >= Shields.Length)
            index = 0;

        if (Shields.Length > 0 && index < Shields.Length)
        {
			string icon = string.Empty;
			switch(rouletteShieldType)
			{
                case DefendType.Attack:
                    icon = "shield_icon_attack";
					break;

                case DefendType.Spin:
                    icon = "shield_icon_spins";
					break;

                case DefendType.Gold:
                    icon = "shield_icon_gold";
					break;
			}
			
			// The throw point is projected with the main camera, while the slot target is measured
			// from the UI camera.
			Vector3 guiPos = Utils.GetGuiScreenPosition(FormManager.GetMainCamera().WorldToScreenPoint(throwPointTransform.position));

            if (index > -1)
            {
                Vector3 pos = Utils.GetScreenPosition(Shields[index].transform, Utils3D.FindUiCamera().transform);

                shieldFlyState = ShieldFlyState.FlyToPanel;
                shieldFlyFrame.SetScreenPos(guiPos);
                shieldFlyFrame.Enable();
                shieldFlyFrame.SetIcon(icon);

                shieldFlyFrame.MoveToPoint(pos, 0.6f);
            }
        }

        // Reset so that the next flight finish plays the closing sound.
        playShielSound = false;
    }

    /// <summary>
    /// Flies the axe toward the slot just past the last shield, or slot 0 when the panel is full.
    /// Its landing knocks off the top shield in OnEvilAxeFrameMoveFinish.
    /// </summary>
    public void EvilDragonThrow(Transform throwPointTransform)
    {
        int index = currentShieldCount;
        if (index >= Shields.Length)
            index = 0;

        if (Shields.Length > 0 && index < Shields.Length)
        {
            Vector3 guiPos = Utils.GetGuiScreenPosition(FormManager.GetMainCamera().WorldToScreenPoint(throwPointTransform.position));

            if (index > -1)
            {
                Vector3 pos = Utils.GetScreenPosition(Shields[index].transform, Utils3D.FindUiCamera().transform);

                evilAxeFrame.SetScreenPos(guiPos);
                evilAxeFrame.Enable();
                evilAxeFrame.SetIcon(THROWING_ITEM_SPRITE_NAME);
                evilAxeFrame.MoveToPoint(pos, 0.6f);

                if (formManager != null)
                    formManager.PlaySound("evil_viking_throw_scream");
            }
        }

        playShielSound = false;
    }

    /// <summary>
    /// Runs whenever the thrown-shield frame ends a move. On the first landing, an in-range index
    /// lights the slot with a pop and a medal effect. An out-of-range index, meaning a full panel,
    /// sends the icon 2,000 units down while spinning, triggers the panel's addShield animation and
    /// adds a one-shot handler. That later move calls this method again, and the handler resets the
    /// state to None.
    /// </summary>
    private void OnShieldMoveFinish(System.Object sedner, System.EventArgs e)
    {
        if (shieldFlyState == ShieldFlyState.FlyToPanel)
        {
            int index = currentShieldCount - 1;

            if (Shields.Length > 0 && index < Shields.Length)
            {
                Vector3 pos = Utils.GetGuiWorldPosition(Shields[index].transform, config);
                formManager.CreateEffect("receive_medals", pos);
                shieldFlyFrame.Disable();
                Shields[index].enabled = true;

                if (ShieldScaleEffects[index] != null)
                {
                    ShieldScaleEffects[index].PlayGemAnimation(0.0f, 0.2f);
                }

                shieldFlyState = ShieldFlyState.Finish;
            }
            else
            {
                Vector3 endPos = shieldFlyFrame.GetScreenPos() - new Vector3(0.0f, 2000.0f, 0.0f);
                shieldFlyFrame.MoveToPoint(endPos, 1.0f);
                // This handler runs after this method on the fly-away move's finish, because it is
                // subscribed later.
                shieldFlyFrame.onMoveFinish += OnShieldFlyAwayMoveFinish;
                shieldFlyFrame.StartRotate(100.0f);

                if (shieldPanelAnimator != null)
                {
                    shieldPanelAnimator.SetTrigger("addShield");
                    formManager.PlaySound("rune_defence_shield_hit");
                }

                shieldFlyState = ShieldFlyState.FlyAway;
            }
        }

        // Only the first finish after a throw plays the end sound; it also marks the flight
        // finished.
        if (!playShielSound)
        {
            shieldFlyState = ShieldFlyState.Finish;
            playShielSound = true;
            formManager.PlaySound("rune_defence_end");
        }

        shieldMoveFinish = true;
        SetShield();
    }

    /// <summary>
    /// Sends a copy of the top shield, the last enabled slot counted from slot 0, falling 2,000
    /// units while spinning. It needs at least one enabled slot and every slot image found, because
    /// the count reads each image.
    /// </summary>
    private void RemoveShield()
    {
        Vector3 guiPos = Utils.GetScreenPosition(Shields[GetCurrentShiledCountOnPanel() - 1].transform, Utils3D.FindUiCamera().transform);
        Vector3 pos = Utils.GetGuiWorldPosition(Shields[GetCurrentShiledCountOnPanel() - 1].transform, config) - new Vector3(0.0f, 2000.0f, 0.0f);
        removingShield.SetScreenPos(guiPos);
        removingShield.SetIcon(Shields[GetCurrentShiledCountOnPanel() - 1].sprite.name);
        removingShield.Enable();
        removingShield.MoveToPoint(pos, 1.0f);
        removingShield.onMoveFinish += OnRemovingShieldMoveFinish;
        removingShield.StartRotate(100.0f);
    }

    private void OnRemovingShieldMoveFinish(System.Object sender, System.EventArgs e)
    {
        removingShield.StopRotate();
        removingShield.onMoveFinish -= OnRemovingShieldMoveFinish;
        removingShield.Disable();
    }

    private void OnShieldFlyAwayMoveFinish(System.Object sender, System.EventArgs e)
    {
        shieldFlyFrame.onMoveFinish -= OnShieldFlyAwayMoveFinish;
        shieldFlyFrame.StopRotate();
        shieldFlyFrame.Disable();

        shieldFlyState = ShieldFlyState.None;
    }

    /// <summary>
    /// After the axe lands, the top shield is dropped and the icons are redrawn from ShieldNames.
    /// </summary>
    private void OnEvilAxeFrameMoveFinish(System.Object sender, System.EventArgs e)
    {
        if (formManager != null)
            formManager.PlaySound("evil_viking_hit_shield");

        evilAxeFrame.Disable();
        RemoveShield();
        SetShield();
    }

	/// <summary>
	/// Once per count-up, in the last 0.4 s, fades the gold glow out over 0.3 s.
	/// </summary>
	void HideGoldCoinEffect()
	{
		if (Time.time >= finalTime - 0.4f && goldCoinEffectActive)
		{
			if (!islandBuildingManager.IsInProgress)
			{
				if (goldIconFadeEffect != null)
					goldIconFadeEffect.AlphaShow(false, 0.3f);
			}

			goldCoinEffectActive = false;
		}
	}

    /// <summary>
    /// Grows the content from zero scale: a thin sliver, then an overshoot to 1.3, then 0.9 and
    /// 1.1, settling at 1, over 1.11 s in total. Each call adds the finish handler, and the handler
    /// removes itself.
    /// </summary>
    public void ShowScaleFx()
    {
        if (scaleContentFx != null)
        {
            scaleContentFx.transform.localScale = Vector3.zero;

            List<Vector3> scaleData = new List<Vector3>()
            { new Vector3(0.1f, 0.01f, 1), new Vector3(1.3f, 1.3f, 1), new Vector3(0.9f, 0.9f, 1), new Vector3(1.1f, 1.1f, 1.1f), new Vector3(1f, 1f, 1f) };
            List<float> durData = new List<float>() { 0.1f, 0.8f, 0.1f, 0.08f, 0.03f };

            scaleContentFx.Scale(scaleData, durData);
            scaleContentFx.OnScaleFinish += this.onShowWithScaleFinish;
        }
    }

     /// <summary>
     /// Forwards the scale finish to onShowScaleComplete listeners, keeping the original sender,
     /// then unsubscribes.
     /// </summary>
     public void onShowWithScaleFinish(System.Object obj, System.EventArgs args)
    {
        if (onShowScaleComplete != null)
            onShowScaleComplete.Invoke(obj, args);

        scaleContentFx.OnScaleFinish -= this.onShowWithScaleFinish;
    }

    #region SHIELD

    /// <summary>
    /// Counts enabled slot images; every Shields entry must be non-null.
    /// </summary>
    private int GetCurrentShiledCountOnPanel()
    {
        int count = 0;

        for(int i = 0; i < Shields.Length; ++i)
        {
            if(Shields[i].enabled)
                ++count;
        }

        return count;
    }

    /// <summary>
    /// Plays a break effect on the slot that lost a shield. It finds the first slot whose name
    /// changed, takes that slot's old name and then picks the last slot that held the same old
    /// name. For example old 1,2,2 and new 1,2 first differ at slot 2, so slot 2 breaks; with no
    /// difference it returns without redrawing.
    /// </summary>
    public void SetShieldsAnimated()
    {
        string checkingShieldName = string.Empty;

        int animateIndex = -1;
        for(int i = 0; i < SHIELD_COUNT; ++i)
        {
            if(PrevShieldNames[i] != ShieldNames[i])
            {
                checkingShieldName = PrevShieldNames[i];
                break;
            }

            if (i == SHIELD_COUNT - 1)
                return;
        }
        
        // This search always ends at or after the first differing slot, because that slot holds
        // checkingShieldName, so animateIndex is never left at -1.
        for (int i = SHIELD_COUNT - 1; i > -1; --i)
        {
            if(PrevShieldNames[i] == checkingShieldName)
            {
                animateIndex = i;
                break;
            }
        }

        Vector3 worldPos = Utils.GetGuiWorldPosition(Shields[animateIndex].transform, config);
        fxManager.CreateEffect(GetShieldBrokeEffectName(PrevShieldNames[animateIndex]), worldPos);
        SetShield();
    }

    /// <summary>
    /// Maps a defend type to its break effect name: Attack is blue, Gold is yellow and Spin is red;
    /// any other type gives an empty string.
    /// </summary>
    private string GetShieldBrokeEffectName(DefendType type)
    {
        string retVal = "shield_broken_";
        switch (type)
        {
            case DefendType.Attack:
                retVal += "blue";
                break;
            case DefendType.Gold:
                retVal += "yellow";
                break;
            case DefendType.Spin:
                retVal += "red";
                break;
            default:
                return string.Empty;
        }

        return retVal;
    }

    /// <summary>
    /// Maps a shield name ("1" Attack, "2" Spin, "3" Gold) to a defend type and then to its break
    /// effect name; any other name gives an empty string.
    /// </summary>
    private string GetShieldBrokeEffectName(string type)
    {
        DefendType dType = DefendType.None;
        switch (type)
        {
            case "1":
                dType = DefendType.Attack;
                break;
            case "2":
                dType = DefendType.Spin;
                break;
            case "3":
                dType = DefendType.Gold;
                break;
            default:
                return string.Empty;
        }

        return GetShieldBrokeEffectName(dType);
    }

    #endregion

    /// <summary>
    /// Drops references to the text, icons and flying frames before the base class disposes the
    /// form.
    /// </summary>
    public override void Dispose()
	{
		GoldText = null;
		goldIcon = null;
		starIcon = null;
        starScaleEfffect = null;
        shieldFlyFrame = null;
        evilAxeFrame = null;
		removingShield = null;
		
		base.Dispose();
	}
}
