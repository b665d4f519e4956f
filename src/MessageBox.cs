/*
 * Runs one pop-up form that hosts many content frames, one per MessageBoxType, each created on
 * first use and then cached. Callers set the type with SetMessageBoxType and call Show, which
 * starts fade and scale animations; the root control's OnUpdate event then enables the current
 * frame once the form is open and the base animation has ended. Hide plays the reverse animations
 * and hooks OnFormHideReady to the content fade's finish, which disables the frame, resets the
 * type to None and hides the form. The showingActive and closingActive flags, together with
 * swapping handlers on OnFadeFinish, let a show cut into a hide and a hide cut into a show. The
 * Hashtable from OnGameData is kept and passed to every cached frame and to each frame created
 * later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class MessageBox : GuiForm 
{
	/// <summary>
	/// Passed to AlphaShow for the content fade-in and for both fades of the backs, so only the
	/// content fade-out uses ANIMATION_HIDE_TIME.
	/// </summary>
	private const float ANIMATION_SHOW_TIME = 0.30f;
	private const float ANIMATION_HIDE_TIME = 0.40f;

	/// <summary>
	/// Stored as given by SetParams; nothing in this class reads it.
	/// </summary>
	public object[] args;

	private UnityEngine.UI.Button closeClicker;

	private UnityEngine.UI.Button closeButton;
	private GuiControl closeButtonHolder;

	private GuiControl content;
	private GuiControl backs;

	private Transform rootTransform;
	/// <summary>
	/// Last Hashtable body received in OnGameData; GetFrame hands it to newly created frames so
	/// they start with current data.
	/// </summary>
	private Hashtable data;

	/// <summary>
	/// Cache holding at most one frame per type; Dispose clears it.
	/// </summary>
	private Dictionary<MessageBoxType, GuiFrame> frames = new Dictionary<MessageBoxType, GuiFrame>();

	private ScaleControlEffect scaleEffect;
	private ScaleControlEffect closeScaleEffect;
	private FadeSpriteEffect fadeEffect;
	private FadeSpriteEffect backsFadeEffect;

	private UnityEngine.UI.Image baseImage;

	public MessageBoxType MessageBoxType { get; protected set; }
	public MessageBoxBaseImage MessageBoxBaseImage { get; protected set; }
	/// <summary>
	/// True from Show until the hide fade finishes; the IsInAnimation override also reports true
	/// for this whole span.
	/// </summary>
	public bool IsOpened
	{
		get;
		private set;
	}

	private AppConfig config;
	private FxManager fxManager;
	private IPathBuilder pathBuilder;

	/// <summary>
	/// Starts with type None and the Base image; the controls are only bound later, in Init.
	/// </summary>
	public MessageBox(FormManager formManager, LocalizationManager localizationManager, AppConfig config, FxManager fxManager, IPathBuilder pathBuilder) : base(formManager, localizationManager)
	{
		this.config = config;
		this.fxManager = fxManager;
		this.pathBuilder = pathBuilder;
		MessageBoxType = MessageBoxType.None;
		MessageBoxBaseImage = MessageBoxBaseImage.Base;
	}

	/// <summary>
	/// Needs InitControls to have found the closeClicker button.
	/// </summary>
	public void SetActiveCloseClicker(bool value)
	{
		closeClicker.gameObject.SetActive(value);
	}

    protected GuiFrame GetCurrentFrame()
    {
		return GetFrame(MessageBoxType);
	}

	/// <summary>
	/// Lazily builds the frame, parents it under FrameRoot and feeds it the stored data before
	/// caching it, so a second call for the same type reuses that instance; a type with no case
	/// throws from CreateFrame and nothing is cached.
	/// </summary>
	public GuiFrame GetFrame(MessageBoxType type)
	{
		// TryGetValue leaves res null when the type is missing, which sends control into the
		// creation branch.
		GuiFrame res = frames.TryGetValue(type,out res) ? res : null;
		if (res == null)
		{
			res = CreateFrame(type);
			res.SetItemFrame(rootTransform);
			res.OnGameData(data);

			frames[type] = res;
		}
		return res;
	}

	/// <summary>
	/// FreeSpinFrame and FreeGoldFrame both build a FreeSpinFrame and differ only in the integer
	/// passed (0 or 1); TutorialBuy builds a TutorialBuildFrame.
	/// </summary>
	private GuiFrame CreateFrame(MessageBoxType type)
	{
		switch (type)
		{
			case MessageBoxType.FacebookConnect:
				return new FacebookConnectFrame(formManager, localizationManager, this);
			case MessageBoxType.OutOfSpins:
				return new OutOfSpinsFrame(formManager, localizationManager, this, config);
			case MessageBoxType.OutOfGold:
				return new OutOfGoldFrame(formManager, localizationManager, this, config);
			case MessageBoxType.OutOfAds:
				return new OutOfAdsFrame(formManager, localizationManager);
			case MessageBoxType.FriendList:
				return new FriendListFrame(formManager, localizationManager, this);
			case MessageBoxType.RateApp:
				return new RateAppFrame(formManager, localizationManager, pathBuilder, config);
			case MessageBoxType.FreeSpinFrame:
				return new FreeSpinFrame(formManager, localizationManager, 0);
			case MessageBoxType.FreeGoldFrame:
				return new FreeSpinFrame(formManager, localizationManager, 1);
			case MessageBoxType.Profile:
				return new ProfileFrame(formManager, localizationManager, config);
			case MessageBoxType.Settings:
				return new SettingsFrame(formManager, localizationManager, config, this);
			case MessageBoxType.Exit:
				return new ExitFrame(formManager, localizationManager, this);
			case MessageBoxType.JoinCommunity:
				return new JoinCommunityFrame(formManager, localizationManager, config, pathBuilder);
            case MessageBoxType.CantConnectToFb:
                return new FacebookCantConnectFrame(formManager, localizationManager);
            case MessageBoxType.PresentList:
                return new PresentListFrame(formManager, localizationManager, this);
            case MessageBoxType.Dragons:
                return new DragonsFrame(formManager, localizationManager, config, fxManager, this, pathBuilder);
			case MessageBoxType.DisconnectFB:
				return new DisconnectFBFrame(formManager, localizationManager);
            case MessageBoxType.Abilities:
                return new AbilitiesFrame(formManager, localizationManager,config);
            case MessageBoxType.MapUnlock:
                return new MapUnlockFrame(formManager, localizationManager);
            case MessageBoxType.Sale:
                return new SaleFrame(formManager, localizationManager, pathBuilder, config);
            case MessageBoxType.SaleAttacks:
                return new SaleAttacksFrame(formManager, localizationManager, pathBuilder, config);
            case MessageBoxType.EggPrize:
                return new EggPrizeFrame(formManager, localizationManager, pathBuilder);
            case MessageBoxType.TutorialBuy:
                return new TutorialBuildFrame(formManager, localizationManager, pathBuilder);
            case MessageBoxType.MainEnemyFrame:
                 return new MainEnemyDragonFrame(formManager, localizationManager, pathBuilder, this);
            case MessageBoxType.LikeApp:
                return new LikeAppFrame(formManager, localizationManager, pathBuilder);
            case MessageBoxType.InfinitySpins:
                return new InfinitySpinsFrame(formManager, localizationManager, pathBuilder,config);
            case MessageBoxType.FacebookConnected:
                return new FacebookConnectedFrame(formManager, localizationManager);
            case MessageBoxType.TournamentsRegistration:
                return new TournamentsRegistrationFrame(formManager, localizationManager, pathBuilder);
            case MessageBoxType.TournamentsInfo:
                return new TournamentsInfoFrame(formManager, localizationManager, pathBuilder);
            case MessageBoxType.Mobile:
                return new MobileFrame(formManager, localizationManager, pathBuilder, config);
            case MessageBoxType.DailyBonus:
                return new DailyBonusFrame(formManager, localizationManager);
            case MessageBoxType.DragonUnlock:
                return new DragonArenaUnlockFrame(formManager, localizationManager, config, this);
            case MessageBoxType.OutOfKeys:
				return new OutOfKeysFrame(formManager, localizationManager, this);
            case MessageBoxType.AutoSpinMode:
                return new AutoSpinModeFrame(formManager, localizationManager);
            case MessageBoxType.PrincessFrame:
                return new PrincessFrame(formManager, localizationManager, pathBuilder);
            case MessageBoxType.Promocode:
                return new PromocodeFrame(formManager, localizationManager);
            case MessageBoxType.TextMessageBox:
                return new TextMessageBoxFrame(formManager, localizationManager, this);
            case MessageBoxType.Halloween:
                return new HalloweenFrame(formManager, localizationManager, pathBuilder, config);
            case MessageBoxType.Dialog:
                return new DialogFrame(formManager, localizationManager, this);
            case MessageBoxType.OfferWall:
                return new OfferWallFrame(formManager, localizationManager);
        }
        // Reached for None and for any type without a case above.
        throw new NotImplementedException(type + ": messageBox farme constructor not found");
    }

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
			return FormType.MessageBox;
		}
	}

	public override string PrefabName
	{
		get { return "MessageBox"; }
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);

		// If the base class set up no root, the controls stay unbound and the frames are not
		// pre-created.
		if (Root == null || RootControl == null)
		{
			return;
		}

		InitControls();
	}

	/// <summary>
	/// Binds child controls by name. Both the clicker and the close button route to OnCloseClick.
	/// </summary>
	public void InitControls()
	{
		GuiControl CloseClicker = RootControl.Find("closeClicker");
		if (CloseClicker != null)
		{
			closeClicker = CloseClicker.GetComponent<UnityEngine.UI.Button>();
			if (closeClicker != null)
			{
				closeClicker.onClick.AddListener(OnCloseClick);
			}
		}

		closeButtonHolder = RootControl.Find("CloseButtonHolder");

		GuiControl CloseButton = RootControl.Find("CloseButton");
		if (CloseButton != null)
		{
			closeButton = CloseButton.GetComponent<UnityEngine.UI.Button>();
			if (closeButton != null)
			{
				closeButton.onClick.AddListener(OnCloseClick);
				closeScaleEffect = CloseButton.GetComponent<ScaleControlEffect>();
			}
		}

		GuiControl BackFrame = RootControl.Find("FrameRoot");
		if (BackFrame != null)
		{
			rootTransform = BackFrame.Transform;
		}

		var base_image = RootControl.Find("BaseImage");
		if (base_image != null)
		{
			baseImage = base_image.GetComponent<UnityEngine.UI.Image>();
		}

		content = RootControl.Find("Content");
		backs = RootControl.Find("Backs");
		if (backs!=null)
		{
			// The backs start hidden, and Show turns them on.
			backs.gameObject.SetActive(false);
			backsFadeEffect = backs.GetComponent<FadeSpriteEffect>();
		}

		// Hidden until Show; this line relies on the closeClicker child and its Button having been
		// found.
		closeClicker.gameObject.SetActive(false);
		if (content != null)
		{
			fadeEffect = content.GetComponent<FadeSpriteEffect>();
			scaleEffect = content.GetComponent<ScaleControlEffect>();
		}

		// Pre-creates three frames so they hold game data before first shown; it must run after
		// rootTransform is set, because GetFrame parents each new frame to it.
		GetFrame(MessageBoxType.FriendList);
		GetFrame(MessageBoxType.TournamentsRegistration);
		GetFrame(MessageBoxType.DailyBonus);
		// OnUpdate carries out the delayed frame enable that Show requests.
		RootGuiControl.OnUpdate += OnUpdate;
	}

	/// <summary>
	/// Null commands and commands with empty Json are ignored. A body that is not a Hashtable sets
	/// the stored data to null and returns without notifying frames.
	/// </summary>
	public override void OnGameData(Command cmd)
	{
		if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
		{			
			data = cmd.Body as Hashtable;

			if (data == null)
			{
				return;
			}

			foreach (var frame in frames.Values)
			{
				frame.OnGameData(data);
			}
		}
	}

	/// <summary>
	/// Set by Show and cleared once OnUpdate has enabled the frame.
	/// </summary>
	private bool showMbFrame = false;

	private void OnUpdate(object sender, System.EventArgs e)
	{
		if (showMbFrame == false)
		{
			return;
		}

		// Uses base.IsInAnimation because the override also reports true whenever IsOpened is set,
		// which Show has already done, so the override would block this branch.
		if (IsOpen == true && base.IsInAnimation == false)
		{
			showMbFrame = false;
			ShowMessageBoxFrame();
		}
	}

	/// <summary>
	/// The tap sound plays even when Hide then refuses to close.
	/// </summary>
	public void OnCloseClick()
	{
		formManager.PlaySound("tap");
		Hide();
	}

	/// <summary>
	/// Does nothing when the type is unchanged. A value other than Base or Blue is stored, but the
	/// sprite stays as it was.
	/// </summary>
	public void SetBaseImage(MessageBoxBaseImage type)
	{
		if (MessageBoxBaseImage != type)
		{
			MessageBoxBaseImage = type;

			switch (MessageBoxBaseImage)
			{
				case MessageBoxBaseImage.Base:
					if (baseImage != null)
					{
						baseImage.sprite = formManager.GetItemSprite("shop_base_frame_true_alpha");
						// Setting the material to null puts the Image back on its default
						// material.
						baseImage.material = null;
					}
					break;
				case MessageBoxBaseImage.Blue:
					if (baseImage != null)
					{
						baseImage.sprite = formManager.GetItemSprite("base_frame_transparent_blue_true_alpha");
						baseImage.material = null;
					} 
					break;
			}
		}
	}

	/// <summary>
	/// Takes effect on the next GetCurrentFrame call, including those made during a hide that is
	/// already running.
	/// </summary>
	public void SetMessageBoxType(MessageBoxType type)
	{
		MessageBoxType = type;
	}

	/// <summary>
	/// Needs both closeClicker and CloseButtonHolder to have been found.
	/// </summary>
	public void EnableCloseButton(bool enable)
	{
		closeClicker.enabled = enable;
		closeButtonHolder.gameObject.SetActive(enable);
	}

	private bool showingActive = false;
	private bool closingActive = false;

	private void ShowMessageBoxFrame()
	{
		var currentFrame = GetCurrentFrame();

		// Tutorial frames hide both close controls; OnFormHideReady turns them back on.
		if (currentFrame is TutorialBuildFrame)
		{
			closeButton.gameObject.SetActive(false);
			closeClicker.gameObject.SetActive(false);
		}

		// Show frame
		currentFrame.Enable();
		// The limited offer is held back here and turned on by OnFormShowReady once the fade-in
		// ends.
		var outOfSpinsFrame = GetCurrentFrame() as OutOfSpinsFrame;
		if (outOfSpinsFrame != null)
		{
			outOfSpinsFrame.ShowLimitedOffer(false);
		}
	}

	/// <summary>
	/// The frame is fetched and disabled before the type is reset to None, because GetCurrentFrame
	/// on None would reach CreateFrame and throw; the captured frame still receives HideReady after
	/// base.Hide.
	/// </summary>
	private void OnFormHideReady(object sender, EventArgs e)
	{
		var currentFrame = GetCurrentFrame();

        // PrepareToHide
        currentFrame.Disable();

		if (GetCurrentFrame() is TutorialBuildFrame)
		{
			closeButton.gameObject.SetActive(true);
			closeClicker.gameObject.SetActive(true);
		}

		backs.gameObject.SetActive(false);
		closeClicker.gameObject.SetActive(false);

		// Unhooks itself so a later fade does not repeat the hide.
		fadeEffect.OnFadeFinish -= OnFormHideReady;
		MessageBoxType = MessageBoxType.None;

		IsOpened = false;
		base.Hide();

		currentFrame.HideReady();
    }

	/// <summary>
	/// Unhooks itself, shows the limited offer and clears showingActive so a later Show can run
	/// again.
	/// </summary>
	private void OnFormShowReady(object sender, EventArgs e)
	{
		fadeEffect.OnFadeFinish -= OnFormShowReady;

		var outOfSpinsFrame = GetCurrentFrame() as OutOfSpinsFrame;
		if (outOfSpinsFrame != null)
		{
			outOfSpinsFrame.ShowLimitedOffer(true);
		}

		showingActive = false;

		GetCurrentFrame().ShowReady();

		// Only FormType.MessageBox hides the roulette graphic, so the small subclass leaves it
		// shown.
		if (Type == FormType.MessageBox)
		{
			formManager.HideRouletteGraphic();
		}
	}

    public override bool IsInAnimation {
		get {
			return base.IsInAnimation || IsOpened;
		}
	}

	/// <summary>
	/// Ignored while a show is pending. If a hide is running, its handler is removed and
	/// closingActive reset, so the interrupted hide never disables the frame.
	/// </summary>
	public override void Show()
	{
		if (showingActive == false)
		{
			IsOpened = true;

			showMbFrame = true;
			showingActive = true;

			backs.gameObject.SetActive(true);
			closeClicker.gameObject.SetActive(true);

			fadeEffect.AlphaShow(true, ANIMATION_SHOW_TIME);

			if (closingActive == true)
			{
				fadeEffect.OnFadeFinish -= OnFormHideReady;
				closingActive = false;
			}
			fadeEffect.OnFadeFinish += OnFormShowReady;

			backsFadeEffect.AlphaShow(true, ANIMATION_SHOW_TIME);

			// Scale set to zero so the scale animation grows the content from nothing.
			content.transform.localScale = Vector3.zero;
			scaleEffect.PlayFormShowScaleAnimation();

			base.Show();
		}
	}

	/// <summary>
	/// Hides are blocked entirely when canCloseDragonMessage is false, including from the close
	/// controls, and also during the advanced tutorial's DailySecondGet state.
	/// </summary>
	public override void Hide()
	{
		if (formManager.canCloseDragonMessage == false)
		{
			return;
		}

		if (formManager.isAdvTutorialActive == true)
		{
			if (TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.DailySecondGet)
			{
				return;
			}
		}

		if (this.MessageBoxType == MessageBoxType.OfferWall && formManager.isTutorialComplete == false && formManager.IsTutorialFormShow == false) 
		{
			// Runs before the closingActive check, so it runs even when this call starts no new
			// hide.
			formManager.ShowTutorialForm ();
		}

		// A second Hide during a running close does nothing.
		if (closingActive == false)
		{
			closingActive = true;

			fadeEffect.AlphaShow(false, ANIMATION_HIDE_TIME);
			backsFadeEffect.AlphaShow(false, ANIMATION_SHOW_TIME);

			// Scale forced to one so the hide animation shrinks from full size.
			content.transform.localScale = Vector3.one;
			scaleEffect.PlayFormScaleHideAnimation();

			// Cancels a pending show completion so OnFormShowReady does not fire after the
			// fade-out.
			if (showingActive == true)
			{
				fadeEffect.OnFadeFinish -= OnFormShowReady;
				showingActive = false;
			}
			fadeEffect.OnFadeFinish += OnFormHideReady;

			var outOfSpinsFrame = GetCurrentFrame() as OutOfSpinsFrame;
			if (outOfSpinsFrame != null)
			{
				outOfSpinsFrame.ShowLimitedOffer(false);
			}

			// Closing the AutoSpinMode frame turns auto spin back on.
			var autoFrame = GetCurrentFrame() as AutoSpinModeFrame;
			if (autoFrame != null)
			{
				formManager.EnableAutoSpin(true);
			}

			GetCurrentFrame().OnHideStart();

			// Restores the roulette graphic that OnFormShowReady hid.
			if (Type == FormType.MessageBox)
			{
				formManager.ShowRouletteGraphic();
			}

            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ThirdEggBreathBtn, true); 
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DragonButtonShow, false); 
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PveEventShowMsgFinish, false); 
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DragonEatingHide, false); 
		}
	}

	/// <summary>
	/// Puts the Base image back, drops control references, clears the frame cache and unhooks the
	/// hide handler before releasing the fade effect.
	/// </summary>
	public override void Dispose()
	{
		SetBaseImage(MessageBoxBaseImage.Base);

		closeClicker = null;
		closeButton = null;

		content = null;
		backs = null;

		rootTransform = null;
		data = null;
		scaleEffect = null;
		backsFadeEffect = null;
		closeScaleEffect = null;

		frames.Clear();

		if (fadeEffect != null)
		{
			fadeEffect.OnFadeFinish -= OnFormHideReady;
			fadeEffect = null;
		}

		base.Dispose();
	}

	internal void SetParams(object[] args)
	{
		this.args = args;
	}
}
