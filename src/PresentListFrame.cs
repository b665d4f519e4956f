/*
 * Shows a scrollable list of friends who can be sent the chosen present, followed by three invite
 * entries. Enable reads the present type from the owning message box's arguments, updates the
 * centre text and icon, and sends a "getfriends" command. The reply arrives in OnGetFriends, which
 * rebuilds the sorted friend list and hands it to SetData. SetData fills a reusable pool of
 * PresentFrame items. UpdatePanelSize then sizes the grid root to its active children, and
 * CheckFrames gives content only to rows inside the visible window, again on every scroll change.
 */
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Панель со списком подарков
internal class PresentListFrame : GuiFrame
{
	private GuiControl NewsItemsRoot;
	private ScrollRect ItemsScroll;
	private GridLayoutGroup NewsItemsGrid;
	private RectTransform NewsItemsRootRect;

	private GuiControl GoldIcon;
	private GuiControl SpinIcon;
	private GuiControl ShildAttackIcon;
	private GuiControl ShildSpinIcon;
	private GuiControl ShildGoldIcon;
	private GuiControl EggIcon;
	private TextMeshProUGUI CenterText;

	private MessageBox messageBox;
	private PresentType presentType;

	private List<AvatarFrameData> friends = new List<AvatarFrameData>();
	/// <summary>
	/// Pool of friend items reused across replies; it only grows, and entries beyond the current
	/// friend count are disabled rather than removed.
	/// </summary>
	private List<PresentFrame> frames = new List<PresentFrame>();
	private List<FriendInviteFrame> inviteFrames = new List<FriendInviteFrame>(3);

	private System.StringComparer stringComparer = System.StringComparer.Create(new System.Globalization.CultureInfo(1033), true);
	
	public PresentListFrame(FormManager formManager, LocalizationManager localizationManager, MessageBox messageBox) : base(formManager, localizationManager)
	{
		this.messageBox = messageBox;
	}

	public override GuiSceneType Scene                              { get { return GuiSceneType.Lobby;   } }
	public override string       PrefabName                         { get { return "PresentListFrame"; } }

	protected override void InitFormControls()
	{
		NewsItemsRoot = RootControl.Find("ItemsRoot");
		if (NewsItemsRoot != null)
		{
			NewsItemsGrid = NewsItemsRoot.GetComponent<GridLayoutGroup>();
			NewsItemsRootRect = NewsItemsRoot.RectTransform;
		}

		var control = RootControl.Find("ItemsScroll");
		if (control != null)
		{
			ItemsScroll = control.GetComponent<ScrollRect>();
			ItemsScroll.onValueChanged.AddListener(OnScrollValueChange);
		}
		
		var center = RootControl.Find("Center");
		if(center != null)
		{
			GuiControl text = center.Find("Text");
			CenterText = text.GetComponent<TextMeshProUGUI>();
			GoldIcon = center.Find("GoldIcon");
			SpinIcon = center.Find("SpinIcon");
			ShildAttackIcon = center.Find("ShieldAttackIcon");
			ShildSpinIcon = center.Find("ShieldSpinIcon");
			ShildGoldIcon = center.Find("ShieldGoldIcon");
			EggIcon = center.Find("EggIcon");
		}
		
		scrollbar = SetScrollBar(RootControl);
	
		// Five hidden items are created up front, so a first reply with up to five friends needs
		// no new frames.
		for (int i = 0; i < 5; i++)
		{
			var item = new PresentFrame(formManager, localizationManager, this);
			item.SetItemFrame(NewsItemsRoot.Transform);
			item.Disable();
			frames.Add(item);
		}
		UpdatePanelSize();
		
		// Registered once here; every getfriends reply, including those sent by later Enable
		// calls, goes to OnGetFriends.
		ClientTransportManager.Instance.Transport.AddCallback("getfriends", OnGetFriends);
	}

	private void OnScrollValueChange(Vector2 scrollPos)
	{
		CheckFrames();
	}

	private void CheckFrames()
	{
		if (NewsItemsRoot == null || NewsItemsGrid == null)
			return;
		var scrollTransformCount = NewsItemsRoot.Transform.childCount;
		var scrollOffset = NewsItemsGrid.cellSize.y + NewsItemsGrid.spacing.y;
		// Index of the first visible row is the root's upward offset divided by one row pitch.
		// Example: cell height 100, spacing 10 and offset 335 give 335 / 110 = 3.04, truncated to
		// 3, so items 3 to 8 get content.
		var firstIndex = (int)(NewsItemsRootRect.localPosition.y / scrollOffset);
		var showCount = 6;
	
		var itterator = 0;
		if (frames != null && frames.Count > 0)
		{	
			// Items are numbered in one sequence, friend frames first and invite frames after, and
			// disabled friend frames are counted too.
			for (int i = 0; i < frames.Count; i++)
			{
				var active = itterator >= firstIndex && itterator < firstIndex + showCount;
				frames[i].ActivateContent(active);		
				itterator++;
			}
		}

		if (inviteFrames != null && inviteFrames.Count > 0)
		{	
			for (int i = 0; i < inviteFrames.Count; i++)
			{
				var active = itterator >= firstIndex && itterator < firstIndex + showCount;
				inviteFrames[i].ActivateContent(active);		
				itterator++;
			}
		}

		SetScrollBarStaticSize(scrollbar);
	}
	
