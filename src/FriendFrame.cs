/*
 * One row in the friend invite list: a name and a selection toggle bound to a FriendInviteData.
 * SetData fills the row. Toggling updates the data and tells the owning FriendListFrame to raise
 * or lower its selected count. ActivateContent switches the inner Content panel on or off while
 * the row itself stays alive.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class FriendFrame : GuiFrame
{
    private TextMeshProUGUI NameText;
    private FriendListFrame FriendListFrame;
    private Toggle Toggle;
    /// <summary>
    /// Control ужно выключать при закрытии формы приглашения друзей 
    /// так чтобы можно было в фоновом режиме подгружать аватарки 
    /// </summary>
    private GuiControl contentPanel;

    public FriendFrame(FormManager formManager, LocalizationManager localizationManager, FriendListFrame friendListFrame) : base(formManager, localizationManager)
    {
        this.FriendListFrame = friendListFrame;
    }

    public Transform RootTransform
    {
        get
        {
            if (Root != null)
                return Root.transform;
            return null;
        }
    }

    public FriendInviteData data { get; private set; }
    
    public void SetData(FriendInviteData data)
    {
        this.data = data;
        // SetData needs InitFormControls to have found NameText and Toggle first, and data must
        // not be null.
        NameText.text = data.Name;
        // A Unity Toggle invokes onValueChanged when isOn actually changes. So binding a row whose
        // state differs also plays a tap and adjusts the list count.
        Toggle.isOn = data.Selected;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "FriendFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl _nameText = RootControl.Find("NameText");
        if (_nameText != null)
        {
            NameText = _nameText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl _toggle = RootControl.Find("Toggle");
        if (_toggle != null)
        {
            Toggle = _toggle.GetComponent<Toggle>();
            Toggle.onValueChanged.AddListener((value) =>
            {
                formManager.PlaySound("tap");
                // The data is updated before the count, so the list sees the new selection when
                // its counter method runs.
                data.Selected = value;
                if (value)
                    FriendListFrame.AddSelectedCount();
                else
                    FriendListFrame.RemoveSelectedCount();
            });
        }

        //Тоже - чтобы управлять активацией childNode
        this.contentPanel = RootControl.Find("Content");
    }

    /// <summary>
    /// Unbound rows are ignored. For bound rows, the toggle listener adjusts the count only when
    /// the state really changes.
    /// </summary>
    public void SetSelect(bool val)
    {
        if (data == null)
            return;

        data.Selected = val;
        Toggle.isOn = val;
    }

    public void ActivateContent(bool isActive)
    {
        if (contentPanel == null)
            return;

        if (isActive)
        {
            // activeSelf is checked first so that SetActive is called only on a real change.
            if (!contentPanel.gameObject.activeSelf)
            contentPanel.gameObject.SetActive(true);
        }
        else if (contentPanel.gameObject.activeSelf)
            contentPanel.gameObject.SetActive(false);

    }
}
