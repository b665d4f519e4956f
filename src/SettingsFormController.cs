using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's settings menu. Its button "MenuButton" opens (releases) the list of menu entries
/// and closes (collapses) it. Show and Hide bring the menu on and off the screen; hiding collapses
/// it first. Each move sets the trigger of the same name on the object's Animator and takes
/// ANIMATION_TIME, during which IsInAnimation holds and the button is ignored.
/// </summary>
internal class SettingsFormController : MonoBehaviour
{
    private const float ANIMATION_TIME = 0.3f;

    public event Action OnCollapse;
    public event Action OnRelease;

    private Animator animator;
    private float animationEnd;

    public bool Collapsed { get; private set; } = true;

    public bool IsInAnimation
    {
        get { return Time.time < animationEnd; }
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// The button is looked up on the first frame, once the form has built its controls.
    /// </summary>
    private void Start()
    {
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            if (button.name == "MenuButton")
            {
                button.onClick.AddListener(OnMenuButtonClick);
            }
        }
    }

    private void OnMenuButtonClick()
    {
        if (IsInAnimation)
        {
            return;
        }

        if (Collapsed)
        {
            Collapsed = false;
            Play("Release");
            if (OnRelease != null)
            {
                OnRelease();
            }
        }
        else
        {
            Collapse();
        }
    }

    public void Collapse()
    {
        if (Collapsed)
        {
            return;
        }

        Collapsed = true;
        Play("Collapse");
        if (OnCollapse != null)
        {
            OnCollapse();
        }
    }

    public void Show()
    {
        Play("Show");
    }

    public void Hide()
    {
        Collapse();
        Play("Hide");
    }

    public void RemoveAllListaners()
    {
        OnCollapse = null;
        OnRelease = null;
    }

    private void Play(string trigger)
    {
        animationEnd = Time.time + ANIMATION_TIME;
        if (animator != null)
        {
            animator.SetTrigger(trigger);
        }
    }
}
