/*
 * Shows one friend in a defense battle list: avatar and name, plus, depending on invitation state,
 * an invite button, an invited marker or a dragon. Assigning AvatarData or DragonData builds the
 * child frame on first use and fills it. SetData then stores the battle id and switches visibility
 * by the friend's state. The invite button sends the friend's login and the stored battle id to
 * the server. InitFormControls must run before the setters, and AvatarData must be set before
 * SetData is called or the invite button is used.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class DragonDefenseFriendFrame : GuiFrame
{
	private TextMeshProUGUI NameText;

	private GuiControl AvatarRoot;

	private GuiControl DragonRoot;

	private GuiControl Invited;

	private Button InviteButton;

	private AvatarFrame AvatarFrame;

	private DragonItemFrame DragonFrame;

	private GuiControl contentPanel;

	private AvatarFrameData avatarData;

	private DragonsFrameItemData dragonData;

	/// <summary>
	/// Empty string until SetData; the invite command sends whatever it holds at click time.
	/// </summary>
	public string BattleId { get; private set; }

	public AvatarFrameData AvatarData
	{
		get
		{
			return avatarData;
		}
		set
		{
			// Assigning null stores null but leaves the existing avatar frame and name text as
			// they were.
			avatarData = value;
			if (avatarData != null)
			{
				if (AvatarFrame == null)
				{
					AvatarFrame = new AvatarFrame(formManager, localizationManager);
					AvatarFrame.SetItemFrame(AvatarRoot.Transform);
					// The avatar's own name display is turned off because the name is written to
					// NameText instead.
					AvatarFrame.ShowNameEnabled = false;
				}
                this.AvatarFrame.Data = avatarData;
                AvatarFrame.Enable();
                NameText.text = avatarData.Name;
            }
		}
	}

	public DragonsFrameItemData DragonData
	{
		get
		{
			return dragonData;
		}
		set
		{
			// Same pattern as AvatarData: a null value keeps the previous dragon frame showing.
			dragonData = value;
			if (dragonData != null)
			{
				if (DragonFrame == null)
				{
					DragonFrame = new DragonItemFrame(formManager, localizationManager);
					DragonFrame.SetItemFrame(DragonRoot.Transform);
				}
                this.DragonFrame.Data = dragonData;
                DragonFrame.SetIconState(DragonItemIconState.DragonIcon);
                DragonFrame.Enable();
            }
		}
	}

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

	public override string PrefabName => "DragonDefenseFriendFrame";

	public DragonDefenseFriendFrame(FormManager formManager, LocalizationManager localizationManager)
		: base(formManager, localizationManager)
	{
        BattleId = string.Empty;
    }

	protected override void InitFormControls()
	{
        GuiControl lButton = RootControl.Find("InviteButton");
        if (lButton != null)
        {
            this.InviteButton = lButton.GetComponent<Button>();
            if (this.InviteButton != null)
            {
                this.InviteButton.onClick.AddListener(delegate
                {
                    // AvatarData is read when the button is clicked, so the current friend's login
                    // and the last battle id are sent.
                    ClientTransportManager.SendCommand("pveinvitefriend", this.AvatarData.Login, BattleId);
                });
            }
        }
        GuiControl lText = RootControl.Find("NameText");
        if (lText != null)
        {
            this.NameText = lText.GetComponent<TextMeshProUGUI>();
        }
        this.AvatarRoot = RootControl.Find("AvatarRoot");
        this.DragonRoot = RootControl.Find("DragonRoot");
        this.Invited = RootControl.Find("Invited");
        this.contentPanel = RootControl.Find("Content");
    }

	public void SetData(string battleId)
	{
        this.BattleId = battleId;
        // Each listed state shows exactly one of the invite button, the invited marker and the
        // dragon; for example, Received hides the button and marker and shows the dragon. Any
        // other state leaves visibility unchanged.
        switch (AvatarData.FriendState)
        {
            case DragonDefenseFriendState.Invite:
                if (this.InviteButton != null)
                {
                    this.InviteButton.gameObject.SetActive(true);
                }
                if (this.Invited != null)
                {
                    this.Invited.gameObject.SetActive(false);
                }
                if (this.DragonRoot != null)
                {
                    this.DragonRoot.gameObject.SetActive(false);
                }
                break;
            case DragonDefenseFriendState.Invited:
                if (this.InviteButton != null)
                {
                    this.InviteButton.gameObject.SetActive(false);
                }
                if (this.Invited != null)
                {
                    this.Invited.gameObject.SetActive(true);
                }
                if (this.DragonRoot != null)
                {
                    this.DragonRoot.gameObject.SetActive(false);
                }
                break;
            case DragonDefenseFriendState.Received:
                if (this.InviteButton != null)
                {
                    this.InviteButton.gameObject.SetActive(false);
                }
                if (this.Invited != null)
                {
                    this.Invited.gameObject.SetActive(false);
                }
                if (this.DragonRoot != null)
                {
                    this.DragonRoot.gameObject.SetActive(true);
                }
                break;

        }
	}

	/// <summary>
	/// Works like DragonDefenseFrame.ActivateContent: no Content panel means no change, and
	/// SetActive runs only when the state differs.
	/// </summary>
	public void ActivateContent(bool isActive)
	{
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
