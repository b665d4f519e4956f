/*
 * Shows one news entry in the lobby: who caused it (an avatar or an angry dragon), the localized
 * message, how long ago it happened, and an icon that depends on the event type. Controls are
 * looked up once in InitFormControls, and each assignment to Data then fills them in again. For
 * revenge-type events a short message line and a revenge button are shown, and for a PvE help
 * invite a help button is shown. The help flow is a one-shot chain: subscribe to the dragon
 * choice, send the invite, then wait once for the server's dragon position reply.
 */
using System.Collections;
using Events;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

internal class NewsFrame : GuiFrame
{
	/// <summary>
	/// Dragon chosen for the pending help request, kept between DragonDefenseChosen and
	/// OnDragonPositionChange; -1 means none.
	/// </summary>
	private int DragonId = -1;

	public NewsFrame (FormManager formManager, LocalizationManager localizationManager, AppConfig cfg) : base (formManager, localizationManager)
	{
		// Kept for InitFormControls, which passes it to SmartNick.
		this.cfg = cfg;
	}

    public Transform RootTransform
    {
        get
        {
            // Null until the frame's root object exists.
            if (Root != null)
            {
                return Root.transform;
            }

            return null;
        }
    }

    private SmartNick NameText;

	private TextMeshProUGUI NewsText;
	private TextMeshProUGUI NewsTextCut;
	private TextMeshProUGUI TimerText;
	private TextMeshProUGUI TimerTextLine;

	private GuiControl AvatarRoot;
	private GuiControl DragonRoot;

	private AvatarFrame AvatarFrame;
	private DragonItemFrame DragonFrame;

	private Button HelpButton;
	private Button RevengeButton;

	private Image Icon;
	private Image Img;

	private GuiControl RightPanel;

	private NewsFrameData data;

	private TextMeshProUGUI IconText;
	private GuiControl contentPanel;
	private AppConfig cfg;

