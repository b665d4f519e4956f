using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the effects that FxManager pools by name. Play shows the effect; with a positive life
/// time from fx.xml (or SetLifeTime) it finishes on its own and raises onBehaviorComplete, without
/// one it plays until Stop. IsFinished is true whenever the effect is not playing, so FxManager
/// takes a finished or stopped effect back into its pool.
/// </summary>
class FxBehaviour : MonoBehaviour
{
    public FxDescription fxDescription;
    /// <summary>
    /// The parent FxManager gave the effect; effects moved under an island go back to it before
    /// the island is destroyed.
    /// </summary>
    public Transform originalParent;
    public event EventHandler onBehaviorComplete;

    protected ILogger logger;
    protected Animator animator;
    private Material[] materials = new Material[0];
    private bool isPlaying;
    private Coroutine lifeTimeRoutine;

    public string EffectName
    {
        get { return fxDescription.Name; }
    }

    public bool IsFinished
    {
        get { return !isPlaying; }
    }

    public Material[] Materials
    {
        get { return materials; }
    }

    public void Init(FxDescription description, ILogger logger)
    {
        fxDescription = description;
        this.logger = logger;
        animator = GetComponentInChildren<Animator>(true);

        List<Material> list = new List<Material>();
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            list.AddRange(r.materials);
        }
        materials = list.ToArray();
    }

    public virtual void Play()
    {
        Begin();
        SetLifeTime(fxDescription.LifeTime);
    }

    /// <summary>
    /// Counts the given seconds from now; zero or less lets the effect play until Stop.
    /// </summary>
    public void SetLifeTime(float lifeTime)
    {
        if (lifeTimeRoutine != null)
        {
            StopCoroutine(lifeTimeRoutine);
            lifeTimeRoutine = null;
        }

        if (lifeTime > 0)
        {
            lifeTimeRoutine = After(lifeTime, Finish);
        }
    }

    /// <summary>
    /// Ends the effect at once, without the completion event.
    /// </summary>
    public virtual void Stop()
    {
        StopAllCoroutines();
        lifeTimeRoutine = null;
        isPlaying = false;
    }

    public void SetParent(Transform parent)
    {
        transform.parent = parent;
    }

    public virtual void Dispose()
    {
        onBehaviorComplete = null;
        Destroy(gameObject);
    }

    /// <summary>
    /// Shows the effect and marks it playing; a pooled effect that was parked inactive is activated.
    /// </summary>
    protected void Begin()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        StopAllCoroutines();
        lifeTimeRoutine = null;
        isPlaying = true;
    }

    /// <summary>
    /// The effect has played to its end: it is finished and onBehaviorComplete is raised.
    /// </summary>
    protected void Finish()
    {
        isPlaying = false;

        if (onBehaviorComplete != null)
        {
            onBehaviorComplete(this, EventArgs.Empty);
        }
    }

    protected void SetTrigger(string name)
    {
        if (animator != null)
        {
            animator.SetTrigger(name);
        }
    }

    protected Coroutine After(float seconds, Action action)
    {
        return StartCoroutine(Wait(seconds, action));
    }

    private IEnumerator Wait(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
