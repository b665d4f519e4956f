using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's avatar with the emblem (shield), name and medal count. Data may be set before
/// SetItemFrame; the controls show it once they exist. With AvaType set, the picture is a dragon
/// colour or an emblem chosen by id instead of a player's avatar.
/// </summary>
internal class AvatarFrame : GuiFrame
{
    private Image avatar;
    private UrlImageLoader avatarLoader;
    private Image shield;
    private TextMeshProUGUI nameText;
    private TextMeshProUGUI bottomNameText;
    private TextMeshProUGUI medalText;
    private GuiControl cashKing;
    private ScaleControlEffect scaleEffect;

    private AvatarFrameData data;
    private bool showName = true;
    private bool bottomName;
    private bool medalRemoved;
    private bool cashKingShown;
    private bool full = true;
    private AvatarType? avaType;

    public AvatarFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "AvatarFrame"; }
    }

    /// <summary>
    /// Null for a player's avatar.
    /// </summary>
    public AvatarType? AvaType
    {
        get { return avaType; }
        set
        {
            avaType = value;
            Refresh();
        }
    }

    public AvatarFrameData Data
    {
        get { return data; }
        set
        {
            data = value;
            Refresh();
        }
    }

    public bool ShowNameEnabled
    {
        get { return showName; }
        set
        {
            showName = value;
            Refresh();
        }
    }

    /// <summary>
    /// Writes the name under the picture instead of over it.
    /// </summary>
    public bool IsBottomNameText
    {
        get { return bottomName; }
        set
        {
            bottomName = value;
            Refresh();
        }
    }

    /// <summary>
    /// Shows the crown of the richest player.
    /// </summary>
    public bool IsCashKing
    {
        get { return cashKingShown; }
        set
        {
            cashKingShown = value;
            Refresh();
        }
    }

    protected override void InitFormControls()
    {
        GuiControl child = RootControl.Find("Avatar");
        if (child != null)
        {
            avatar = child.GetComponent<Image>();
            avatarLoader = child.GetComponent<UrlImageLoader>();
            if (avatarLoader == null)
            {
                avatarLoader = child.gameObject.AddComponent<UrlImageLoader>();
            }
        }

        shield = RootControl.FindComponent<Image>("Shield");
        nameText = RootControl.FindComponent<TextMeshProUGUI>("Name");
        bottomNameText = RootControl.FindComponent<TextMeshProUGUI>("BottomName");
        medalText = RootControl.FindComponent<TextMeshProUGUI>("MedalCount");
        cashKing = RootControl.Find("CashKing");

        scaleEffect = RootControl.GetComponent<ScaleControlEffect>();
        if (scaleEffect == null)
        {
            scaleEffect = RootControl.gameObject.AddComponent<ScaleControlEffect>();
        }

        Refresh();
    }

    /// <summary>
    /// Without full mode only the picture shows: no emblem, name or medals.
    /// </summary>
    public void FullMode(bool fullMode)
    {
        full = fullMode;
        Refresh();
    }

    /// <summary>
    /// Hides the medal count, e.g. for the evil dragon, which has none.
    /// </summary>
    public void RemoveMedalCount()
    {
        medalRemoved = true;
        Refresh();
    }

    public void ScaleZeroSet()
    {
        if (scaleEffect != null)
        {
            scaleEffect.transform.localScale = Vector3.zero;
        }
    }

    public void ScalePlay()
    {
        if (scaleEffect != null)
        {
            scaleEffect.SimpleShowAnimation();
        }
    }

    public void ScaleOutToZero()
    {
        if (scaleEffect != null)
        {
            scaleEffect.SimpleHideAnimation();
        }
    }

    private void Refresh()
    {
        if (RootControl == null || data == null)
        {
            return;
        }

        SetPicture();

        if (shield != null)
        {
            shield.sprite = formManager.GetShieldSprite(data.Shield);
            shield.material = formManager.GetShieldMaterial();
            shield.enabled = full && data.Shield >= 0 && shield.sprite != null;
        }

        if (nameText != null)
        {
            nameText.text = data.Name;
            nameText.enabled = full && showName && !bottomName;
        }

        if (bottomNameText != null)
        {
            bottomNameText.text = data.Name;
            bottomNameText.enabled = full && showName && bottomName;
        }

        if (medalText != null)
        {
            medalText.text = data.Level.ToString();
            medalText.enabled = full && !medalRemoved && data.Level >= 0;
        }

        if (cashKing != null)
        {
            cashKing.gameObject.SetActive(cashKingShown);
        }
    }

    /// <summary>
    /// A number names a sprite of the atlas; anything else is the URL of a picture to load.
    /// </summary>
    private void SetPicture()
    {
        if (avatar == null)
        {
            return;
        }

        avatar.color = Color.white;
        int id;
        if (!int.TryParse(data.AvatarUrl, out id))
        {
            avatar.sprite = formManager.GetDefaultAvatar();
            if (!string.IsNullOrEmpty(data.AvatarUrl))
            {
                avatarLoader.Url = data.AvatarUrl;
            }

            return;
        }

        if (AvaType == AvatarType.Dragon)
        {
            avatar.sprite = formManager.GetDragonColorSprite();
            DragonColorDescription color = formManager.GetDragonColorByType((DragonColorType)id);
            if (color != null)
            {
                avatar.color = color.BaseColor;
            }
        }
        else if (AvaType == AvatarType.Emblem)
        {
            avatar.sprite = formManager.GetShieldSprite(id);
        }
        else
        {
            avatar.sprite = formManager.GetAvatarSprite(id);
        }

        avatar.enabled = avatar.sprite != null;
    }
}
