/*
 * Drives one slot in a lobby dragon list: the slot can show a dragon, an ability, an empty or
 * locked place, or a plus button. InitFormControls finds every child control once, and each later
 * call works only on those cached references. Assigning Data runs OnDataChanged. That sets the
 * stat texts and colors from the dragon or ability, then applies the icon, frame and visibility
 * states stored in the same data object. Each state setter writes its value back into that data.
 * The remaining methods run scale, fade and move effects for showing, hiding, selecting, upgrading
 * and levelling up. They chain steps by subscribing to the effects' finish events and
 * unsubscribing when each chain ends.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System;


internal class DragonItemFrame : GuiFrameActivated
{
    /// <summary>
    /// Alpha of the whole slot in the semi-transparent state. It is also passed as the second
    /// AlphaShow argument when the level-up text fades out.
    /// </summary>
    public const float SEMITRANSPARENT_ALPHA = 0.3f;

    //Controls
    Image Avatar;
    Image ElementIcon;
    Image FrameOutline;
    Image FrameGlowOutline;
    Image addLockImage;
    Image glowEffectImage;
    Image backgroundWhite;
    Image avatarDefault;
    Image lockImage;

    TextMeshProUGUI LevelText;
    TextMeshProUGUI UnlockLevelText;
    TextMeshProUGUI DefenceText;
    TextMeshProUGUI AttackText;
    TextMeshProUGUI AbilityValuelText;
    TextMeshProUGUI CustomText;
    TextMeshProUGUI LockTimerText;
    TextMeshProUGUI levelUpText;

    GameObject ElementRoot;
    GameObject LevelRoot;
    GameObject UnlockLevelRoot;
    GameObject DefenceRoot;
    GameObject AttackRoot;

    GuiControl addLockDragon;
    GuiControl yellowPlusDragon;
    GuiControl avatarDefaultContent;
    GuiControl availableAbility;
    GuiControl dragonLockPanel;
    GuiControl dragonLockTimerPanel;
    GuiControl lockImageGui;
    FadeSpriteEffect levelUpFadeEffect;
    ScaleControlEffect levelUpScaleEffect;
    MoveControlEffect levelUpMoveEffect;

    FadeSpriteEffect RootFadeEffect;

    public FadeSpriteEffect GlowEffect;
    public ScaleControlEffect ScaleEffect;
    public ScaleControlEffect LevelScaleEffect;
    public ScaleControlEffect AttackScaleEffect;
    public ScaleControlEffect DefenceScaleEffect;
    public MoveControlEffect MoveEffect;

    public TimerController LockTimerControl;

    Color yellowFrameColor = Utils.HexToColor(0xffffb400);
    Color redFrameColor = Utils.HexToColor(0xffff0000);
    Color yellowBackGround = Utils.HexToColor(0xffffba35);
    Color yellowDragonColor = Utils.HexToColor(0xffc08725);
    Color greyDragonColor = Utils.HexToColor(0xffb3b3b3);
    Color maxStatColor = Utils.HexToColor(0xff71faff);


    /// <summary>
    /// Tracks the two glow phases of an upgrade. False means the next glow fade-finish starts the
    /// fade-out; true means the next one ends the animation. StopUpgradeAnimation and Disable clear
    /// it, so the next glow starts from its first phase.
    /// </summary>
    bool isHideReady = false;

    /// <summary>
    /// Raised once per upgrade glow: either when the glow has faded in and back out, or right away
    /// from StopUpgradeAnimation.
    /// </summary>
    public Action OnUpgardeAnimationEnd;

    /// <summary>
    /// Raised with this frame as argument when the ClickHandler button is pressed.
    /// </summary>
    public Action<DragonItemFrame> OnItemClick;

    float cachedFrameAlpha = 1.0f;
    /// <summary>
    /// Backing field for Data. OnDataChanged and every state setter read it and write into it, so
    /// they need it to be non-null.
    /// </summary>
    DragonsFrameItemData data;
    /// <summary>
    /// Guards the breathing loop, so repeated PlayBreatheAnimation calls subscribe the restart
    /// handler only once.
    /// </summary>
    bool isPlayingBreatheAnimation = false;

    /// <summary>
    /// Refilled by each SetParentAlpha call from the children of the object passed in; it holds
    /// nothing between calls that is reused.
    /// </summary>
    Image[] cachedAllImages;
    TextMeshProUGUI[] cachedAllTextMeshes;

    public DragonItemFrame(FormManager formManager, LocalizationManager localizationManager):
        base(formManager, localizationManager)
    {
    }

    /// <summary>
    /// Looks up children by name under RootControl. Lookups used without a null check (Avatar,
    /// FrameOutline, FrameGlowOutline, Element, LevelText, DefenceText, AttackText,
    /// AbilityValuelText, ClickHandler and the plus and lock children) require the prefab to
    /// contain those names. The optional ones leave their fields null when absent.
    /// </summary>
    protected override void InitFormControls()
    {
        GuiControl control = null;
        control = RootControl.Find("Avatar");
        Avatar = control.GetComponent<Image>();

        control = RootControl.Find("FrameOutline");
        FrameOutline = control.GetComponent<Image>();

        control = RootControl.Find("addLockDragonImage");
        addLockImage = control.GetComponent<Image>();

        this.yellowPlusDragon = RootControl.Find("YellowPlusDragon");
        this.availableAbility = RootControl.Find("AvailableAbility");
        this.availableAbility.gameObject.SetActive(false);
        this.avatarDefaultContent = RootControl.Find("AvatarDefaultContent");

        if (avatarDefaultContent != null)
        {
            var backgroundWhiteImage = avatarDefaultContent.Find("backgroundWhite");
            if (backgroundWhiteImage != null)
            {
                this.backgroundWhite = backgroundWhiteImage.GetComponent<Image>();
            }

            var avatarDefaultImage = avatarDefaultContent.Find("AvatarDefault");
            if (avatarDefaultImage != null)
            {
                this.avatarDefault = avatarDefaultImage.GetComponent<Image>();
            }
        }

        this.addLockDragon = RootControl.Find("AddLockDragon");

        control = RootControl.Find("FrameGlowOutline");
        FrameGlowOutline = control.GetComponent<Image>();
        FrameGlowOutline.gameObject.SetActive(false);

        control = RootControl.Find("Element");
        ElementRoot = control.gameObject;
        ElementIcon = control.GetComponent<Image>();


        GuiControl textControl = null;
        textControl = RootControl.Find("LevelText");
        // The level, defence and attack roots are the parents of their text objects, so showing or
        // hiding a root hides the label together with its background.
        LevelRoot = textControl.transform.parent.gameObject;
        LevelText = textControl.GetComponent<TextMeshProUGUI>();

        var scaleControl = RootControl.Find("Level");
        if (scaleControl != null)
        {
            LevelScaleEffect = scaleControl.GetComponent<ScaleControlEffect>();
        }

        scaleControl = RootControl.Find("Defence");
        if (scaleControl != null)
        {
            DefenceScaleEffect = scaleControl.GetComponent<ScaleControlEffect>();
        }

        scaleControl = RootControl.Find("Attack");
        if (scaleControl != null)
        {
            AttackScaleEffect = scaleControl.GetComponent<ScaleControlEffect>();
        }

        textControl = RootControl.Find("GlowEffect");
        if (textControl != null)
        {
            GlowEffect = textControl.GetComponent<FadeSpriteEffect>();
            GlowEffect.gameObject.SetActive(false);
        }

        var textButton = RootControl.Find("CustomText");
        if (textButton != null)
        {
            this.CustomText = textButton.GetComponent<TextMeshProUGUI>();
        }

        textControl = RootControl.Find("UnlockLevelText");
        if(textControl != null)
        {
            this.UnlockLevelRoot = textControl.transform.parent.gameObject;
            this.UnlockLevelText = textControl.GetComponent<TextMeshProUGUI>();
            // The unlock-level badge starts hidden; only the empty-slot branch of OnDataChanged
            // turns it on.
            this.UnlockLevelRoot.SetActive(false);
            
        }

        this.dragonLockPanel = RootControl.Find("DragonLockPanel");
        if (this.dragonLockPanel != null)
        {
            this.lockImageGui = dragonLockPanel.Find("Lock");
            if (this.lockImageGui != null)
            {
                this.lockImage = this.lockImageGui.GetComponent<Image>();
            }

            this.dragonLockTimerPanel = dragonLockPanel.Find("LockTimerPanel");
            if (this.dragonLockTimerPanel != null)
            {
                var timerControl = this.dragonLockTimerPanel.Find("LockTimerText");
                if (timerControl != null)
                {
                    this.LockTimerText = timerControl.GetComponent<TextMeshProUGUI>();
                    this.LockTimerControl = timerControl.GetComponent<TimerController>();
                    // The lock countdown text and its timer live on the same object. They are
                    // found only when the lock panel, timer panel and text all exist, which
                    // RefreshLockState depends on.
                    this.LockTimerControl.DaysToHours = true;
                }
            }

            this.dragonLockPanel.gameObject.SetActive(false);
        }

        textControl = RootControl.Find("DefenceText");
        this.DefenceRoot = textControl.transform.parent.gameObject;
        this.DefenceText = textControl.GetComponent<TextMeshProUGUI>();

        textControl = RootControl.Find("AttackText");
        this.AttackRoot = textControl.transform.parent.gameObject;
        this.AttackText = textControl.GetComponent<TextMeshProUGUI>();

        textControl = RootControl.Find("AbilityValuelText");
        this.AbilityValuelText = textControl.GetComponent<TextMeshProUGUI>();

        textControl = RootControl.Find("ClickHandler");
        Button clickButtonScript = textControl.GetComponent<Button>();
        // The whole slot's click goes through this one button into OnDragonClickEvent and then
        // OnItemClick.
        clickButtonScript.onClick.AddListener(OnDragonClickEvent);


        GuiControl fadeControl = RootControl.Find("Content");
        if (fadeControl != null)
        {
            this.ScaleEffect = fadeControl.GetComponent<ScaleControlEffect>();
        }

        // The root fade effect carries every alpha change of the slot (SetFrameAlpha and the
        // select animation), and the root move effect is exposed as MoveEffect.
        this.RootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        this.MoveEffect = RootControl.GetComponent<MoveControlEffect>();

        fadeControl = RootControl.Find("LevelUpText");
        if(fadeControl != null)
        {
            this.levelUpText = fadeControl.GetComponent<TextMeshProUGUI>();
            this.levelUpFadeEffect = fadeControl.GetComponent<FadeSpriteEffect>();
            this.levelUpScaleEffect = fadeControl.GetComponent<ScaleControlEffect>();
            this.levelUpMoveEffect = fadeControl.GetComponent<MoveControlEffect>();
            // The level-up text is kept at zero scale until PlayLevelUpAnimation pops it. Every
            // SetIconState case zeroes it again, which cancels any visible label.
            this.levelUpScaleEffect.transform.localScale = Vector3.zero;
        }

        ElementRoot.SetActive(false);
        LevelRoot.SetActive(false);
        DefenceRoot.SetActive(false);
        AttackRoot.SetActive(false);
        AbilityValuelText.gameObject.SetActive(false);
        
        // Re-applies whatever is already in the data field now that the controls exist. While the
        // field is still null, the setter returns without refreshing anything.
        Data = data;
    }

    public void ShowAbiityValueText(bool show)
    {
        this.AbilityValuelText.gameObject.SetActive(show);
    }

    public void ShowAbilityLevel(int level)
    {
        LevelRoot.SetActive(true);
        LevelText.text = level.ToString();
    }

    /// <summary>
    /// Reads the lock time from the current dragon, so Data must hold a dragon. When locked, it
    /// shows the lock and timer panels, starts the countdown and dims the slot. When the timer
    /// ends, the handler calls this method again; with a lock time no longer above zero, that call
    /// hides the panels and restores full alpha.
    /// </summary>
    public void RefreshLockState()
    {
        var islocked = this.data.Dragon.LockTime > 0;
        if (islocked)
        {
            this.dragonLockPanel.gameObject.SetActive(true);
            this.dragonLockTimerPanel.gameObject.SetActive(true);

            this.LockTimerControl.StartTimer(this.data.Dragon.LockTime);
            // A new handler is attached on each locked call.
            this.LockTimerControl.OnTimerEnd += () =>
            {
                RefreshLockState();
            };
            SetVisibilityState(DragonItemVisibleState.SemiTransparent);
        }
        else
        {
            this.dragonLockPanel.gameObject.SetActive(false);
            this.dragonLockTimerPanel.gameObject.SetActive(false);
            SetVisibilityState(DragonItemVisibleState.Default);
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
            return "DragonItemFrame";
        }
    }

    public DragonsFrameItemData Data
    {
        get
        {
            return this.data;
        }
        // A null value is stored but triggers no refresh, so the slot keeps showing its previous
        // content.
        set
        {
            this.data = value;
            if (this.data == null)
            {
                return;
            }
            OnDataChanged();
        }
    }

    /// <summary>
    /// Picks one of three layouts. A dragon shows element, level, defence and attack. An ability
    /// shows only its bonus text. Anything else is an empty slot that may show an unlock level. The
    /// stored icon, frame and visibility states are then applied in that order. Visibility comes
    /// last, so its alpha settings land after the icon step has toggled children on and off.
    /// </summary>
    public void OnDataChanged()
    {
        if (data.Dragon != null)
        {
            ElementRoot.SetActive(true);
            LevelRoot.SetActive(true);

            //UnlockLevelText
            if (UnlockLevelRoot != null) UnlockLevelRoot.SetActive(false);
            
            DefenceRoot.SetActive(true);
            AttackRoot.SetActive(true);

            LevelText.text = this.data.Dragon.Level.ToString();
            // A level of exactly 10 uses the max-stat color. Defence and attack below are compared
            // with the dragon's own maxima instead: for example, Defence 40 with MaxDefence 40
            // turns cyan-tinted, while 39 stays white.
            if (this.data.Dragon.Level == 10)
            {
                LevelText.color = this.maxStatColor;
            }
            else
            {
                LevelText.color = Color.white;
            }

            DefenceText.text = this.data.Dragon.Defence.ToString();
            if (this.data.Dragon.Defence == this.data.Dragon.MaxDefence)
            {
                DefenceText.color = this.maxStatColor;
            }
            else
            {
                DefenceText.color = Color.white;
            }

            AttackText.text = this.data.Dragon.Attack.ToString();
            if (this.data.Dragon.Attack == this.data.Dragon.MaxAttack)
            {
                AttackText.color = this.maxStatColor;
            }
            else
            {
                AttackText.color = Color.white;
            }

            if (ElementIcon != null)
            {
                // The element sprite comes from the form manager. The material is cleared so the
                // image renders with the default UI material.
                this.ElementIcon.sprite = formManager.GetElementSprite(this.data.Dragon.Element);
                this.ElementIcon.material = null;
            }
        }
        else if (this.data.Ability != null)
        {
            // A BonusValue of 15 is shown as "+15%". The text object itself is shown or hidden
            // only through ShowAbiityValueText.
            AbilityValuelText.text = ("+" + this.data.Ability.BonusValue.ToString() + "%");
            ElementRoot.SetActive(false);
            LevelRoot.SetActive(false);
            DefenceRoot.SetActive(false);
            AttackRoot.SetActive(false);
            if(UnlockLevelRoot != null)
            {
                UnlockLevelRoot.SetActive(false);
            }
        }
        else
        {
            // The badge appears only for a positive unlock level; zero or negative hides it, as
            // does a missing badge object.
            if(data.AbilityUnlockLevel > 0 && UnlockLevelRoot != null)
            {
                UnlockLevelRoot.SetActive(true);
                UnlockLevelText.text = this.data.AbilityUnlockLevel.ToString();
            }
            else if(UnlockLevelRoot != null)
            {
                UnlockLevelRoot.SetActive(false);
            }
           
            ElementRoot.SetActive(false);
            LevelRoot.SetActive(false);


            DefenceRoot.SetActive(false);
            AttackRoot.SetActive(false);
        }

        SetIconState(this.data.IconState);
        SetFrameState(this.data.FrameState);
        SetVisibilityState(this.data.VisibilityState);
    }


    /// <summary>
    /// Also records the state in data, so data must be non-null even for the Default case.
    /// </summary>
    public void SetVisibilityState(DragonItemVisibleState visibility)
    {
        switch (visibility)
        {
            case DragonItemVisibleState.Default:
                {
                    SetFrameAlpha(1.0f);
                    break;
                }
            // The whole slot is dimmed first, then the unlock-level badge and the lock icon are
            // set back to full alpha. They therefore stay readable over a faded slot. Running
            // these two steps in the other order would leave them dimmed.
            case DragonItemVisibleState.SemiTransparent:
                {
                    SetFrameAlpha(SEMITRANSPARENT_ALPHA);
                    if(this.data.AbilityUnlockLevel > 0 && this.UnlockLevelRoot != null)
                    {
                        SetParentAlpha(1.0f, this.UnlockLevelRoot);
                    }

                    if ( this.data.Dragon != null && this.data.Dragon.LockTime > 0)
                    {
                        // Needs the lock icon to exist whenever a dragon with a positive lock time
                        // is shown semi-transparent.
                        SetParentAlpha(1.0f, this.lockImageGui.gameObject);
                    }
                    break;
                }
            // Besides fading to zero, this disables the frame through the overridden Disable,
            // which also clears the glow phase flag.
            case DragonItemVisibleState.Hidden:
                {
                    SetFrameAlpha(0.0f);
                    this.Disable();
                    break;
                }
        }
        this.data.VisibilityState = visibility;
    }

    /// <summary>
    /// Only the glow outline changes. It is hidden for the default frame and tinted red or yellow
    /// for the two selected frames. The plain FrameOutline is left to SetIconState.
    /// </summary>
    public void SetFrameState(DragonItemFrameState frameState)
    {
        switch (frameState)
        {
            case DragonItemFrameState.DefaultFrame:
                {
                    FrameGlowOutline.gameObject.SetActive(false);
                    break;
                }
            case DragonItemFrameState.SelectedRedFrame:
                {
                    FrameGlowOutline.gameObject.SetActive(true);
                    FrameGlowOutline.color = redFrameColor;
                    break;
                }
            case DragonItemFrameState.SelectedYellowFrame:
                {
                    FrameGlowOutline.gameObject.SetActive(true);

                    FrameGlowOutline.color = yellowFrameColor;
                    break;
                }
        }

        this.data.FrameState = frameState;
    }


    /// <summary>
    /// Each case turns on one content group (yellow plus, plus or lock symbol, grey or yellow
    /// placeholder, dragon, evil dragon or ability avatar) and turns the others off. The state is
    /// stored in data at the end. The dragon, evil-dragon and ability cases read data.Dragon or
    /// data.Ability, so the matching object must be set. The two placeholder cases need the
    /// backgroundWhite and AvatarDefault children.
    /// </summary>
    public void SetIconState(DragonItemIconState iconState)
    {
        switch (iconState)
        {
            case DragonItemIconState.YellowPlusIcon:
                {
                    yellowPlusDragon.gameObject.SetActive(true);
                    addLockDragon.gameObject.SetActive(false);
                    FrameOutline.gameObject.SetActive(false);
                    avatarDefaultContent.gameObject.SetActive(false);
                    Avatar.gameObject.SetActive(false);
                    availableAbility.gameObject.SetActive(false);
                    this.levelUpScaleEffect.transform.localScale = Vector3.zero;
                    break;
                }
            case DragonItemIconState.PlusIcon:
                {
                    // The plus and lock cases share one image and differ only in the sprite name
                    // loaded. CorrectAlphaMaterial is applied again after each sprite swap.
                    addLockImage.sprite = formManager.GetItemSprite("plus_symbol");
                    formManager.CorrectAlphaMaterial(addLockImage);
                    yellowPlusDragon.gameObject.SetActive(false);
                    addLockDragon.gameObject.SetActive(true);
                    FrameOutline.gameObject.SetActive(false);
                    avatarDefaultContent.gameObject.SetActive(false);
                    Avatar.gameObject.SetActive(false);
                    availableAbility.gameObject.SetActive(false);
                    this.levelUpScaleEffect.transform.localScale = Vector3.zero;
                    break;
                }
            case DragonItemIconState.LockIcon:
                {
                    addLockImage.sprite = formManager.GetItemSprite("lock_symbol");
                    formManager.CorrectAlphaMaterial(addLockImage);
                    yellowPlusDragon.gameObject.SetActive(false);
                    addLockDragon.gameObject.SetActive(true);
                    FrameOutline.gameObject.SetActive(false);
                    avatarDefaultContent.gameObject.SetActive(false);
                    availableAbility.gameObject.SetActive(false);
                    Avatar.gameObject.SetActive(false);
                    this.levelUpScaleEffect.transform.localScale = Vector3.zero;
                    break;
                }
            case DragonItemIconState.EmptyIcon:
                {
                    this.backgroundWhite.color = Color.white;
                    this.avatarDefault.color = this.greyDragonColor;
                    avatarDefaultContent.gameObject.SetActive(true);
                    FrameOutline.gameObject.SetActive(true);
                    Avatar.gameObject.SetActive(false);
                    addLockDragon.gameObject.SetActive(false);
                    yellowPlusDragon.gameObject.SetActive(false);
                    availableAbility.gameObject.SetActive(false);
                    this.levelUpScaleEffect.transform.localScale = Vector3.zero;
                    break;
                }
            case DragonItemIconState.YellowEmptyIcon:
                {
                    this.backgroundWhite.color = this.yellowBackGround;
                    this.avatarDefault.color = Color.white;
                    avatarDefaultContent.gameObject.SetActive(true);
                    FrameOutline.gameObject.SetActive(true);
                    Avatar.gameObject.SetActive(false);
                    addLockDragon.gameObject.SetActive(false);
                    yellowPlusDragon.gameObject.SetActive(false);
                    availableAbility.gameObject.SetActive(false);
                    this.levelUpScaleEffect.transform.localScale = Vector3.zero;

                    break;
                }
            case DragonItemIconState.DragonIcon:
                {
                    // The dragon avatar sprite depends on element and level. This case leaves
                    // availableAbility untouched, so a badge set by AbilityAvailable survives a
                    // refresh.
                    Avatar.sprite = formManager.GetDragonSprite(data.Dragon.Element, data.Dragon.Level, false);
                    Avatar.material = null;
                    Avatar.gameObject.SetActive (true);
                    FrameOutline.gameObject.SetActive(true);
                    addLockDragon.gameObject.SetActive(false);
                    yellowPlusDragon.gameObject.SetActive(false);
                    avatarDefaultContent.gameObject.SetActive(false);
                    this.levelUpScaleEffect.transform.localScale = Vector3.zero;
                    break;

                }
            case DragonItemIconState.EvilDragon:
                {
                    Avatar.sprite = formManager.GetEvilDragonSprite(data.Dragon.Element, data.Dragon.ViewId);
                    Avatar.material = null;
                    Avatar.gameObject.SetActive(true);
                    FrameOutline.gameObject.SetActive(false);
                    addLockDragon.gameObject.SetActive(false);
                    yellowPlusDragon.gameObject.SetActive(false);
                    avatarDefaultContent.gameObject.SetActive(false);
                    availableAbility.gameObject.SetActive(false);

                    // Overrides the stat roots that OnDataChanged turned on. Element is always
                    // hidden, and level, defence and attack show only when above zero. For
                    // example, Level 5, Defence 0 and Attack 12 show level and attack but not
                    // defence.
                    this.ElementRoot.SetActive(false);
                    this.LevelRoot.SetActive(data.Dragon.Level > 0);
                    DefenceRoot.SetActive(data.Dragon.Defence > 0);
                    AttackRoot.SetActive(data.Dragon.Attack > 0);

                    this.levelUpScaleEffect.transform.localScale = Vector3.zero;
                    break;

                }
            case DragonItemIconState.AbilityIcon:
                {
                    // The ability sprite is chosen by ability type alone. Any dragon in data is
                    // ignored here.
                    Avatar.sprite = formManager.GetAbilitySprite(data.Ability.AbilityType);
                    addLockDragon.gameObject.SetActive(false);
                    avatarDefaultContent.gameObject.SetActive(false);
                    yellowPlusDragon.gameObject.SetActive(false);
                    FrameOutline.gameObject.SetActive(false);
                    Avatar.gameObject.SetActive(true);
                    availableAbility.gameObject.SetActive(false);
                    Avatar.material = null;
                    this.levelUpScaleEffect.transform.localScale = Vector3.zero;
                    break;
                }
        }

        this.data.IconState = iconState;
    }

    /// <summary>
    /// Starts from zero scale. The first step targets the scale the content already has, so offset
    /// acts as a delay. The steps then overshoot to 1.2, settle at 1, bounce to 1.1 and end at 1.
    /// Targets and durations must have the same count; with offset 0.1 the steps add up to 0.1 +
    /// 0.65 = 0.75 s.
    /// </summary>
    public void PlayButtonShowAnim(float offset)
    {
        ScaleEffect.transform.localScale = Vector3.zero;

        List<Vector3> targetScales = new List<Vector3>() { Vector3.zero, new Vector3(1.2f, 1.2f, 1), Vector3.one, new Vector3(1.1f, 1.1f, 1), Vector3.one };
        List<float> durations = new List<float>() { offset, 0.2f, 0.15f, 0.15f, 0.15f };
        ScaleEffect.Scale(targetScales, durations);
    }

    /// <summary>
    /// Mirrors the show animation: it holds full size for offset, bounces to 1.2, 1 and 1.1, then
    /// shrinks to zero. It resets the effect first so a running scale sequence does not carry over.
    /// </summary>
    public void PlayHideAnim(float offset)
    {
        ScaleEffect.Reset();

        List<Vector3> targetScales = new List<Vector3>() { Vector3.one, new Vector3(1.2f, 1.2f, 1), Vector3.one, new Vector3(1.1f, 1.1f, 1), Vector3.zero };
        List<float> durations = new List<float>() { offset, 0.2f, 0.15f, 0.15f, 0.15f };
        ScaleEffect.Scale(targetScales, durations);
    }

    /// <summary>
    /// A short version of the hide: after offset it rises to 1.1 and drops to zero, taking offset +
    /// 0.08 s.
    /// </summary>
    public void PlayHideFastAnim(float offset)
    {
        ScaleEffect.Reset();

        List<Vector3> targetScales = new List<Vector3>() { Vector3.one,  new Vector3(1.1f, 1.1f, 1), Vector3.zero };
        List<float> durations = new List<float>() { offset, 0.03f, 0.05f };
        ScaleEffect.Scale(targetScales, durations);
    }

    /// <summary>
    /// Runs the root fade-out and the gem scale animation together. When the scale finishes,
    /// OnSelectAnimFinish forces alpha 0 and starts the hide animation.
    /// </summary>
    public void PlaySelectAndHideAnim(float offset = 0)
    {
        ScaleEffect.Reset();
        RootFadeEffect.Reset();

        RootFadeEffect.AlphaShow(false, 1.2f, 1 );
        ScaleEffect.PlayGemAnimation(offset, 0.6f);
        ScaleEffect.OnScaleFinish += OnSelectAnimFinish;
    }

    void OnSelectAnimFinish(object sender, EventArgs e)
    {
        RootFadeEffect.Reset();
        RootFadeEffect.SetAlpha(0);
        // The handler is removed before PlayHideAnim starts, so the hide animation's own finish
        // event does not run this method again.
        ScaleEffect.OnScaleFinish -= OnSelectAnimFinish;
        PlayHideAnim(0f);
    }

    /// <summary>
    /// Pops the stat named by result (attack, defence or level) and glows the slot. For
    /// EatResult.None no stat is touched, but the glow still runs.
    /// </summary>
    public void PlayUpgradeAnimation(EatResult result)
    {
        List<Vector3> targetScales = new List<Vector3>() { Vector3.one, new Vector3(1.5f, 1.5f, 1), Vector3.one};
        List<float> durations = new List<float>() { 0.5f, 0.5f, 0.5f};

        ScaleControlEffect scale = null;
        TextMeshProUGUI text = null;

        switch (result)
        {
            case EatResult.Attack:
                {
                    scale = AttackScaleEffect;
                    text = AttackText;
                    break;
                }
            case EatResult.Defence:
                {
                    scale = DefenceScaleEffect;
                    text = DefenceText;
                    break;
                }
            case EatResult.Level:
                {
                    scale = LevelScaleEffect;
                    text = LevelText;
                    break;
                }
            case EatResult.None:
            default:
                {
                    scale = null;
                    break;
                }
        }

        if(text != null)
        {
            // The shown value is lowered by one, presumably because Data already holds the
            // upgraded stat: a text of "8" becomes "7". The text must hold a plain integer for
            // int.Parse to succeed.
            text.text = (int.Parse(text.text) - 1).ToString();
        }

        if (scale != null)
        {
            scale.Scale(targetScales, durations);
        }

        this.GlowEffect.gameObject.SetActive(true);
        this.GlowEffect.AlphaShow(true, 0.5f);
        // The glow runs in two passes through GlovEffectFinish: the first fade-finish starts a
        // fade-out, and the second ends the animation and raises OnUpgardeAnimationEnd.
        this.GlowEffect.OnFadeFinish += GlovEffectFinish;
    }

    /// <summary>
    /// Cuts the upgrade animation short. It detaches the glow handler first, so the reset below
    /// cannot raise GlovEffectFinish. It then resets all three stat scale effects and the glow.
    /// OnUpgardeAnimationEnd is still raised, so listeners see an end whether the animation
    /// finished or was stopped.
    /// </summary>
    public void StopUpgradeAnimation()
    {
        this.GlowEffect.OnFadeFinish -= GlovEffectFinish;
        this.LevelScaleEffect.Reset();
        this.AttackScaleEffect.Reset();
        this.DefenceScaleEffect.Reset();
        this.GlowEffect.Reset();
        this.GlowEffect.gameObject.SetActive(false);
        this.isHideReady = false;

        if(OnUpgardeAnimationEnd != null)
        {
            OnUpgardeAnimationEnd();
        }
    }

    /// <summary>
    /// Sets the label to a translated max-level or level-up text, then restarts three effects from
    /// a known state: scale at zero, position at the origin, and alpha 0 fading in. Handlers are
    /// removed before being added, so repeated calls never attach OnLevelUpScaleFinish twice.
    /// </summary>
    public void PlayLevelUpAnimation(float offset, bool isMaxLevel)
    {
        // The first step targets full size with offset as its duration, followed by a 1.1 bounce
        // and a return to 1.
        List<Vector3> targetScales = new List<Vector3>() { Vector3.one, new Vector3(1.1f, 1.1f, 1), Vector3.one };
        List<float> durations = new List<float>() { offset, 0.2f, 0.2f };
        

        if(isMaxLevel)
        {
            this.levelUpText.text = this.localizationManager.Translate("max_level");
            this.levelUpText.color = Color.green;
        }
        else
        {
            this.levelUpText.text = this.localizationManager.Translate("level_up");
            this.levelUpText.color = Color.yellow;
        }

        this.levelUpScaleEffect.OnScaleFinish -= OnLevelUpScaleFinish;
        this.levelUpScaleEffect.Reset();
        this.levelUpScaleEffect.transform.localScale = Vector3.zero;
        this.levelUpScaleEffect.OnScaleFinish += OnLevelUpScaleFinish;
        this.levelUpScaleEffect.Scale(targetScales, durations);

        this.levelUpMoveEffect.Reset();
        this.levelUpMoveEffect.transform.localPosition = Vector3.zero;

        this.levelUpFadeEffect.OnFadeFinish -= OnLevelUpFadeFinish;

        this.levelUpFadeEffect.Reset();
        this.levelUpFadeEffect.SetAlpha(0);
        this.levelUpFadeEffect.AlphaShow(true, 0.1f);
    }

    /// <summary>
    /// Second stage of the level-up: it settles the scale at 1 in 0.05 s, moves the label 200 units
    /// up over 0.5 s and fades it out. The text is cleared once that fade finishes.
    /// </summary>
    void OnLevelUpScaleFinish(object sender, EventArgs e)
    {
        List<Vector3> targetScales = new List<Vector3>() { Vector3.one };
        List<float> durations = new List<float>() { 0.05f};

        this.levelUpScaleEffect.OnScaleFinish -= OnLevelUpScaleFinish;
        this.levelUpScaleEffect.Scale(targetScales, durations);

        this.levelUpMoveEffect.Move(new Vector3(0, 200, 0), 0.5f);

        this.levelUpFadeEffect.AlphaShow(false, SEMITRANSPARENT_ALPHA);
        this.levelUpFadeEffect.OnFadeFinish += OnLevelUpFadeFinish;
    }

    void OnLevelUpFadeFinish(object sender, EventArgs e)
    {
        this.levelUpText.text = string.Empty;
    }

    /// <summary>
    /// Clears the label and detaches both level-up handlers before resetting, so a reset cannot
    /// trigger the next stage.
    /// </summary>
    public void StopLevelUpAnimation()
    {

        this.levelUpText.text = string.Empty;
        this.levelUpFadeEffect.OnFadeFinish -= OnLevelUpFadeFinish;
        this.levelUpScaleEffect.OnScaleFinish -= OnLevelUpScaleFinish;

        this.levelUpScaleEffect.Reset();
        this.levelUpMoveEffect.Reset();
        this.levelUpFadeEffect.Reset();
    }

    /// <summary>
    /// First call, the glow has faded in: start the fade-out and arm the flag. Second call, the
    /// fade-out is done: detach, hide the glow, clear the flag and raise OnUpgardeAnimationEnd.
    /// </summary>
    void GlovEffectFinish(object sender, EventArgs e)
    {
        if (isHideReady == true)
        {
            this.GlowEffect.OnFadeFinish -= GlovEffectFinish;
            this.isHideReady = false;
            this.GlowEffect.gameObject.SetActive(false);

            if(OnUpgardeAnimationEnd != null)
            {
                OnUpgardeAnimationEnd();
            }

        }
        else
        {
            this.GlowEffect.AlphaShow(false, 0.5f);
            this.isHideReady = true;
        }
    }

    public void SetZeroScale()
    {
        ScaleEffect.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Each time the breathing scale sequence finishes, OnPlayBreatheAnimationFinish restarts it,
    /// so it loops until StopBreatheAnimation removes that handler.
    /// </summary>
    public void PlayBreatheAnimation()
    {
        if(!this.isPlayingBreatheAnimation)
        {
            this.isPlayingBreatheAnimation = true;
            ScaleEffect.OnScaleFinish += OnPlayBreatheAnimationFinish;
            ScaleEffect.PlayBreathingAnimation();
        }
    }

    void OnPlayBreatheAnimationFinish(object sender, EventArgs eventArgs)
    {
        ScaleEffect.PlayBreathingAnimation();
    }

    public void StopBreatheAnimation()
    {
        if(this.isPlayingBreatheAnimation)
        {
            ScaleEffect.Reset();
            ScaleEffect.OnScaleFinish -= OnPlayBreatheAnimationFinish;
            this.isPlayingBreatheAnimation = false;
        }
    }

    void SetFrameAlpha(float alpha)
    {
        this.RootFadeEffect.SetAlpha(alpha);
    }

    /// <summary>
    /// Sets only the alpha channel on every Image and TextMeshProUGUI under parent, including
    /// parent itself, and keeps the RGB as it is. For example, a yellow text at alpha 0.3 becomes
    /// the same yellow at alpha 1.
    /// </summary>
    void SetParentAlpha(float alpha, GameObject parent)
    {
        this.cachedAllTextMeshes = parent.GetComponentsInChildren<TextMeshProUGUI>();
        this.cachedAllImages = parent.GetComponentsInChildren<Image>();

        Color imageColor;
        foreach(var image in this.cachedAllImages)
        {
            imageColor = image.color;
            imageColor.a = alpha;
            image.color = imageColor;
        }

        foreach(var text in this.cachedAllTextMeshes)
        {
            imageColor = text.color;
            imageColor.a = alpha;
            text.color = imageColor;
        }
    }

    /// <summary>
    /// Shows the badge while the dragon has free ability slots: MaxAbilitiesCount 3 with 2
    /// abilities shows it, and with 3 it hides it. With no dragon, or a maximum of zero, the badge
    /// is left as it was.
    /// </summary>
    public void AbilityAvailable()
    {
        if(this.data.Dragon != null)
        {
            if(this.data.Dragon.MaxAbilitiesCount > 0)
            {
                bool available = this.data.Dragon.MaxAbilitiesCount > this.data.Dragon.Abilities.Count;
                this.availableAbility.gameObject.SetActive(available);
            }
        }
    }

    /// <summary>
    /// Uses the UI camera found at call time to turn the root transform into a screen position.
    /// </summary>
    public Vector3 GetScreenPosition()
    {
        return Utils.GetScreenPosition(this.RootControl.Transform, Utils3D.FindUiCamera().transform);
    }

    /// <summary>
    /// Writes localPosition, so pos is taken relative to the root's parent rather than in screen
    /// space.
    /// </summary>
    public void SetScreenPosition(Vector3 pos)
    {
        this.RootControl.transform.localPosition = pos;
    }

    public Transform GetRootTransform()
    {
        return this.RootControl.transform;
    }

    void OnDragonClickEvent()
    {
        if(OnItemClick != null)
        {
            this.OnItemClick(this);
        }
        
    }

    public void SetCustomText(string text)
    {
        if(this.CustomText != null)
        {
            this.CustomText.text = text;
        }
    }
    /// <summary>
    /// Clearing isHideReady makes a glow started after re-enabling begin with its fade-out step
    /// instead of ending at once.
    /// </summary>
    public override void Disable()
    {
        base.Disable();
        this.isHideReady = false;
    }
}
