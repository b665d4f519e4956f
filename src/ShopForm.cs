/*
 * Lobby shop form that shows the building slots for the player's current island and mirrors server
 * answers into the shared island data. Five transport callbacks registered in Init read Hashtable
 * bodies into IslandData entries of IslandCollection, set currentIslandId, and call RefreshData,
 * which waits for that island's building sprites before islandSpritesReady fills the five
 * SlotFrame slots. The head and close buttons move the panel between up and down states through
 * animator triggers, hiding or showing the avatar, balloons and repair buttons along the way. Hide
 * and MoveToScene wait on RootGuiControl.OnUpdate until the Down animation finishes before hiding
 * or switching scene. Init must run before Show, and Dispose removes the same callbacks that Init
 * adds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal class ShopForm : GuiForm
{
	/// <summary>
	/// Equals the length of frames and the literal 5 used by the slot loops; each loop index is
	/// cast to a BuildingType, so the types 0 to 4 are the ones shown.
	/// </summary>
	private const int BUILDINGS_COUNT = 5;

	/// <summary>
	/// Same value that InitControls passes as the rotation angle of the loading indicator.
	/// </summary>
	private const int ROTATE_ANGLE = -240;

	/// <summary>
	/// Trigger names that match the string literals passed to formAnimator in PlayUp, PlayDown,
	/// PlayShopAnim and Hide.
	/// </summary>
	private const string _ANIM_SHOW_NAME = "Show";

	private const string _ANIM_HIDE_NAME = "Hide";

	private const string _ANIM_UP_NAME = "Up";

	private const string _ANIM_DOWN_NAME = "Down";

	/// <summary>
	/// Repair buttons keyed by building type. AddAttackButtonFrame creates them on its first call
	/// and reuses them afterwards; OnRepairItem looks them up directly, so the entry must exist
	/// before a repair answer arrives.
	/// </summary>
	private Dictionary<BuildingType, AttackButtonFrame> attackFrameDictionary = new Dictionary<BuildingType, AttackButtonFrame>();

	/// <summary>
	/// Filled once in InitControls with five holder controls. Its keys decide which repair buttons
	/// AddAttackButtonFrame creates.
	/// </summary>
	private Dictionary<BuildingType, GuiControl> attackHoldersDictionary = new Dictionary<BuildingType, GuiControl>();

	private GuiControl ItemsBox;

	private GuiControl islandReadyPanel;

	private GuiControl avatarHolder;

	private GuiControl loadingIslandIndicator;

	private Button CloseClicker;

	private Button HeadButton;

	private Text headText;

	private Image arrow;

	private AvatarBigFrame avatarFrame;

	/// <summary>
	/// One slot per building type index, created in InitControls and set to null by Dispose.
	/// </summary>
	private SlotFrame[] frames = new SlotFrame[5];

	private Button bottleSpinClicker;

	private Button bottleGoldClicker;

	private SpinBottleFxBehaviour watchVideoBehaviour;

	private SpinBottleFxBehaviour watchAdsBehaviourGold;

	/// <summary>
	/// Island data shared by the handlers. After OnIslandShopInfo it holds the last entry that was
	/// read, and it keeps its previous value when count is 0 or every entry is missing.
	/// </summary>
	private IslandData islandInfo;

	private IslandBuildingManager islandBuildingManager;

	private DragonRouletteFxBehaviour dragonRouletteEffect;

	private IslandReadyFrame islandReadyFrame;

	private ILogger logger;

	private EvilDragonRouletteBehaviour evilDragonFxBehaviour;

	private AnimationEventManager animEventManager;

	private AppConfig config;

	private FxManager fxManager;

	/// <summary>
	/// -1 means no island is pending; GetNewIsland sets it from the event sender.
	/// </summary>
	private int newIslandId = -1;

	/// <summary>
	/// Set by OnRepairButtonClick. While it is true, repair answers leave the panel state alone
	/// instead of calling OnClickHead.
	/// </summary>
	private bool repairButtonClick;

	/// <summary>
	/// Blocks the head toggle in OnClickHead and forces IsInAnimation to true. It is set when shop
	/// info arrives while the player is on the island before the last, and cleared by repair
	/// answers, Hide, SetCurrentIslandId and ShowIslandCompletePanel.
	/// </summary>
	private bool getNewIsland;

	/// <summary>
	/// Raised when arrival on the new island is detected and consumed once by
	/// ShowBonusSpinsMessage.
	/// </summary>
	private bool needShowBonusSpinsMessage;

	/// <summary>
	/// When true at Show, OpenShop runs and resets it to false.
	/// </summary>
	public bool OpenShopOnShow;

	/// <summary>
	/// True until the first island or shop-info answer is handled. It decides whether navigation
	/// goes through IslandCollection.GoToIsland or islandBuildingManager.GoToIsland.
	/// </summary>
	private bool firstShow = true;

	/// <summary>
	/// Island whose slots are shown; RefreshData copies it into IslandCollection.CurrentIslandId.
	/// </summary>
	private int currentIslandId;

	/// <summary>
	/// Stored by MainEnemyDragonAttack together with mainEnemyBuildingType, and read again when the
	/// attack plays and when it completes.
	/// </summary>
	private int mainEnemyIslandId = -1;

	private BuildingType mainEnemyBuildingType = BuildingType.None;

	/// <summary>
	/// Shop info deferred while the form is closed under the condition checked in OnIslandShopInfo;
	/// Show replays it once and then clears it.
	/// </summary>
	private Command islandShopInfo;

	/// <summary>
	/// Passed by UpdateAvatar as the third AvatarFrameData argument, where the other paths pass
	/// formManager.Level.
	/// </summary>
	private int _coinCount;

	public EventHandler OnClickHeadCallback;

	private bool _isVisibleAvatar;

	/// <summary>
	/// True while the panel is raised by the Up trigger; PlayUp sets it and PlayDown clears it.
	/// </summary>
	private bool _upState;

	public override GuiSceneType Scene
	{
		get
		{
			return GuiSceneType.Lobby;
		}
	}

	public override FormType Type
	{
		get
		{
			return FormType.ShopForm;
		}
	}

	public override string PrefabName
	{
		get
		{
			return "ShopForm";
		}
	}

	public event EventHandler onBuyItemCallback;

	/// <summary>
	/// MoveToPosition starts as None, so a pending UpdateDown hides the form unless MoveToScene has
	/// asked for a position.
	/// </summary>
	public ShopForm(FormManager formManager, LocalizationManager localizationManager, IslandBuildingManager islandBuildingManager, AppConfig config, ILogger logger, FxManager fxManager)
		: base(formManager, localizationManager)
	{
		this.islandBuildingManager = islandBuildingManager;
		MoveToPosition = CameraPositions.None;
		this.config = config;
		this.logger = logger;
		this.fxManager = fxManager;
	}

	/// <summary>
	/// When the root or root control is missing it returns early, so no controls are wired and no
	/// transport callbacks are registered.
	/// </summary>
	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		if (Root == null || RootControl == null)
		{
			return;
		}
		InitControls();
		ClientTransportManager.Instance.Transport.AddCallback("islandshopinfo", OnIslandShopInfo);
		ClientTransportManager.Instance.Transport.AddCallback("island", OnIslandUpdate);
		ClientTransportManager.Instance.Transport.AddCallback("buyitemanswer", OnBuyItem);
		ClientTransportManager.Instance.Transport.AddCallback("repairitemanswer", OnRepairItem);
		ClientTransportManager.Instance.Transport.AddCallback("editprofile", OnEditProfile);
	}

	/// <summary>
	/// Each control is looked up by child name, and missing buttons are skipped. It runs once per
	/// form: a second call would make Dictionary.Add throw for the holder keys already present.
	/// </summary>
	public void InitControls()
	{
		GuiControl guiControl = RootControl.Find("CloseClicker");
		if (guiControl != null)
		{
			CloseClicker = guiControl.GetComponent<Button>();
			if (CloseClicker != null)
			{
				CloseClicker.onClick.AddListener(OnClickHeadListner);
			}
		}
		GuiControl guiControl2 = RootControl.Find("HeadButton");
		if (guiControl2 != null)
		{
			HeadButton = guiControl2.GetComponent<Button>();
			if (HeadButton != null)
			{
				HeadButton.onClick.AddListener(OnClickHeadListner);
			}
		}
		// ItemsBox and the Loading control must exist, because the slot frames and the indicator
		// use them without a null check.
		ItemsBox = RootControl.Find("ItemsBox");
		avatarHolder = RootControl.Find("avatarHolder");
		GuiControl guiControl3 = RootControl.Find("kingdomHolder");
		GuiControl guiControl4 = RootControl.Find("bankHolder");
		GuiControl guiControl5 = RootControl.Find("gunHolder");
		GuiControl guiControl6 = RootControl.Find("spinHolder");
		GuiControl guiControl7 = RootControl.Find("zappelinHolder");
		// Holders are stored even when Find returned null; AddAttackButtonFrame later reads their
		// transforms.
		attackHoldersDictionary.Add(BuildingType.Kingdom, guiControl3);
		attackHoldersDictionary.Add(BuildingType.Bank, guiControl4);
		attackHoldersDictionary.Add(BuildingType.Gun, guiControl5);
		attackHoldersDictionary.Add(BuildingType.Spin, guiControl6);
		attackHoldersDictionary.Add(BuildingType.Zappelin, guiControl7);
		islandReadyPanel = RootControl.Find("IslandReadyPanel");
		if (islandReadyPanel != null)
		{
			// The ready frame reports a new island through OnGetNewIsland, which starts the
			// arrival polling in GetNewIsland.
			islandReadyFrame = new IslandReadyFrame(formManager, localizationManager, config, islandBuildingManager, fxManager);
			islandReadyFrame.SetItemFrame(islandReadyPanel.transform);
			islandReadyFrame.OnGetNewIsland += GetNewIsland;
			islandReadyFrame.Enable();
		}
		// Animation event 0 from the root animator is what first builds the repair buttons.
		animEventManager = RootControl.GetComponent<AnimationEventManager>();
		if (animEventManager != null)
		{
			animEventManager.AnimationEvent += OnAnimationEvent;
		}
		// Slots are created only when empty, so repeated calls reuse the existing SlotFrame
		// objects.
		for (int i = 0; i < 5; i++)
		{
			if (frames[i] == null)
			{
				frames[i] = new SlotFrame(formManager, localizationManager, islandBuildingManager, logger);
				frames[i].SetItemFrame(ItemsBox.Transform);
			}
		}
		GuiControl guiControl8 = RootControl.Find("SpinBottleClicker");
		if (guiControl8 != null)
		{
			bottleSpinClicker = guiControl8.GetComponent<Button>();
			if (bottleSpinClicker != null)
			{
				bottleSpinClicker.onClick.AddListener(AdsSpinButtonClick);
			}
			// The spin clicker starts disabled; SpinAdsButtonActive enables it when spin video ads
			// become active.
			bottleSpinClicker.enabled = false;
		}
		GuiControl guiControl9 = RootControl.Find("GoldBottleClicker");
		if (guiControl9 != null)
		{
			bottleGoldClicker = guiControl9.GetComponent<Button>();
			if (bottleGoldClicker != null)
			{
				bottleGoldClicker.onClick.AddListener(AdsGoldButtonClick);
			}
		}
		GuiControl guiControl10 = RootControl.Find("LoadingIndicator");
		if (guiControl10 != null)
		{
			// The indicator is stopped and then rotated about the forward axis by the ROTATE_ANGLE
			// amount.
			RotateControlEffect component = guiControl10.GetComponent<RotateControlEffect>();
			if (component != null)
			{
				component.Stop();
				component.Rotate(Vector3.forward, -240f);
			}
		}
		loadingIslandIndicator = RootControl.Find("Loading");
		// Kept hidden until ShowIslandLoadingIndicator turns it on.
		loadingIslandIndicator.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only event id 0 is handled; any other id is ignored.
	/// </summary>
	private void OnAnimationEvent(int eventId)
	{
		switch (eventId)
		{
		case 0:
			AddAttackButtonFrame();
			break;
		}
	}

	/// <summary>
	/// The sender carries the new island id and is converted with Convert.ToInt32. From then on,
	/// OnUpdate polls every GUI update until the player stands on that island.
	/// </summary>
	private void GetNewIsland(object sender, EventArgs e)
	{
		newIslandId = Convert.ToInt32(sender);
		RootGuiControl.OnUpdate += OnUpdate;
	}

	private void OnUpdate(object sender, EventArgs e)
	{
		// The poll ends only when the player is on the island and the id is not -1. It then flags
		// the bonus message, plays the coat-of-arms effect and unsubscribes, so this runs once per
		// new island.
		if (IslandCollection.Instance.IsOnIsland(newIslandId) && newIslandId != -1)
		{
			needShowBonusSpinsMessage = true;
			ShowGerbAnim();
			RootGuiControl.OnUpdate -= OnUpdate;
		}
	}

	/// <summary>
	/// If the fx manager returns no DragonRouletteFxBehaviour, nothing plays and
	/// OnGerbAnimationComplete never runs, so the bonus message stays pending.
	/// </summary>
	public void ShowGerbAnim()
	{
		dragonRouletteEffect = fxManager.GetDragonRouletteFxBehaviour() as DragonRouletteFxBehaviour;
		if (dragonRouletteEffect != null)
		{
			dragonRouletteEffect.onBehaviorComplete += OnGerbAnimationComplete;
			dragonRouletteEffect.Play();
			dragonRouletteEffect.PlayBuildFlagAnimation();
			dragonRouletteEffect.SetShield(PlayerData.shield);
		}
	}

	/// <summary>
	/// Unsubscribes first so that a later play of the same behaviour does not call this handler
	/// twice. It then clears isIslandReady and moves on to the princess or bonus flow.
	/// </summary>
	public void OnGerbAnimationComplete(object sender, EventArgs e)
	{
		dragonRouletteEffect.onBehaviorComplete -= OnGerbAnimationComplete;
		formManager.isIslandReady = false;
		OpenFreePrincess();
	}

	/// <summary>
	/// For LastIslandId from 1 to 5, the princess box opens when progress is 5 or lower than that
	/// id. For example, with LastIslandId 3, progress 2 opens it and progress 3 does not. Any other
	/// LastIslandId goes to the bonus spins message instead.
	/// </summary>
	private void OpenFreePrincess()
	{
		if (IslandCollection.Instance.LastIslandId != 0 && IslandCollection.Instance.LastIslandId <= 5)
		{
			if (formManager.PrincessProgress < 5 && formManager.PrincessProgress < IslandCollection.Instance.LastIslandId || formManager.PrincessProgress == 5)
			{
				formManager.OpenMessageBox(MessageBoxType.PrincessFrame);
			}
		}
		else
		{
			ShowBonusSpinsMessage();
		}
	}

	/// <summary>
	/// Game data only triggers a new sprite wait for the current island.
	/// </summary>
	public override void OnGameData(Command cmd)
	{
		RefreshData();
	}

	/// <summary>
	/// An answer for a non-current island updates only entries that already exist; unknown ids are
	/// dropped. An answer for the current island creates the entry if needed, marks it as
	/// PlayerData.currentIsland, refreshes the slots and navigates there.
	/// </summary>
	private void OnIslandUpdate(Command cmd)
	{
		if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
		{
			Hashtable hashtable = cmd.Body as Hashtable;
			if (hashtable != null)
			{
				int id = hashtable.TryGet("id", -1);
				if (IslandCollection.Instance.CurrentIslandId != id)
				{
					IslandData dataValue;
					if (IslandCollection.Instance.islandDataList.TryGetValue(id, out dataValue))
					{
						dataValue.Read(hashtable);
						IslandCollection.Instance.islandDataList[id] = dataValue;
						IslandCollection.Instance.SetIsland(id, IslandType.Main, dataValue);
					}
				}
				else
				{
					if (!IslandCollection.Instance.islandDataList.TryGetValue(id, out islandInfo))
					{
						islandInfo = new IslandData();
						IslandCollection.Instance.islandDataList[id] = islandInfo;
					}
					islandInfo.Read(hashtable);
					IslandCollection.Instance.SetIsland(id, IslandType.Main, islandInfo);
					PlayerData.currentIsland = id;
					RefreshData();
					if (!firstShow)
					{
						islandBuildingManager.GoToIsland(islandInfo);
					}
					else
					{
						IslandCollection.Instance.GoToIsland(islandInfo.Id, true);
					}
					firstShow = false;
					CheckBuildings();
				}
			}
		}
	}

	/// <summary>
	/// While the form is closed and the island ids, tutorial and lobby flags match the listed
	/// values, the command is stored and Show replays it later.
	/// </summary>
	private void OnIslandShopInfo(Command cmd)
	{
		if (!IsOpen && IslandCollection.Instance.LastIslandId == 20 && IslandCollection.Instance.LastAvailableIslandId == 19 && formManager.isTutorialComplete && formManager.IsLobbyFormShown)
		{
			islandShopInfo = cmd;
			return;
		}
		int lastIslandIndex = -1;
		if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
		{
			Hashtable hashtable = cmd.Body as Hashtable;
			int count = hashtable.TryGet("count", 0);
			for (int i = 0; i < count; i++)
			{
				// Entries are keyed by their index as a string, "0" up to count-1, and the index
				// is used as the island id. A missing entry is skipped, so lastIslandIndex ends as the
				// highest index that had data, or -1 when count is 0 or every entry is missing.
				Hashtable islandTable = (Hashtable)hashtable[i.ToString()];
				if (islandTable == null)
				{
					continue;
				}
				if (!IslandCollection.Instance.islandDataList.TryGetValue(i, out islandInfo))
				{
					islandInfo = new IslandData();
					IslandCollection.Instance.islandDataList[i] = islandInfo;
				}
				islandInfo.Read(islandTable);
				lastIslandIndex = i;
			}
			// For example, with CurrentIslandId 4 and LastIslandId 5 after the first show, a new
			// island is pending, so the panel is lowered and head clicks are blocked.
			if (!firstShow && IslandCollection.Instance.CurrentIslandId == IslandCollection.Instance.LastIslandId - 1)
			{
				getNewIsland = true;
				if (_upState)
				{
					PlayDown();
				}
			}
			// Only on the first show or in that same situation does currentIslandId jump to the
			// highest index read. Otherwise the current island stays and no refresh happens here.
			if (firstShow || IslandCollection.Instance.CurrentIslandId == IslandCollection.Instance.LastIslandId - 1)
			{
				currentIslandId = lastIslandIndex;
				RefreshData();
			}
			if (!firstShow)
			{
				if (IsOpen)
				{
					// islandInfo here is the last entry read in the loop, not necessarily the
					// current island.
					islandBuildingManager.GoToIsland(islandInfo);
				}
				if (!islandBuildingManager.IsInProgress && islandInfo.Id == 20 && IslandCollection.Instance.CurrentIslandId == 19)
				{
					formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.FirstSuperIslandEnterToShop, true);
				}
				CheckBuildings();
			}
			else
			{
				IslandCollection.Instance.GoToIsland(islandInfo.Id, true);
			}
			// Binds the stored data to the loaded island object and may show the repair buttons;
			// firstShow is cleared only after that.
			RefreshIslandData();
			firstShow = false;
		}
	}

	/// <summary>
	/// A body is handled only when it is a Hashtable. IsInited is cleared for every such answer.
	/// Error 0 builds and toggles the panel, error 5 reports missing gold, and any other code does
	/// nothing more.
	/// </summary>
	private void OnBuyItem(Command cmd)
	{
		if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
		{
			Hashtable hashtable = cmd.Body as Hashtable;
			int buildingType = hashtable.TryGet("buildingtype", -1);
			if (hashtable != null)
			{
				islandBuildingManager.IsInited = false;
				int error = hashtable.TryGet("error", 0);
				if (error == 0)
				{
					if (buildingType != -1)
					{
						Hashtable islandTable = hashtable["islandinfo"] as Hashtable;
						if (islandTable != null)
						{
							int id = islandTable.TryGet("id", -1);
							IslandData dataValue;
							if (!IslandCollection.Instance.islandDataList.TryGetValue(id, out dataValue))
							{
								dataValue = new IslandData();
								IslandCollection.Instance.islandDataList[id] = dataValue;
							}
							formManager.PlaySound("buy");
							// The data is read before RefreshData and StartBuild, so both see the
							// bought level.
							dataValue.Read(islandTable);
							RefreshData();
							islandBuildingManager.StartBuild(dataValue, (BuildingType)buildingType);
						}
					}
					if (this.onBuyItemCallback != null)
					{
						this.onBuyItemCallback(this, EventArgs.Empty);
					}
					// Passing true skips CanCloseAdvEvent, which only a manual click should
					// trigger.
					OnClickHead(true);
					CheckBuildings();
				}
				else if (error == 5)
				{
					// Uses prices indexed by the current level, which is the price of the next
					// level. For example, a building at level 2 asks for prices[2].
					int required = islandInfo.GetBuilding((BuildingType)buildingType).prices[islandInfo.GetBuilding((BuildingType)buildingType).level];
					formManager.OpenMessageBox(MessageBoxType.OutOfGold, required);
					OnClickHead(true);
				}
			}
		}
	}

	/// <summary>
	/// Same layout as OnBuyItem, but for repairs. On success the building's repair button is
	/// disabled before the data is read, and the avatar may come back once nothing needs repair.
	/// </summary>
	private void OnRepairItem(Command cmd)
	{
		if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
		{
			Hashtable hashtable = cmd.Body as Hashtable;
			if (hashtable != null)
			{
				islandBuildingManager.IsInited = false;
				int error = hashtable.TryGet("error", 0);
				int buildingType = hashtable.TryGet("buildingtype", -1);
				if (error == 0)
				{
					if (buildingType != -1)
					{
						Hashtable islandTable = hashtable["islandinfo"] as Hashtable;
						if (islandTable != null)
						{
							int id = islandTable.TryGet("id", -1);
							IslandData dataValue;
							if (!IslandCollection.Instance.islandDataList.TryGetValue(id, out dataValue))
							{
								dataValue = new IslandData();
								IslandCollection.Instance.islandDataList[id] = dataValue;
							}
							attackFrameDictionary[(BuildingType)buildingType].Disable();
							dataValue.Read(islandTable);
							currentIslandId = id;
							RefreshData();
							islandBuildingManager.StartRepair(dataValue, (BuildingType)buildingType);
							TryShowAvatar();
						}
					}
					if (!repairButtonClick)
					{
						OnClickHead(true);
					}
				}
				else if (error == 5)
				{
					int required = -1;
					BuildingData building = islandInfo.GetBuilding((BuildingType)buildingType);
					if (building != null)
					{
						// The repair cost is the price of the current level times repairCoef,
						// truncated. For example, level 2 with prices[1] = 100 and a coefficient
						// of 0.5 gives 50. It stays -1 when the building is not found.
						required = (int)(building.prices[building.level - 1] * building.repairCoef);
					}
					attackFrameDictionary[(BuildingType)buildingType].NotEnoughMoneyForRepair();
					formManager.OpenMessageBox(MessageBoxType.OutOfGold, required);
					if (!repairButtonClick)
					{
						OnClickHead(true);
					}
				}
			}
			// Runs for any non-empty command, even when the body is not a table.
			getNewIsland = false;
			CheckBuildings();
		}
	}

	private void OnEditProfile(Command cmd)
	{
		if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
		{
			Hashtable hashtable = cmd.Body as Hashtable;
			if (hashtable == null)
			{
				return;
			}
			// A missing avatar reads as "0" and a missing shield as 0. The frame below is
			// refreshed even for an empty command, using the PlayerData values already held.
			PlayerData.avatarId = hashtable.TryGet("avatar", "0");
			PlayerData.shield = hashtable.TryGet("shield", 0);
		}
		if (avatarFrame != null)
		{
			avatarFrame.SetData(new AvatarFrameData(PlayerData.avatarId, PlayerData.shield, formManager.Level, PlayerData.playerName, PlayerData.login));
		}
	}

	/// <summary>
	/// When the id is unknown, islandInfo keeps its previous island, but the slots are still
	/// refreshed for the new id.
	/// </summary>
	public void SetCurrentIslandId(int islandId)
	{
		currentIslandId = islandId;
		IslandData dataValue = null;
		if (IslandCollection.Instance.islandDataList.TryGetValue(currentIslandId, out dataValue))
		{
			islandInfo = dataValue;
		}
		RefreshData();
		getNewIsland = false;
	}

	/// <summary>
	/// Sprite loading completes through a callback, and islandSpritesReady ignores it if
	/// currentIslandId has changed in the meantime.
	/// </summary>
	private void RefreshData()
	{
		IslandCollection.Instance.CurrentIslandId = currentIslandId;
		formManager.WaitIslandBuildingSprites(currentIslandId, islandSpritesReady);
	}

	/// <summary>
	/// Counts the slots that can be bought and publishes that count as the shop notification, so
	/// three buyable slots show 3. An exception while setting a slot is logged, which can leave the
	/// later slots unchanged.
	/// </summary>
	private void islandSpritesReady(int islandId)
	{
		IslandData dataValue;
		if (currentIslandId == islandId && IslandCollection.Instance.islandDataList.TryGetValue(currentIslandId, out dataValue))
		{
			try
			{
				int buyableCount = 0;
				for (int i = 0; i < 5; i++)
				{
					frames[i].SetData(currentIslandId, dataValue.GetBuilding((BuildingType)i));
					frames[i].Enable();
					if (frames[i].IsBuyingAvailable)
					{
						buyableCount++;
					}
				}
				formManager.SetNotification(SettingsMenuEnum.IslandShop, buyableCount);
			}
			catch (Exception ex)
			{
				logger.Send(ex.ToString(), ErrorLevel.error);
			}
		}
	}

	/// <summary>
	/// Building data comes from currentIslandId, while each frame is reset with the islandId
	/// argument.
	/// </summary>
	public void ClearBuildingSprites(int islandId)
	{
		IslandData dataValue = null;
		if (IslandCollection.Instance.islandDataList.TryGetValue(currentIslandId, out dataValue))
		{
			for (int i = 0; i < 5; i++)
			{
				frames[i].ResetData(islandId, dataValue.GetBuilding((BuildingType)i));
			}
		}
	}

	/// <summary>
	/// The island object must be loaded and its id present in islandDataList, because the indexer
	/// throws for a missing key. Repair buttons replace the avatar only while the form is open.
	/// </summary>
	private void RefreshIslandData()
	{
		if (IslandCollection.Instance.GetIsland(currentIslandId, IslandType.Main) != null)
		{
			IslandCollection.Instance.GetIsland(currentIslandId, IslandType.Main).Data = IslandCollection.Instance.islandDataList[currentIslandId];
			formManager.WaitIslandBuildingSprites(IslandCollection.Instance.CurrentIslandId, islandSpritesReady);
			if (IslandCollection.Instance.GetIsland(currentIslandId, IslandType.Main).NeedRepair && IsOpen)
			{
				TryHideAvatar();
				TryShowRepairButtons();
			}
		}
	}

	public void SetAvatarData(int coinCount)
	{
		_coinCount = coinCount;
		UpdateAvatar();
	}

	/// <summary>
	/// avatarFrame must already exist; ShowAvatarFrame creates it on the first Show.
	/// </summary>
	public void UpdateAvatar(bool full = true)
	{
		avatarFrame.SetData(new AvatarFrameData(PlayerData.avatarId, PlayerData.shield, _coinCount, PlayerData.playerName, PlayerData.login));
		avatarFrame.FullMode(full);
	}

	/// <summary>
	/// One-shot: the flag is cleared before the reward form opens, so repeated calls show it once.
	/// </summary>
	public void ShowBonusSpinsMessage()
	{
		if (IslandCollection.Instance.LastIslandId != 0 && needShowBonusSpinsMessage)
		{
			needShowBonusSpinsMessage = false;
			formManager.ShowIslandRewardForm();
		}
	}

	private void OnClickHeadListner()
	{
		OnClickHead();
	}

	/// <summary>
	/// The tutorial gates come first. The toggle then also requires no pending new island, no
	/// coat-of-arms animation playing, and the player standing on the current island. Raising hides
	/// the avatar and balloons; lowering brings them back through PlayDown and rechecks the
	/// buildings.
	/// </summary>
	private void OnClickHead(bool auto = false)
	{
		if ((!formManager.canOpenShop && !formManager.isTutorialComplete) || (formManager.isAdvTutorialActive && !formManager.CanCloseShop()))
		{
			return;
		}
		if (!auto)
		{
			formManager.CanCloseAdvEvent(AdvancedTutorialStates.None);
		}
		if (!getNewIsland && (!(dragonRouletteEffect != null) || !dragonRouletteEffect.IsGerbAnimationPlay) && IslandCollection.Instance.IsOnIsland(IslandCollection.Instance.CurrentIslandId))
		{
			if (_upState)
			{
				formManager.ActivateSceneSelectorForm(true);
				PlayDown();
				CheckBuildings();
			}
			else
			{
				formManager.ActivateSceneSelectorForm(false);
				PlayUp();
				TryHideAvatar();
				TryHideBalloons();
				_upState = true;
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.CantBuildIslandHideMsg, false);
			}
			if (OnClickHeadCallback != null)
			{
				OnClickHeadCallback(this, EventArgs.Empty);
			}
			formManager.PlaySound("open_menu");
		}
	}

	/// <summary>
	/// Setting it plays the avatar show or hide immediately; ShowAvatarFrame also reads it during
	/// the tutorial.
	/// </summary>
	public bool VisibleAvatar
	{
		get
		{
			return _isVisibleAvatar;
		}
		set
		{
			_isVisibleAvatar = value;
			if (avatarFrame != null)
			{
				if (value)
				{
					avatarFrame.Enable();
					avatarFrame.PlayScaleAnim();
				}
				else
				{
					avatarFrame.Disable();
				}
			}
		}
	}

	/// <summary>
	/// The avatar stays hidden while any building on islandInfo needs repair, and islandInfo must
	/// be set. The balloons are refreshed whenever the outer conditions hold.
	/// </summary>
	public void TryShowAvatar()
	{
		if (IsOpen && avatarFrame != null && formManager.isTutorialComplete && !formManager.isAdvTutorialActive)
		{
			if (!islandInfo.HasBuildingToRepair() && !avatarFrame.Showed)
			{
				avatarFrame.Enable();
				avatarFrame.PlayScaleAnim();
			}
			GoldAdsBalloonsRefresh();
		}
	}

	public void TryHideAvatar()
	{
		if (avatarFrame != null && avatarFrame.Showed && formManager.isTutorialComplete)
		{
			avatarFrame.PlayScaleHideAnim();
		}
	}

	public void TryHideBalloons()
	{
		GoldAdsBalloonsRefresh(true);
	}

	/// <summary>
	/// Only active buttons animate out, all with zero delay.
	/// </summary>
	public void TryHideRepairButtons()
	{
		foreach (KeyValuePair<BuildingType, AttackButtonFrame> item in attackFrameDictionary)
		{
			AttackButtonFrame value = item.Value;
			if (value.IsActive)
			{
				value.PlayScaleHideAnim(0f);
			}
		}
	}

	public void TryShowRepairButtons()
	{
		if (IsOpen)
		{
			AddAttackButtonFrame();
		}
	}

	/// <summary>
	/// Each opposite trigger is reset before the new one is set, so a stale trigger cannot fire
	/// once the new state has been entered.
	/// </summary>
	private void PlayDown()
	{
		_upState = false;
		formAnimator.ResetTrigger("Up");
		formAnimator.SetTrigger("Down");
		TryShowAvatar();
	}

	public void PlayUp()
	{
		_upState = true;
		formAnimator.ResetTrigger("Down");
		formAnimator.SetTrigger("Up");
		TryHideAvatar();
		TryHideBalloons();
	}

	/// <summary>
	/// A raised panel first plays Down, and UpdateDown calls base.Hide after the clip ends. A
	/// lowered panel hides at once and disables every repair button. The settings subscriptions
	/// removed here pair with those added in Show.
	/// </summary>
	public override void Hide()
	{
		formManager.SettingsFormController.OnCollapse -= TryShowAvatar;
		formManager.SettingsFormController.OnRelease -= TryHideAvatar;
		if (_upState)
		{
			PlayDown();
			IsAnimationTriggered = true;
			AnimationTriggeredName = "Down";
			RootGuiControl.OnUpdate += UpdateDown;
		}
		else
		{
			formAnimator.ResetTrigger("Down");
			TryHideAvatar();
			TryHideBalloons();
			foreach (AttackButtonFrame value in attackFrameDictionary.Values)
			{
				value.Disable();
			}
			base.Hide();
		}
		getNewIsland = false;
		formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.CantBuildIslandHideMsg, false);
	}

	public bool UpState
	{
		get
		{
			return _upState;
		}
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so a pending new island counts as animating even when the
	/// panel is down.
	/// </summary>
	public override bool IsInAnimation
	{
		get
		{
			return _upState && base.IsInAnimation || getNewIsland;
		}
	}

	/// <summary>
	/// Waits until IsAnimationTriggered is false and the layer-0 state has reached normalizedTime
	/// 1. It then either moves to the stored scene position, when that is nonzero, or hides the
	/// form.
	/// </summary>
	private void UpdateDown(object sender, EventArgs e)
	{
		if (!IsAnimationTriggered && formAnimator != null)
		{
			AnimatorStateInfo currentAnimatorStateInfo = formAnimator.GetCurrentAnimatorStateInfo(0);
			if (!(currentAnimatorStateInfo.normalizedTime < 1f))
			{
				_upState = false;
				RootGuiControl.OnUpdate -= UpdateDown;
				if (MoveToPosition != 0)
				{
					MoveToScene(MoveToPosition);
				}
				else
				{
					base.Hide();
				}
			}
		}
	}

	/// <summary>
	/// Runs after OpenShop has doubled the animator speed. Once the clip ends it sets Multiplier
	/// back to 1 and raises the panel through OnClickHead.
	/// </summary>
	private void UpdateUp(object sender, EventArgs e)
	{
		if (!IsAnimationTriggered && formAnimator != null)
		{
			AnimatorStateInfo currentAnimatorStateInfo = formAnimator.GetCurrentAnimatorStateInfo(0);
			if (!(currentAnimatorStateInfo.normalizedTime < 1f))
			{
				RootGuiControl.OnUpdate -= UpdateUp;
				if (formAnimator != null)
				{
					formAnimator.SetFloat("Multiplier", 1f);
				}
				OnClickHead();
			}
		}
	}

	/// <summary>
	/// Converts a world position to screen space with the main camera, then to GUI space.
	/// </summary>
	private Vector3 GetGuiScreenPosition(Vector3 position)
	{
		return Utils.GetGuiScreenPosition(FormManager.GetMainCamera().WorldToScreenPoint(position));
	}

	/// <summary>
	/// Logs a warning and returns if the current island is not loaded. The first call creates one
	/// button per holder; later calls only rebind data, reposition and replay the animation. Each
	/// button's delay grows by 0.1, giving 0, 0.1, 0.2, 0.3 and 0.4 for five buttons.
	/// </summary>
	private void AddAttackButtonFrame()
	{
		float delay = 0f;
		Island island = IslandCollection.Instance.GetIsland(IslandCollection.Instance.CurrentIslandId, IslandType.Main);
		if (island == null)
		{
			ILogger.Instance.Send("Island was not loaded Id = " + IslandCollection.Instance.CurrentIslandId, ErrorLevel.warning);
			return;
		}
		if (attackFrameDictionary.Count > 0)
		{
			using (Dictionary<BuildingType, AttackButtonFrame>.KeyCollection.Enumerator enumerator = attackFrameDictionary.Keys.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BuildingType current = enumerator.Current;
					AttackButtonFrame attackButtonFrame = attackFrameDictionary[current];
					attackButtonFrame.SetData(current, IslandCollection.Instance.islandDataList[IslandCollection.Instance.CurrentIslandId], AttackButtonType.Repair);
					Vector3 guiScreenPosition = GetGuiScreenPosition(island.GetAttackHolder(current).position);
					attackHoldersDictionary[current].transform.localPosition = guiScreenPosition;
					attackButtonFrame.PlayScaleAnim(delay);
					delay += 0.1f;
				}
				return;
			}
		}
		using (Dictionary<BuildingType, GuiControl>.KeyCollection.Enumerator enumerator = attackHoldersDictionary.Keys.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BuildingType current = enumerator.Current;
				AttackButtonFrame attackButtonFrame = new AttackButtonFrame(formManager, islandBuildingManager);
				attackButtonFrame.SetItemFrame(attackHoldersDictionary[current].transform);
				Vector3 guiScreenPosition = GetGuiScreenPosition(island.GetAttackHolder(current).position);
				attackButtonFrame.OnButtonClick += OnRepairButtonClick;
				attackHoldersDictionary[current].transform.localPosition = guiScreenPosition;
				attackButtonFrame.SetData(current, IslandCollection.Instance.islandDataList[IslandCollection.Instance.CurrentIslandId], AttackButtonType.Repair);
				attackButtonFrame.Enable();
				attackButtonFrame.PlayScaleAnim(delay);
				delay += 0.1f;
				attackFrameDictionary.Add(current, attackButtonFrame);
			}
		}
	}

	/// <summary>
	/// The big frame wraps a small AvatarFrame and is created once. It is shown only when nothing
	/// needs repair, the tutorial is complete or VisibleAvatar is set, and no main enemy attack is
	/// running.
	/// </summary>
	private void ShowAvatarFrame()
	{
		if (avatarFrame == null)
		{
			// This local shadows the field until the field is assigned below.
			AvatarFrame avatarFrame = new AvatarFrame(formManager, localizationManager);
			avatarFrame.Data = new AvatarFrameData(PlayerData.avatarId, PlayerData.shield, formManager.Level, PlayerData.playerName, PlayerData.login);
			this.avatarFrame = new AvatarBigFrame(formManager, localizationManager, avatarFrame, config);
			this.avatarFrame.SetItemFrame(avatarHolder.Transform);
			avatarFrame.ShowNameEnabled = false;
			this.avatarFrame.Enable();
		}
		if (!islandInfo.HasBuildingToRepair() && (formManager.isTutorialComplete || VisibleAvatar) && !formManager.IsMainEnemyAttack())
		{
			avatarFrame.Enable();
			avatarFrame.PlayScaleAnim();
			GoldAdsBalloonsRefresh();
		}
		else
		{
			avatarFrame.Disable();
			TryHideBalloons();
		}
	}

	private void OnRepairButtonClick(object sender, EventArgs e)
	{
		repairButtonClick = true;
	}

	/// <summary>
	/// Returns Vector3.zero when no control with that name exists.
	/// </summary>
	public override Vector3 GetFormControlPosition(string controlName)
	{
		Vector3 result = Vector3.zero;
		GuiControl guiControl = RootControl.Find(controlName);
		if (guiControl != null)
		{
			result = Utils.GetGuiWorldPosition(guiControl.transform, config);
		}
		return result;
	}

	/// <summary>
	/// Marks the panel as down without playing the Down trigger, and clears the pending new-island
	/// flag.
	/// </summary>
	public void ShowIslandCompletePanel(int currentIslandId, int nextIslandId)
	{
		if (islandReadyFrame != null)
		{
			formManager.PlaySound("island_full");
			islandReadyFrame.PlayShowAnimation(currentIslandId, nextIslandId);
			getNewIsland = false;
			_upState = false;
			formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.FirstIslandWasBuilded, true);
			formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.SecondIslandGeted, true);
		}
	}

	public void HideIslandCompletePanel()
	{
		if (islandReadyFrame != null)
		{
			islandReadyFrame.PlayHideAnimation();
		}
	}

	/// <summary>
	/// The other three triggers are reset so that only the requested one stays queued.
	/// </summary>
	public void PlayShopAnim(bool isShowAnim)
	{
		if (isShowAnim)
		{
			formAnimator.ResetTrigger("Hide");
			formAnimator.ResetTrigger("Down");
			formAnimator.ResetTrigger("Up");
			formAnimator.SetTrigger("Show");
			TryShowAvatar();
		}
		else
		{
			formAnimator.ResetTrigger("Show");
			formAnimator.ResetTrigger("Down");
			formAnimator.ResetTrigger("Up");
			formAnimator.SetTrigger("Hide");
			TryHideAvatar();
			TryHideBalloons();
		}
	}

	/// <summary>
	/// Each Show adds the settings handlers again, so it must pair with a Hide. The avatar frame is
	/// built before base.Show. A deferred shop answer is replayed here in place of the plain
	/// building check.
	/// </summary>
	public override void Show()
	{
		formManager.SettingsFormController.OnCollapse += TryShowAvatar;
		formManager.SettingsFormController.OnRelease += TryHideAvatar;
		Island island = IslandCollection.Instance.GetIsland(currentIslandId, IslandType.Main);
		Vector3 position = island != null ? island.Root.position : Vector3.zero;
		ShowAvatarFrame();
		base.Show();
		if (OpenShopOnShow)
		{
			OpenShop();
		}
		if (islandShopInfo != null)
		{
			OnIslandShopInfo(islandShopInfo);
			islandShopInfo = null;
		}
		else
		{
			CheckBuildings();
		}
		if (IslandCollection.Instance.LastAvailableIslandId == IslandCollection.Instance.LastIslandId)
		{
			OpenFreePrincess();
		}
		if (IslandCollection.Instance.LastIslandId != IslandCollection.Instance.CurrentIslandId && IslandCollection.Instance.LastIslandId == 20 && IslandCollection.Instance.CurrentIslandId == 19)
		{
			formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.FirstSuperIslandEnterToShop, true);
		}
		if (formManager.NeedShowMoveIslandTutorial)
		{
			formManager.NeedShowMoveIslandTutorial = false;
			if (IslandCollection.Instance.LastIslandId == 2)
			{
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.IslandSwitchPreparing, true);
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.FirstSuperIslandCloseEvent, false);
			}
		}
	}

	/// <summary>
	/// The speed multiplier of 2 stays until UpdateUp resets it after the clip ends.
	/// </summary>
	private void OpenShop()
	{
		OpenShopOnShow = false;
		IsAnimationTriggered = true;
		if (formAnimator != null)
		{
			formAnimator.SetFloat("Multiplier", 2f);
		}
		RootGuiControl.OnUpdate += UpdateUp;
		bottleGoldClicker.enabled = false;
	}

	public void CheckBuildings()
	{
		// onLastIsland is true when the player is on the last island, and onIsland20 is true on
		// island 20.
		bool onLastIsland = IslandCollection.Instance.CurrentIslandId == IslandCollection.Instance.LastIslandId;
		bool onIsland20 = IslandCollection.Instance.CurrentIslandId == 20;
		// This branch runs when the camera is at the island, the player is on the last island, and
		// the two island checks fail as written. The cant-build message is sent except on island
		// 20.
		if (formManager.CheckCurrentCameraPosition(CameraPositions.Island) && (!IslandCollection.Instance.checkAllObjectsInIslands() || IslandCollection.Instance.checkLevelBuildings(false)) && onLastIsland)
		{
			if (!onIsland20)
			{
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.CantBuildIsland, false);
			}
		}
		else
		{
			bool hideCantBuildMessage = true;
			// The super-island message replaces the hide path only when every base island is
			// present, the level check passes, and at least one evil dragon is inactive.
			if (onLastIsland && IslandCollection.Instance.haveAllBaseIslands && IslandCollection.Instance.checkLevelBuildings(true))
			{
				List<Dragon.EvilDragonInfo> evilDragonsList = DragonsManager.Instance.EvilDragonsList;
				for (int i = 0; i < evilDragonsList.Count; i++)
				{
					if (!evilDragonsList[i].Active)
					{
						hideCantBuildMessage = false;
						break;
					}
				}
			}
			if (hideCantBuildMessage)
			{
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.CantBuildIslandHideMsg, false);
				// isIslandReady is only ever raised here, when a new island is pending on the last
				// island; OnGerbAnimationComplete clears it.
				formManager.isIslandReady = formManager.isIslandReady || (getNewIsland && onLastIsland);
			}
			else
			{
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.CantBuildSuperIsland, false);
			}
		}
		if (IslandCollection.Instance.CurrentIslandId == 20)
		{
			formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.SaveSuperIslandAfterEnter, true);
		}
	}

	/// <summary>
	/// The attack plays at once when the player is on that island; otherwise it waits through
	/// OnMainEnemyAttackUpdate until the player arrives there.
	/// </summary>
	public void MainEnemyDragonAttack(int building, int islandId)
	{
		mainEnemyIslandId = islandId;
		mainEnemyBuildingType = (BuildingType)building;
		if (IslandCollection.Instance.IsOnIsland(islandId))
		{
			PlayMainEnemyDragonAttack();
		}
		else
		{
			RootGuiControl.OnUpdate += OnMainEnemyAttackUpdate;
		}
	}

	private void OnMainEnemyAttackUpdate(object sender, EventArgs e)
	{
		if (IslandCollection.Instance.IsOnIsland(mainEnemyIslandId))
		{
			RootGuiControl.OnUpdate -= OnMainEnemyAttackUpdate;
			PlayMainEnemyDragonAttack();
		}
	}

	private void PlayMainEnemyDragonAttack()
	{
		TryHideAvatar();
		Island island = IslandCollection.Instance.GetIsland(mainEnemyIslandId, IslandType.Main);
		evilDragonFxBehaviour = fxManager.GetEvilDragonRouletteFxBehaviour() as EvilDragonRouletteBehaviour;
		// The island must be loaded and the fx manager must return an EvilDragonRouletteBehaviour,
		// because both are used without a null check.
		evilDragonFxBehaviour.SetAdditionalParams(fxManager, mainEnemyBuildingType, island.GetBuildingPos(mainEnemyBuildingType), false);
		evilDragonFxBehaviour.AttackComplete += OnMainDragonAttackComplete;
		evilDragonFxBehaviour.EvilAttack();
	}

	public void OnMainDragonAttackComplete(object sender, EventArgs e)
	{
		evilDragonFxBehaviour.AttackComplete -= OnMainDragonAttackComplete;
		Island island = IslandCollection.Instance.GetIsland(mainEnemyIslandId, IslandType.Main);
		BuildingData building = island.Data.GetBuilding(mainEnemyBuildingType);
		// The first hit marks the building broken and shows the repair buttons. A hit on a
		// building that is already broken destroys it and sets its level to 0.
		if (building.broken)
		{
			island.Destroy(mainEnemyBuildingType);
			building.level = 0;
			building.broken = false;
		}
		else
		{
			island.Attack(mainEnemyBuildingType);
			building.broken = true;
			TryShowRepairButtons();
		}
		RefreshData();
		formManager.MainEnemyAttackEnd();
		formManager.ShowSceneForms();
		formManager.PlayShopAnim(true);
	}

	/// <summary>
	/// A lost connection lowers an open panel and marks the building manager as not initialised.
	/// </summary>
	public override void LostConnection()
	{
		if (IsOpen)
		{
			PlayDown();
			islandBuildingManager.IsInited = false;
		}
	}

	public override void EstablishConnection()
	{
	}

	/// <summary>
	/// Callbacks are removed with the same method groups used in Init, and delegate equality lets
	/// them match. Clearing the dictionaries lets a later InitControls add the holders again.
	/// </summary>
	public override void Dispose()
	{
		if (HeadButton != null)
		{
			HeadButton.onClick.RemoveAllListeners();
		}
		ClientTransportManager.Instance.Transport.RemoveCallback("islandshopinfo", OnIslandShopInfo);
		ClientTransportManager.Instance.Transport.RemoveCallback("island", OnIslandUpdate);
		ClientTransportManager.Instance.Transport.RemoveCallback("buyitemanswer", OnBuyItem);
		ClientTransportManager.Instance.Transport.RemoveCallback("repairitemanswer", OnRepairItem);
		ClientTransportManager.Instance.Transport.RemoveCallback("editprofile", OnEditProfile);
		if (CloseClicker != null)
		{
			CloseClicker.onClick.RemoveAllListeners();
			CloseClicker = null;
		}
		if (HeadButton != null)
		{
			HeadButton.onClick.RemoveAllListeners();
			HeadButton = null;
		}
		avatarFrame = null;
		headText = null;
		arrow = null;
		ItemsBox = null;
		islandInfo = null;
		frames = null;
		loadingIslandIndicator = null;
		attackFrameDictionary.Clear();
		attackHoldersDictionary.Clear();
		base.Dispose();
	}

	public CameraPositions MoveToPosition { get; private set; }

	/// <summary>
	/// A raised panel stores the position and lets UpdateDown perform the move after Down ends.
	/// Otherwise the move happens at once and the stored position returns to None.
	/// </summary>
	public void MoveToScene(CameraPositions position)
	{
		MoveToPosition = position;
		if (_upState)
		{
			formManager.ActivateSceneSelectorForm(true);
			PlayDown();
			IsAnimationTriggered = true;
			AnimationTriggeredName = "Down";
			RootGuiControl.OnUpdate += UpdateDown;
		}
		else
		{
			if (formManager != null)
			{
				formManager.MoveToScene(position, true);
			}
			MoveToPosition = CameraPositions.None;
		}
	}

	/// <summary>
	/// Returns true when the exit press was used to toggle the raised panel, so the caller does not
	/// handle it further.
	/// </summary>
	public override bool OnExitButton()
	{
		if (_upState)
		{
			OnClickHead();
			return true;
		}
		return false;
	}

	private void AdsSpinButtonClick()
	{
		// Ignored during the advanced tutorial or while IsInAnimation is true.
		if (formManager != null && !formManager.isAdvTutorialActive && !IsInAnimation)
		{
			formManager.PlaySound("tap");
			formManager.OpenMessageBox(MessageBoxType.OfferWall);
			AnalyticsManager.instance.SendCallToAction(false, "Island", "SpinBallonsClick");
		}
	}

	private void AdsGoldButtonClick()
	{
		// Allowed during the advanced tutorial only when it is a build task. The balloon state is
		// refreshed before the clicker's enabled flag is checked.
		if (formManager != null && ((!formManager.isAdvTutorialActive || formManager.IsBuildTask) && !IsInAnimation))
		{
			GoldAdsBalloonsRefresh();
			if (bottleGoldClicker.enabled)
			{
				formManager.PlaySound("tap");
				formManager.OpenMessageBox(MessageBoxType.FreeGoldFrame);
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.CantBuildIslandHideMsg, false);
				AnalyticsManager.instance.SendCallToAction(false, "Island", "GoldBallonsClick");
			}
		}
	}

	private void SpinAdsButtonActive()
	{
		if (!(watchVideoBehaviour != null))
		{
			return;
		}
		// The bottle appears when spin ads are active, it is not yet shown and the tutorial is
		// complete. It disappears when the ads stop while it is shown; in every other case only
		// the clicker follows the ads state.
		if (formManager.IsActiveSpinVideoAds() && !watchVideoBehaviour.isShowed && formManager.isTutorialComplete)
		{
			formManager.PlaySound("spins_appear");
			bottleSpinClicker.enabled = true;
			watchVideoBehaviour.ShowBottle();
		}
		else if (!formManager.IsActiveSpinVideoAds() && watchVideoBehaviour.isShowed)
		{
			formManager.PlaySound("spins_disapp");
			bottleSpinClicker.enabled = false;
			watchVideoBehaviour.HideBottle();
		}
		else
		{
			bottleSpinClicker.enabled = formManager.IsActiveSpinVideoAds();
		}
	}

	private void GoldAdsBalloonsRefresh(bool forceHide = false)
	{
		bottleGoldClicker.enabled = false;
	}

	public void ShowIslandLoadingIndicator(bool enableIndicator)
	{
		if (loadingIslandIndicator != null)
		{
			// Does nothing when the Loading control was not found or the form has been disposed.
			loadingIslandIndicator.gameObject.SetActive(enableIndicator);
		}
	}
}
