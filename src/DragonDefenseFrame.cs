/*
 * Shows one dragon assigned to defense: its portrait, the island it targets, a countdown to its
 * attack and, when the target belongs to another player, that player's avatar. SetData fills
 * everything from DragonsManager using the dragon id, which is also cast to a dragon element to
 * look up battle info and positions. When the countdown ends, battle info is refreshed and SetData
 * runs again with the stored ids. The defend button plays a sound and raises OnDefendClick with
 * the dragon id. InitFormControls must have run before SetData, since SetData uses the controls it
 * finds.
 */
using UnityEngine;
using UnityEngine.UI;

internal class DragonDefenseFrame : GuiFrame
{
	public delegate void DefendClick(int dragonId);

	private GuiControl DragonRoot;

	private GuiControl AvatarRoot;

	private GuiControl DefendTimer;

	private Button DefendButton;

	private Image IslandIcon;

	private TimerController DefendTimerText;

	private DragonItemFrame Dragon;

	private AvatarFrame Avatar;

	private GuiControl contentPanel;

	/// <summary>
	/// -1 until SetData is called.
	/// </summary>
	public int DragonId { get; private set; }

	public int IslandId { get; private set; }

	/// <summary>
	/// Null while the frame has no root object.
	/// </summary>
	public Transform RootTransform
	{
		get
		{
            if (Root != null)
            {
                return Root.transform;
            }
            return null;
        }
	}

	public override GuiSceneType Scene => GuiSceneType.Lobby;

	public override string PrefabName => "DragonDefenseFrame";

	public event DefendClick OnDefendClick;

	public DragonDefenseFrame(FormManager formManager, LocalizationManager localizationManager)
		: base(formManager, localizationManager)
	{
		DragonId = -1;
		IslandId = -1;
	}

	protected override void InitFormControls()
	{
        this.DragonRoot = this.RootControl.Find("DragonRoot");
        this.AvatarRoot = this.RootControl.Find("AvatarRoot");
        GuiControl lIslandIcon = this.RootControl.Find("IslandIcon");
        if (lIslandIcon != null)
        {
            this.IslandIcon = lIslandIcon.GetComponent<Image>();
        }
        this.DefendTimer = this.RootControl.Find("DefendTimer");
        if (this.DefendTimer != null)
        {
            GuiControl lText = this.DefendTimer.Find("DefendTimerText");
            if (lText != null)
            {
                this.DefendTimerText = lText.GetComponent<TimerController>();
            }
            if (this.DefendTimerText != null)
            {
                this.DefendTimerText.FormatedText = this.localizationManager.Translate("defend_with_timer");
                this.DefendTimerText.Init();
                this.DefendTimerText.OnTimerEnd += delegate
				{
					// Refreshing first lets the repeated SetData see whether the dragon still has
					// a battle, which decides whether the timer shows again.
					DragonsManager.Instance.RefreshDragonsBattleInfo();
					this.SetData(this.DragonId, this.IslandId);
				};
            }
        }
        GuiControl lButton = this.RootControl.Find("DefendButton");
        if (lButton != null)
		{
			this.DefendButton = lButton.GetComponent<Button>();
			if (this.DefendButton != null)
			{
				this.DefendButton.onClick.AddListener(delegate
				{
					base.formManager.PlaySound("dragon_set_defence");
					// A handler must be subscribed before the button can be pressed, since the
					// event is raised without a null check.
					this.OnDefendClick(DragonId);
				});
			}
		}
        this.contentPanel = this.RootControl.Find("Content");
	}

	public void SetData(int dragonId, int islandId)
	{
        this.DragonId = dragonId;
        this.IslandId = islandId;
        // The child frame is created once and reused on later SetData calls.
        if (this.Dragon == null)
        {
            this.Dragon = new DragonItemFrame(this.formManager, this.localizationManager);
            this.Dragon.SetItemFrame(this.DragonRoot.Transform);
        }
        this.Dragon.Data = new DragonsFrameItemData(DragonsManager.Instance.DragonsDictionary[dragonId], -1);
        this.Dragon.SetIconState(DragonItemIconState.DragonIcon);
        this.Dragon.Enable();
        // The dragon id is cast to an element, so ids and element values must line up for this
        // lookup.
        Dragon.DragonBattleInfo lInfo = DragonsManager.Instance.GetBattleInfoByDragonElement((Dragon.Element)dragonId);
        int lCurrentTargetId=-1;
        // Target island comes from battle info when there is one, otherwise from the stored dragon
        // positions. The empty block is there because TryGetValue is called only for its out
        // value.
        if (lInfo != null)
        {
            lCurrentTargetId = lInfo.TargetIslandId;
        }
        else if (DragonsManager.Instance.DragonPositions.TryGetValue((Dragon.Element)dragonId, out lCurrentTargetId)) { }
        if (this.DefendTimer != null)
        {
            // The timer shows only when battle info exists.
            this.DefendTimer.gameObject.SetActive(lInfo != null);
            if (this.DefendTimer.gameObject.activeSelf)
            {
                if (this.DefendTimerText != null)
                {
                    if (lInfo != null)
                    {
                        // AttackTime is on the Time.time clock, so the difference is the seconds
                        // left: AttackTime 130 at Time.time 100 starts a 30 second countdown.
                        this.DefendTimerText.StartTimer(lInfo.AttackTime - Time.time);
                    }
                    else
                    {
                        this.DefendTimerText.StopTimer();
                        this.DefendTimerText.TimerText.text = string.Format(this.DefendTimerText.FormattedPatternText, string.Empty);
                    }
                }
            }
        }
        if (this.IslandIcon != null)
        {
            // The sprite name is built from the island id, so island 3 gives "Island_3". With no
            // matching sprite, the icon is hidden.
            this.IslandIcon.sprite = base.formManager.GetItemSprite("Island_" + lCurrentTargetId);
            if (this.IslandIcon.sprite != null)
            {
                base.formManager.CorrectAlphaMaterial(this.IslandIcon);
			}
            this.IslandIcon.gameObject.SetActive(this.IslandIcon.sprite != null);

		}
        // The avatar appears only for a battle whose target profile is another player; otherwise
        // an avatar already created is disabled.
        if (lInfo != null && lInfo.TargetProfile.Login != PlayerData.loginId)
        {
            if (this.Avatar == null)
            {
                this.Avatar = new AvatarFrame(this.formManager, this.localizationManager);
                this.Avatar.SetItemFrame(this.AvatarRoot.Transform);
            }
            this.Avatar.Data = lInfo.TargetProfile;
            this.Avatar.Enable();
        }
        else if (this.Avatar != null)
        {
            this.Avatar.Disable();
        }

	}

    public void ActivateContent(bool isActive)
    {
        // Does nothing if the frame has no Content panel; otherwise SetActive is called only when
        // the state actually changes.
        if (this.contentPanel == null) return;

        if (isActive)
        {
            if (!this.contentPanel.gameObject.activeSelf)
            {
                this.contentPanel.gameObject.SetActive(true);
            }
        }
        else
        {
            if (this.contentPanel.gameObject.activeSelf)
            {
                this.contentPanel.gameObject.SetActive(false);
            }
        }
    }
}
