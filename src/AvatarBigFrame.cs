using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The large avatar over an island: it holds an AvatarFrame in its "AvatarHolder" and pops in and
/// out with a scale animation. When an attack or theft hits a shield, the shield's icon pops in
/// over it.
/// </summary>
internal class AvatarBigFrame : GuiFrame
{
    private readonly AvatarFrame avatarFrame;
    private ScaleControlEffect scaleEffect;
    private Image shieldIcon;
    private ScaleControlEffect shieldScaleEffect;

    public AvatarBigFrame(FormManager formManager, LocalizationManager localizationManager, AvatarFrame avatarFrame, AppConfig config) : base(formManager, localizationManager)
    {
        this.avatarFrame = avatarFrame;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "AvatarBigFrame"; }
    }

    /// <summary>
    /// True from a show animation until the hide animation starts.
    /// </summary>
    public bool Showed { get; private set; }

    public AvatarFrameData AvatarData
    {
        get { return avatarFrame.Data; }
    }

    protected override void InitFormControls()
    {
        GuiControl holder = RootControl.Find("AvatarHolder");
        avatarFrame.SetItemFrame((holder != null ? holder : RootControl).transform);
        avatarFrame.Enable();

        scaleEffect = RootControl.GetComponent<ScaleControlEffect>();
        if (scaleEffect == null)
        {
            scaleEffect = RootControl.gameObject.AddComponent<ScaleControlEffect>();
        }

        GuiControl shield = RootControl.Find("ShieldIcon");
        if (shield != null)
        {
            shieldIcon = shield.GetComponent<Image>();
            shieldScaleEffect = shield.GetComponent<ScaleControlEffect>();
            shield.gameObject.SetActive(false);
        }
    }

    public void SetData(AvatarFrameData data)
    {
        avatarFrame.Data = data;
    }

    public void IsCashKing(bool value)
    {
        avatarFrame.IsCashKing = value;
    }

    public void FullMode(bool full)
    {
        avatarFrame.FullMode(full);
    }

    public void PlayScaleAnim()
    {
        Showed = true;
        if (shieldIcon != null)
        {
            shieldIcon.gameObject.SetActive(false);
        }

        if (scaleEffect != null)
        {
            scaleEffect.transform.localScale = Vector3.zero;
            scaleEffect.SimpleShowAnimation();
        }
    }

    public void PlayScaleHideAnim()
    {
        Showed = false;
        if (scaleEffect != null)
        {
            scaleEffect.SimpleHideAnimation();
        }
    }

    /// <summary>
    /// Pops the frame in with the named shield icon (e.g. "shield_icon_attack") over it.
    /// </summary>
    public void PlayShieldEffect(string shieldSprite)
    {
        PlayScaleAnim();
        if (shieldIcon == null)
        {
            return;
        }

        shieldIcon.sprite = formManager.GetItemSprite(shieldSprite);
        shieldIcon.gameObject.SetActive(true);
        if (shieldScaleEffect != null)
        {
            shieldScaleEffect.transform.localScale = Vector3.zero;
            shieldScaleEffect.SimpleShowAnimation();
        }
    }
}
