/*
 * Invite button tile in the friend list, built from a full or a short prefab chosen by the
 * constructor flag. A click plays a tap and raises onInvite with this frame as sender and null
 * args. ActivateContent toggles the Content panel the same way a friend row does.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


class FriendInviteFrame : GuiFrame
{
    public event EventHandler onInvite;

    bool shortened;

    public FriendInviteFrame(FormManager formManager, LocalizationManager localizationManager, bool shortened = false) : base(formManager, localizationManager)
    {
        this.shortened = shortened;
    }

    /// <summary>
    /// Control ужно выключать при закрытии формы приглашения друзей 
    /// так чтобы можно было в фоновом режиме подгружать аватарки 
    /// </summary>
    private GuiControl contentPanel;

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        // The flag set in the constructor fixes the prefab for this instance: true loads
        // FriendInviteFrameShort.
        get { return shortened ? "FriendInviteFrameShort" : "FriendInviteFrame" ; }
    }

    public Transform RootTransform
    {
        // Returns null until the prefab root exists.
        get
        {
            if (Root != null)
                return Root.transform;
            return null;
        }
    }

    protected override void InitFormControls()
    {
        GuiControl _button = RootControl.Find("InviteButton");
        if (_button != null)
        {
            Button button = _button.GetComponent<Button>();
            button.onClick.AddListener(OnInvite);
        }
        contentPanel = RootControl.Find("Content");
    }

    private void OnInvite()
    {
        formManager.PlaySound("tap");
        // The null check keeps a click with no subscribers from throwing.
        if (onInvite != null)
            onInvite(this, null);
    }

    public void ActivateContent(bool isActive)
    {
        if (contentPanel == null)
            return;

        // Changes the panel only when its own active flag differs from the request.
        if (isActive)
        {
            if (!contentPanel.gameObject.activeSelf)
                contentPanel.gameObject.SetActive(true);
        }
        else if (contentPanel.gameObject.activeSelf)
            contentPanel.gameObject.SetActive(false);
    }
}
