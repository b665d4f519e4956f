/*
 * Builds and runs a lobby side menu. Init finds the child controls, subscribes to the release and
 * collapse events of the SettingsFormController, and creates one SettingsMenuFrame under
 * ButtonsPanel for each FrameOrder entry. A click on a frame goes through OnMenuButtonClick, which
 * asks the FormManager to move the camera, open a message box or hide scene forms, collapsing the
 * menu first for most entries. Each time the menu opens, OnGameData refreshes the player's name,
 * gold, spins, level and avatar, and CheckSpecialEvent swaps the tournament entry when a special
 * event is active. SetNotification adds up the per-frame counters into one badge whose breathing
 * animation replays on a timer driven by the root control's update event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

class SettingsForm : GuiForm
{
	/// <summary>
	/// Keys are button positions. InitControls only tries keys 0 to Count-1, so keys must run from
	/// 0 without gaps: with keys 0–11 and 13, Count is 13 and key 13 is never reached.
	/// </summary>
	public static Dictionary<int, SettingsMenuEnum> FrameOrder = new Dictionary<int, SettingsMenuEnum>()
	{
		{ 0, SettingsMenuEnum.Play },
		{ 1, SettingsMenuEnum.IslandView },
		{ 2, SettingsMenuEnum.MyIslands },
		{ 3, SettingsMenuEnum.MyDragons },
		{ 4, SettingsMenuEnum.IslandShop },
		{ 5, SettingsMenuEnum.News },
		{ 6, SettingsMenuEnum.Collections },
		{ 7, SettingsMenuEnum.Tournaments },
        { 8, SettingsMenuEnum.Leaderboards },
        { 9, SettingsMenuEnum.SpinGoldShop },
		{ 10, SettingsMenuEnum.DailyBonus },
		{ 11, SettingsMenuEnum.InviteFriends },
		{ 12, SettingsMenuEnum.Settings }
	};

	/// <summary>
	/// Seconds between the end of one breathing animation and the start of the next.
	/// </summary>
	private const float NOTIFICATION_ANIMATION_WAIT_TIME = 5f;
	private AvatarFrame AvatarFrame;
	/// <summary>
	/// Keyed by the entry each frame was created for, so the Tournaments frame stays under
	/// Tournaments even while it shows Halloween data.
	/// </summary>
	Dictionary<SettingsMenuEnum, SettingsMenuFrame> frames = new Dictionary<SettingsMenuEnum, SettingsMenuFrame>();
	GuiControl AvatarRoot;
	GuiControl ButtonsPanel;
	GuiControl Notification;
	UnityEngine.UI.Button ProfileClicker;
	SmartNick NameText;
	TextMeshProUGUI GoldText;
	TextMeshProUGUI SpinText;
	TextMeshProUGUI LevelText;
	TextMeshProUGUI NotificationText;
	ScaleControlEffect notificationScale;
	AppConfig cfg;
	bool notificationAnimActive;
	/// <summary>
	/// Compared with Time.time in Update; -1 means nothing has been scheduled yet.
	/// </summary>
	private float notificationWaitTime = -1;

	public SettingsForm(FormManager formManager, LocalizationManager localizationManager, AppConfig cfg)
		:base(formManager, localizationManager)
	{
		this.cfg = cfg;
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
			return FormType.SettingsForm;
		}
	}

	public override string PrefabName
	{ 
		get
		{
			return "SettingsForm";
		}
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		// If the prefab did not load, every control field stays null, which is why later methods
		// check most fields before use.
		if (Root == null || this.RootControl == null)
		{
			return;
		}

		this.InitControls();
	}

	public void InitControls()
	{
		SettingsFormController SettingsController = RootControl.GetComponent<SettingsFormController>();
		if (SettingsController != null)
		{
			SettingsController.OnRelease += OnRelease;
			SettingsController.OnCollapse += OnCollapse;
		}
		// Stored even when null, but IsInAnimation and most menu actions read it without a check,
		// so the prefab must carry this component.
		formManager.SettingsFormController = SettingsController;

		AvatarRoot = RootControl.Find("AvatarRoot");
		ButtonsPanel = RootControl.Find("ButtonsPanel");

		Notification = RootControl.Find("Notification");
		if (Notification != null)
		{
			GuiControl NotificationNumber = Notification.Find("NotificationText");
			if (NotificationNumber != null)
			{
				NotificationText = NotificationNumber.GetComponent<TextMeshProUGUI>();
			}
			// The badge stays hidden until SetNotification reports a positive total.
			Notification.gameObject.SetActive(false);
			notificationScale = Notification.GetComponent<ScaleControlEffect>();
		}

		GuiControl ProfileClickerRoot = RootControl.Find("ProfileClicker");
		if (ProfileClickerRoot != null)
		{
			ProfileClicker = ProfileClickerRoot.GetComponent<UnityEngine.UI.Button>();
			if (ProfileClicker != null)
			{
				// The delegate captures the local controller, so it collapses the same menu it was
				// wired to before opening the profile box.
				ProfileClicker.onClick.AddListener(
					delegate()
					{
						if (SettingsController != null)
						{
							SettingsController.Collapse();
						}

						if (formManager != null)
						{
							formManager.OpenMessageBox(MessageBoxType.Profile);
						}
					}
				);
			}
		}
		
		NameText = new SmartNick("NameText", cfg, RootControl);


		GuiControl GoldTextRoot = RootControl.Find("GoldText");
		if (GoldTextRoot != null)
		{
			GoldText = GoldTextRoot.GetComponent<TextMeshProUGUI>();
		}

		GuiControl SpinTextRoot = RootControl.Find("SpinText");
		if (SpinTextRoot != null)
		{
			SpinText = SpinTextRoot.GetComponent<TextMeshProUGUI>();
		}

		GuiControl LevelTextRoot = RootControl.Find("LevelText");
		if (LevelTextRoot != null)
		{
			LevelText = LevelTextRoot.GetComponent<TextMeshProUGUI>();
		}

		// ButtonsPanel must exist here. Frames are created in key order, so the on-screen order
		// follows FrameOrder. A repeated menu value would still create a button, but only the
		// first frame is kept in frames.
		for (var i = 0; i < FrameOrder.Count; i++)
		{
			if (FrameOrder.ContainsKey(i))
			{
				var el = FrameOrder[i];
				SettingsMenuFrame smf = new SettingsMenuFrame(formManager, localizationManager);
				smf.SetItemFrame(ButtonsPanel.Transform);
				smf.OnClick += OnMenuButtonClick;
				smf.SetData(el);
				smf.Enable();
				if (!this.frames.ContainsKey(el))
				{
					this.frames.Add(el, smf);
				}
			}
		}
	}

	/// <summary>
	/// Attached to RootGuiControl.OnUpdate only while the total count is positive. It plays the
	/// animation once per scheduled wait and then clears the flag until NotificationScaleFinish
	/// sets it again. Example: SetNotification at t=10 plays at once; if that scale ends at t=11,
	/// the next play happens on the first frame after t=16.
	/// </summary>
	void Update(object sender, EventArgs e)
	{
		if (notificationWaitTime < Time.time && notificationAnimActive)
		{
			notificationScale.PlayBreathingAnimation();
			notificationAnimActive = false;
		}
	}

	/// <summary>
	/// The form counts as busy while the controller animates or while the menu is expanded, not
	/// only during its own animation.
	/// </summary>
	public override bool IsInAnimation
	{
		get
		{
			return this.formManager.SettingsFormController.IsInAnimation || !this.formManager.SettingsFormController.Collapsed || base.IsInAnimation;
		}
	}

	/// <summary>
	/// The Halloween case is reached because CheckSpecialEvent can give the Tournaments frame
	/// Halloween data. MyIslands, News, Collections, Leaderboards and SpinGoldShop leave the menu
	/// expanded.
	/// </summary>
	void OnMenuButtonClick(SettingsMenuEnum type)
	{
		switch (type)
		{
			case SettingsMenuEnum.Play:
			{
				formManager.SettingsFormController.Collapse();
				formManager.MoveToScene(CameraPositions.Roulette, true);
				break;
			}
			case SettingsMenuEnum.IslandView:
			{
				formManager.SettingsFormController.Collapse();
				formManager.MoveToScene(CameraPositions.Island, true);
				break;
			}
			case SettingsMenuEnum.MyIslands:
			{
				formManager.HideSceneForms(FormType.MapForm);
				break;
			}
			case SettingsMenuEnum.MyDragons:
			{
				formManager.SettingsFormController.Collapse(); 
				formManager.OpenMessageBox(MessageBoxType.Dragons, false);
				break;
			}
			case SettingsMenuEnum.IslandShop:
			{
				formManager.SettingsFormController.Collapse(); 
				formManager.OpenIslandShop();
				break;
			}
			case SettingsMenuEnum.News:
			{
				formManager.HideSceneForms(FormType.NewsForm);
				break;
			}	
			case SettingsMenuEnum.Collections:
			{
				formManager.HideSceneForms(FormType.CollectionsForm);
				break;
			}
            case SettingsMenuEnum.Leaderboards:
                {
	                formManager.HideSceneForms(FormType.RatingForm);
	                break;
                }			
			case SettingsMenuEnum.SpinGoldShop:
			{
				formManager.OpenSpinGoldShop();
				break;
			}
			case SettingsMenuEnum.DailyBonus:
			{
				formManager.SettingsFormController.Collapse(); 
				formManager.MoveToScene(CameraPositions.Bonus, true);
				break;
			}
			case SettingsMenuEnum.InviteFriends:
			{
				formManager.SettingsFormController.Collapse(); 
				if (SocialNetworkManager.Instance.IsLoginned)
				{
					formManager.OpenMessageBox(MessageBoxType.FriendList);
				}
				else
				{
					formManager.OpenMessageBox(MessageBoxType.FacebookConnect);
				}
				break;
			}
			case SettingsMenuEnum.Settings:
			{
				formManager.SettingsFormController.Collapse();
				formManager.OpenMessageBox(MessageBoxType.Settings);
				break;
			}
			case SettingsMenuEnum.Tournaments:
			{
				this.formManager.SettingsFormController.Collapse();
				this.formManager.ShowTournamentForm();
				break;
			}
			case SettingsMenuEnum.Halloween:
			{
				this.formManager.SettingsFormController.Collapse();
				this.formManager.ShowSpecialEventForm();
				break;
			}
		}
	}

	/// <summary>
	/// Runs each time the menu opens, so the stats and the event entry are current whenever the
	/// player sees them.
	/// </summary>
	void OnRelease()
	{
		formManager.PlaySound("open_menu");
		OnGameData(null);
		this.CheckSpecialEvent();
	}

	void OnCollapse()
	{
		formManager.PlaySound("open_menu");
	}

    /// <summary>
    /// Only frames showing the given entry take the new value, but the badge total adds up every
    /// frame's value. Example: News at 2 and DailyBonus at 1 shows "3".
    /// </summary>
    public void SetNotification(SettingsMenuEnum type, int value)
    {
		int summaryValue = 0;
		foreach (SettingsMenuFrame smf in frames.Values)
		{
			if (smf.CurrentMenu == type)
			{
				smf.SetNotification(value);
			}
			summaryValue += smf.NotificationValue;
		}

		if (Notification != null)
		{
			Notification.gameObject.SetActive(summaryValue > 0);
		}

		if (this.notificationScale != null)
		{
			if (summaryValue > 0)
			{
				this.notificationScale.PlayBreathingAnimation();
				// Removing before adding keeps repeated calls from stacking duplicate handlers.
				this.RootGuiControl.OnUpdate -= Update;
				this.RootGuiControl.OnUpdate += Update;
				this.notificationScale.OnScaleFinish -= NotificationScaleFinish;
				this.notificationScale.OnScaleFinish += NotificationScaleFinish;
				notificationWaitTime = Time.time + NOTIFICATION_ANIMATION_WAIT_TIME;
				notificationAnimActive = true;
			}
			else
			{
				// A zero total stops the loop completely: handlers are detached, the scale is
				// restored and the flag is cleared.
				this.notificationScale.OnScaleFinish -= NotificationScaleFinish;
				this.RootGuiControl.OnUpdate -= Update;
				notificationScale.Reset();
				notificationWaitTime = 0f;
				notificationAnimActive = false;
			}
		}

		if (NotificationText != null)
		{
			NotificationText.text = summaryValue.ToString();
		}
    }
	
	/// <summary>
	/// Schedules the next breathing animation five seconds after the current one ends, which makes
	/// the badge pulse periodically.
	/// </summary>
	void NotificationScaleFinish(object sender, EventArgs e)
	{
		notificationWaitTime = Time.time + NOTIFICATION_ANIMATION_WAIT_TIME;
		notificationAnimActive = true;
	}

    /// <summary>
    /// The command is ignored; OnRelease passes null.
    /// </summary>
    public override void OnGameData(Command cmd)
    {


		if (NameText != null)
		{
			NameText.text = PlayerData.playerName;
		}

		if (GoldText != null)
		{
			GoldText.text = Utils.GetFormattedPrice(formManager.Gold);
		}

		if (SpinText != null)
		{
			SpinText.text = formManager.Spins.ToString();
		}

		if (LevelText != null)
		{
			LevelText.text = formManager.Level.ToString();
		}

		// The avatar frame is created lazily on the first refresh, which needs AvatarRoot; later
		// refreshes only replace its data.
		if (AvatarFrame == null)
		{
			AvatarFrame = new AvatarFrame(formManager, localizationManager);
			AvatarFrame.SetItemFrame(AvatarRoot.Transform);
			AvatarFrame.ShowNameEnabled = false;
		}
		AvatarFrame.Data = new AvatarFrameData(PlayerData.avatarId, PlayerData.shield, formManager.Level, PlayerData.playerName, PlayerData.login);
		AvatarFrame.Enable();
    }
	
    /// <summary>
    /// Only the frame's displayed data changes, so clicks send Halloween or Tournaments depending
    /// on the event state at the last menu opening.
    /// </summary>
    public void CheckSpecialEvent()
    {
		if (this.frames.ContainsKey(SettingsMenuEnum.Tournaments))
		{
		    if (this.formManager.IsSpecialEventActive())
		    {
			    this.frames[SettingsMenuEnum.Tournaments].SetData(SettingsMenuEnum.Halloween);
		    }
		    else
		    {
			    this.frames[SettingsMenuEnum.Tournaments].SetData(SettingsMenuEnum.Tournaments);
		    }
		}
    }
	
	public override void Show()
	{
		if (formAnimator != null)
		{
			// Clears any pending instant-hide trigger so the form does not hide right after it is
			// shown.
			formAnimator.ResetTrigger("HideInstant");
		}
		base.Show();
	}

	public void HideInstant()
	{
		if (formAnimator != null)
		{
			// The Show trigger is reset first so a queued show cannot undo the instant hide.
			formAnimator.ResetTrigger("Show");
			formAnimator.SetTrigger("HideInstant");
		}
	}


    public override void Dispose()
    {
        // Frames are disabled before the dictionary is cleared; after this, SetNotification totals
        // zero until InitControls runs again.
        foreach (SettingsMenuFrame smf in frames.Values)
        {
            smf.Disable();
        }
        frames.Clear();
		notificationScale = null;
        base.Dispose();
    }
}
