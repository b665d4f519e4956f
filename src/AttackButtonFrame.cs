/*
 * Drives a lobby button over an island building that either attacks or repairs it, as chosen by
 * the AttackButtonType passed to SetData. SetData also picks the icon and decides whether the
 * button is shown. The visuals are chained through handlers on ScaleControlEffect.OnScaleFinish.
 * The show animation hands over to a looping idle pulse, the hide animation disables the frame
 * when it ends, and a click swaps in a handler that raises OnClickReady and then disables the
 * frame. ResetSubscribers detaches the show, idle and hide handlers so that chains do not stack
 * when a new one starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class AttackButtonFrame : GuiFrameActivated
{
    public BuildingType BuildingType = BuildingType.None;

    /// <summary>
    /// Attack clicks are accepted only while true; the first attack click clears it and SetData
    /// sets it again.
    /// </summary>
    public bool CanClick = true;

    private int islandId;

    protected bool isEnabled;

    protected AttackButtonType attackButtonType;

    public bool IsActive;

    private bool playSound;

    /// <summary>
    /// Time at which the per-frame update plays the appear sound, which is offset seconds after the
    /// show animation starts.
    /// </summary>
    private float playShowSoundTime;

    /// <summary>
    /// True while the hide animation runs, so the idle loop stops instead of queuing another cycle.
    /// </summary>
    private bool startHideButton;

    protected Button attackButton;

    protected Image iconRoot;

    private IslandBuildingManager islandBuildingManager;

    protected FadeSpriteEffect fadeEffect;

    protected ScaleControlEffect scaleEffect;

    /// <summary>
    /// Raised when the click animation ends, later than OnButtonClick, which fires on the click
    /// itself.
    /// </summary>
    public event EventHandler OnClickReady;

    public event EventHandler OnButtonClick;

    /// <summary>
    /// Starts true and is set true again by Disable; PlayScaleAnim runs only while it is true.
    /// </summary>
    public bool IsHided { get; private set; }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "AttackButtonFrame"; }
    }

    public AttackButtonFrame(FormManager formManager, IslandBuildingManager islandBuildingManager)
        : base(formManager, null)
    {
        this.islandBuildingManager = islandBuildingManager;
        IsHided = true;
    }

    protected override void InitFormControls()
    {
        GuiControl ctrl = RootControl.Find("AttackButton");
        if (ctrl != null)
        {
            attackButton = ctrl.GetComponent<Button>();
            attackButton.onClick.AddListener(OnAttackButtonClick);
        }

        GuiControl ctrlGlow = RootControl.Find("Glow");
        if (ctrlGlow != null)
        {
            fadeEffect = ctrlGlow.GetComponent<FadeSpriteEffect>();
            fadeEffect.SetAlpha(0f);
        }

        GuiControl ctrlIcon = RootControl.Find("iconRoot");
        if (ctrlIcon != null)
        {
            iconRoot = ctrlIcon.GetComponent<Image>();
        }

        scaleEffect = RootControl.GetComponent<ScaleControlEffect>();
    }

    private void OnUpdate(object sender, EventArgs e)
    {
        if (Time.time > playShowSoundTime)
        {
            if (formManager != null)
                formManager.PlaySound("pop_appear");

            // The handler removes itself, so the sound plays once for each show.
            RootGuiControl.OnUpdate -= OnUpdate;
        }
    }

    protected void OnAttackButtonClick()
    {
        if (attackButtonType == AttackButtonType.Attack)
        {
            if (!CanClick)
            {
                return;
            }

            if (OnButtonClick != null)
            {
                OnButtonClick(this, EventArgs.Empty);
            }

            CanClick = false;
        }
        else if (attackButtonType == AttackButtonType.Repair)
        {
            // The repair path runs only while the manager is not marked inited. It finishes any
            // build in progress at once and marks the manager inited, so a second click skips this
            // block. It then raises OnButtonClick, plays the squash-out animation and sends
            // repairitem with the island id and building type.
            if (!islandBuildingManager.IsInited)
            {
                if (islandBuildingManager.IsInProgress)
                {
                    islandBuildingManager.CompleteBuildInstant();
                }
                    
                islandBuildingManager.IsInited = true;
                if (OnButtonClick != null)
                {
                    OnButtonClick(this, EventArgs.Empty);
                }

                PlayRepairButtonHideAnimation();
                ClientTransportManager.SendCommand("repairitem", islandId, (int)BuildingType);
            }
        }
        else if (attackButtonType == AttackButtonType.Unset)
        {
            ILogger.Instance.Send("Wrong attack button Type");
        }

        // Reached by every click except a blocked attack click, including a repair click that
        // skipped the block above.
        fadeEffect.AlphaShow(true, 0.25f);
        scaleEffect.PlayGemAnimation(0f, 0.2f);
        // Swaps the show and idle handlers for OnClickAnimFinish, so the pulse chain stops and the
        // click animation ends the button.
        scaleEffect.OnScaleFinish -= OnShowButtonAnimationFinish;
        scaleEffect.OnScaleFinish -= OnIdleScaleFinish;
        scaleEffect.OnScaleFinish += OnClickAnimFinish;

        if (formManager != null)
            formManager.PlaySound("select_pop");
    }

    private void SetIcon(BuildingType type)
    {
        string spriteId = string.Empty;
        switch (type)
        {
            case BuildingType.Bank:
                spriteId = "icon_cash_attack";
                break;
            case BuildingType.Gun:
                spriteId = "icon_gun_attack";
                break;
            case BuildingType.Kingdom:
                spriteId = "icon_crown_attack";
                break;
            case BuildingType.Spin:
                spriteId = "icon_spin_attack";
                break;
            case BuildingType.Zappelin:
                spriteId = "icon_airship_attack";
                break;
            case BuildingType.None:
                spriteId = "icon_spanner";
                break;
        }

        if (iconRoot != null)
        {
            iconRoot.sprite = formManager.GetItemSprite(spriteId);
            iconRoot.SetNativeSize();
            iconRoot.material = null;

            RectTransform r = iconRoot.rectTransform;
            var width = r.rect.width;
            var height = r.rect.height;
            // In non-HD mode the native size is doubled; for example, a 64x64 sprite becomes
            // 128x128.
            var prefabSizeX = formManager.guiResHD ? 1 : 2;
            iconRoot.rectTransform.sizeDelta = new Vector2(width * prefabSizeX, height * prefabSizeX);
        }
    }

    public void SetData(BuildingType type, IslandData data, AttackButtonType buttonType)
    {
        // Clears any show, idle or hide chain left from earlier data before the button is
        // reconfigured.
        ResetSubscribers();
        islandId = data.Id;
        attackButtonType = buttonType;
        this.BuildingType = type;
        CanClick = true;

        if (buttonType == AttackButtonType.Attack)
        {
            SetIcon(type);
            // An attack button is shown for any building whose level is not zero; a repair button
            // needs the building to be broken and its level above 0.
            IsActive = data.GetBuilding(type).level != 0;
        }
        else if (buttonType == AttackButtonType.Repair)
        {
            SetIcon(BuildingType.None);
            IsActive = data.GetBuilding(type).broken && data.GetBuilding(type).level > 0;
        }
        else if (attackButtonType == AttackButtonType.Unset)
        {
            IsActive = false;
        }

        // Disable also sets IsHided, so a later PlayScaleAnim can show the button again.
        if (IsActive)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    public void PlayScaleAnim(float offset)
    {
        // Runs only for an active button that is currently hidden, so a visible button is never
        // restarted.
        if (!IsActive || !IsHided)
            return;

        scaleEffect.transform.localScale = Vector3.zero;
        // The first step holds the scale at zero for offset seconds, then it overshoots to 1.2,
        // settles to 1, bounces to 1.1 and returns to 1.
        var destination = new List<Vector3>()
        {
            Vector3.zero, new Vector3(1.2f, 1.2f, 1f), Vector3.one, new Vector3(1.1f, 1.1f, 1f), Vector3.one
        };

        var timeInterval = new List<float>()
        {
            offset, 0.2f, 0.15f, 0.15f, 0.15f
        };

        scaleEffect.Scale(destination, timeInterval);
        IsHided = false;

        scaleEffect.OnScaleFinish += OnShowButtonAnimationFinish;
        RootGuiControl.OnUpdate += OnUpdate;

        // Need for delay start sound with delay animation
        playShowSoundTime = Time.time + offset;
    }

    public void PlayScaleHideAnim(float offset)
    {
        // Stops the idle loop before the hide starts; startHideButton also stops any idle cycle
        // still in flight.
        ResetSubscribers();
        startHideButton = true;
        scaleEffect.transform.localScale = Vector3.one;
        var destination = new List<Vector3>()
        {
            scaleEffect.transform.localScale, new Vector3(1.1f, 1.1f, 1f), Vector3.zero
        };

        var timeInterval = new List<float>()
        {
            offset, 0.1f, 0.1f
        };

        scaleEffect.OnScaleFinish += scaleHideAnimFinish;
        scaleEffect.Scale(destination, timeInterval);
    }

    private void PlayIdleAnimation()
    {
        // Random.Range with ints excludes the maximum, so the start delay of each idle cycle is 0
        // to 99 / 200, that is 0 to 0.495 s.
        var delay = (UnityEngine.Random.Range(0, 100) / 200f);
        scaleEffect.transform.localScale = Vector3.one;
        var destination = new List<Vector3>()
        {
            Vector3.one, new Vector3(1.1f, 1.1f, 1f), Vector3.one
        };

        var timeInterval = new List<float>()
        {
            delay, 1f, 1f
        };

        // When breathing is off, every target is 1, so the cycle still runs and OnIdleScaleFinish
        // keeps looping with no visible change.
        if (!formManager.BreathEnable)
        {
            for (int i = 0; i < destination.Count; i++)
            {
                destination[i] = Vector3.one;
            }
        }

        scaleEffect.Scale(destination, timeInterval);
    }

    public void PlayRepairButtonHideAnimation()
    {
       var destination = new List<Vector3>()
        {
            new Vector3(1.2f, 1f, 1f), new Vector3(1f, 1.2f, 1f), new Vector3(1f, 1f, 1f),
            new Vector3(1f, 1.1f, 1f), new Vector3(1f, 1f, 1f), new Vector3(1f, 1.1f, 1f),
            Vector3.one, Vector3.zero
        };

        // Eight durations match the eight targets: 0.3 s of wobble, then 0.4 s ending at zero
        // scale, 0.7 s in all.
        var timeInterval = new List<float>()
        {
            0.1f, 0.1f, 0.1f, 0.08f, 0.08f, 0.08f , 0.08f, 0.08f
        };

        scaleEffect.Scale(destination, timeInterval);
    }

    private void scaleHideAnimFinish(object sender, EventArgs e)
    {
        scaleEffect.OnScaleFinish -= scaleHideAnimFinish;
        startHideButton = false;
        Disable();
    }

    private void OnShowButtonAnimationFinish(object sender, EventArgs e)
    {
        scaleEffect.OnScaleFinish -= OnShowButtonAnimationFinish;
        // Hands the chain from the show animation to the idle loop.
        scaleEffect.OnScaleFinish += OnIdleScaleFinish;
        PlayIdleAnimation();
    }

    private void OnIdleScaleFinish(object sender, EventArgs e)
    {
        if (!startHideButton)
        {
            PlayIdleAnimation();
        }
        else
            ResetSubscribers();
    }

    private void ResetSubscribers()
    {
        scaleEffect.OnScaleFinish -= scaleHideAnimFinish;
        scaleEffect.OnScaleFinish -= OnShowButtonAnimationFinish;
        scaleEffect.OnScaleFinish -= OnIdleScaleFinish;
    }

    private void OnClickAnimFinish(object sender, EventArgs e)
    {
        fadeEffect.Reset();
        fadeEffect.SetAlpha(0f);
        scaleEffect.OnScaleFinish -= OnClickAnimFinish;
        // OnClickReady is raised after the glow is cleared and before the frame is disabled.
        if (OnClickReady != null)
            OnClickReady(this, EventArgs.Empty);
        Disable();
    }

    public void NotEnoughMoneyForRepair()
    {
        // Cancels the pending click-finish so the button does not disable itself. IsHided is
        // forced true so that PlayScaleAnim's guard passes, and the show plays again after a 0.1 s
        // delay. PlayScaleAnim still needs IsActive to be true.
        scaleEffect.OnScaleFinish -= OnClickAnimFinish;
        scaleEffect.Reset();
        fadeEffect.Reset();
        fadeEffect.SetAlpha(0f);
        IsHided = true;
        PlayScaleAnim(0.1f);
        Enable();
    }

    public override void Disable()
    {
        IsHided = true;
        base.Disable();
    }

    public override void Dispose()
    {
        if (attackButton != null)
        {
            // Removes the click listener and drops the effect references before the base dispose
            // runs.
            attackButton.onClick.RemoveAllListeners();
            attackButton = null;
        }

        fadeEffect = null;
        scaleEffect = null;
        iconRoot = null;

        OnClickReady = null;

        base.Dispose();
    }
}
