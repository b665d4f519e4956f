/*
 * Base for reusable GUI frames built from a prefab that formManager supplies by scene and prefab
 * name. Every instance registers in a static list from its constructor, so DisposeAll tears down
 * all frames created so far. SetItemFrame must run before other members that touch Root. It
 * attaches GuiControls, parents the prefab and resets its transform, calls the InitFormControls
 * hook, then localizes texts and enables hover effects. Dispose strips UI listeners and destroys
 * the root object. GuiFrameActivated adds a cheaper hide that moves the frame offscreen while
 * keeping it active, and keeps real deactivation for explicit calls.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base class for GUI Frames
/// </summary>
abstract class GuiFrame
{


    #region
    public GuiFrame(FormManager formManager, LocalizationManager localizationManager)
    {
        this.formManager = formManager;
        this.localizationManager = localizationManager;
        // The static list keeps a reference to each frame until DisposeAll clears it, so frames
        // are not collected before that.
        frames.Add(this);
    }



    public abstract GuiSceneType Scene { get; }
    public abstract string PrefabName { get; }


    /// <summary>
    /// Shared by all subclasses; the instance Dispose does not remove entries from it.
    /// </summary>
    private static List<GuiFrame> frames = new List<GuiFrame>();
    #endregion

    #region Subcomponent
    protected FormManager formManager;
    protected LocalizationManager localizationManager;
    /// <summary>
    /// Message box queued to open once the hide animation finishes; HideReady reads it and clears
    /// it together with nextMessageBoxArgs.
    /// </summary>
    protected MessageBoxType nextMessageBox;
    protected object[] nextMessageBoxArgs;

    protected Scrollbar scrollbar;
    #endregion

    #region Properties
    /// <summary>
    /// Root object of this component
    /// </summary>
    protected GameObject Root { get; private set; }


    /// <summary>
    /// Root control of this component
    /// </summary>
    protected GuiControl RootControl { get; private set; }


    /// <summary>
    /// Root auto-control component
    /// </summary>
    protected RootGuiControl RootGuiControl { get; private set; }

    protected bool IsOpen { get; private set; }
    #endregion

    #region Dispose
    /// <summary>
    /// Dispose all the objects. NOTE: After calling this, this component can't work back again
    /// </summary>
    public static void DisposeAll()
    {
        foreach (GuiFrame frame in frames)
        {
            // Dispose returns early when RootControl is null, so frames never given a prefab or
            // already disposed are skipped.
            frame.Dispose();
        }
        frames.Clear();
    }
    #endregion

    #region Add form to scene
    public void SetParent(Transform parent)
    {
        // worldPositionStays false keeps the local layout; Root must already be set by
        // SetItemFrame.
        this.Root.transform.SetParent(parent, false);
    }
    /// <summary>
    /// Set all prefab structure from assets to scene object by its Prefab name
    /// </summary>
    /// <param name="parent">Transform which will contain this object</param>
    /// <returns>Root object of this component</returns>
    public GameObject SetItemFrame(Transform parent)
    {
        // When formManager returns null, Root stays null, none of the setup runs and the method
        // returns null.
        Root = formManager.GetFrame(Scene, PrefabName);
        if (Root != null)
        {
            RootControl = AttachToTree(Root);
            RootGuiControl = Root.GetComponent<RootGuiControl>();
            if (RootGuiControl == null)
                RootGuiControl = Root.AddComponent<RootGuiControl>();

            // Local scale and position are reset after parenting so the frame sits at the parent's
            // origin at unit scale, e.g. position (0,0,0) and scale (1,1,1).
            Root.transform.SetParent(parent, false);
            Root.transform.localScale = Vector3.one;
            Root.transform.localPosition = Vector3.zero;
            
            // Subclasses wire up their controls here, before texts are localized and hover effects
            // enabled.
            InitFormControls();
            if (localizationManager != null)
            {
                TextMeshProUGUI[] texts = Root.GetComponentsInChildren<TextMeshProUGUI>(true);
                for (int i = 0; i < texts.Length; i++)
                {
                    TextControl txt = texts[i].gameObject.GetComponent<TextControl>();
                    if (txt == null)
                        txt = texts[i].gameObject.AddComponent<TextControl>();
                    // Unlike GuiForm.Init, localization is applied here without checking whether
                    // the manager is ready.
                    txt.ApplyLocalization(localizationManager);
                }
            }

            HoverEffect[] hvrEfects = Root.GetComponentsInChildren<HoverEffect>(true);
            for (int i = 0; i < hvrEfects.Length; i++)
            {
                // Hover effects are switched on for every HoverEffect in the tree, including those
                // on inactive children.
                hvrEfects[i].enabled = true;
            }

            return Root;
        }

        return null;

    }
    #endregion
    protected virtual void InitFormControls()
    {
        
    }
    
    public virtual void OnGameData(Hashtable data)
    {
        
    }
    public virtual void Dispose()
    {
        // This guard makes a second Dispose a no-op, since RootControl is cleared below.
        if(RootControl == null)
            return;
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
        MoveControlEffect[] moveEffects = RootControl.GetComponentsInChildren<MoveControlEffect>(true);
        for (int i = 0; i < moveEffects.Length; i++)
        {
            if (moveEffects[i].RemoveListenersAtRestart) moveEffects[i].RemoveAllListeners();
        }

        scrollbar = null;
        RootControl = null;

        // Unity defers Destroy to the end of the frame, so Root is nulled here while the object
        // may still exist briefly.
        UnityEngine.Object.Destroy(Root);
        Root = null;
        formManager = null;
    }

    protected GuiControl AttachToTree(GameObject obj)
    {
        if (obj == null)
            return null;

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

    /// <summary>
    /// Calls when invisiblity animation is starting
    /// </summary>
    public virtual void OnHideStart()
    {

    }
    /// <summary>
    /// Calls when the invisibility animation is finished
    /// </summary>
    public virtual void HideReady()
    {
        //If message has been appointed, show it
        if (nextMessageBox != MessageBoxType.None)
        {
            // While ads are active an OutOfAds message stays queued, so a later HideReady call can
            // still show it.
            if (nextMessageBox == MessageBoxType.OutOfAds && formManager.Adsmanager.IsAdsActive()) {
                return;
            }
            formManager.OpenMessageBox(nextMessageBox, nextMessageBoxArgs);
            nextMessageBox = MessageBoxType.None;
            nextMessageBoxArgs = null;
        }
    }
    public virtual void ShowReady()
    {
    }
    public virtual void Enable()
    {
        if (Root != null)
        {
            Root.SetActive(true);
            IsOpen = true;
        }
    }
    public virtual void Disable()
    {
        if (Root != null)
        {
            Root.SetActive(false);
            IsOpen = false;
        }
    }

    #region Adjusting
    /// <summary>
    /// Hides the scroll bar control found under the given control
    /// </summary>
    /// <param name="rootControl">Control containing the scroll bar</param>
    /// <returns>scroll bar component</returns>
    protected Scrollbar SetScrollBar(GuiControl rootControl)
    {
        // Deactivates the ScrollBar child if present and returns the scrollbar field as it stands.
        GuiControl scrBar = rootControl.Find("ScrollBar");
        if (scrBar != null)
            scrBar.gameObject.SetActive(false);
        return scrollbar;
    }

    protected void SetScrollBarStaticSize(Scrollbar scrollBar)
    {
    }
    #endregion

    #region Events

    #endregion

}

abstract class GuiFrameActivated : GuiFrame
{
    /// <summary>
    /// Tracks real GameObject activation, whereas frameEnabled tracks logical visibility including
    /// the offscreen case.
    /// </summary>
    private bool isEnabled = false;

    protected bool frameEnabled = false;
    public GuiFrameActivated(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
    {
       
    }
    public void Enable(bool activate)
    {
        // The first Enable, or any forced one, activates the object; later soft enables only bring
        // the frame back from offscreen by zeroing its local position.
        if (!isEnabled || activate)
        {
            base.Enable();
            isEnabled = true;
        }
        else
        {
            RootControl.RectTransform.localPosition = Vector3.zero;
        }
        frameEnabled = true;

    }
    public void Disable(bool deactivate)
    {
        if (deactivate)
        {
            base.Disable();
            isEnabled = false;
        }
        else
        {
            // A soft disable keeps the object active and moves it to local position (-3000, 3000,
            // 0), out of view.
            RootControl.RectTransform.localPosition = Vector3.up * 3000 + Vector3.left * 3000;
        }
        frameEnabled = false;
    }
    /// <summary>
    /// Parameterless Enable and Disable take the soft path, so after the first activation they only
    /// move the frame.
    /// </summary>
    public override void Enable()
    {
        Enable(false);
    }
    public override void Disable()
    {
        Disable(false);
    }
}
