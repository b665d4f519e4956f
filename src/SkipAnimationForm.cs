/*
 * Runs a lobby form with a skip button that scales in when the form is shown and scales out before
 * the form actually hides. Clicking the button turns off its hover effect and tells the attack
 * transition effect to skip its animation. The isSkipInited flag, reset by Show, makes Hide start
 * the hide animation just once. The real base Hide then runs from the scale-finish callback. The
 * button is turned off when a hide starts and on again when a show animation finishes.
 */
using System;
using UnityEngine;

using Button = UnityEngine.UI.Button;
using Toggle = UnityEngine.UI.Toggle;

internal class SkipAnimationForm : GuiForm
{
    private Button SkipButton;
    private ScaleControlEffect scaleAnim;
    private HoverEffect hoverEffect;

    /// <summary>
    /// Set once a hide animation has started, so repeated Hide calls before the next Show do
    /// nothing.
    /// </summary>
    private bool isSkipInited = false;
    private FxManager fxManager; 

    public SkipAnimationForm(FormManager formManager, LocalizationManager localizationManager, FxManager fxManager)
        : base(formManager, localizationManager)
    {
        this.fxManager = fxManager;
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override FormType Type
    {
        get
        {
            return FormType.SkipAnimationForm;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "SkipAnimationForm";
        }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Controls are looked up only when base Init produced a root; otherwise the fields stay
        // null and Show and Hide fall back to base behaviour.
        if (Root == null || RootControl == null)
            return;
        InitControls();
    }

    public void InitControls()
    {
        var skipTfm = RootControl.Find("SkipButton");
        if(skipTfm != null)
        {
            scaleAnim = skipTfm.GetComponent<ScaleControlEffect>();
            hoverEffect = skipTfm.GetComponent<HoverEffect>();
            SkipButton = skipTfm.GetComponent<Button>();
            if (SkipButton != null)
            {
                SkipButton.onClick.AddListener(() => {

                    if (hoverEffect != null) hoverEffect.SetActive(false);
                    if (fxManager != null) (fxManager.GetAttackTransitionFxBehaviour() as AttackFxTransition).SkipAnimation();
                });
            }
        }
    }

    public override void Show()
    {
        if (hoverEffect != null) hoverEffect.SetActive(true);

        isSkipInited = false;
        base.Show();

        if (scaleAnim != null)
        {
            // Starting at zero scale makes the show animation grow the button from nothing.
            scaleAnim.transform.localScale = Vector3.zero;
            // Drops a pending hide handler so an interrupted hide can't call base Hide after this
            // show finishes.
            scaleAnim.OnScaleFinish -= OnScaleHideFinish;
            scaleAnim.OnScaleFinish += OnScaleShowFinish;
            scaleAnim.SimpleShowAnimation();
        }
    }

    public override void Hide()
    {
        if (scaleAnim != null && !isSkipInited)
        {
            if (hoverEffect != null) hoverEffect.SetActive (false);
            scaleAnim.OnScaleFinish += OnScaleHideFinish;
            scaleAnim.SimpleHideAnimation();
            isSkipInited = true;
            SkipButton.interactable = false;
        }
        else if (scaleAnim == null)
            base.Hide();
    }

    private void OnScaleShowFinish(object sender, EventArgs eventArgs)
    {
        // Each handler unsubscribes itself so it reacts to only one animation.
        scaleAnim.OnScaleFinish -= OnScaleShowFinish;
        SkipButton.interactable = true;
    }
    private void OnScaleHideFinish(object sender, EventArgs eventArgs)
    {
        scaleAnim.OnScaleFinish -= OnScaleHideFinish;
        base.Hide();
    }

}
