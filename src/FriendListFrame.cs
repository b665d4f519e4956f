/*
 * Runs the lobby's friend-invite screen: a searchable, scrollable list of invitable friends with
 * checkboxes and an invite action, plus other panels for collecting a spin reward or coming back
 * later. Enable asks the server for the invite timer and redraws at once; the "invitetime" reply
 * stores the time left and the server clock, then redraws again. Each sent invite is kept in
 * PlayerPrefs as a server timestamp plus friend names. Entries older than a day are pruned, and
 * names still inside that day are removed from the list, which drives the invited/total progress
 * and the choice of panel. A pool of FriendFrame rows is reused and grown on demand, and only rows
 * near the scroll position get their content activated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Debug = UnityEngine.Debug;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;
using Text = UnityEngine.UI.Text;
/// <summary>
/// One invitable friend: the ticket handed to the social network invite call, the display name used
/// for search and for matching saved invites, and whether it is checked. The constructor always
/// overwrites the Selected initializer.
/// </summary>
public class FriendInviteData
{
    public string InviteTicket;
    public string Name;
    public bool Selected = true;

    public FriendInviteData(bool selected, string inviteTicket, string name)
    {
        Selected = selected;
        InviteTicket = inviteTicket;
        Name = name;
    }
}
internal class FriendListFrame : GuiFrame
{
	/// <summary>
	/// Chooses which content panel SetStatus shows.
	/// </summary>
	public enum FriendListStatus
	{
		None,
		Standart,
		Collect,
		BackTomorrow,
		InviteOther
	}
	/// <summary>
	/// Decides, while the status is Standart, whether the list panel or the no-friends panel is
	/// shown.
	/// </summary>
	public enum FriendListType
	{
		Standart,
		NoFriends
	}
	/// <summary>
	/// Last status applied by SetStatus; ShowList only rebuilds rows while this is Standart.
	/// </summary>
	private FriendListStatus Status;
	/// <summary>
	/// Number of rows created up front in InitFormControls; ShowList adds more when the filtered
	/// list is longer.
	/// </summary>
	private const int FRIENDS_POOL_COUNT = 30;
    private FriendListType frameType;
	private GuiControl StandartGui;
	private GuiControl NoFriendsGui;
	private GuiControl frameTypeGUI;
	private GuiControl CollectGui;
	private GuiControl BackTomorrowGui;
	private GuiControl placeholderCtrl;
	private GuiControl NewsItemsRoot;
    private GuiControl friendInfoTopGui;
	private GuiControl allFriendsSelected;
	private GuiControl deselectedFriends;
	private GuiControl borderLine1Gui;
	private TextMeshProUGUI FriendInfoTopText;
	private TextMeshProUGUI SelectedCountText;
	private TextMeshProUGUI Select_DeselectText;
	private TextMeshProUGUI GetSpinsText1;
	private TextMeshProUGUI GetSpinsText2;
	private Button inviteButton;
	private Button selectNoneButton;
	private MessageBox messageBox;
	private ScrollRect ItemsScroll;
	private GridLayoutGroup NewsItemsGrid;
	private RectTransform NewsItemsRootRect;
	private Image SelectButtonImage;
	private InputField imputField;
	private ProgressBar Progress;
	private TimerController timerCtrl;
	private DateTime CollectTime = DateTime.MinValue;
	/// <summary>
	/// Gates the single analytics call made on entering Standart; UpdateFrameContent sets it back
	/// to true on each refresh.
	/// </summary>
	private bool firstTime = true;
	/// <summary>
	/// Hashtables of {"time": epoch seconds stored as double, "names": ArrayList of friend names},
	/// saved as JSON under "activeInvites".
	/// </summary>
	private ArrayList savelist = new ArrayList();
	private List<FriendInviteData> friends = new List<FriendInviteData>();
	private List<FriendFrame> frames = new List<FriendFrame>();
	/// <summary>
	/// The value the next press of the select button applies to every friend; it flips after each
	/// press.
	/// </summary>
	private bool selectAll;
	private bool isAllFriendSelected;
	private string filter = string.Empty;
	/// <summary>
	/// True once an invite result has arrived during this showing; Collect is only chosen when it
	/// is set, and Disable clears it.
	/// </summary>
	private bool afterInvite;
	private bool haveInvitableFriends;
    /// <summary>
    /// Only assigned while below 1, so it keeps the first non-zero count and serves as the progress
    /// denominator.
    /// </summary>
    private int totalCount;
	private int inviteCount;
	/// <summary>
	/// Checked-friend count shown in SelectedCountText; compared with totalCount to pick the select
	/// button's label.
	/// </summary>
	private int selected;
	private int activeFrame;
    /// <summary>
    /// Value of "invitetime" from the server; zero allows the Standart list or Collect, and
    /// anything else leads to BackTomorrow.
    /// </summary>
    private int inviteTimeLeft;

    private DateTime serverlastInviteTime;
    private DateTime serverCurrentTime;


	public FriendListFrame(FormManager formManager, LocalizationManager localizationManager, MessageBox messageBox) : base(formManager, localizationManager)
	{
		this.messageBox = messageBox;
	}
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
			return "FriendListFrame";
		}
	}

	/// <summary>
	/// Controls for the list come from the frameTypeGUI subtree, which defaults to the standard
	/// content, while header, collect and OK controls come from the root. The method then builds
	/// the row pool, loads saved invites and the collect time, and hooks the per-frame update and
	/// the server callback. The pool loop uses NewsItemsRoot directly, so "ItemsRoot" must exist.
	/// </summary>
	protected override void InitFormControls()
	{
		this.StandartGui = this.RootControl.Find("ContentStandart");
		this.NoFriendsGui = this.RootControl.Find("ContentNoFriends");

		if (this.frameTypeGUI == null)
		{
			this.frameTypeGUI = this.StandartGui;
		}
		
        this.CollectGui = this.RootControl.Find("ContentSpinsCollect");
        this.BackTomorrowGui = this.RootControl.Find("ContentBackTomorrow");

        this.NewsItemsRoot = this.frameTypeGUI.Find("ItemsRoot");
		if (this.NewsItemsRoot != null)
		{
			this.NewsItemsGrid = this.NewsItemsRoot.GetComponent<GridLayoutGroup>();
			this.NewsItemsRootRect = this.NewsItemsRoot.RectTransform;
		}
		GuiControl scrollControl = this.frameTypeGUI.Find("ItemsScroll");
		if (scrollControl != null)
		{
			this.ItemsScroll = scrollControl.GetComponent<ScrollRect>();
			this.ItemsScroll.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<Vector2>(this.OnScrollValueChange));
		}
		GuiControl searchControl = this.frameTypeGUI.Find("SearchField");
		if (searchControl != null)
		{
			this.imputField = searchControl.GetComponent<InputField>();
			this.imputField.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<string>(this.ShowList));
		}
		this.placeholderCtrl = this.frameTypeGUI.Find("Placeholder");
		GuiControl infoTopTextControl = this.RootControl.Find("FriendInfoTopText");
		if (infoTopTextControl != null)
		{
			this.FriendInfoTopText = infoTopTextControl.GetComponent<TextMeshProUGUI>();
		}
		this.friendInfoTopGui = this.RootControl.Find("FriendInfoTop");
		if (this.friendInfoTopGui != null)
		{
			this.Progress = this.friendInfoTopGui.GetComponent<ProgressBar>();
			this.Progress.Init();
		}
		GuiControl spinsText1Control = this.RootControl.Find("GetSpinsText1");
		if (spinsText1Control != null)
		{
			this.GetSpinsText1 = spinsText1Control.GetComponent<TextMeshProUGUI>();
		}
		GuiControl spinsText2Control = this.RootControl.Find("GetSpinsText2");
		if (spinsText2Control != null)
		{
			this.GetSpinsText2 = spinsText2Control.GetComponent<TextMeshProUGUI>();
		}
		GuiControl friendInfoControl = this.frameTypeGUI.Find("FriendInfo");
		if (friendInfoControl != null)
		{
			this.SelectedCountText = friendInfoControl.GetComponent<TextMeshProUGUI>();
		}
		GuiControl inviteControl = this.frameTypeGUI.Find("InviteButton");
		if (inviteControl != null)
		{
			this.inviteButton = inviteControl.GetComponent<Button>();
			this.inviteButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.InviteButtonClick));
		}
		this.allFriendsSelected = this.frameTypeGUI.Find("AllFriendSelected");
		this.deselectedFriends = this.frameTypeGUI.Find("DeselectedFriends");
		GuiControl collectControl = this.RootControl.Find("CollectButton");
		if (collectControl != null)
		{
			Button collectButton = collectControl.GetComponent<Button>();
			collectButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.CollectClick));
		}
		GuiControl okControl = this.RootControl.Find("OkButton");
		if (okControl != null)
		{
			Button okButton = okControl.GetComponent<Button>();
			okButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.CloseClickButton));
		}
		GuiControl selectNoneControl = this.frameTypeGUI.Find("SelectNoneButton");
		if (selectNoneControl != null)
		{
			this.SelectButtonImage = selectNoneControl.GetComponent<Image>();
			this.selectNoneButton = selectNoneControl.GetComponent<Button>();
			this.selectNoneButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.Select_DeselectAll));
			GuiControl selectTextControl = selectNoneControl.Find("ButtopText");
			this.Select_DeselectText = selectTextControl.GetComponent<TextMeshProUGUI>();
		}
		this.borderLine1Gui = this.RootControl.Find("borderLine1");
		this.scrollbar = SetScrollBar(this.RootControl);
		
        // Pool rows are parented under ItemsRoot and start disabled; ShowList fills and enables
        // them.
        for (int i = 0; i < FRIENDS_POOL_COUNT; i++)
		{
			FriendFrame friendFrame = new FriendFrame(this.formManager, this.localizationManager, this);
			friendFrame.SetItemFrame(this.NewsItemsRoot.Transform);
			friendFrame.Disable();
			this.frames.Add(friendFrame);
		}
        this.UpdatePanelSize();
        GuiControl timerControl = this.RootControl.Find("inviteTimerText");
        if (timerControl != null)
        {
            this.timerCtrl = timerControl.GetComponent<TimerController>();
            this.timerCtrl.OnTimerEnd += this.onEndTimer;
        }
        if (SocialNetworkManager.Instance.ExistFriendPermission())
		{
			this.UpdateFriendList();
		}
        if (PlayerPrefs.HasKey("activeInvites"))
        {
            // Replaces the empty list with the decoded JSON; the cast expects the saved value to
            // be a JSON array.
            this.savelist = (ArrayList)JSON.JsonDecode(PlayerPrefs.GetString("activeInvites"));
        }
        if (PlayerPrefs.HasKey("InvitesSpinsCollectTime"))
		{
			// The collect time is stored as a string of epoch seconds by CollectClick.
			this.CollectTime = ConvertUtilsDrag.GetEpochDate(long.Parse(PlayerPrefs.GetString("InvitesSpinsCollectTime")));
		}
		this.RootGuiControl.OnUpdate += this.OnFrameUpdate;
        // Server replies to the "invitetime" command, sent by Enable and onEndTimer, arrive in
        // OnInviteTime.
        ClientTransportManager.Instance.Transport.AddCallback("invitetime", OnInviteTime);
	}


    private void OnFrameUpdate(object sender, EventArgs e)
    {
        this.SetScrollBarStaticSize(this.scrollbar);
    }

    private void OnScrollValueChange(Vector2 scrollPos)
	{
		this.CheckFrames();
	}
	/// <summary>
	/// Hooked to the root's update by UpdateFrameContent and removed in Disable; shows the search
	/// placeholder only when the field is unfocused and no filter is set.
	/// </summary>
	public void Update(object sender, EventArgs e)
	{
		bool active = !this.imputField.isFocused && string.IsNullOrEmpty(this.filter);
		this.placeholderCtrl.gameObject.SetActive(active);
	}
	/// <summary>
	/// The first visible row is the content's local y divided by the row height, and a window of 7
	/// rows from there is activated. For example, with cell height 100, spacing 20 and y = 250, 250
	/// / 120 truncates to 2, so rows 2 to 8 are active. Indexes run over the whole pool, including
	/// disabled rows.
	/// </summary>
	private void CheckFrames()
	{
		if (this.NewsItemsRoot == null || this.NewsItemsGrid == null)
		{
			return;
		}
		int childCount = this.NewsItemsRoot.Transform.childCount;
		float rowHeight = this.NewsItemsGrid.cellSize.y + this.NewsItemsGrid.spacing.y;
		int firstVisible = (int)(this.NewsItemsRootRect.localPosition.y / rowHeight);
		int visibleCount = 7;
		int index = 0;
		if (this.frames != null && this.frames.Count > 0)
		{
			for (int i = 0; i < this.frames.Count; i++)
			{
				bool active = index >= firstVisible && index < firstVisible + visibleCount;
				this.frames[i].ActivateContent(active);
				index++;
			}
		}
        this.SetScrollBarStaticSize(this.scrollbar);
	}

	private void CloseClickButton()
	{
		this.formManager.PlaySound("tap");
		this.formManager.HideMessageBox();
	}

	/// <summary>
	/// Gathers the tickets of every selected friend, including friends hidden by the search filter.
	/// With none selected, the form just closes. Otherwise the button stays disabled until
	/// InviteResult turns it back on.
	/// </summary>
	private void InviteButtonClick()
	{
		this.formManager.PlaySound("tap");
		List<string> tickets = new List<string>();
		foreach (FriendInviteData current in this.friends)
		{
			if (!current.Selected)
			{
				continue;
			}
          
                tickets.Add(current.InviteTicket);
            
        }

		string message = this.localizationManager.Translate("facebook_invite_text");
		if (tickets.Count > 0)
		{
			SocialNetworkManager.Instance.Invite(message, tickets, new Action<List<string>>(this.InviteResult));
			this.inviteButton.interactable = false;

		}
		else
		{
            CloseClickButton();
		}
        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "InviteFrendsForm_all", "FbInvite");

    }

    /// <summary>
    /// Receives the tickets the network reports as invited. An empty result closes the form.
    /// Otherwise the matching names are saved with the server's current time, and
    /// SetAndSaveFormStatus then drops them from the list, saves, and picks the panel before the
    /// list is redrawn.
    /// </summary>
    private void InviteResult(List<string> invitedFriends)
	{
		ILogger.Instance.Send("~InviteResult Count = " + invitedFriends.Count.ToString());

		this.afterInvite = true;
		this.inviteButton.interactable = true;
		if (invitedFriends.Count == 0)
		{


                this.CloseClickButton();
		
			return;
		}
		ArrayList invitedNames = new ArrayList();
		foreach (FriendInviteData current in this.friends)
		{
			if (invitedFriends.Contains(current.InviteTicket))
			{
				invitedNames.Add(current.Name);
			}
		}
		Hashtable invite = new Hashtable();
		// serverCurrentTime is the clock from the last "invitetime" reply, so expiry is measured
		// on server time, not on the device clock.
		long epochTimeSec = ConvertUtilsDrag.GetEpochTimeSec(this.serverCurrentTime);
		invite["time"] = (double)epochTimeSec;
		invite["names"] = invitedNames;
		this.savelist.Add(invite);
		this.SetAndSaveFormStatus(true, true);
        this.ShowList(this.filter);
    }
    /// <summary>
    /// Prunes expired invites, removes names invited within the last day, recomputes the counters
    /// and, if asked, chooses the panel. Example: totalCount 10 with 7 friends left gives
    /// inviteCount 3 and progress 0.3.
    /// </summary>
    private void SetAndSaveFormStatus(bool forceSave, bool updateGUI = true)
	{
        DateTime now = this.serverCurrentTime;
		bool expiredRemoved = false;
		int i = 0;
		while (i < this.savelist.Count)
		{
            Hashtable invite = (Hashtable)this.savelist[i];
			long time = Extensions.TryGet(invite, "time", 0);
			DateTime epochDate = ConvertUtilsDrag.GetEpochDate(time);
			// An entry expires once a full day has passed since its time; removing it in place is
			// why i only advances in the else branch.
			if (epochDate.AddDays(1.0) < now)
			{
				this.savelist.RemoveAt(i);
				expiredRemoved = true;
			}
			else
			{
				ArrayList names = Extensions.TryGet<ArrayList>(invite, "names", null);
				// Friends are matched by name, so any friend sharing a name with an invited one is
				// hidden as well.
				this.friends.RemoveAll((FriendInviteData n) => names.Contains(n.Name));
				i++;
			}
		}
		if (this.totalCount < 1)
		{
			// Adds the number of saved entries, not the number of names inside them.
			this.totalCount = this.friends.Count + this.savelist.Count;
		}
		this.inviteCount = this.totalCount - this.friends.Count;
		this.FriendInfoTopText.text = string.Format(this.localizationManager.Translate("friends_info"), this.inviteCount, this.totalCount);
		if (this.totalCount != 0)
		{
			this.Progress.SetPercent((float)this.inviteCount / (float)this.totalCount);
		}
		if (expiredRemoved || forceSave)
		{
			this.SaveActiveInvites();
		}
		if (!updateGUI)
		{
			return;
		}
		// Friends left and timer at zero gives Standart. Otherwise, if the network returned any
		// invitable friends, the result is Collect when the timer is zero and an invite happened
		// this showing, and BackTomorrow in all other cases. With no invitable friends at all,
		// Standart.
		if (this.friends.Count > 0 && this.inviteTimeLeft == 0)
		{
            this.SetStatus(FriendListStatus.Standart);
        }
		else if (this.haveInvitableFriends)
		{
            this.SetStatus((this.inviteTimeLeft == 0 && this.afterInvite) ? FriendListStatus.Collect : FriendListStatus.BackTomorrow);
        }
		else
		{
            this.SetStatus(FriendListStatus.Standart);
		}
	}
	private void SaveActiveInvites()
	{
        string text = JSON.JsonEncode(this.savelist);
		PlayerPrefs.SetString("activeInvites", text);
		PlayerPrefs.Save();
	}
	/// <summary>
	/// haveInvitableFriends reflects the raw network list, before saved names are removed.
	/// </summary>
	private void UpdateFriendList()
	{
		List<FriendInviteData> invitableFriends = SocialNetworkManager.Instance.GetInvitableFriends();
		this.haveInvitableFriends = (invitableFriends.Count > 0);
		this.friends.Clear();
		for (int i = 0; i < invitableFriends.Count; i++)
		{
			this.friends.Add(invitableFriends[i]);
		}
		if (this.totalCount < 1)
		{
			this.totalCount = this.friends.Count;
		}
		this.SetAndSaveFormStatus(false, true);
	}
	/// <summary>
	/// Hides all four content panels and shows the header, then enables what the status needs.
	/// formManager.AllFriendsInvited is true only for BackTomorrow.
	/// </summary>
	private void SetStatus(FriendListStatus status)
	{
		this.formManager.AllFriendsInvited = (status == FriendListStatus.BackTomorrow);
		this.StandartGui.gameObject.SetActive(false);
		this.NoFriendsGui.gameObject.SetActive(false);
		this.CollectGui.gameObject.SetActive(false);
		this.BackTomorrowGui.gameObject.SetActive(false);
		this.friendInfoTopGui.gameObject.SetActive(true);
		this.Status = status;
		switch (status)
		{
		case FriendListStatus.None:
			break;
        case FriendListStatus.Standart:
            this.inviteButton.interactable = true;
                switch (this.frameType)
                {
                    case FriendListType.NoFriends:
                        this.NoFriendsGui.gameObject.SetActive(true);
                        this.friendInfoTopGui.gameObject.SetActive(false);
                        this.borderLine1Gui.gameObject.SetActive(false);
                        break;
                    default:
                        this.StandartGui.gameObject.SetActive(true);
                        this.borderLine1Gui.gameObject.SetActive(true);
                        // Works only because Status was assigned above; ShowList returns early
                        // unless the status is Standart.
                        this.ShowList(this.filter);
                        break;
                }
            if (this.firstTime)
            {
                this.firstTime = false;
                string itemID = "FbInvite";
                MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "InviteFrendsForm_all", itemID);
            }
            break;
		case FriendListStatus.Collect:
            this.friendInfoTopGui.gameObject.SetActive(false);
            this.CollectGui.gameObject.SetActive(true);
			this.GetSpinsText1.text = this.localizationManager.Translate("you_get_10");
			this.GetSpinsText2.text = this.localizationManager.Translate("spins_exclamation2");
            string itemID2 = "Collect";
            MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "InviteFrendsForm_collect", itemID2);
            break;
		case FriendListStatus.InviteOther:
            this.CollectGui.gameObject.SetActive(true);
			this.GetSpinsText1.text = this.localizationManager.Translate("you_get_20");
			this.GetSpinsText2.text = this.localizationManager.Translate("spins_exclamation");
			break;
		case FriendListStatus.BackTomorrow:
            this.friendInfoTopGui.gameObject.SetActive(false);
            this.BackTomorrowGui.gameObject.SetActive(true);
			break;
		}
	}
	/// <summary>
	/// Only claims when the timer is zero: it sends "invitespins", stores the collect time as epoch
	/// seconds and closes. Otherwise it just closes.
	/// </summary>
	private void CollectClick()
	{
        if (this.inviteTimeLeft == 0)
		{
		    this.formManager.PlaySound("tap");
            ClientTransportManager.SendCommand("invitespins");
			long timeSec = ConvertUtilsDrag.GetTimeSec();
			PlayerPrefs.SetString("InvitesSpinsCollectTime", timeSec.ToString());
    		this.CollectTime = DateTime.Now;
			this.formManager.HideMessageBox();
        MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "InviteFrendsForm_collect", "Collect");
        }
        else
        {
            this.CloseClickButton();
        }
        }
	/// <summary>
	/// Swaps the two indicators under the list and records which one is showing.
	/// </summary>
	private void AllFriendInviteButtonType(bool allSelected)
	{
		this.allFriendsSelected.gameObject.SetActive(allSelected);
		this.deselectedFriends.gameObject.SetActive(!allSelected);
		this.isAllFriendSelected = allSelected;
	}
        /// <summary>
        /// Applies selectAll to every pooled row and every friend, filtered or not. It sets the
        /// count to friends.Count or 0, then flips selectAll so the next press does the opposite.
        /// </summary>
        private void Select_DeselectAll()
	{
		this.formManager.PlaySound("tap");
		bool select = this.selectAll;
		foreach (FriendFrame current in this.frames)
		{
			current.SetSelect(select);
		}
		foreach (FriendInviteData friendData in this.friends)
		{
			friendData.Selected = select;
		}
		this.SetSelectButtonType(select);
		if (select)
		{
			this.SetSelectedCount(this.friends.Count);
		}
		else
		{
			this.SetSelectedCount(0);
		}
		this.selectAll = !this.selectAll;
	}

	/// <summary>
	/// True means everything is selected: the button offers "select none" and the all-selected
	/// indicator is shown. False means the button offers "select all".
	/// </summary>
	public void SetSelectButtonType(bool selectNone)
	{
		if (selectNone)
		{
			this.Select_DeselectText.text = this.localizationManager.Translate("select_none");
			this.SelectButtonImage.color = new UnityEngine.Color(0.9296875f, 0.90625f, 0.8671875f);
		}
		else
		{
			this.Select_DeselectText.text = this.localizationManager.Translate("select_all");
			this.SelectButtonImage.color = new UnityEngine.Color(0.265625f, 0.63671875f, 0.99609375f);
		}
		this.AllFriendInviteButtonType(selectNone);
	}
	/// <summary>
	/// The button only switches to "select none" when the count reaches totalCount. For example,
	/// with totalCount 5 it flips when the count goes from 4 to 5.
	/// </summary>
	public void AddSelectedCount()
	{
		this.selected++;
		this.SetSelectedCount(this.selected);
		if (this.selected == this.totalCount)
		{
			this.SetSelectButtonType(true);
			this.selectAll = false;
		}
	}
	/// <summary>
	/// Any single deselection turns the button back to "select all" and makes the next press select
	/// everyone.
	/// </summary>
	public void RemoveSelectedCount()
	{
		this.selected--;
		this.SetSelectedCount(this.selected);
		this.SetSelectButtonType(false);
		this.selectAll = true;
	}
	public void SetSelectedCount(int count)
	{
		this.selected = count;
		this.SelectedCountText.text = string.Format(this.localizationManager.Translate("selected_info"), count);
	}
	/// <summary>
	/// Lowercases and stores the filter even when not in Standart, so a later redraw uses it.
	/// Selected friends are counted before the name check, so the count covers the whole list.
	/// Matching friends fill rows in order, the pool grows when it runs out (40 matches on a 30-row
	/// pool add 10 rows, which are kept), and leftover rows are disabled.
	/// </summary>
	private void ShowList(string filter)
	{
		filter = filter.ToLower();
		this.filter = filter;
		if (this.Status != FriendListStatus.Standart)
		{
			return;
		}
		int shownCount = 0;
		int selectCount = 0;
		foreach (FriendInviteData current in this.friends)
		{

			if (current.Selected)
			{
				selectCount++;
			}
			if (!current.Name.ToLower().Contains(filter))
			{
				continue;
			}
			if (this.frames.Count <= shownCount)
			{
				FriendFrame friendFrame = new FriendFrame(this.formManager, this.localizationManager, this);
				this.frames.Add(friendFrame);
				friendFrame.SetItemFrame(this.NewsItemsRoot.Transform);
			}
			FriendFrame shownFrame = this.frames[shownCount];
			shownFrame.SetData(current);
			shownFrame.Enable();
			shownCount++;
		}
		this.SetSelectedCount(selectCount);
		this.SetSelectButtonType(this.selected == this.totalCount);
		this.activeFrame = shownCount;
		for (int i = shownCount; i < this.frames.Count; i++)
		{
			this.frames[i].Disable();
		}
		this.UpdatePanelSize();
		this.CheckFrames();
	}
	/// <summary>
	/// Sums the paddings, the cell heights of active children and the spacing between them. For
	/// example, padding 10+10, cell 100, spacing 20 and 3 active rows give 20 + 300 + 40 = 360. It
	/// then scrolls back to the top.
	/// </summary>
	public void UpdatePanelSize()
	{
		if (this.NewsItemsRoot == null || this.NewsItemsGrid == null)
		{
			return;
		}
		int activeCount = this.NewsItemsRoot.Transform.childCount;
		int inactiveCount = 0;
		for (int i = 0; i < activeCount; i++)
		{
			if (!this.NewsItemsRoot.Transform.GetChild(i).gameObject.activeSelf)
			{
				inactiveCount++;
			}
		}
		activeCount -= inactiveCount;
		float height = this.NewsItemsGrid.padding.top + this.NewsItemsGrid.padding.bottom;
		height += this.NewsItemsGrid.cellSize.y * (float)activeCount + this.NewsItemsGrid.spacing.y * (float)(activeCount - 1);

        this.NewsItemsRoot.RectTransform.sizeDelta = new Vector2(this.NewsItemsRoot.RectTransform.sizeDelta.x, height);

        this.ItemsScroll.normalizedPosition = new Vector2(0, 1f);
		this.NewsItemsRoot.transform.localPosition = new Vector3(0f, 0f, 0f);
	}


    /// <summary>
    /// Missing keys default to 0, which maps to the epoch start. The redraw is skipped while the
    /// form is hidden.
    /// </summary>
    private void OnInviteTime(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            Hashtable body = cmd.Body as Hashtable;
            inviteTimeLeft = Extensions.TryGet(body, "invitetime", 0);
            serverlastInviteTime = ConvertUtilsDrag.GetEpochDate(Extensions.TryGet(body, "lastinvite", 0));
            serverCurrentTime = ConvertUtilsDrag.GetEpochDate(Extensions.TryGet(body, "currenttime", 0));
        }
        if (RootControl.gameObject.activeSelf)
        {
            this.UpdateFrameContent();
        }
    }
    /// <summary>
    /// When the countdown ends, the timer is requested again, and the reply refreshes the form
    /// through OnInviteTime.
    /// </summary>
    private void onEndTimer()
    {
        ClientTransportManager.SendCommand("invitetime");
    }
    /// <summary>
    /// Reloads friends, resets the header when there is nothing to count, chooses the panel, and
    /// starts the countdown only when the result is BackTomorrow.
    /// </summary>
    private void UpdateFrameContent()
    {
        this.SetScrollBarStaticSize(this.scrollbar);
        if (SocialNetworkManager.Instance.ExistFriendPermission())
        {
            UpdateFriendList();
        }

        this.inviteButton.interactable = true;
        this.RootGuiControl.OnUpdate += this.Update;

 
        
        if (this.totalCount == 0)
        {
            this.FriendInfoTopText.text = string.Format(this.localizationManager.Translate("friends_info"), 0, 0);
            this.Progress.SetPercent(0);
            this.SelectedCountText.text = string.Format(this.localizationManager.Translate("selected_info"), 0);
        }
        SetAndSaveFormStatus(true);
        SetSelectButtonType(true);
        if (this.timerCtrl != null)
            if (Status == FriendListStatus.BackTomorrow)
            {
                timerCtrl.StartTimer(inviteTimeLeft);
            }
        
        firstTime = true;
    }

	/// <summary>
	/// Opens the offer wall only when logged in, the flag is set, spins are zero and the list was
	/// showing. The flag is cleared either way.
	/// </summary>
	public override void HideReady()
	{
		base.HideReady();
        if (SocialNetworkManager.Instance.IsLoginned && this.formManager.AdsShowAfterFriends && this.formManager.Spins == 0 && this.Status == FriendListStatus.Standart)
		{
			this.formManager.OpenMessageBox(MessageBoxType.OfferWall);
		}
		this.formManager.AdsShowAfterFriends = false;
	}
	/// <summary>
	/// Redraws at once with whatever server values are held; the reply to the request sent here
	/// triggers a second redraw.
	/// </summary>
	public override void Enable()
	{
		base.Enable();
		ClientTransportManager.SendCommand("invitetime");
		UpdateFrameContent();
	}

	/// <summary>
	/// Saves without touching the GUI, clears the filter, and resets the rows, the count and the
	/// button to all selected, so the next showing starts fully checked.
	/// </summary>
	public override void Disable()
	{
		this.RootGuiControl.OnUpdate -= this.Update;
		this.SetAndSaveFormStatus(false, false);
		this.ShowList(string.Empty);
		foreach (FriendFrame current in this.frames)
		{
			current.SetSelect(true);
		}
		this.SetSelectButtonType(true);
		this.SetSelectedCount(this.totalCount);
		this.selectAll = false;
		this.imputField.text = string.Empty;
        this.afterInvite = false;
        base.Disable();
	}
	/// <summary>
	/// Unsubscribes from the timer before dropping references so the ended countdown no longer
	/// calls into this form.
	/// </summary>
	public override void Dispose()
	{
		this.messageBox = null;
		this.allFriendsSelected = null;
		this.deselectedFriends = null;
		this.NewsItemsRoot = null;
		this.NewsItemsGrid = null;
		this.FriendInfoTopText = null;
		this.SelectedCountText = null;
		this.placeholderCtrl = null;
		this.Select_DeselectText = null;
		this.ItemsScroll = null;
		this.Progress = null;
		this.StandartGui = null;
		this.NoFriendsGui = null;
		this.CollectGui = null;
		this.BackTomorrowGui = null;
		this.inviteButton = null;
		this.frames.Clear();
        if (this.timerCtrl != null)
        {
            this.timerCtrl.OnTimerEnd -= this.onEndTimer;
        }
        this.timerCtrl = null;
		base.Dispose();
	}
}
