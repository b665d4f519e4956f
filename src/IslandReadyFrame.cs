/*
 * Plays the celebration shown when an island is finished, then moves the player to the next island
 * once the Next button is pressed. PlayShowAnimation stores both island ids and starts a chain of
 * stages driven by OnScaleFinish events. First the content zooms in and bounces. Then the cloud
 * burst plays, the fireworks, fountain and dragon effects start, and the Next button pulses on a
 * loop that restarts itself. Pressing Next runs PlayHideAnimation, whose finish handler stops the
 * effects, travels to the stored next island, raises OnGetNewIsland and disables the frame. Each
 * one-shot handler removes itself from the event before its stage continues.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

internal class IslandReadyFrame : GuiFrame
{
    private GuiControl cloudPanel;

    private GuiControl contentPanel;

    private GuiControl sparkleHolder;

    private Image clickBlockerImage;

    private FadeSpriteEffect cloudFadeEffect;

    private FadeSpriteEffect contentFadeEffect;

    private ScaleControlEffect cloudScaleEffect;

    private ScaleControlEffect contentScaleEffect;

    private Button nextButton;

    private ScaleControlEffect nextButtonScaleEffect;

    private DragonRouletteFxBehaviour dragonRouletteEffect;

    private FxBehaviour sparkleEffect;

    private FxBehaviour fireworksEffect;

    private int islandId = -1;

    /// <summary>
    /// Both ids use -1 as "not set". onHideScaleFinish travels only when nextIslandId differs from
    /// -1, and then resets it.
    /// </summary>
    private int nextIslandId = -1;

    private AppConfig config;

    private IslandBuildingManager islandBuildingManager;

    private FxManager fxManager;

    /// <summary>
    /// Raised after the move to the next island, with the boxed island id as the sender rather than
    /// the frame.
    /// </summary>
    public event EventHandler OnGetNewIsland;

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
            return "IslandReadyFrame";
        }
    }

    public IslandReadyFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config, IslandBuildingManager islandBuildingManager, FxManager fxManager)
        : base(formManager, localizationManager)
    {
        this.config = config;
        this.islandBuildingManager = islandBuildingManager;
        this.fxManager = fxManager;
    }

    /// <summary>
    /// Both panels start fully transparent and at zero scale, so nothing shows until
    /// PlayShowAnimation. Each child is looked up by name and skipped if absent, and later methods
    /// skip any effect that was not found.
    /// </summary>
    protected override void InitFormControls()
    {
        cloudPanel = RootControl.Find("CloudPanel");
        if (cloudPanel != null)
        {
            cloudFadeEffect = cloudPanel.GetComponent<FadeSpriteEffect>();
            cloudFadeEffect.SetAlpha(0f);
            cloudScaleEffect = cloudPanel.GetComponent<ScaleControlEffect>();
            cloudScaleEffect.transform.localScale = Vector3.zero;
        }

        contentPanel = RootControl.Find("ContentPanel");
        if (contentPanel != null)
        {
            contentFadeEffect = contentPanel.GetComponent<FadeSpriteEffect>();
            contentFadeEffect.SetAlpha(0f);
            contentScaleEffect = contentPanel.GetComponent<ScaleControlEffect>();
            contentScaleEffect.transform.localScale = Vector3.zero;
        }

        var buttonControl = RootControl.Find("NextIslandButton");
        if (buttonControl != null)
        {
            nextButton = buttonControl.GetComponent<Button>();
            if (nextButton != null)
            {
                nextButton.onClick.AddListener(onNextButtonClick);
            }

            nextButtonScaleEffect = buttonControl.GetComponent<ScaleControlEffect>();
        }

        sparkleHolder = RootControl.Find("SparkleHolder");
        // The Image on the root itself is switched on only from PlayShowAnimation until
        // PlayHideAnimation.
        clickBlockerImage = RootControl.GetComponent<Image>();

        if (clickBlockerImage != null)
        {
            clickBlockerImage.enabled = false;
        }
    }

    public void PlayShowAnimation(int currentIslandId, int nextIslandId)
    {
        Enable();
        if (clickBlockerImage != null)
        {
            clickBlockerImage.enabled = true;
        }

        islandId = currentIslandId;
        this.nextIslandId = nextIslandId;
        // Content fades in over 0.4 s while shrinking from 12x to normal size over the same 0.4 s.
        if (contentFadeEffect != null)
        {
            contentFadeEffect.SetAlpha(0f);
            contentFadeEffect.AlphaShow(true, 0.4f);
        }

        if (contentScaleEffect != null)
        {
            contentScaleEffect.transform.localScale = new Vector3(12f, 12f, 12f);
            // OnShowAnimFinish begins the next stage when this 0.4 s zoom ends.
            contentScaleEffect.OnScaleFinish += OnShowAnimFinish;
            var scales = new List<Vector3>    {                Vector3.one            };
            var times = new List<float>() { 0.4f };
            contentScaleEffect.Scale(scales, times);
        }
    }

    /// <summary>
    /// This handler unsubscribes first, so later sequences on the same effect, such as the hide
    /// animation, do not re-enter here. The content then bounces 1.1, 1, 1.05, 1 at 0.08 s per
    /// step, 0.32 s in all. Meanwhile the cloud pops in over 0.04 s and grows from 3x to 10x in 0.3
    /// s.
    /// </summary>
    private void OnShowAnimFinish(object sedner, EventArgs e)
    {
        if (contentScaleEffect != null)
        {
            contentScaleEffect.OnScaleFinish -= OnShowAnimFinish;

            var scales = new List<Vector3>()
            {
                new Vector3(1.1f, 1.1f, 1.1f),
                Vector3.one,
                new Vector3(1.05f, 1.05f, 1.05f),
                Vector3.one
            };
            var times = new List<float>() { 0.08f, 0.08f, 0.08f, 0.08f };
            contentScaleEffect.Scale(scales, times);
        }

        if (cloudFadeEffect != null)
        {
            cloudFadeEffect.SetAlpha(0f);
            cloudFadeEffect.AlphaShow(true, 0.04f);
        }

        if (cloudScaleEffect != null)
        {
            cloudScaleEffect.transform.localScale = new Vector3(3f, 3f, 3f);

            cloudScaleEffect.OnScaleFinish += OnCloudShowAnimFinish;
            var scales = new List<Vector3>
            {
                new Vector3(10f, 10f, 10f)
            };
            var times = new List<float> { 0.3f };
            cloudScaleEffect.Scale(scales, times);
        }

        // Subscribing and then calling the handler directly starts the button's pulse loop. Each
        // finished sequence starts the next one until PlayHideAnimation unsubscribes.
        if (nextButtonScaleEffect != null)
        {
            nextButtonScaleEffect.OnScaleFinish += onNextButtonScaleFinish;
            onNextButtonScaleFinish(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The cloud fades out and grows to 12x over 0.2 s. The effects start only if the current
    /// island is found as a Main island, and their references are kept so onHideScaleFinish can
    /// stop them.
    /// </summary>
    private void OnCloudShowAnimFinish(object sedner, EventArgs e)
    {
        if (cloudFadeEffect != null)
        {
            cloudFadeEffect.AlphaShow(false, 0.2f);
        }

        if (cloudScaleEffect != null)
        {
            cloudScaleEffect.OnScaleFinish -= OnCloudShowAnimFinish;
            var scales = new List<Vector3>()
            {
                new Vector3(12f, 12f, 12f)
            };
            var times = new List<float> { 0.2f };
            cloudScaleEffect.Scale(scales, times);
        }

        Island island = IslandCollection.Instance.GetIsland(islandId, IslandType.Main);
        if (island != null)
        {
            fireworksEffect = formManager.CreateEffect("salut", island.Root.position);
            // The fountain goes at the world position computed for the GUI holder, while the
            // fireworks use the island root's position.
            Vector3 position = Utils.GetGuiWorldPosition(sparkleHolder.transform, config);
            sparkleEffect = formManager.CreateEffect("winning_fountain", position);

            dragonRouletteEffect = fxManager.GetDragonRouletteFxBehaviour() as DragonRouletteFxBehaviour;
            dragonRouletteEffect.Play();
            dragonRouletteEffect.PlayBuildCompleteAnimation();
        }
    }

    /// <summary>
    /// Content fades over 0.4 s and scales 1 → 1.2 → 0 in two 0.2 s steps, then onHideScaleFinish
    /// completes the hide. Removing onNextButtonScaleFinish stops the button sequence from
    /// restarting.
    /// </summary>
    public void PlayHideAnimation()
    {
        if (contentFadeEffect != null)
        {
            contentFadeEffect.AlphaShow(false, 0.4f);
        }

        if (contentScaleEffect != null)
        {
            contentScaleEffect.transform.localScale = Vector3.one;
            var scales = new List<Vector3> { new Vector3(1.2f, 1.2f, 1.2f), Vector3.zero };
            var times = new List<float> { 0.2f, 0.2f };
            contentScaleEffect.Scale(scales, times);
            contentScaleEffect.OnScaleFinish += onHideScaleFinish;
        }

        if (nextButtonScaleEffect != null)
        {
            nextButtonScaleEffect.OnScaleFinish -= onNextButtonScaleFinish;
        }

        if (clickBlockerImage != null)
        {
            clickBlockerImage.enabled = false;
        }
    }

    /// <summary>
    /// Copies LastIslandId into LastAvailableIslandId before hiding. The hide animation runs only
    /// when formManager is set.
    /// </summary>
    private void onNextButtonClick()
    {
        IslandCollection.Instance.LastAvailableIslandId = IslandCollection.Instance.LastIslandId;
        if (formManager != null)
        {
            formManager.PlaySound("tap");
            PlayHideAnimation();
        }
    }

    /// <summary>
    /// Stops and drops all three effects and clears the wait flag on the building manager. When a
    /// next island is pending, it travels there, raises OnGetNewIsland and resets the id to -1, so
    /// a later finish cannot move twice. Scene forms and the shop animation come back before the
    /// frame disables.
    /// </summary>
    private void onHideScaleFinish(object sedner, EventArgs e)
    {
        if (contentScaleEffect != null)
        {
            contentScaleEffect.OnScaleFinish -= onHideScaleFinish;
        }

        if (fireworksEffect != null)
        {
            fireworksEffect.Stop();
            fireworksEffect = null;
        }

        if (sparkleEffect != null)
        {
            sparkleEffect.Stop();
            sparkleEffect = null;
        }

        if (dragonRouletteEffect != null)
        {
            dragonRouletteEffect.StopCompleteBuildLoop();
            dragonRouletteEffect = null;
        }

        if (islandBuildingManager != null)
        {
            islandBuildingManager.IsWaitNextIsland = false;
        }

        if (nextIslandId != -1)
        {
            IslandCollection.Instance.GoToIsland(nextIslandId, false);
            if (this.OnGetNewIsland != null)
            {
                this.OnGetNewIsland(nextIslandId, EventArgs.Empty);
            }

            nextIslandId = -1;
        }

        FormManager.Instance.ShowSceneForms();
        FormManager.Instance.PlayShopAnim(true);

        Disable();
    }

    /// <summary>
    /// Each pass holds at normal size for 2 s, then pulses to 1.1 on x and y twice at 0.15 s per
    /// step, 2.6 s in all. With breathing disabled every target becomes 1, so the loop keeps its
    /// timing but shows no movement.
    /// </summary>
    private void onNextButtonScaleFinish(object sender, EventArgs e)
    {
        var scales = new List<Vector3>
        {
                Vector3.one,
                new Vector3(1.1f, 1.1f, 1f),
                Vector3.one,
                new Vector3(1.1f,1.1f, 1f),
                Vector3.one
        };
        var times = new List<float> { 2, 0.15f, 0.15f, 0.15f, 0.15f };

        if (!formManager.BreathEnable)
        {
            for (var index = 0; index < scales.Count; index++)
            {
                scales[index] = Vector3.one;
            }
        }

        nextButtonScaleEffect.Scale(scales, times);
    }

    /// <summary>
    /// Deactivates the root and detaches it from its parent before base disposal.
    /// </summary>
    public override void Dispose()
    {
        if (this.Root != null)
        {
            this.Root.SetActive(false);
            this.Root.transform.SetParent(null);
        }

        clickBlockerImage = null;
        base.Dispose();
    }
}
