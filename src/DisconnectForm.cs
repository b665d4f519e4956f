/*
 * Shows and hides the lobby's disconnect form with fade and scale animations. Init finds the
 * Content, LoadingIndicator and Backs children and caches their effect components, which Show and
 * Hide then use without null checks. Show and Hide each start fades and attach a handler to the
 * content fade's OnFadeFinish event, and each detaches the other's pending handler so the last
 * call decides the outcome. The base Hide runs only from the hide handler, after the content fade
 * has finished.
 */
using System;
using UnityEngine;

internal class DisconnectForm : GuiForm
{
    #region Constants
    /// <summary>
    /// Passed with Vector3.forward to the loading indicator's rotate effect, right after the effect
    /// is stopped.
    /// </summary>
    private const int ROTATE_ANGLE = -240;

	private const float ANIMATION_SHOW_TIME = 0.3f;
	private const float ANIMATION_HIDE_TIME = 0.4f;
    #endregion

	#region Fields
	private GuiControl content;
    private GuiControl backs;

    private ScaleControlEffect scaleEffect;

	private FadeSpriteEffect fadeEffect;
    private FadeSpriteEffect backsFadeEffect;

    private RotateControlEffect waitingConnectEffect;

    private AppConfig config;

    private FxManager fxManager;
    private IPathBuilder pathBuilder;

    /// <summary>
    /// showingActive stays true until the show fade ends. closingActive is cleared only by a later
    /// Show, not when the hide fade ends.
    /// </summary>
    private bool showingActive;
    private bool closingActive;
	#endregion

	#region Constructors
	public DisconnectForm(FormManager formManager, LocalizationManager localizationManager, AppConfig config, FxManager fxManager, IPathBuilder pathBuilder) : 
        base(formManager, localizationManager)
	{
        this.config = config;
        this.fxManager = fxManager;
        this.pathBuilder = pathBuilder;
	}
	#endregion

	#region Properties

    public bool IsOpened 
    {
        get;
        private set;
    }
    
	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type
	{
		get { return FormType.DisconnectForm; }
	}

	public override string PrefabName
	{
		get { return "DisconnectForm"; }
	}

	#endregion

	#region Base Methods

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);

        // If the base init found no root, every control and effect field stays null.
        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
	}

    public void InitControls()
    {
        content = RootControl.Find("Content");
        if (content != null)
        {
            fadeEffect = content.GetComponent<FadeSpriteEffect>();
            scaleEffect = content.GetComponent<ScaleControlEffect>();
        }

        GuiControl loadingIndicator = RootControl.Find("LoadingIndicator");
        if (loadingIndicator != null)
        {
            waitingConnectEffect = loadingIndicator.GetComponent<RotateControlEffect>();
            if (waitingConnectEffect != null)
            {
                waitingConnectEffect.Stop();
                waitingConnectEffect.Rotate(Vector3.forward, ROTATE_ANGLE);
            }
        }

        backs = RootControl.Find("Backs");
        if (backs != null)
        {
            // Backs start inactive. Show turns them on and OnFormHideReady turns them off again.
            backs.gameObject.SetActive(false);
            backsFadeEffect = backs.GetComponent<FadeSpriteEffect>();
        }
    }

	public void OnCloseClick()
	{
		formManager.PlaySound("tap");
		Hide();
    }

	private void OnFormHideReady(object sender, EventArgs e)
	{   
		// Detaches itself first, so later fades on the same effect do not close the form again.
		fadeEffect.OnFadeFinish -= OnFormHideReady;

        IsOpened = false;
        backs.gameObject.SetActive(false);
		base.Hide();
	}

	private void OnFormShowReady(object sender, EventArgs e)
	{
		fadeEffect.OnFadeFinish -= OnFormShowReady;
        showingActive = false;
	}

	public override bool IsInAnimation
	{
        // The form counts as animating for the whole time it is open, not only during its fades.
        get { return base.IsInAnimation || IsOpened; }
	}

	public override void Show()
	{
        if (showingActive)
        {
            return;
        }

        IsOpened = true;       
        
        showingActive = true;
        backs.gameObject.SetActive(true);
        fadeEffect.AlphaShow(true, ANIMATION_SHOW_TIME);

        // Reopening during a hide detaches the hide handler, so the ending fade does not close the
        // reopened form.
        if (closingActive)
        {
            fadeEffect.OnFadeFinish -= OnFormHideReady;
            closingActive = false;
        }

		fadeEffect.OnFadeFinish += OnFormShowReady;

        backsFadeEffect.AlphaShow(true, ANIMATION_SHOW_TIME);

		// Resetting the scale to zero gives the show scale animation a fixed starting point.
		content.transform.localScale = Vector3.zero;

		scaleEffect.PlayFormShowScaleAnimation();

		base.Show();
	}

	public override void Hide()
	{
        // While formManager.canCloseDragonMessage is false, Hide does nothing, and so does
        // OnCloseClick.
        if (!formManager.canCloseDragonMessage)
        {
            return;
        }
		
		// Further Hide calls during a running hide are ignored.
		if (!closingActive)
		{
			closingActive = true;
			fadeEffect.AlphaShow(false, ANIMATION_HIDE_TIME);
            // The backs fade out over the 0.3 second show time, while the content takes 0.4
            // seconds.
            backsFadeEffect.AlphaShow(false, ANIMATION_SHOW_TIME);

			content.transform.localScale = Vector3.one;

			scaleEffect.PlayFormScaleHideAnimation();

			// Hiding during a show drops the pending show handler, so only the hide handler reacts
			// to the fade.
			if (showingActive)
            {
                fadeEffect.OnFadeFinish -= OnFormShowReady;
                showingActive = false;
            }	
				
			fadeEffect.OnFadeFinish += OnFormHideReady;

		}
	}

	public override void Dispose()
	{
        content = null;
        scaleEffect = null;
        backsFadeEffect = null;
        waitingConnectEffect = null;

		if (fadeEffect != null)
		{
			// Detaches the hide handler before dropping the reference.
			fadeEffect.OnFadeFinish -= OnFormHideReady;
			fadeEffect = null;
		}

		base.Dispose();
	}

	#endregion
}
