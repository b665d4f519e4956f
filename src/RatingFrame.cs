/*
 * One row of a leaderboard. Setting RatingInfo fills the name, score and position labels, two
 * achievement coin icons and an avatar, and reactivates the row. The avatar frame is created once
 * in InitFormControls, which must run before RatingInfo or AvatarData is set. MinY and MaxY give
 * the row's vertical extent. ActivateContent toggles the inner content panel without hiding the
 * row itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


class RatingFrame : GuiFrame
{
    TextMeshProUGUI lblName;
    TextMeshProUGUI lblScore;
    TextMeshProUGUI lblPosition;
    GuiControl avatarRoot;

    private RatingInfo ratingInfo;

    Image dragonCoin;
    Image princessCoin;
    GuiControl contentPanel;

    private AvatarFrameData avatarData;
    private AvatarFrame avatarFrame;

    public RatingFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
    {
    }

    public RatingInfo RatingInfo
    {
        get { return ratingInfo; }
        set
        {
            // A null value is ignored, so the previous data and display stay in place.
            if (value == null)
            {
                return;
            }
            ratingInfo = value;
            RenewValues(value);
        }
    }


    public AvatarFrameData AvatarData
    {
        get { return avatarData; }
        set
        {
            avatarData = value;
            // A null value clears the stored data but leaves the avatar frame showing its old
            // content.
            if (avatarData != null)
            {
                avatarFrame.Data = avatarData;
                avatarFrame.Enable();
            }
        }
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "RatingFrame"; }
    }

    public bool Visible
    {
        get { return RootControl.gameObject.activeInHierarchy; }
        set
        {
            // The setter can only hide the row; true is ignored. Rows become visible again when
            // RenewValues runs.
            if (!value)
            {
                RootControl.gameObject.SetActive(value);
            }
        }
    }

    public float MinY
    {
        // Adds the rect's bottom edge, measured from the pivot, to the transform's world y. MaxY
        // does the same with the top edge.
        get { return (RootControl.Transform as RectTransform).rect.min.y + RootControl.Transform.position.y; }
    }

    public float MaxY
    {
        get { return (RootControl.Transform as RectTransform).rect.max.y + RootControl.Transform.position.y; }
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

    protected override void InitFormControls()
    {
        lblName = RootControl.FindComponent<TextMeshProUGUI>("lblName");
        lblScore = RootControl.FindComponent<TextMeshProUGUI>("lblScore");
        lblPosition = RootControl.FindComponent<TextMeshProUGUI>("lblPosition");
        dragonCoin = RootControl.FindComponent<Image>("dragonCoin");
        princessCoin = RootControl.FindComponent<Image>("princessCoin");
        avatarRoot = RootControl.Find("AvatarRoot");

        contentPanel = RootControl.Find("Content");

        // The avatar frame is built only once, even if InitFormControls runs again. It requires an
        // "AvatarRoot" child.
        if (avatarFrame == null)
        {
            avatarFrame = new AvatarFrame(formManager, localizationManager);
            avatarFrame.SetItemFrame(avatarRoot.Transform);
            avatarFrame.ShowNameEnabled = false;
        }
    }

    void RenewValues(RatingInfo data)
    {
        // Reactivated on each update, so a row hidden through Visible reappears when it gets new
        // data.
        RootControl.gameObject.SetActive(true);

        lblName.text = data.PlayerName;
        lblScore.text = data.Score.ToString();
        lblPosition.text = data.Position.ToString();
        AvatarData = new AvatarFrameData(data.AvatarURL, data.ShieldId, data.Score, data.PlayerName, data.LoginName);

        // Each coin icon is shown only when its achievement flag in the data is set.
        dragonCoin.enabled = data.IsGzdDefeated;
        princessCoin.enabled = data.IsPrincessFreed;

    }

    public void ActivateContent(bool isActive)
    {
        if (contentPanel == null)
        {
            return;
        }
        if (isActive)
        {
            // activeSelf is checked so that SetActive is called only when the state actually
            // changes.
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