	/// <summary>
	/// Filling the view in the setter needs InitFormControls to have run, because it uses the
	/// looked-up controls without null checks. Assigning null stores it and leaves the display as
	/// it was.
	/// </summary>
	public NewsFrameData Data
	{
		get
		{
			return data;
		}
		set
		{
			data = value;

			if (data != null)
			{
				if (data.IsDragon)
				{
					// The dragon and avatar subframes are created the first time they are needed
					// and reused afterwards, and whichever one does not match the current entry is
					// disabled.
					if (DragonFrame == null)
					{
						DragonFrame = new DragonItemFrame(formManager, localizationManager);
						DragonFrame.SetItemFrame(DragonRoot.Transform);
					}

					DragonFrame.Data = data.Dragon;
					DragonFrame.SetIconState(DragonItemIconState.EvilDragon);
					DragonFrame.Enable();
                    this.NameText.text = "Angry Dragon";
					if (AvatarFrame != null)
					{
						AvatarFrame.Disable();
					}
				}
				else
				{
					if (AvatarFrame == null)
					{
						AvatarFrame = new AvatarFrame(formManager, localizationManager);
						AvatarFrame.SetItemFrame(AvatarRoot.Transform);
						AvatarFrame.ShowNameEnabled = false;
					}

					AvatarFrame.Data = data.Avatar;
					AvatarFrame.Enable();
                    this.NameText.text = data.Avatar.Name;
					if (DragonFrame != null)
					{
						DragonFrame.Disable();
					}
				}

				TextMeshProUGUI textMsg = null;
				TextMeshProUGUI textTime = null;

				// Revenge entries use the cut message and line timer next to the revenge button,
				// and other entries use the full-size text and timer.
				if (IsRevengeTypeMessage)
				{
					NewsTextCut.gameObject.SetActive(true);
					NewsText.gameObject.SetActive(false);
					RevengeButton.gameObject.SetActive(true);
					textMsg = NewsTextCut;

					TimerTextLine.gameObject.SetActive(true);
					TimerText.gameObject.SetActive(false);
					textTime = TimerTextLine;
				}
				else
				{
					NewsTextCut.gameObject.SetActive(false);
					NewsText.gameObject.SetActive(true);
					RevengeButton.gameObject.SetActive(false);
					textMsg = NewsText;

					TimerTextLine.gameObject.SetActive(false);
					TimerText.gameObject.SetActive(true);
					textTime = TimerText;
				}

				string s = formManager.GetNewsMessage(data.Event, data.Count, data.IslandId);
                this.NewsText.text = s;
				textMsg.text = s;

				if (IsRevengeTypeMessage)
				{
					// The line timer stays visible only while the message's preferred width is at
					// most fontSize + 15. For example, with fontSize 20 a width of 30 keeps it
					// shown, and a width of 40 hides it.
					TimerTextLine.gameObject.SetActive(!(textMsg.GetPreferredWidth() > textMsg.fontSize + 15));
				}

        // Whole seconds since the entry's InitTime. Only the log line below uses this value.
        int addTime = (int) (Time.time - data.InitTime);
        string agoString = this.localizationManager.Translate("ago");
        // The translated "ago" string is the format pattern, and the elapsed time since
        // EventSeconds is inserted into it.
        textTime.text = string.Format(agoString, ConvertUtilsDrag.GetFormattedTimeSinceDate(data.EventSeconds));

        ILogger.Instance.Send(string.Format("NEWSFRAME ~ Type = {0} addTime = {1} text = {2}", System.Enum.GetName(typeof(NewsMessageType), data.Event),
          ConvertUtilsDrag.GetFormattedTimeSinceDate(data.EventSeconds), ConvertUtilsDrag.GetFormattedTimeSinceDate(addTime + data.EventSeconds)));

				HelpButton.gameObject.SetActive(data.Event == NewsMessageType.InviteToPveBattle);
				// The right panel shows only when neither action button is visible.
				RightPanel.gameObject.SetActive(!(HelpButton.gameObject.activeSelf || RevengeButton.gameObject.activeSelf));

				if (data.Event == NewsMessageType.PresentedGift || data.Event == NewsMessageType.PVEHelp)
				{
					// For gift and PvE help entries, Count holds the present type rather than a
					// quantity.
					PresentType type = (PresentType)data.Count;
					Icon.enabled = false;

					switch (type)
					{
						case PresentType.Gold1:
						case PresentType.Gold2:
							Img.sprite = formManager.GetItemSprite("icon_roulette_gold");
							break;
						case PresentType.DefendFromAttack:
							Img.sprite = formManager.GetItemSprite("shield_icon_attack");
							break;
						case PresentType.DefendFromStealGold:
							Img.sprite = formManager.GetItemSprite("shield_icon_gold");
							break;
						case PresentType.DefendFromStealSpins:
							Img.sprite = formManager.GetItemSprite("shield_icon_spins");
							break;
						case PresentType.Spins1:
						case PresentType.Spins2:
						case PresentType.Spins3:
							Img.sprite = formManager.GetItemSprite("icon_roulette_spin");
							break;
						case PresentType.Egg:
							Img.sprite = formManager.GetItemSprite("icon_roulette_egg");
							break;
					}

                    formManager.CorrectAlphaMaterial(Img);
					Img.enabled = Img.sprite != null;

					switch (type)
					{
						case PresentType.Gold1:
						case PresentType.Gold2:
						case PresentType.Spins1:
						case PresentType.Spins2:
						case PresentType.Spins3:
							// The localization key is built from the numeric present type. For
							// example, a type whose value is 3 gives "present_3".
							IconText.text = localizationManager.Translate("present_" + (int)type);
							break;
						default:
							IconText.text = string.Empty;
							break;
					}
				}
				else if (data.Event == NewsMessageType.TournamentWin || data.Event == NewsMessageType.TournamentEnds)
				{
					Img.enabled = false;

					// Count is the tournament place here: 1 to 3 pick a cup sprite, and any other
					// value clears the sprite so the icon is hidden.
					switch (data.Count)
					{
						case 1:
							Icon.sprite = formManager.GetItemSprite("gold_cup");
							break;
						case 2:
							Icon.sprite = formManager.GetItemSprite("silver_cup");
							break;
						case 3:
							Icon.sprite = formManager.GetItemSprite("bronze_cup");
							break;
						default:
							Icon.sprite = null;
							break;
					}

					formManager.CorrectAlphaMaterial(Icon);

					Icon.enabled = Icon.sprite != null;
					IconText.text = string.Empty;
				}
				else if (data.Event == NewsMessageType.FriendJoined)
				{
					Icon.enabled = false;
					Img.sprite = formManager.GetItemSprite("icon_roulette_spin");
					formManager.CorrectAlphaMaterial(Img);
					Img.enabled = Img.sprite != null;
				}
				else if (Icon != null)
				{
					Img.enabled = false;
					Icon.sprite = formManager.GetNewsIconSprite(data.Event);
					formManager.CorrectAlphaMaterial(Icon);
					Icon.enabled = Icon.sprite != null;
					IconText.text = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// True for eight attack and steal event types, but only while the entry has not yet been
	/// revenged. Reads data, so callers must ensure it is not null.
	/// </summary>
	private bool IsRevengeTypeMessage
	{
		get
		{
			bool result = false;
			if (data.Event == NewsMessageType.DestroyBuilding || data.Event == NewsMessageType.DamageBuilding || data.Event == NewsMessageType.TryAttack || data.Event == NewsMessageType.TryStealGold || data.Event == NewsMessageType.TryStealSpin || data.Event == NewsMessageType.StealGold || data.Event == NewsMessageType.StealSpin || data.Event == NewsMessageType.PvPAttacked)
				if (!data.isRevenged)
					result = true;

			return result;
		}
	}

	public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
	public override string PrefabName { get { return "NewsFrame"; } }

	/// <summary>
	/// Every lookup is by child name and is skipped if the child is missing. The constructor must
	/// have set cfg before this runs.
	/// </summary>
	protected override void InitFormControls()
	{
		GuiControl b = RootControl.Find("HelpButton");
		if (b != null)
		{
			HelpButton = b.GetComponent<Button>();

			if (HelpButton != null)
			{
				HelpButton.onClick.AddListener(OnHelpButonClick);
			}
		}

		GuiControl rb = RootControl.Find("RevengeButton");
		if (rb != null)
		{
			RevengeButton = rb.GetComponent<Button>();
			if (RevengeButton != null)
			{
				RevengeButton.onClick.AddListener(OnRevengeButonClick);
			}
		}

        this.NameText = new SmartNick ("NameText", this.cfg, RootControl);

		GuiControl text = RootControl.Find("NewsText");
		if (text != null)
		{
			NewsText = text.GetComponent<TextMeshProUGUI>();
		}

		GuiControl textCut = RootControl.Find("NewsTextCut");
		if (textCut != null)
		{
			NewsTextCut = textCut.GetComponent<TextMeshProUGUI>();
		}

		GuiControl time = RootControl.Find("TimerText");
		if (time != null)
		{
			TimerText = time.GetComponent<TextMeshProUGUI>();
		}

		time = RootControl.Find("TimerTextLine");
		if (time != null)
		{
			TimerTextLine = time.GetComponent<TextMeshProUGUI>();
		}

		GuiControl img = RootControl.Find("Icon");

		if (img != null)
		{
			Icon = img.GetComponent<Image>();
		}

		img = RootControl.Find("GoldIcon");

		if (img != null)
		{
			Img = img.GetComponent<Image>();
		}

		GuiControl icotext = RootControl.Find("IconText");
		if (icotext != null)
		{
			IconText = icotext.GetComponent<TextMeshProUGUI>();
		}

		AvatarRoot = RootControl.Find("AvatarRoot");
		DragonRoot = RootControl.Find("DragonRoot");
		RightPanel = RootControl.Find("RightPanel");
		contentPanel = RootControl.Find("Content");
	}

	/// <summary>
	/// Subscribes before opening the defense form, so the choice made there reaches
	/// DragonDefenseChosen.
	/// </summary>
	public void OnHelpButonClick()
	{
		EventDispatcher.Subscribe(EventId.DragonDefenseChosen, DragonDefenseChosen);
		formManager.OpenDragonDefenseForm(AvatarFrame.Data.IslandId, DragonDefenseType.Dragons);
		AnalyticsManager.instance.SendCallToAction(false,"LastNews","Help");
	}

	public void OnRevengeButonClick()
	{
		// Shows the news form's scene forms before either branch. With attacks left, the attack is
		// sent only for avatar entries; for a dragon entry nothing more happens.
		formManager.ShowSceneForms(FormType.NewsForm);

		if (formManager.AttackCount > 0)
		{
			if (AvatarFrame != null && !data.IsDragon)
			{
				formManager.BonusButtonClicked(true);
				ClientTransportManager.SendCommand("applygamebonuses", "attack", AvatarFrame.Data.Login);
				formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.RevengeStart);
			}
		}
		else
		{
			formManager.OpenMessageBox(MessageBoxType.SaleAttacks);
		}
	}

	/// <summary>
	/// Unsubscribes at once, so each help click handles one choice. A negative id ends the flow
	/// without sending anything.
	/// </summary>
	private void DragonDefenseChosen(EventInfo ei)
	{
		EventDispatcher.Unsubscribe(EventId.DragonDefenseChosen, DragonDefenseChosen);

		int id = (int)ei.GetParameter(0);

		if (id < 0) { return; }

		DragonId = id;

		// The reply handler is registered before the command is sent, so the reply cannot arrive
		// before it is listening.
		ClientTransportManager.Instance.Transport.AddCallback("dragonpositionchange", OnDragonPositionChange);
		ClientTransportManager.SendCommand("pverecievefriendinvite", Data.Param, id);
	}

	/// <summary>
	/// Removes itself on the first reply. Only a result of 0 marks the chosen dragon's position as
	/// -1 and clears DragonId; a missing result reads as -1 and is ignored.
	/// </summary>
	private void OnDragonPositionChange(Command cmd)
	{
		ClientTransportManager.Instance.Transport.RemoveCallback("dragonpositionchange", OnDragonPositionChange);

		if (cmd != null && cmd.Body != null)
		{
     var body = cmd.Body as Hashtable;
     if (body == null) {
       return;
     }

     int result = body.TryGet("result", -1);

			if (result != 0) { return; }

			// DragonId is used as the Dragon.Element key.
			DragonsManager.Instance.DragonPositions[(Dragon.Element)DragonId] = -1;
			DragonId = -1;
		}
	}

	/// <summary>
	/// Calls SetActive only when the state actually changes, and does nothing if the frame has no
	/// Content child.
	/// </summary>
	public void ActivateContent(bool isActive)
	{
		if (contentPanel == null)
		{
			return;
		}

		if (isActive)
		{
			if (!contentPanel.gameObject.activeSelf)
			{
				contentPanel.gameObject.SetActive(true);
			}
		}
		else
		{
			if (contentPanel.gameObject.activeSelf)
			{
				contentPanel.gameObject.SetActive(false);
			}
		}
	}
}