	private void OnGetFriends(Command cmd)
	{
		friends.Clear();
		if (cmd != null && ! string.IsNullOrEmpty(cmd.Json))
		{
			var responce = cmd.Body as System.Collections.ArrayList;
			if (responce != null)
			{
				foreach (var value in responce)
				{
					var data = value as System.Collections.Hashtable;
					if (data != null)
					{
						AvatarFrameData frame = new AvatarFrameData(data);
						friends.Add(frame);
					}
				}
			}
		}

		friends.Sort(delegate(AvatarFrameData x, AvatarFrameData y)
		{
			return stringComparer.Compare(x.Name, y.Name);
		});

		SetData();
	}

	private void SetData()
	{
		var framesIt = 0;
		for (int i = 0; i < friends.Count; i++)
		{
			// When there are more friends than pooled items, a new item is attached under the grid
			// root and used at once.
			if(frames.Count <= framesIt)
			{
				var frame = new PresentFrame(formManager, localizationManager, this);
				frames.Add(frame);
				frame.SetItemFrame(NewsItemsRoot.Transform);
			}
			PresentFrame item = frames[framesIt];
			item.SetData(friends[i], presentType);
			item.Enable();		
			framesIt++;
		}
		
		for (int i = framesIt; i < frames.Count; i++)
			frames[i].Disable();

		var inviteIt = 0;
		// Creates only the invite frames that do not exist yet, so there are at most three; they
		// are made on the first SetData, and each subscribes to Invite once.
		for (; inviteIt < 3; inviteIt++)
		{
			if(inviteFrames.Count <= inviteIt)
			{
				var frame = new FriendInviteFrame(formManager, localizationManager, false);
				inviteFrames.Add(frame);
				frame.SetItemFrame(NewsItemsRoot.Transform);
				frame.onInvite += Invite;
				frame.Enable();
        	}
		}

		UpdatePanelSize();
		CheckFrames();
	}

	public void UpdatePanelSize()
	{
		if (NewsItemsRoot == null || NewsItemsGrid == null)
			return;
		var itemCount = NewsItemsRoot.Transform.childCount;
		var hideCount = 0;
		for (int i = 0; i < itemCount; i++)
		{
			if(! NewsItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
				hideCount++;
		}
		itemCount -= hideCount;
		// Height of a single column is the padding, plus one cell per active child, plus the
		// spacing between cells. Example: padding 10 and 10, cell 100, spacing 10 and four active
		// items give 20 + 400 + 30 = 450. With no active child the spacing term is negative,
		// giving 20 - 10 = 10.
		float scrollHeight = NewsItemsGrid.padding.top + NewsItemsGrid.padding.bottom;
		scrollHeight += NewsItemsGrid.cellSize.y * itemCount + NewsItemsGrid.spacing.y * (itemCount - 1);
		NewsItemsRoot.RectTransform.sizeDelta = new Vector2(NewsItemsRoot.RectTransform.sizeDelta.x, scrollHeight);
		ItemsScroll.verticalNormalizedPosition = 1.0f;
	}

	public override void Enable()
	{
		base.Enable();
		SetScrollBarStaticSize(scrollbar);
		// args[0] must hold a boxed int, because it is unboxed to int before the enum cast, and
		// any other boxed type throws.
		presentType = (PresentType)(int)messageBox.args[0];

		ItemsScroll.verticalNormalizedPosition = 1.0f;

		messageBox.SetActiveCloseClicker(false);
		ClientTransportManager.SendCommand("getfriends");
		
		SetType();

		var actionInfo = string.Join(",", new string[] {"SendPresent", "FbInvite"});
		MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "FriendsPresent", actionInfo);

		if (TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.AttackCantLineHand  ||
		    TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.NoAttackBuildShowMes )
		{
			formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.HideAttackSpinGoldMessage, false);
		}
	}

	public override void Disable()
	{
		base.Disable();
		messageBox.SetActiveCloseClicker(true);
	}

	private void SetType()
	{
		// The text key is built from the numeric enum value, so each PresentType needs its own
		// present_N entry. All icons are hidden first, and types with no case below keep them all
		// hidden.
		CenterText.text = localizationManager.Translate("present_" + (int)presentType);
		GoldIcon.gameObject.SetActive(false);
		SpinIcon.gameObject.SetActive(false);
		ShildAttackIcon.gameObject.SetActive(false);
		ShildSpinIcon.gameObject.SetActive(false);
		ShildGoldIcon.gameObject.SetActive(false);
		EggIcon.gameObject.SetActive(false);

		switch (presentType)
		{
			case PresentType.Gold1:
			case PresentType.Gold2:
				GoldIcon.gameObject.SetActive(true);
				break;
			case PresentType.DefendFromAttack:
				ShildAttackIcon.gameObject.SetActive(true);
				break;
			case PresentType.DefendFromStealGold:
				ShildGoldIcon.gameObject.SetActive(true);
				break;
			case PresentType.DefendFromStealSpins:
				ShildSpinIcon.gameObject.SetActive(true);
				break;
			case PresentType.Spins1:
			case PresentType.Spins2:
			case PresentType.Spins3:
				SpinIcon.gameObject.SetActive(true);
				break;
			case PresentType.Egg:
				EggIcon.gameObject.SetActive(true);
				break;
		}
	}

	/// <summary>
	/// Handler for the invite frames. It closes the current message box and sets FriendList as
	/// nextMessageBox. The analytics call passes false with only the invite action, while Enable
	/// passes true with both actions.
	/// </summary>
	private void Invite(object sender, EventArgs e)
	{
		formManager.HideMessageBox();
		nextMessageBox = MessageBoxType.FriendList;

		MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "FriendsPresent", "FbInvite");
	}

	public override void Dispose()
	{
		NewsItemsRoot = null;
		NewsItemsGrid = null;
		ItemsScroll = null;

		frames.Clear();
		base.Dispose();
	}

	
}
