/*
 * Base for a screen form whose prefab root holds a "Content" child that is shown and hidden either
 * directly or through an Animator driven by Show and Hide triggers. Init must run first. It tags
 * every node with a GuiControl, ensures a RootGuiControl whose OnUpdate and OnDisabled events call
 * into this class, turns off the animator, localizes the TextMeshPro texts and deactivates
 * Content. Show and Hide set IsOpen at once and record the pending trigger. OnUpdate then watches
 * animator layer 0 and clears the pending flag once the animator leaves its recorded state or
 * enters the state named after the trigger. Dispose strips UI listeners and drops references.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

abstract class GuiForm
{

    protected FormManager formManager;
    protected LocalizationManager localizationManager;
    protected Animator formAnimator;

    /// <summary>
    /// Set when Show or Hide fires a trigger and cleared by OnUpdate; IsInAnimation reports true
    /// while it is set.
    /// </summary>
    protected bool IsAnimationTriggered = false;
    /// <summary>
    /// Name of the last fired trigger, matched against the animator state name in OnUpdate; it is
    /// empty when nothing is pending.
    /// </summary>
    protected string AnimationTriggeredName = String.Empty;
    /// <summary>
    /// Reset to false whenever RootGuiControl raises OnDisabled; nothing in this class sets it to
    /// true.
    /// </summary>
    protected bool framesRefreshing = false;
    /// <summary>
    /// Layer-0 state hash captured on the first OnUpdate after a trigger; -1 means not yet
    /// captured.
    /// </summary>
    private int currentState = -1;
    public abstract GuiSceneType Scene { get; }
    public abstract FormType Type { get; }
    public abstract string PrefabName { get; }


    #region Init



    public GuiForm(FormManager formManager, LocalizationManager localizationManager)
    {
        this.formManager = formManager;
        this.localizationManager = localizationManager;
    }
    protected GameObject Root { get; private set; }
    protected GuiControl RootControl { get; private set; }
    protected RootGuiControl RootGuiControl { get; private set; }
    protected bool IsOpen { get; private set; }

    public virtual void Init(GameObject formRoot)
    {
        if (formRoot == null || formRoot.transform.GetChild(0) == null)
            return;
        // Root is the direct child named Content, while RootControl and RootGuiControl sit on
        // formRoot itself, so hiding Root leaves formRoot and its RootGuiControl active.
        Root = formRoot.transform.FindChild("Content").gameObject;
        RootControl = AttachToTree(formRoot);
        RootGuiControl = formRoot.GetComponent<RootGuiControl>();
        if (RootGuiControl == null)
            RootGuiControl = formRoot.AddComponent<RootGuiControl>();

        // The animator stays off until Show, ShowSimple or ActivateAnimator turns it on.
        this.formAnimator = formRoot.GetComponent<Animator>();
        if (this.formAnimator != null)
            this.formAnimator.enabled = false;
        this.IsOpen = false;

        if (localizationManager != null)
        {
            TextMeshProUGUI[] texts = RootControl.GetComponentsInChildren<TextMeshProUGUI>(true);
            for(int i = 0; i < texts.Length; i++)
            {
                TextControl txt = texts[i].gameObject.GetComponent<TextControl>();
                if (txt == null)
                    txt = texts[i].gameObject.AddComponent<TextControl>();
                // Every text gets a TextControl either way, but localization is applied here only
                // if the manager is already ready.
                if(localizationManager.Ready)
                    txt.ApplyLocalization(localizationManager);
            }
        }
        // Init is expected once per form, since each call adds these handlers again.
        RootGuiControl.OnUpdate += OnUpdate;
        RootGuiControl.OnDisabled += OnDisabled;
        // Forms start hidden; IsOpen was set to false above to match.
        Root.SetActive(false);

    }
    /// <summary>
    /// Activate the parent object of the form's root if it is inactive
    /// </summary>
    public void ShowRootObject()
    {
        // Root's parent is formRoot, so this reactivates the whole prefab if something deactivated
        // it.
        if(Root != null && !Root.transform.parent.gameObject.activeSelf) {
            Root.transform.parent.gameObject.SetActive(true);
        }
    }
    public void ActivateAnimator(bool isActive)
    {
        if (this.formAnimator != null)
        {
            this.formAnimator.enabled = isActive;
        }
    }

    public virtual void Dispose()
    {
        Button[] buttons = RootControl.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].onClick.RemoveAllListeners();
        }
        Toggle[] toggles = RootControl.GetComponentsInChildren<Toggle>(true);
        for (int i = 0; i < toggles.Length; i++)
        {
            toggles[i].onValueChanged.RemoveAllListeners();
        }
        InputField[] inputs = RootControl.GetComponentsInChildren<InputField>(true);
        for (int i = 0; i < inputs.Length; i++)
        {
            inputs[i].onValueChanged.RemoveAllListeners();
            inputs[i].onEndEdit.RemoveAllListeners();
        }
        ScaleControlEffect[] scrEffects = RootControl.GetComponentsInChildren<ScaleControlEffect>(true);
        for (int i = 0; i < scrEffects.Length; i++)
        {
            scrEffects[i].RemoveAllListeners();
        }
        FadeSpriteEffect[] fadeSprEffects = RootControl.GetComponentsInChildren<FadeSpriteEffect>(true);
        for (int i = 0; i < fadeSprEffects.Length; i++)
        {
            fadeSprEffects[i].RemoveAllListeners();
        }
        // MoveControlEffect listeners are kept unless that effect opts in through
        // RemoveListenersAtRestart.
        MoveControlEffect[] moveEffects = RootControl.GetComponentsInChildren<MoveControlEffect>(true);
        for(int i = 0; i < moveEffects.Length; i++)
        {
            if (moveEffects[i].RemoveListenersAtRestart) moveEffects[i].RemoveAllListeners();
        }

        Root = null;
        RootControl = null;
        // RootGuiControl still holds the OnUpdate and OnDisabled handlers, so its listeners are
        // removed before the reference is dropped.
        RootGuiControl.RemoveListeners();
        RootGuiControl = null;
        formManager = null;
    }

    protected GuiControl AttachToTree(GameObject obj)
    {
        if (obj == null)
            return null;

        // GetComponentsInChildren includes obj itself and inactive children, so obj gets a
        // GuiControl too and the lookup below returns it.
        Transform[] transforms = obj.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < transforms.Length; i++)
        {
            GameObject child = transforms[i].gameObject;
            if (child != null && child.GetComponent<GuiControl>() == null)
            {
                child.AddComponent<GuiControl>();
            }
        }

        GuiControl root = obj.GetComponent<GuiControl>();
        return root;

    }

    protected void OnFormOpen(FormType type)
    {
        if (formManager != null)
            formManager.OnFormOpen(type);
    }
    #endregion

    #region Visual
    public virtual void ShowSimple()
    {
        // The animator is switched off while Root is activated and turned back on only afterwards.
        if(formAnimator != null) { 
            formAnimator.enabled = false;
        }
        if(Root != null) {
            Root.SetActive(true);
        }
        if (formAnimator != null) {
            formAnimator.enabled = true;
        }
        IsOpen = true;
    }
    public virtual void Show()
    {
        // Repeated Show calls while open do nothing; IsOpen is the requested state, not whether
        // the animation has finished.
        if (IsOpen)
            return;

        IsAnimationTriggered = false;
        if (formAnimator != null)
        {
            formAnimator.enabled = true;
            // Clearing the other triggers keeps a stale Hide from firing right after Show; with an
            // animator, Root is not activated here.
            formAnimator.ResetTrigger("HideBase");
            formAnimator.ResetTrigger("ShowResult");
            formAnimator.ResetTrigger("Hide");
            formAnimator.SetTrigger("Show");
            IsAnimationTriggered = true;
            AnimationTriggeredName = "Show";
        }
        else
        {
            this.ShowSimple();
        }
        this.IsOpen = true;
    }
    public virtual void HideSimple()
    {
        if (formAnimator != null)
        {
            formAnimator.enabled = false;
        }
        if(Root != null)
        Root.SetActive(false);
        IsOpen = false;
    }
    public virtual void Hide()
    {
        if (!IsOpen)
            return;

        IsAnimationTriggered = false;
        if (formAnimator != null)
        {
            // Only the Show trigger is cleared before Hide, and the animator is left enabled so it
            // can play the hide clip.
            formAnimator.ResetTrigger("Show");
            formAnimator.SetTrigger("Hide");
            IsAnimationTriggered = true;
            AnimationTriggeredName = "Hide";
        }
        else
        {
            HideSimple();
        }
        IsOpen = false;
    }
    public virtual void HideForce()
    {
        
    }
    /// <summary>
    /// True while a trigger is still pending or while layer 0 reports normalizedTime below 1,
    /// the end of its clip.
    /// </summary>
    public virtual bool IsInAnimation
    {
        get
        {
            if (formAnimator != null)
                return IsAnimationTriggered || formAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <
                    1f;
            else return false;
        }
    }
    #endregion

    #region Events
    public virtual void OnFocus(bool focus)
    {
        
    }
    public virtual void OnGameData(Command cmd)
    {
        
    }
    private void OnUpdate(object sender, EventArgs e)
    {
        if (IsAnimationTriggered && formAnimator != null)
        {
            // Capture the state the animator is in when the trigger is first seen, e.g. an idle
            // state, so a later change of state can be detected.
            if(currentState == -1)
                currentState = formAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;

            // Either a move to another layer-0 state or already being in a state named like the
            // trigger, e.g. Show, counts as the trigger having been consumed.
            if (currentState != formAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash
                || formAnimator.GetCurrentAnimatorStateInfo(0).IsName(AnimationTriggeredName))
            {
                currentState = -1;
                IsAnimationTriggered = false;
                AnimationTriggeredName = string.Empty;
            }
            if (formAnimator != null && formAnimator.enabled
                    && !IsAnimationTriggered && !IsInAnimation && !String.IsNullOrEmpty(AnimationTriggeredName) &&
                    !AnimationTriggeredName.StartsWith("Show"))
                formAnimator.enabled = false;
        }
    }

    private void OnDisabled(object sender, EventArgs e)
    {
        framesRefreshing = false;
    }

    ~GuiForm()
    {
        // Runs on the garbage collector's finalizer thread and logs the prefab name prefixed with
        // a tilde.
        ILogger.Instance.Send("~" + this.PrefabName);
        
    }
    public virtual Vector3 GetFormControlPosition(string controlName)
    {
        return Vector3.zero;
    }
    public virtual void LostConnection()
    {
           
    }
    public virtual void EstablishConnection()
    {

    }
    public virtual bool OnExitButton()
    {
        return false;
    }
    #endregion

    #region Adjusting
    /// <summary>
    /// Hides the scroll bar control found under the given control
    /// </summary>
    /// <param name="rootControl">Control containing the scroll bar</param>
    /// <returns>scroll bar component</returns>
    protected Scrollbar SetScrollBar(GuiControl rootControl)
    {
        // Deactivates the child named ScrollBar if one exists.
        GuiControl scrBar = rootControl.Find("ScrollBar");
        Scrollbar scrollBar = null;
        if (scrBar != null)
        {
            scrBar.gameObject.SetActive(false);
        }
        return scrollBar;
    }

    protected void SetScrollBarStaticSize(Scrollbar scrollBar) {
    }

    #endregion
}
