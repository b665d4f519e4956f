using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The prize of a sector the player cannot take, because its building is broken or missing: it
/// breaks apart, raising onAnimationComplete after BREAK_TIME and onBehaviorComplete after
/// HIDE_TIME more.
/// </summary>
class RouletteBrokenSectorFxBehavior : RouletteSectorFxBehavior
{
    private const float BREAK_TIME = 1f;
    private const float HIDE_TIME = 0.5f;

    public event EventHandler onAnimationComplete;

    public void SetParams(string prizeName)
    {
        this.prizeName = prizeName;
        SetTrigger(prizeName);
    }

    public override void Play()
    {
        Begin();
        StartCoroutine(Break());
    }

    private IEnumerator Break()
    {
        yield return new WaitForSeconds(BREAK_TIME);

        if (onAnimationComplete != null)
        {
            onAnimationComplete(this, EventArgs.Empty);
        }

        yield return new WaitForSeconds(HIDE_TIME);
        Finish();
    }
}
