using UnityEngine;

/// <summary>
/// A chest of the daily bonus island. A tap either opens it, once, or, when the player cannot open
/// it now, only shakes it; IsClicked marks a tap the chest has taken.
/// </summary>
class DailyBonusChest
{
    public Transform Root;
    public bool IsClicked;

    private Animator animator;
    private bool colliderActive = true;

    public bool IsOpen { get; private set; }

    public DailyBonusChest(Transform root)
    {
        Root = root;
        animator = root.GetComponent<Animator>();
    }

    public Transform GetRoot()
    {
        return Root;
    }

    public void HitChest()
    {
        IsClicked = true;
        SetTrigger("hit");
    }

    public void OpenChest()
    {
        IsClicked = true;
        IsOpen = true;
        SetTrigger("open");
    }

    /// <summary>
    /// A chest the server reports as already opened today is shown open without the animation.
    /// </summary>
    public void OpenChestInstant()
    {
        IsOpen = true;
        SetTrigger("opened");
    }

    /// <summary>
    /// Whether taps on the chest reach it.
    /// </summary>
    public void SetColliderActive(bool active)
    {
        colliderActive = active;
    }

    private void SetTrigger(string name)
    {
        if (animator != null)
        {
            animator.SetTrigger(name);
        }
    }
}
