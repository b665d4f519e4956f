/*
 * Shows one row of the tournament rating in the lobby: player name, position, avatar, coin badges,
 * and either the current tournament score or medal counts across tournaments. Assigning RatingInfo
 * stores the data and calls RenewValues. RenewValues picks the Total or Now panel from the data's
 * rating type and fills the labels. It chooses the score format and medal icon from this frame's
 * own TournamentsType field, and pushes a fresh AvatarFrameData into the nested AvatarFrame.
 * TournamentsType therefore has to be set before RatingInfo, and InitFormControls must have run so
 * the labels and the AvatarFrame exist.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class TournamentsFrame : GuiFrame
{
    private TextMeshProUGUI lblName;
    private TextMeshProUGUI lblScore;
    private TextMeshProUGUI lblPosition;

    private TextMeshProUGUI goldScore;
    private TextMeshProUGUI silverScore;
    private TextMeshProUGUI bronzeScore;

    private Image imgMedal;
    private Image imgCup;

    private GuiControl avatarRoot;
    private GuiControl NowPanel;
    private GuiControl TotalPanel;

    private TournamentsInfo ratingInfo;

    private Image dragonCoin;
    private Image princessCoin;

    private GuiControl contentPanel;
    private AvatarFrameData avatarData;
    private AvatarFrame avatarFrame;

    /// <summary>
    /// Selects the medal sprite and score format in the Now panel. It is separate from the data's
    /// own TournamentsType, which only chooses between the Total and Now panels.
    /// </summary>
    public TournamentsType TournamentsType;

    public TournamentsFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager, localizationManager)
    {

    }

    public TournamentsInfo RatingInfo
    {
        get
        {
            return ratingInfo;
        }
        set
        {
            // A null assignment is ignored, and the previous data and display stay as they were.
            if (value == null)
                return;

            ratingInfo = value;

            RenewValues(value);
        }
    }

    public AvatarFrameData AvatarData
    {
        get
        {
            return avatarData;
        }
        set
        {
            // A null value is stored, but the avatar frame keeps showing whatever it had. Only a
            // non-null value is pushed and enabled.
            avatarData = value;

            if (avatarData != null)
            {
                avatarFrame.Data = avatarData;
                avatarFrame.Enable();
            }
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
            return "TournamentsFrame";
        }
    }

    protected override void InitFormControls()
    {
        lblName = RootControl.FindComponent<TextMeshProUGUI>("lblName");
        lblScore = RootControl.FindComponent<TextMeshProUGUI>("lblScore");
        lblPosition = RootControl.FindComponent<TextMeshProUGUI>("lblPosition");

        goldScore = RootControl.FindComponent<TextMeshProUGUI>("goldScore");
        silverScore = RootControl.FindComponent<TextMeshProUGUI>("silverScore");
        bronzeScore = RootControl.FindComponent<TextMeshProUGUI>("bronzeScore");

        imgMedal = RootControl.FindComponent<Image>("imgMedal");
        imgCup = RootControl.FindComponent<Image>("imgCup");

        dragonCoin = RootControl.FindComponent<Image>("dragonCoin");
        princessCoin = RootControl.FindComponent<Image>("princessCoin");

        avatarRoot = RootControl.Find("AvatarRoot");

        NowPanel = RootControl.Find("NowPanel");
        TotalPanel = RootControl.Find("TotalPanel");

        contentPanel = RootControl.Find("Content");

        // The avatar frame is built once and reused on any later initialization. Building it
        // requires the "AvatarRoot" lookup to have succeeded.
        if (avatarFrame == null)
        {
            avatarFrame = new AvatarFrame(formManager, localizationManager); ;
            avatarFrame.SetItemFrame(avatarRoot.Transform);
            avatarFrame.ShowNameEnabled = false;
        }
    }

    private void RenewValues(TournamentsInfo data)
    {
        // The root is reactivated on every refresh, so assigning data also makes a hidden row
        // visible.
        RootControl.gameObject.SetActive(true);
        lblName.text = data.PlayerName;
        // If the rating type is neither Total nor Now, the panels and scores are left untouched,
        // but the name, position, avatar and coins still update.
        if (data.TournamentsType == TournamentsManager.TournamentsRatingType.Total)
        {
            if (TotalPanel != null)
            {
                TotalPanel.gameObject.SetActive(true);
            }
            if (NowPanel != null)
            {
                NowPanel.gameObject.SetActive(false);
            }

            this.goldScore.text = data.Gold.ToString();
            this.silverScore.text = data.Silver.ToString();
            this.bronzeScore.text = data.Bronze.ToString();
        }
        else if (data.TournamentsType == TournamentsManager.TournamentsRatingType.Now)
        {
            if (TotalPanel != null)
            {
                TotalPanel.gameObject.SetActive(false);
            }
            if (NowPanel != null)
            {
                NowPanel.gameObject.SetActive(true);
            }

            // Gold-theft points go through Utils.GetFormattedPrice, while every other type shows
            // the raw integer.
            if (TournamentsType == TournamentsType.BestThiefOfGold)
            {
                lblScore.text = Utils.GetFormattedPrice(data.TournamentPoints);
            }
            else
            {
                lblScore.text = data.TournamentPoints.ToString();
            }

            // A tournament type not listed here keeps the previous sprite, or none if none was
            // set.
            switch (TournamentsType)
            {
                case global::TournamentsType.BestThiefOfGold:
                    imgMedal.sprite = formManager.GetItemSprite("roulette_gold_steal");
                    break;
                case global::TournamentsType.BestThiefOfSpins:
                    imgMedal.sprite = formManager.GetItemSprite("roulette_spin_steal");
                    break;
                case global::TournamentsType.BestIslandsDefender:
                    imgMedal.sprite = formManager.GetItemSprite("shield_icon_attack");
                    break;
                case global::TournamentsType.BestInArena:
                    imgMedal.sprite = formManager.GetItemSprite("roulette_versus");
                    break;
                case global::TournamentsType.BestAgainstInvasion:
                    imgMedal.sprite = formManager.GetItemSprite("icon_dragon");
                    break;
            }

            formManager.CorrectAlphaMaterial(imgMedal);
            // The medal image is hidden whenever no sprite was found.
            imgMedal.enabled = imgMedal.sprite != null;
        }

        // A position of -1 leaves the label blank instead of printing "-1".
        lblPosition.text = (data.Position != -1) ? data.Position.ToString() : string.Empty;

        // A new AvatarFrameData is created on every refresh, so the AvatarData setter always takes
        // its push-and-enable path here.
        AvatarData = new AvatarFrameData(data.AvatarURL, data.ShieldId, data.Score, data.PlayerName, data.LoginName);

        dragonCoin.enabled = data.IsGzdDefeated;
        princessCoin.enabled = data.IsPrincessFreed;
    }

    /// <summary>
    /// Toggles the Content child. The activeSelf checks skip SetActive calls that would not change
    /// anything, and a missing panel is ignored.
    /// </summary>
    public void ActivateContent(bool isActive)
    {
        if (contentPanel == null) return;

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

    public void SetCup(int cup)
    {
        switch (cup)
        {
            case 0:
                imgCup.sprite = formManager.GetItemSprite("gold_cup");
                break;
            case 1:
                imgCup.sprite = formManager.GetItemSprite("silver_cup");
                break;
            case 2:
                imgCup.sprite = formManager.GetItemSprite("bronze_cup");
                break;
            default:
                imgCup.sprite = null;
                break;
        }

        formManager.CorrectAlphaMaterial(imgCup);
        imgCup.enabled = imgCup.sprite != null;
    }
}
