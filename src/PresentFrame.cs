/*
 * One friend entry in the gift list. It shows the friend's name and avatar, the number of spins
 * the gift grants, and a button that sends the gift. SetData fills the entry and keeps the data,
 * which Present later uses to send a "givegift" command with the friend's login. ActivateContent
 * toggles the content panel, and disabling the frame reports a cancelled gift to the tutorial.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

internal class PresentFrame : GuiFrame
{
  private TextMeshProUGUI NameText;
  private TextMeshProUGUI spinCountText;
  private PresentListFrame FriendListFrame;
  private GuiControl AvatarPanel;
  private AvatarFrame avatar;
  private GuiControl PresentButtonGui;
  private GuiControl contentPanel;

  public PresentFrame(FormManager formManager, LocalizationManager localizationManager, PresentListFrame friendListFrame)
    : base(formManager, localizationManager)
  {
    FriendListFrame = friendListFrame;
  }

  public AvatarFrameData data { get; private set; }

  public Transform RootTransform
  {
    get
    {
      if (Root != null)
        return Root.transform;
      return null;
    }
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
      return "PresentFrame";
    }
  }

  protected override void InitFormControls()
  {
    GuiControl control1 = RootControl.Find("NameText");
    if (control1 != null)
      NameText = control1.GetComponent<TextMeshProUGUI>();
    PresentButtonGui = RootControl.Find("PresentButton");
    if (PresentButtonGui != null)
    {
      Button component = PresentButtonGui.GetComponent<Button>();
      component.onClick.AddListener(Present);
    }
    GuiControl control2 = RootControl.Find("spinCountText");
    if (control2 != null)
      spinCountText = control2.GetComponent<TextMeshProUGUI>();
    AvatarPanel = RootControl.Find("AvatarPanel");
    // The avatar is a child frame built here and attached under AvatarPanel. Its own name label is
    // turned off because NameText shows the name.
    avatar = new AvatarFrame(formManager, localizationManager);
    avatar.SetItemFrame(AvatarPanel.Transform);
    avatar.ShowNameEnabled = false;
    contentPanel = RootControl.Find("Content");
  }

  private void Present()
  {
    // Sound, closing the box, analytics and tutorial events run even when no data was set; the
    // server command is sent only when data exists.
    if (formManager != null)
    {
      formManager.PlaySound("tap");
      formManager.HideMessageBox();
      AnalyticsManager.instance.SendCallToAction(false, "FriendsPresent", "SendPresent");
      formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.GiftSuccessEvent, true);
      formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.EggGiftSuccessEvent, true);
    }
    if (data == null)
      return;
    // The friend's login is the single argument of the command.
    ClientTransportManager.SendCommand("givegift", new object[1] { data.Login });
  }

  public void SetData(AvatarFrameData data, PresentType presentType)
  {
    this.data = data;
    // Null data clears the stored data but leaves the previous name and avatar on screen.
    if (data != null)
    {
      NameText.text = data.Name;
      avatar.Data = data;
      avatar.Enable();
    }
    // Egg presents show +3; every other type shows +1.
    if (presentType == PresentType.Egg)
      spinCountText.text = "+3";
    else
      spinCountText.text = "+1";
  }

  public void ActivateContent(bool isActive)
  {
    if (contentPanel == null)
      return;
    if (isActive)
    {
      // The active state is checked first so SetActive is called only when it changes.
      if (contentPanel.gameObject.activeSelf)
        return;
      contentPanel.gameObject.SetActive(true);
    }
    else
    {
      if (!contentPanel.gameObject.activeSelf)
        return;
      contentPanel.gameObject.SetActive(false);
    }
  }

  public override void Disable()
  {
    // Every disable reports GiftEventCancel to the tutorial before the base frame is disabled.
    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.GiftEventCancel, false);
    base.Disable();
  }
}
