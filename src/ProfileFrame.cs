/*
 * Drives a lobby profile screen that shows the player's header data, server-sent statistics, a
 * grid of owned dragons and social login state, and holds an editor for picking an avatar, shield
 * and dragon colour. InitFormControls finds every control once, wires the buttons and toggles, and
 * registers handlers for the "editprofile" and "statistics" server commands. Enable requests
 * statistics, resets the pending picks from PlayerData, redraws the header and the first avatar
 * page, and fills the dragon grid. The avatar, shield and colour tabs share one pair of arrows and
 * one paging routine, SetChoosePanel. That routine keeps a start id per tab and reuses a fixed
 * pool of item frames per tab. Save sends the three picks to the server, and the "editprofile"
 * reply writes them back into PlayerData.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

internal class ProfileFrame : GuiFrame
{
	public delegate void CloseClick();

	private enum ChooseType
	{
		Avatar,
		Shield,
		Color
	}

	/// <summary>
	/// Highest built-in id of each kind. The paging loops stop once the next id would exceed these.
	/// </summary>
	private const int AVATAR_COUNT = 30;
	private const int SHIELD_COUNT = 20;
	private const int COLOR_COUNT = 24;

	/// <summary>
	/// Frames per page for each tab. They also size the reused frame pools below.
	/// </summary>
	private const int AVATAR_PAGE_COUNT = 12;
	private const int SHIELD_PAGE_COUNT = 15;
	private const int COLOR_PAGE_COUNT = 12;

	private AvatarFrame AvatarFrame;
	private GuiControl AvatarFrameRoot;
	private GuiControl InfoPanel;
	private GuiControl ChoosePanel;
	private GuiControl AvatarRoot;
	private GuiControl ShieldRoot;
	private GuiControl ColorRoot;

	private GuiControl fbConnected;
	private GuiControl fbDisconnected;

	private SmartNick NameText;
	private TextMeshProUGUI LevelText;
	private TextMeshProUGUI GoldText;
	private TextMeshProUGUI DragonText;
	private TextMeshProUGUI userIdText;

	private Button EditButton;
	private Button SaveButton;
	private Button CancelButton;
	private Button LeftArrow;
	private Button RightArrow;

	private Button fbConnectButton;
	private Button fbInviteButton;

	private Toggle AvatarToggle;
	private Toggle ShieldToggle;
	private Toggle ColorToggle;

	private TextMeshProUGUI GeneralTotalCashValue;
	private TextMeshProUGUI AttackBlockedValue;
	private TextMeshProUGUI AttackDamagedValue;
	private TextMeshProUGUI AttackDestroyedValue;
	private TextMeshProUGUI AttackTotalFriendsValue;
	private TextMeshProUGUI AttackTotalDamageValue;

	private TextMeshProUGUI MyAttackBlockedValue;
	private TextMeshProUGUI MyAttackDamagedValue;
	private TextMeshProUGUI MyAttackDestroyedValue;

	private TextMeshProUGUI totalStealsValue;
	private TextMeshProUGUI blockedStealsValue;
	private TextMeshProUGUI totalCashStolenValue;
	private TextMeshProUGUI totalSpinStolenValue;
	private TextMeshProUGUI timesStolenFromMeValue;
	private TextMeshProUGUI blockedStealAgainstMe;
	private TextMeshProUGUI totalCashStolenAgainstMeValue;
	private TextMeshProUGUI totalSpinStoleAgainstMeValue;

	private TextMeshProUGUI totalDayliBonusSpinsValue;
	private TextMeshProUGUI totalCashWonValue;

	private TextMeshProUGUI totalTimeUnlockedValue;

	private GridLayoutGroup dragonGrid;

	/// <summary>
	/// First id shown on the current page of each tab. The arrows move these by one page, and
	/// SetChoosePanel zeroes the other two tabs' values, so switching tabs always opens on the
	/// first page.
	/// </summary>
	private int avatarStartId;
	private int shieldStartId;
	private int colorStartId;
	/// <summary>
	/// Pending picks, shown as selected and in the preview but not stored until Save. The avatar id
	/// is a string because a social-network avatar id can be picked besides the numeric ones.
	/// </summary>
	private string avatarSelectedId = "0";
	private int shieldSelectedId;
	private int colorSelectedId;

	private ChooseType CurrentChooseType;

	private AppConfig cfg;

	/// <summary>
	/// Set by the login button when a stored social login exists. HideReady consumes it once the
	/// frame has finished hiding.
	/// </summary>
	private bool connectFB = false;

	private List<DragonProfileFrame> dragonList = new List<DragonProfileFrame> ();

	/// <summary>
	/// Fixed pools of item frames, one slot per page position. A slot is created on first use and
	/// then only re-filled, enabled or disabled.
	/// </summary>
	private ProfileAvatarFrame[] avatarFrames = new ProfileAvatarFrame[AVATAR_PAGE_COUNT];
	private ProfileShieldFrame[] shieldFrames = new ProfileShieldFrame[SHIELD_PAGE_COUNT];
	private ProfileColorFrame[] colorFrames = new ProfileColorFrame[AVATAR_PAGE_COUNT];

	public ProfileFrame (FormManager formManager, LocalizationManager localizationManager, AppConfig cfg) : base(formManager, localizationManager)
	{
		this.cfg = cfg;
	}

	public event CloseClick OnCloseClick;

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
			return "ProfileFrame";
		}
	}

	/// <summary>
	/// Looks up every control by name and keeps a reference to it. A control that is not found
	/// leaves its field null, and most later uses check for null.
	/// </summary>
	protected override void InitFormControls ()
	{
		AvatarFrameRoot = RootControl.Find ("AvatarFrameRoot");
		InfoPanel = RootControl.Find ("InfoPanel");
		ChoosePanel = RootControl.Find ("ChoosePanel");
		AvatarRoot = RootControl.Find ("AvatarRoot");
		ShieldRoot = RootControl.Find ("ShieldRoot");
		ColorRoot = RootControl.Find ("ColorRoot");

		var fbText = RootControl.FindComponent<TextMeshProUGUI> ("facebookText");
		if (fbText != null) {
			// The full localized network name is used only when it has fewer than 10 characters; a
			// 12-character name falls back to the short form.
			string socialText = localizationManager.GetSocialNetwork ();
			fbText.text = socialText.Length < 10 ? socialText : localizationManager.GetSocialNetworkShort ();
		}
		NameText = new SmartNick ("NameText", cfg, RootControl);

		GuiControl userIdTextGui = RootControl.Find ("UserIdText");
		if (userIdTextGui != null) {
			userIdText = userIdTextGui.GetComponent<TextMeshProUGUI> ();
			userIdText.text = "UserId " + PlayerData.login;
		}

		GuiControl levelTextGui = RootControl.Find ("LevelText");
		if (levelTextGui != null) {
			LevelText = levelTextGui.GetComponent<TextMeshProUGUI> ();
		}

		GuiControl goldTextGui = RootControl.Find ("GoldText");
		if (goldTextGui != null) {
			GoldText = goldTextGui.GetComponent<TextMeshProUGUI> ();
		}

		GuiControl dragonTextGui = RootControl.Find ("DragonText");
		if (dragonTextGui != null) {
			DragonText = dragonTextGui.GetComponent<TextMeshProUGUI> ();
		}

		GuiControl editButtonGui = RootControl.Find ("EditButton");
		if (editButtonGui != null) {
			EditButton = editButtonGui.GetComponent<Button> ();
			if (EditButton != null) {
				EditButton.onClick.AddListener (
					() => {
						formManager.PlaySound ("tap");
						// Edit toggles the editor panel in the same way as Save and Cancel.
						SwichPanels ();
					}
				);
			}
		}

		GuiControl saveButtonGui = RootControl.Find ("SaveButton");
		if (saveButtonGui != null) {
			SaveButton = saveButtonGui.GetComponent<Button> ();
			if (SaveButton != null) {
				SaveButton.onClick.AddListener (SaveButtonClick);
			}
		}

		GuiControl cancelButtonGui = RootControl.Find ("CancelButton");
		if (cancelButtonGui != null) {
			CancelButton = cancelButtonGui.GetComponent<Button> ();
			if (CancelButton != null) {
				CancelButton.onClick.AddListener (CancelButtonClick);
			}
		}

		GuiControl leftArrowGui = RootControl.Find ("LeftArrow");
		if (leftArrowGui != null) {
			LeftArrow = leftArrowGui.GetComponent<Button> ();
			if (LeftArrow != null) {
				LeftArrow.onClick.AddListener (OnLeftArrow);
			}
		}

		GuiControl rightArrowGui = RootControl.Find ("RightArrow");
		if (rightArrowGui != null) {
			RightArrow = rightArrowGui.GetComponent<Button> ();
			if (RightArrow != null) {
				RightArrow.onClick.AddListener (OnRightArrow);
			}
		}

		GuiControl avatarToggleGui = RootControl.Find ("AvatarToggle");
		if (avatarToggleGui != null) {
			AvatarToggle = avatarToggleGui.GetComponent<Toggle> ();
			if (AvatarToggle != null) {
				// Each tab toggle reacts only when it is switched on; switch-off events do
				// nothing. SetChoosePanel turns the other toggles off itself, so those events
				// arrive here and are ignored.
				AvatarToggle.onValueChanged.AddListener (
					(value) => {
						if (value) {
							formManager.PlaySound ("tap");
							CurrentChooseType = ChooseType.Avatar;
							SetChoosePanel (avatarStartId);
						}
					}
				);
			}
		}

		GuiControl shieldToggleGui = RootControl.Find ("ShieldToggle");
		if (shieldToggleGui != null) {
			ShieldToggle = shieldToggleGui.GetComponent<Toggle> ();
			if (ShieldToggle != null) {
				ShieldToggle.onValueChanged.AddListener (
					(value) => {
						if (value) {
							formManager.PlaySound ("tap");
							CurrentChooseType = ChooseType.Shield;
							SetChoosePanel (shieldStartId);
						}
					}
				);
			}
		}

		GuiControl colorToggleGui = RootControl.Find ("ColorToggle");
		if (colorToggleGui != null) {
			ColorToggle = colorToggleGui.GetComponent<Toggle> ();
			if (ColorToggle != null) {
				ColorToggle.onValueChanged.AddListener (
					(value) => {
						if (value) {
							formManager.PlaySound ("tap");
							CurrentChooseType = ChooseType.Color;
							SetChoosePanel (colorStartId);
						}
					}
				);
			}
		}

		GuiControl dragonGridGui = RootControl.Find ("DragonGridPanel");
		if (dragonGridGui != null) {
			dragonGrid = dragonGridGui.GetComponent<GridLayoutGroup> ();
		}

		fbConnected = RootControl.Find ("Connected");
		fbDisconnected = RootControl.Find ("Disconnected");
		// These are set again in Enable, because the login state can change between showings.
		if (fbConnected) {
			fbConnected.gameObject.SetActive (SocialNetworkManager.Instance.IsLoginned);
		}
		if (fbDisconnected) {
			fbDisconnected.gameObject.SetActive (!SocialNetworkManager.Instance.IsLoginned);
		}


		GuiControl generalPanelGui = RootControl.Find ("GeneralPanel");
		if (generalPanelGui != null) {
			GuiControl totalCashValueGore = generalPanelGui.Find ("TotalCashValue");
			if (totalCashValueGore != null) {
				GeneralTotalCashValue = totalCashValueGore.GetComponent<TextMeshProUGUI> ();
			}
		}

		GuiControl myAttacksPanelGui = RootControl.Find ("MyAttacksPanel");
		if (myAttacksPanelGui != null) {
			GuiControl blockedValueGui = myAttacksPanelGui.Find ("BlockedValue");
			if (blockedValueGui != null) {
				AttackBlockedValue = blockedValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl damagedValueGui = myAttacksPanelGui.Find ("DamagedValue");
			if (damagedValueGui != null) {
				AttackDamagedValue = damagedValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl destroyedValueGui = myAttacksPanelGui.Find ("DestroyedValue");
			if (destroyedValueGui != null) {
				AttackDestroyedValue = destroyedValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl totalFriendsValueGui = myAttacksPanelGui.Find ("TotalFriendsValue");
			if (totalFriendsValueGui != null) {
				AttackTotalFriendsValue = totalFriendsValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl totalDamageValueGui = myAttacksPanelGui.Find ("TotalDamageValue");
			if (totalDamageValueGui != null) {
				AttackTotalDamageValue = totalDamageValueGui.GetComponent<TextMeshProUGUI> ();
			}
		}

		GuiControl attacksAgainstMePanelGui = RootControl.Find ("AttacksAgainstMePanel");
		if (attacksAgainstMePanelGui != null) {
			GuiControl blockedValueGui = attacksAgainstMePanelGui.Find ("BlockedValue");
			if (blockedValueGui != null) {
				MyAttackBlockedValue = blockedValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl damagedValueGui = attacksAgainstMePanelGui.Find ("DamagedValue");
			if (damagedValueGui != null) {
				MyAttackDamagedValue = damagedValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl destroyedValueGui = attacksAgainstMePanelGui.Find ("DestroyedValue");
			if (destroyedValueGui != null) {
				MyAttackDestroyedValue = destroyedValueGui.GetComponent<TextMeshProUGUI> ();
			}
		}

		GuiControl myStealsPanelGui = RootControl.Find ("MyStealsPanel");
		if (myStealsPanelGui != null) {
			GuiControl totalStealsValueGui = myStealsPanelGui.Find ("TotalStealsValue");
			if (totalStealsValueGui != null) {
				totalStealsValue = totalStealsValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl blockedStealsValueGui = myStealsPanelGui.Find ("BlockedMyStealsValue");
			if (blockedStealsValueGui != null) {
				blockedStealsValue = blockedStealsValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl totalCashStolenValueGui = myStealsPanelGui.Find ("TotalCashStoleValue");
			if (totalCashStolenValueGui != null) {
				totalCashStolenValue = totalCashStolenValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl totalSpinStolenValueGui = myStealsPanelGui.Find ("TotalSpinStoleValue");
			if (totalSpinStolenValueGui != null) {
				totalSpinStolenValue = totalSpinStolenValueGui.GetComponent<TextMeshProUGUI> ();
			}
		}

		GuiControl stealsAgainstMePanelGui = RootControl.Find ("StealsAgainstMePanel");
		if (stealsAgainstMePanelGui != null) {
			GuiControl timesStolenFromMeValueGui = stealsAgainstMePanelGui.Find ("TimesStolenFromMeValue");
			if (timesStolenFromMeValueGui != null) {
				timesStolenFromMeValue = timesStolenFromMeValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl bslockStealAgainstMeValueGui = stealsAgainstMePanelGui.Find ("BlockedStealAgainstMeValue");
			if (bslockStealAgainstMeValueGui != null) {
				blockedStealAgainstMe = bslockStealAgainstMeValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl totalCashStolenAgainstMeValueGui = stealsAgainstMePanelGui.Find ("TotalCashStolenAgainstMeValue");
			if (totalCashStolenAgainstMeValueGui != null) {
				totalCashStolenAgainstMeValue = totalCashStolenAgainstMeValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl totalSpinStoleAgainstMeValueGui = stealsAgainstMePanelGui.Find ("TotalSpinStoleAgainstMeValue");
			if (totalSpinStoleAgainstMeValueGui != null) {
				totalSpinStoleAgainstMeValue = totalSpinStoleAgainstMeValueGui.GetComponent<TextMeshProUGUI> ();
			}
		}

		GuiControl dailyBonusPanelGui = RootControl.Find ("DailyBonusPanel");
		if (dailyBonusPanelGui != null) {
			GuiControl totalDayliBonusSpinsValueGui = dailyBonusPanelGui.Find ("TotalDayliBonusSpinsValue");
			if (totalDayliBonusSpinsValueGui != null) {
				totalDayliBonusSpinsValue = totalDayliBonusSpinsValueGui.GetComponent<TextMeshProUGUI> ();
			}

			GuiControl totalCashWonValueGui = dailyBonusPanelGui.Find ("TotalCashWonValue");
			if (totalCashWonValueGui != null) {
				totalCashWonValue = totalCashWonValueGui.GetComponent<TextMeshProUGUI> ();
			}
		}

		GuiControl tresureSafePanelGui = RootControl.Find ("TresureSafePanel");
		if (tresureSafePanelGui != null) {
			GuiControl totalTimeUnlockedValueGui = tresureSafePanelGui.Find ("TotalTimeUnlockedValue");
			if (totalTimeUnlockedValueGui != null) {
				totalTimeUnlockedValue = totalTimeUnlockedValueGui.GetComponent<TextMeshProUGUI> ();
			}
		}

		GuiControl fbInviteGui = RootControl.Find ("InviteButton");
		if (fbInviteGui != null) {
			fbInviteButton = fbInviteGui.GetComponent<Button> ();
			fbInviteButton.onClick.AddListener (FriendInviteClick);
		}
		GuiControl fbConnectGui = RootControl.Find ("FbConnect");
		if (fbConnectGui != null) {
			fbConnectButton = fbConnectGui.GetComponent<Button> ();
			fbConnectButton.onClick.AddListener (OnLoginButtonClick);
			Image imgSocialElementButton = fbConnectGui.GetComponent<Image> ();
			if (imgSocialElementButton != null) {
				imgSocialElementButton.color = GuiCustomer.Instance.GetColorCurrectNetworkBtn();
			}
		}

		GuiControl fbLogoGui = RootControl.Find ("fbLogo");
		if (fbLogoGui != null) {
			Image logoImage = fbLogoGui.GetComponent<Image> ();
			if (logoImage != null) {
				logoImage.sprite = formManager.GetItemSprite (GuiCustomer.Instance.GetNameCurrentNetworkSprite());
			}
		}

		// scrollbar is kept so Enable can size it after the frame is shown.
		scrollbar = SetScrollBar (RootControl);

		// The editor starts hidden, so the info view is what shows first.
		if (ChoosePanel != null) {
			ChoosePanel.gameObject.SetActive (false);
		}

		// Replies to the commands sent from Enable and SaveButtonClick arrive through these
		// callbacks.
		ClientTransportManager.Instance.Transport.AddCallback ("editprofile", OnEditProfile);
		ClientTransportManager.Instance.Transport.AddCallback ("statistics", OnStatistics);
	}

	/// <summary>
	/// Fills each statistics label from the reply body. A missing key shows 0, and a missing label
	/// is skipped. Money amounts go through Utils.GetFormattedPrice with a "$" suffix, and plain
	/// counts are printed with ToString.
	/// </summary>
	private void OnStatistics (Command cmd)
	{
		// Empty or bodiless replies are ignored, so the labels keep their previous text.
		if (cmd == null || string.IsNullOrEmpty (cmd.Json)) {
			return;
		}

		var body = cmd.Body as Hashtable;

		if (body == null) {
			return;
		}

		if (GeneralTotalCashValue != null) {
			GeneralTotalCashValue.text = string.Format ("{0}$", Utils.GetFormattedPrice (body.TryGet ("totalcash", 0)));
		}

		if (AttackBlockedValue != null) {
			AttackBlockedValue.text = body.TryGet ("my_blocked", 0).ToString ();
		}

		if (AttackDamagedValue != null) {
			AttackDamagedValue.text = body.TryGet ("my_damaged", 0).ToString ();
		}

		if (AttackDestroyedValue != null) {
			AttackDestroyedValue.text = body.TryGet ("my_destroyed", 0).ToString ();
		}

		if (AttackTotalFriendsValue != null) {
			AttackTotalFriendsValue.text = body.TryGet ("friendsattacked", 0).ToString ();
		}

		if (AttackTotalDamageValue != null) {
			AttackTotalDamageValue.text = string.Format ("{0}$", Utils.GetFormattedPrice (body.TryGet ("totaldamage", 0)));
		}

		if (MyAttackBlockedValue != null) {
			MyAttackBlockedValue.text = body.TryGet ("blocked_me", 0).ToString ();
		}

		if (MyAttackDamagedValue != null) {
			MyAttackDamagedValue.text = body.TryGet ("damage_me", 0).ToString ();
		}

		if (MyAttackDestroyedValue != null) {
			MyAttackDestroyedValue.text = body.TryGet ("destroy_me", 0).ToString ();
		}

		if (totalStealsValue != null) {
			totalStealsValue.text = body.TryGet ("my_steal", 0).ToString ();
		}

		if (blockedStealsValue != null) {
			blockedStealsValue.text = body.TryGet ("my_steal_blocked", 0).ToString ();
		}

		if (totalCashStolenValue != null) {
			totalCashStolenValue.text = string.Format ("{0}$", Utils.GetFormattedPrice (body.TryGet ("my_stealgold", 0)));
		}

		if (totalSpinStolenValue != null) {
			totalSpinStolenValue.text = body.TryGet ("my_stealspin", 0).ToString ();
		}

		if (timesStolenFromMeValue != null) {
			timesStolenFromMeValue.text = string.Format ("{0}$", Utils.GetFormattedPrice (body.TryGet ("steal_me", 0)));
		}

		if (blockedStealAgainstMe != null) {
			blockedStealAgainstMe.text = body.TryGet ("steal_blocked_me", 0).ToString ();
		}

		if (totalCashStolenAgainstMeValue != null) {
			totalCashStolenAgainstMeValue.text = body.TryGet ("stealgold_me", 0).ToString ();
		}

		if (totalSpinStoleAgainstMeValue != null) {
			totalSpinStoleAgainstMeValue.text = body.TryGet ("stealspin_me", 0).ToString ();
		}

		if (totalDayliBonusSpinsValue != null) {
			totalDayliBonusSpinsValue.text = body.TryGet ("db_total", 0).ToString ();
		}

		if (totalCashWonValue != null) {
			totalCashWonValue.text = string.Format ("{0}$", Utils.GetFormattedPrice (body.TryGet ("db_gold", 0)));
		}

		if (totalTimeUnlockedValue != null) {
			totalTimeUnlockedValue.text = body.TryGet ("tc_unlocks", 0).ToString ();
		}
	}

	/// <summary>
	/// Server confirmation of a saved profile. It is the point where the chosen avatar and shield
	/// become the player's stored values, with "0" and 0 used when a key is missing.
	/// </summary>
	private void OnEditProfile (Command cmd)
	{
		if (cmd == null || string.IsNullOrEmpty (cmd.Json)) {
			return;
		}

		var body = cmd.Body as Hashtable;

		if (body == null) {
			return;
		}

		PlayerData.avatarId = body.TryGet<string> ("avatar", "0");
		PlayerData.shield = body.TryGet ("shield", 0);
		if (AvatarFrame != null) {
			AvatarFrame.Data = new AvatarFrameData (PlayerData.avatarId, PlayerData.shield, formManager.Level, PlayerData.playerName, PlayerData.login);
		}
		// The main island's crest is redrawn too, so that it shows the new avatar or shield.
		IslandCollection.Instance.GetIsland (IslandCollection.Instance.CurrentIslandId,IslandType.Main).UpdateGerb ();
	}

	/// <summary>
	/// Refreshes name, level, gold and the avatar preview from PlayerData and formManager. The data
	/// argument is not read, which is why Enable passes null.
	/// </summary>
	public override void OnGameData (Hashtable data)
	{
		if (NameText != null) {
			NameText.text = PlayerData.playerName;
		}

		if (LevelText != null) {
			LevelText.text = formManager.Level.ToString ();
		}

		if (GoldText != null) {
			GoldText.text = Utils.GetFormattedPrice (formManager.Gold);
		}

		if (DragonText != null) {
			DragonText.text = string.Empty;
		}

		// The preview frame is built once under AvatarFrameRoot and reused on later calls. The
		// player's name is hidden on it because NameText already shows that name.
		if (AvatarFrame == null) {
			AvatarFrame = new AvatarFrame (formManager, localizationManager);
			AvatarFrame.SetItemFrame (AvatarFrameRoot.Transform);
			AvatarFrame.ShowNameEnabled = false;
		}
		AvatarFrame.Data = new AvatarFrameData (PlayerData.avatarId, PlayerData.shield, formManager.Level, PlayerData.playerName, PlayerData.login);
		AvatarFrame.Enable ();
	}

	/// <summary>
	/// Flips the editor panel's visibility. While InfoPanel is active, all three tabs are also
	/// reset to their first page and the current tab is redrawn from id 0.
	/// </summary>
	private void SwichPanels ()
	{
		if (ChoosePanel != null) {
			ChoosePanel.gameObject.SetActive (!ChoosePanel.gameObject.activeSelf);
		}
		if (InfoPanel.gameObject.activeSelf) {
			avatarStartId = 0;
			shieldStartId = 0;
			colorStartId = 0;
			SetChoosePanel (0);
		}
	}

	/// <summary>
	/// Moves the current tab back one page by lowering its start id by that tab's page size.
	/// SetChoosePanel then redraws the page and works out arrow visibility again.
	/// </summary>
	private void OnLeftArrow ()
	{
		formManager.PlaySound ("tap");
		switch (CurrentChooseType) {
		case ChooseType.Avatar:
			avatarStartId -= AVATAR_PAGE_COUNT;
			SetChoosePanel (avatarStartId);
			break;
		case ChooseType.Shield:
			shieldStartId -= SHIELD_PAGE_COUNT;
			SetChoosePanel (shieldStartId);
			break;
		case ChooseType.Color:
			colorStartId -= COLOR_PAGE_COUNT;
			SetChoosePanel (colorStartId);
			break;
		}
	}

	private void OnRightArrow ()
	{
		formManager.PlaySound ("tap");
		switch (CurrentChooseType) {
		case ChooseType.Avatar:
			avatarStartId += AVATAR_PAGE_COUNT;
			SetChoosePanel (avatarStartId);
			break;
		case ChooseType.Shield:
			shieldStartId += SHIELD_PAGE_COUNT;
			SetChoosePanel (shieldStartId);
			break;
		case ChooseType.Color:
			colorStartId += COLOR_PAGE_COUNT;
			SetChoosePanel (colorStartId);
			break;
		}
	}

	/// <summary>
	/// Draws one page of the current tab starting at startId, syncs the toggles and content roots,
	/// and shows each arrow only if another page exists in that direction.
	/// </summary>
	private void SetChoosePanel (int startId)
	{
		int i = 0;

		switch (CurrentChooseType) {
		case ChooseType.Avatar:

			// Switching this toggle on raises its listener, which calls this method again with
			// avatarStartId before this call goes on. The nested call sees the toggle already on,
			// so it does not recurse further.
			if (AvatarToggle != null && AvatarToggle.isOn == false) {
				AvatarToggle.isOn = true;
			}

			if (ShieldToggle != null) {
				ShieldToggle.isOn = false;
			}

			if (ColorToggle != null) {
				ColorToggle.isOn = false;
			}

			if (ShieldRoot != null) {
				ShieldRoot.gameObject.SetActive (false);
			}

			if (ColorRoot != null) {
				ColorRoot.gameObject.SetActive (false);
			}

			for (i = 0; i < avatarFrames.Length; i++) {

				// Example with no social login and startId 0: the frames get ids "0" to "11" and
				// startId ends at 12.
				string avatarIdString = startId.ToString ();

				// With a social login, the first slot of each page holds the social avatar on page
				// one, and otherwise the id just before startId. On page one the decrement and the
				// later increment cancel, so slots 1 to 11 show ids 0 to 10. The next page,
				// started at 12, then shows 11 to 22, and no built-in id is skipped.
				if (SocialNetworkManager.Instance.IsLoginned && i == 0) {
					if (startId == 0) {
						avatarIdString = SocialNetworkManager.Instance.SocialAvatar;
						startId--;
					} else {
						int subtract = --startId;
						avatarIdString = subtract.ToString ();
					}
				}

				if (avatarFrames [i] == null) {
					avatarFrames [i] = new ProfileAvatarFrame (formManager, localizationManager);
					avatarFrames [i].SetItemFrame (AvatarRoot.Transform);
					avatarFrames [i].OnClick += OnAvatarClick;
				}
				avatarFrames [i].SetData (avatarIdString);
				avatarFrames [i].SetSelected (avatarSelectedId);
				avatarFrames [i].Enable ();
				startId++;
				// The loop stops after placing an id above AVATAR_COUNT, and i then still indexes
				// that frame, so the disable loop below hides it again. From start 24, ids 24 to
				// 29 stay shown and frames 6 to 11 are hidden.
				if (startId > AVATAR_COUNT) {
					break;
				}
			}

			for (int j = i; j < avatarFrames.Length; j++) {
				avatarFrames [j].Disable ();
			}

			// The arrows are decided from where startId stopped. From start 0 it ends at 12:
			// 12-12=0 hides Left, and 30-12=18 shows Right. From start 24 it ends at 31, which
			// shows Left and hides Right.
			if (LeftArrow != null) {
				LeftArrow.gameObject.SetActive ((startId - AVATAR_PAGE_COUNT) > 0);
			}

			if (RightArrow != null) {
				RightArrow.gameObject.SetActive ((AVATAR_COUNT - startId) > 0);
			}

			shieldStartId = 0;
			colorStartId = 0;
			if (AvatarRoot != null) {
				AvatarRoot.gameObject.SetActive (true);
			}

			break;
		case ChooseType.Shield:

			if (AvatarToggle != null) {
				AvatarToggle.isOn = false;
			}

			if (ShieldToggle != null && ShieldToggle.isOn == false) {
				ShieldToggle.isOn = true;
			}

			if (ColorToggle != null) {
				ColorToggle.isOn = false;
			}

			if (AvatarRoot != null) {
				AvatarRoot.gameObject.SetActive (false);
			}

			if (ColorRoot != null) {
				ColorRoot.gameObject.SetActive (false);
			}

			// Same paging as avatars, with 15 per page. From 0, ids 0 to 14 are shown. From 15 the
			// loop breaks at id 20 with i=5, so ids 15 to 19 stay visible.
			for (i = 0; i < shieldFrames.Length; i++) {
				if (shieldFrames [i] == null) {
					shieldFrames [i] = new ProfileShieldFrame (formManager, localizationManager);
					shieldFrames [i].SetItemFrame (ShieldRoot.Transform);
					shieldFrames [i].OnClick += OnShieldClick;
				}
				shieldFrames [i].SetData (startId);
				shieldFrames [i].SetSelected (shieldSelectedId);
				shieldFrames [i].Enable ();
				startId++;
				if (startId > SHIELD_COUNT) {
					break;
				}
			}
			for (int j = i; j < shieldFrames.Length; j++) {
				shieldFrames [j].Disable ();
			}

			// These checks use > 1 rather than > 0. From 0, startId ends at 15: 15-15=0 hides
			// Left, and 20-15=5 shows Right. From 15 it ends at 21: 21-15=6 shows Left, and 20-21
			// hides Right.
			if (LeftArrow != null) {
				LeftArrow.gameObject.SetActive ((startId - SHIELD_PAGE_COUNT) > 1);
			}

			if (RightArrow != null) {
				RightArrow.gameObject.SetActive ((SHIELD_COUNT - startId) > 1);
			}

			avatarStartId = 0;
			colorStartId = 0;
			if (ShieldRoot != null) {
				ShieldRoot.gameObject.SetActive (true);
			}

			break;
		case ChooseType.Color:

			if (AvatarToggle != null) {
				AvatarToggle.isOn = false;
			}

			if (ShieldToggle != null) {
				ShieldToggle.isOn = false;
			}

			if (ColorToggle != null && ColorToggle.isOn == false) {
				ColorToggle.isOn = true;
			}

			if (ShieldRoot != null) {
				ShieldRoot.gameObject.SetActive (false);
			}

			if (AvatarRoot != null) {
				AvatarRoot.gameObject.SetActive (false);
			}

			// Each colour id is cast to DragonColorType to fetch its display colour. With 24
			// colours and 12 per page, the pages hold ids 0 to 11 and 12 to 23, and the break is
			// not reached on either.
			for (i = 0; i < colorFrames.Length; i++) {
				if (colorFrames [i] == null) {
					colorFrames [i] = new ProfileColorFrame (formManager, localizationManager);
					colorFrames [i].SetItemFrame (ColorRoot.Transform);
					colorFrames [i].OnClick += OnColorClick;
				}
				colorFrames [i].SetData (startId, formManager.GetDragonColorByType ((DragonColorType)startId));
				colorFrames [i].SetSelected (colorSelectedId);
				colorFrames [i].Enable ();
				startId++;
				if (startId > COLOR_COUNT) {
					break;
				}
			}
			for (int j = i; j < colorFrames.Length; j++) {
				colorFrames [j].Disable ();
			}


			// From 0, startId ends at 12, which hides Left and shows Right. From 12 it ends at 24,
			// which shows Left and hides Right.
			if (LeftArrow != null) {
				LeftArrow.gameObject.SetActive ((startId - COLOR_PAGE_COUNT) > 0);
			}

			if (RightArrow != null) {
				RightArrow.gameObject.SetActive ((COLOR_COUNT - startId) > 0);
			}

			shieldStartId = 0;
			avatarStartId = 0;
			if (ColorRoot != null) {
				ColorRoot.gameObject.SetActive (true);
			}

			break;
		}
	}

	/// <summary>
	/// The colour is applied locally at once. Avatar and shield reach PlayerData only when the
	/// server's "editprofile" reply is handled in OnEditProfile.
	/// </summary>
	private void SaveButtonClick ()
	{
		formManager.PlaySound ("tap");
		formManager.DragonColor = (DragonColorType)colorSelectedId;
		ClientTransportManager.SendCommand ("editprofile", avatarSelectedId, shieldSelectedId, colorSelectedId);
		SwichPanels ();
	}

	/// <summary>
	/// Drops the pending picks by reloading them from the stored values, and puts the preview back.
	/// The editor is then set to reopen on the avatar tab.
	/// </summary>
	private void CancelButtonClick ()
	{
		formManager.PlaySound ("tap");
		CurrentChooseType = ChooseType.Avatar;
		RefreshIds ();
		SetTempAvatar ();
		SwichPanels ();
	}

	/// <summary>
	/// Marks the clicked id as selected in every avatar slot, stores it as pending, and updates the
	/// preview. The shield click below works the same way.
	/// </summary>
	private void OnAvatarClick (string id)
	{
		formManager.PlaySound ("tap");
		for (int i = 0; i < avatarFrames.Length; i++) {
			if (avatarFrames != null) {
				avatarFrames [i].SetSelected (id);
			}
		}
		avatarSelectedId = id;
		SetTempAvatar ();
	}

	private void OnShieldClick (int id)
	{
		formManager.PlaySound ("tap");
		for (int i = 0; i < shieldFrames.Length; i++) {
			if (shieldFrames != null) {
				shieldFrames [i].SetSelected (id);
			}
		}
		shieldSelectedId = id;
		SetTempAvatar ();
	}

	/// <summary>
	/// A colour pick changes only the pending id and the selection marks. The avatar preview is not
	/// redrawn, because it shows no colour.
	/// </summary>
	private void OnColorClick (int id)
	{
		formManager.PlaySound ("tap");
		for (int i = 0; i < colorFrames.Length; i++) {
			if (colorFrames != null) {
				colorFrames [i].SetSelected (id);
			}
		}
		colorSelectedId = id;

		if (DragonText != null) {
			DragonText.text = string.Empty;
		}
	}

	/// <summary>
	/// Zeroes the page positions and reloads the pending picks from PlayerData and the current
	/// dragon colour. This runs on every Enable and on Cancel.
	/// </summary>
	private void RefreshIds ()
	{
		avatarStartId = 0;
		shieldStartId = 0;
		colorStartId = 0;

		avatarSelectedId = PlayerData.avatarId;
		shieldSelectedId = PlayerData.shield;
		colorSelectedId = (int)formManager.DragonColor;
	}

	/// <summary>
	/// Redraws the preview with the pending avatar and shield while keeping the player's level,
	/// name and login.
	/// </summary>
	private void SetTempAvatar ()
	{
		if (AvatarFrame != null) {
			AvatarFrame.Data = new AvatarFrameData (avatarSelectedId, shieldSelectedId, formManager.Level, PlayerData.playerName, PlayerData.login);
		}
	}

	/// <summary>
	/// On the first call, builds one frame per dragon except SuperGood ones, then adds 10 minus the
	/// full dictionary count of empty frames. For example, 3 dragons with one SuperGood give 2
	/// filled and 7 empty frames. If the count is above 10, no empty frames are added.
	/// </summary>
	private void CreateDragonFrame ()
	{
		if (dragonList.Count <= 0) {
			int remainFrame = 10 - DragonsManager.Instance.DragonsDictionary.Count;

			foreach (Dragon.DragonData drag in DragonsManager.Instance.DragonsDictionary.Values) {
				if (drag.Element == Dragon.Element.SuperGood) {
					continue;
				}
				DragonProfileFrame frame = new DragonProfileFrame (formManager, localizationManager);
				frame.SetItemFrame (dragonGrid.transform);
				frame.SetData (drag);
				frame.Enable ();
				dragonList.Add (frame);
			}

			for (int i = 0; i < remainFrame; i++) {
				DragonProfileFrame frame = new DragonProfileFrame (formManager, localizationManager);
				frame.SetItemFrame (dragonGrid.transform);
				frame.SetEmptyDragonImage ();
				frame.Enable ();
				dragonList.Add (frame);
			}
			return;
		}

		// Later calls reuse the existing frames in dictionary order and blank the rest. Dragons
		// beyond the number of frames get no frame.
		var enumerator = DragonsManager.Instance.DragonsDictionary.GetEnumerator ();
		foreach (var item in dragonList) {
			if (enumerator.MoveNext ()) {
				item.SetData (enumerator.Current.Value);
			} else {
				item.SetEmptyDragonImage ();
			}
		}
	}

	/// <summary>
	/// With a stored social login flag, the login is deferred until HideReady runs after the frame
	/// hides. Otherwise the FacebookConnect box is queued as nextMessageBox before hiding.
	/// </summary>
	private void OnLoginButtonClick ()
	{
		formManager.PlaySound ("tap");
		string existLoginInMax = PlayerPrefs.GetString ("existLoginFb", "false");

		if (existLoginInMax == "true") {
			connectFB = true;
			formManager.HideMessageBox ();
		} else {
			nextMessageBox = MessageBoxType.FacebookConnect;
			formManager.HideMessageBox ();
		}
        
		MonoSingleton<AnalyticsManager>.instance.SendCallToAction (false, "ProfileFb", "FbLogin");
	}


	/// <summary>
	/// The flag is cleared first so the login runs once per click. An empty login form is shown and
	/// StartGameManager restarted before the network login begins, and its outcome comes back
	/// through the callbacks below.
	/// </summary>
	public override void HideReady ()
	{
		if (connectFB) {
			connectFB = false;
			formManager.ShowEmptyLoginForm ();
			StartGameManager.Instance.Restart ();
			SocialNetworkManager.Instance.Login (OnLoginSuccess, OnLoginFailure);
		}
		base.HideReady ();
	}

	private void FriendInviteClick ()
	{
		formManager.PlaySound ("tap");
		formManager.HideMessageBox ();
		nextMessageBox = MessageBoxType.FriendList;
		MonoSingleton<AnalyticsManager>.instance.SendCallToAction (false, "ProfileInvite", "FbInvite");
	}

	/// <summary>
	/// The lobby is restarted first, and the login completion is forwarded with the same sender and
	/// arguments only from inside its callback.
	/// </summary>
	private void OnLoginSuccess (object sender, SocialEventArgs e)
	{				
		LobbyManager.Instance.Start (() => {
			LoginManager.Instance.onLoginCompleted (sender, e);
		});
	}

	private void OnLoginFailure (object sender, SocialEventArgs e)
	{
		LobbyManager.Instance.Start (FormManager.Instance.ShowLoginFormAndCantConnetc);
	}

	/// <summary>
	/// Order matters: the statistics request goes out first, and its reply fills the labels later
	/// through OnStatistics. The pending ids are reset before the preview and the first avatar page
	/// are drawn. base.Enable runs before the scrollbar is sized.
	/// </summary>
	public override void Enable ()
	{
		ClientTransportManager.SendCommand ("statistics");
		RefreshIds ();
		OnGameData (null);

		SetChoosePanel (0);

		fbConnected.gameObject.SetActive (SocialNetworkManager.Instance.IsLoginned);
		fbDisconnected.gameObject.SetActive (!SocialNetworkManager.Instance.IsLoginned);

		CreateDragonFrame ();

		base.Enable ();
		SetScrollBarStaticSize (scrollbar);

		// Reports which social button is on show, using the same labels as the click handlers but
		// with true as the first argument.
		if (!SocialNetworkManager.Instance.IsLoginned) {
			string buttonName = "FbLogin";
			MonoSingleton<AnalyticsManager>.instance.SendCallToAction (true, "ProfileFb", buttonName);
		} else {
			string buttonName = "FbInvite";
			MonoSingleton<AnalyticsManager>.instance.SendCallToAction (true, "ProfileInvite", buttonName);
		}
	}

	/// <summary>
	/// If the info panel is hidden, SwichPanels is called before the base hide.
	/// </summary>
	public override void Disable ()
	{
		if (!InfoPanel.gameObject.activeSelf) {
			SwichPanels ();
		}    
		base.Disable ();
	}

	/// <summary>
	/// Drops control references and resets all paging and selection state. New empty frame pools
	/// and an empty dragonList mean the next use rebuilds its frames instead of touching old ones.
	/// </summary>
	public override void Dispose ()
	{
		OnCloseClick = null;
		AvatarFrame = null;
		AvatarFrameRoot = null;
		InfoPanel = null;
		ChoosePanel = null;
		AvatarRoot = null;
		ShieldRoot = null;
		fbConnected = null;
		fbDisconnected = null;
		NameText = null;
		LevelText = null;
		GoldText = null;
		DragonText = null;
		EditButton = null;
		SaveButton = null;
		CancelButton = null;
		LeftArrow = null;
		RightArrow = null;
		fbConnectButton = null;
		fbInviteButton = null;
		AvatarToggle = null;
		ShieldToggle = null;
		GeneralTotalCashValue = null;
		AttackBlockedValue = null;
		AttackDamagedValue = null;
		AttackDestroyedValue = null;
		AttackTotalFriendsValue = null;
		AttackTotalDamageValue = null;

		MyAttackBlockedValue = null;
		MyAttackDamagedValue = null;
		MyAttackDestroyedValue = null;

		totalStealsValue = null;
		blockedStealsValue = null;
		totalCashStolenValue = null;
		totalSpinStolenValue = null;
		timesStolenFromMeValue = null;
		blockedStealAgainstMe = null;
		totalCashStolenAgainstMeValue = null;
		totalSpinStoleAgainstMeValue = null;

		totalDayliBonusSpinsValue = null;
		totalCashWonValue = null;

		totalTimeUnlockedValue = null;
		dragonGrid = null;

		avatarStartId = 0;
		shieldStartId = 0;
		colorStartId = 0;
		avatarSelectedId = "0";
		shieldSelectedId = 0;
		colorSelectedId = 0;

		dragonList.Clear ();
		avatarFrames = new ProfileAvatarFrame[AVATAR_PAGE_COUNT];
		shieldFrames = new ProfileShieldFrame[SHIELD_PAGE_COUNT];
		colorFrames = new ProfileColorFrame[AVATAR_PAGE_COUNT];
		CurrentChooseType = ChooseType.Avatar;

		base.Dispose ();
	}
}
